using System;
using System.Collections.Generic;
using System.Linq;
using VectorLevel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using stenciL.InGame.Particles;
using Microsoft.Xna.Framework.Audio;
using stenciL.InGame.GameModes;
using static stenciL.Achievements;

namespace stenciL.InGame.GameObjects
{
	/// <summary>
	/// Physics ball that explodes when its health or its life timer reaches zero, unless it is
	/// invulnerable. It remembers the last two vehicles that shot or linked it.
	/// </summary>
	public class Ball : GameObject
	{
		#region Constants
		private const int siDamageParticleCount = 50;
		/// <summary>
		/// Seconds of ownership by one vehicle needed for the ItsMyBall achievement.
		/// </summary>
		private const float sfAchievementOwnershipTime = 15.0f;
		/// <summary>
		/// Ownership lapses this many seconds after the last shockwave or link, and then both
		/// impulse vehicles are cleared.
		/// </summary>
		private const float sfImpulseVehicleDuration = 5.0f;
		private const float sfLifeDuration = 10.0f;
		/// <summary>
		/// Length of the trail ring buffer, counted in updates.
		/// </summary>
		private static int siTrailHistoryMax = 20;
		#endregion
		#region Attributes
		public Vector2 Position;
		#endregion		
		#region Private Variables
		private Texture2D mBallTex, mOverlayBallTex;
		private Texture2D mBallTrailTex, mBallTimerTex;
		private Body mBody;
		private SoundEffect mDamageSFX, mExplodeSFX, mBallOutSFX;
		private int miTrailHistoryIndex, miTrailHistorySize;
		private Vector2[] mvTrailPositions;
		private float mfTrailFade;
		private Texture2D mDamageParticleTex;
		private Emitter mDamageEmitter;
		#endregion		
		#region Public Variables
		public Light Light;
		public Vehicle LastImpulseVehicle;
		public Vehicle LastButOneImpulseVehicle;
		#endregion
		#region State Variables
		private float mfCumulatedOwnershipTime;
		private float mfImpulseVehicleTimer;
		private bool mbIsInvulnerable;
		private float mfTimer;
		private float mfHealth;
		private float mfExplodeTime;
		private bool mbWasInFluid, mbIsInFluid;
		private List<GameObject> mlLinkedObjects;
		private bool mbHasCheckedItsMyBall;		// Has checked if the player has reached the achieve "It's my ball!"
		#endregion
		#region Public Properties
		public bool IsSpawned
		{
			get;
			private set;
		}
		
		public bool HasExploded
		{
			get;
			private set;
		}
		#endregion		
		#region Constructor
		public Ball(GameInstance _gameInstance, VectorLevel.Entities.Marker _marker, bool _bIsInvulnerable)
			: base (_gameInstance, _marker)
		{
			this.mBallTex = this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Ball");
			this.mOverlayBallTex = this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallOverlay");
			this.mBallTrailTex = this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallTrail");
			this.mBallTimerTex = this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallTimer");
            this.mDamageParticleTex = this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallDamagePart");
			this.mDamageEmitter = new Emitter(new LinearBehavior(2000.0f), this.mGameInstance, this.mDamageParticleTex, siDamageParticleCount);
			this.mDamageSFX = this.mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Damage");
			this.mExplodeSFX = this.mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Explode");
			this.mBallOutSFX = this.mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/BallOut");

			this.mvTrailPositions = new Vector2[siTrailHistoryMax];
			this.Light = null;
			
			this.IsSpawned = false;

			this.mbIsInvulnerable = _bIsInvulnerable;
			this.mfExplodeTime = 0.0f;
			this.HasExploded = false;

			// Registered for PhysicsStepUpdate from construction on. That method checks IsSpawned
			// before touching the body, which exists only between Spawn and Unspawn.
			this.mGameInstance.PhysicsStepGameObjects.Add(this);

			// Init link list
			this.mlLinkedObjects = new List<GameObject>();

			// Init "It's my ball" achievement check boolean
			this.mbHasCheckedItsMyBall = false;
		}
		#endregion		
		#region Spawning & Unspawning
		/// <summary>
		/// (Re)Spawn ball at the specified coordinates
		/// </summary>
		/// <param name="_position">Position of ball</param>
		public void Spawn(Vector2 _position)
		{
			// Every spawn restores health 20 and the 10 s life timer, so a respawned ball carries
			// over no damage.
			this.mfHealth = 20;
			this.mfTimer = sfLifeDuration;
			this.mfExplodeTime = 0.0f;
			this.HasExploded = false;
			this.mbWasInFluid = false;
			this.mbIsInFluid = false;
			
			// Offsets the marker by the sprite's half-size rotated by the marker angle, to put the
			// body at the sprite centre. Dividing by PhysicsRatio converts to physics units, and
			// Update multiplies back.
			Vector2 vPivot = new Vector2(this.mBallTex.Width / 2f, this.mBallTex.Height / 2f);
			Vector2 vOffset = Vector2.Transform(vPivot, Matrix.CreateRotationZ(this.Marker.Angle));

			BodyDef bodydef = new BodyDef();
			bodydef.position = (this.Marker.Position + vOffset) / GameInstance.PhysicsRatio;
			bodydef.angle = this.Marker.Angle;
			bodydef.type = BodyType.Dynamic;
			bodydef.angularDamping = 1.0f;
			bodydef.linearDamping = 0.001f;
			bodydef.userData = this;
			this.mBody = this.mGameInstance.Physics.CreateBody(bodydef);

			FixtureDef fixturedef = new FixtureDef();
			CircleShape circleshape = new CircleShape();
			circleshape._radius = 2.5f;
			fixturedef.shape = circleshape;
			fixturedef.density = 0.002f;
			fixturedef.friction = 0.05f;
			fixturedef.restitution = 0.2f;
			this.mBody.CreateFixture(fixturedef);

			this.IsSpawned = true;
			this.mfTrailFade = 0.0f;
			
			// Position still holds its value from before this spawn. Because the history size is
			// reset to 0, those entries are not drawn until Update overwrites them.
			this.ResetTrailHistory();
			
			// Create light for the ball
			this.Light = new Light(Position, 0.0f, 256, 
				this.mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Light"), Color.White);

			this.LastImpulseVehicle = null;
			this.LastButOneImpulseVehicle = null;
			this.mfCumulatedOwnershipTime = 0.0f;
			this.mfImpulseVehicleTimer = 0.0f;
		}
		
		/// <summary>
		/// Reset the ball's trail history.  Sets all history positions to the ball's position.
		/// </summary>
		internal void ResetTrailHistory()
		{
			this.miTrailHistoryIndex = 0;
			this.miTrailHistorySize = 0;
			
			// reset all positions in history
			for (int i = 0; i < siTrailHistoryMax; i++)
			{
				this.mvTrailPositions[i] = this.Position;
			}
		}
		
		/// <summary>
		/// Remove ball from game
		/// </summary>
		public void Unspawn()
		{
			this.IsSpawned = false;
			
			// cut links
			foreach (GameObject o in this.mlLinkedObjects)
			{
				o.NotifyLinkCut();
			}
			this.mlLinkedObjects.Clear();
			
			// destroy physics body
			this.mGameInstance.Physics.DestroyBody(this.mBody);
			// Nulled after IsSpawned is cleared, and every body access in this class is behind an
			// IsSpawned check.
			this.mBody = null;
		}
		#endregion	
		#region GameObject Overrides				
		/// <summary>
		/// Is notified that the ball is in a fluid
		/// </summary>
		public override void NotifyInFluid(FluidBox _fluidBox)
		{
			this.mbIsInFluid = true;
		}
		#endregion		
		#region Public Game Functions
		public override bool ApplyShockwave(GameObject _object)
		{
			// Vehicle - set as LastImpulseVehicle if not already set
			Vehicle v = _object as Vehicle;
			if (v != null)
			{
				// Update achievement chain timer
				if (v != this.LastImpulseVehicle)
				{
					// Only a change of vehicle restarts the ownership count; repeated hits by the
					// same vehicle keep accumulating.
					this.mfCumulatedOwnershipTime = 0.0f;
				}

				this.LastButOneImpulseVehicle = this.LastImpulseVehicle;
				this.LastImpulseVehicle = v;
                // Every hit reopens the 5 s ownership window.
                this.mfImpulseVehicleTimer = sfImpulseVehicleDuration;
			}
			
			// start fading up the trail
			this.mfTrailFade = 0.5f;
			
			// cut links
			foreach (GameObject o in this.mlLinkedObjects)
			{
				o.NotifyLinkCut();
			}
			this.mlLinkedObjects.Clear();

			return true;
		}

		/// <summary>
		/// Always accepts the link and applies the same ownership rules as a shockwave, but does
		/// not restart the trail fade.
		/// </summary>
		public override bool TryStartLink(GameObject _object)
		{
			// Vehicle - set as LastImpulseVehicle if not already set
			Vehicle v = _object as Vehicle;
			if (v != null)
			{
				// Update achievement chain timer
				if (v != this.LastImpulseVehicle)
				{
					this.mfCumulatedOwnershipTime = 0.0f;
				}

				this.LastButOneImpulseVehicle = this.LastImpulseVehicle;
				this.LastImpulseVehicle = v;
                this.mfImpulseVehicleTimer = sfImpulseVehicleDuration;
			}

			this.mlLinkedObjects.Add(_object);

			return true;
		}

		public override void NotifyLinkCut()
		{
			this.mlLinkedObjects.Clear();
		}
		
		/// <summary>
		/// Damage ball, if it's not in the level, it will stay invulnerable
		/// </summary>
		/// <param name="_fDamage">Damage</param>
		/// <param name="_bIsLevel">Is in level</param>
		/// <returns>Damage was taken</returns>
		public override bool Damage(float _fDamage, bool _bIsLevel)
		{			
			// Damage from outside the level has no effect at all, not even particles or sound.
			if (!_bIsLevel)
			{
				// ball is not in level
				return false;
			}

			// Spawn debris particles
			this.mDamageEmitter.SpawnParticles(this.Position, Math.Max(1, (int)(_fDamage * 2)));
			
			this.mDamageSFX.Play();
			
			// The particle count above is at least one, two per damage point: 0.3 gives 1 and 5
			// gives 10. Invulnerable balls still get those effects but lose no health.
			if (!this.mbIsInvulnerable)
			{
				this.mfHealth = Math.Max(0, this.mfHealth - _fDamage);
				if (this.mfHealth == 0)
				{
					this.Explode();
				}
			}
			
			return true;
		}
		
		public void Explode()
		{
			// Acts once per spawn. The half-second fade and the Unspawn follow in Update.
			if (!this.mbIsInvulnerable && !this.HasExploded)
			{
				this.mExplodeSFX.Play();
				this.HasExploded = true;
				this.mfExplodeTime = 0.0f;
				this.mDamageEmitter.SpawnParticles(this.Position, siDamageParticleCount);
			}
		}
		#endregion		
		#region Update & Draw
		public override void  PhysicsStepUpdate(float _fElapsedTime)
		{
			if (this.IsSpawned && this.mbWasInFluid)
			{
				// Reads the previous frame's flag: NotifyInFluid sets mbIsInFluid, and the end of
				// Update moves it into mbWasInFluid. The impulse pushes against gravity at one
				// twentieth of its strength per elapsed second.
				this.mBody.ApplyLinearImpulse(-this.mGameInstance.Physics.Gravity / 20 * _fElapsedTime, this.mBody.Position);
			}
		}

		public override void Update(float _fElapsedTime)
		{
			if (!this.IsSpawned)
			{
				// Abort if dead
				return;
			}

			// Update Position for easy access.
			this.Position = this.mBody.Position * GameInstance.PhysicsRatio;

			// Park down the countdown timer
			if (!mbIsInvulnerable)
			{
				// Clamped so the equality test can fire. Explode ignores repeat calls, so calling
				// it again on later frames changes nothing.
				this.mfTimer = Math.Max(0.0f, this.mfTimer - _fElapsedTime);
				if (this.mfTimer == 0.0f)
				{
					this.Explode();
				}
			}
			
			// Park down ImpulseVehicle Timer, reset vehicles if trigger
			this.mfImpulseVehicleTimer = Math.Max(0, this.mfImpulseVehicleTimer - _fElapsedTime);
			// Zero means no hit for 5 s, so ownership and both vehicles reset. Otherwise ownership
			// time accumulates only until the achievement has been granted for this ball.
			if (mfImpulseVehicleTimer == 0.0f)
			{
				this.mfCumulatedOwnershipTime = 0.0f;
				this.LastButOneImpulseVehicle = null;
				this.LastImpulseVehicle = null;
			}
			// Increment cumulated ownership time while a vehicle owns the ball
			else if (!mbHasCheckedItsMyBall)
			{
				this.mfCumulatedOwnershipTime += _fElapsedTime;
				// Counts only in SmashballMode with more than one player. It needs over 15 s with
				// no change of vehicle and no 5 s gap between hits.
				if (this.mfCumulatedOwnershipTime > sfAchievementOwnershipTime && this.mGameInstance.GameMode is SmashballMode && mGameInstance.Players.Count > 1)
				{
					mbHasCheckedItsMyBall = true;
					mGameInstance.Game.UnlockAchievement(Achievement.ItsMyBall);
				}
			}
			
			this.mDamageEmitter.Update(_fElapsedTime);
			
			if (this.HasExploded)
			{
				this.mfExplodeTime += _fElapsedTime;
				// Matches the fade in DrawLevel, which reaches alpha 0 at 0.5 s.
				if (this.mfExplodeTime > 0.5f)
				{
					Unspawn();
					return;
				}
			}
			else
			{
				if (this.mfHealth == 0)
				{
					this.Explode();
				}
			}

			// Increase lights
			if (Light.Range < 512.0f)
			{
				// Range grows by 8000 per second until it is capped at 512.
				Light.Range += _fElapsedTime * 8000.0f;
				if (Light.Range > 512.0f)
				{
					Light.Range = 512;
				}
			}

			Light.Position = Position;
			Light.Angle = this.mBody.Rotation;
			
			// update trail history
			this.mvTrailPositions[this.miTrailHistoryIndex] = this.Position;
			// The write slot advances and wraps at 20, so once the buffer is full it points at the
			// oldest entry. Size stops at 20.
			this.miTrailHistoryIndex++;
			this.miTrailHistorySize = Math.Min(siTrailHistoryMax, this.miTrailHistorySize + 1);
			if (this.miTrailHistoryIndex >= siTrailHistoryMax)
			{
				this.miTrailHistoryIndex = 0;
			}
			
			// fade in/out the trail
			this.mfTrailFade = Math.Max(0.0f, this.mfTrailFade - _fElapsedTime);
			
			// Falling more than 50 below the map height removes the ball without an explosion.
			if (this.Position.Y > this.mGameInstance.LevelRenderer.MapHeight + 50)
			{
				this.mBallOutSFX.Play();
				this.Unspawn();
			}

			// Must stay at the end of Update, because the next physics step sets mbIsInFluid again
			// through NotifyInFluid.
			mbWasInFluid = mbIsInFluid;
			mbIsInFluid = false;
		}
		
		/// <summary>
		/// Draw ball
		/// </summary>
		public override void DrawLevel()
		{
			if (!this.IsSpawned)
			{
				// Abort if dead
				return;
			}
			
			// Draw Emitter
			this.mDamageEmitter.Draw();
			
			// Calc total alpha (damage fade-out)
			float fAlpha = 1.0f;
			if (this.HasExploded)
			{
				// Alpha drops by 2 per second: 0.5 at 0.25 s and 0 at 0.5 s, when Update unspawns
				// the ball.
				fAlpha = Math.Max(0.0f, 1.0f - (this.mfExplodeTime * 2.0f));
			}
			
			// Calc total color ball is tinted into
			Color totalColor = new Color(1.0f, 1.0f, 1.0f) * fAlpha;
			
			bool bTimerBlink = false;
			// Shows the timer overlay while elapsed life modulo half the remaining time is under
			// an eighth of it, so blinking speeds up as the timer drains. At 4 s left, 6 % 2 = 0 <
			// 0.5, so it blinks.
			if (!this.mbIsInvulnerable && (sfLifeDuration - this.mfTimer) % (mfTimer / 2 ) < this.mfTimer / 8)
			{
				bTimerBlink = true;
			}
			
			// draw trail
			this.DrawTrail();

			// Draw ball
			Color ballColor = Color.Gray;
			// Tinted with the owning player's skin colour, or gray when no vehicle owns the ball.
			if (LastImpulseVehicle != null)
			{
				ballColor = this.LastImpulseVehicle.Player.SkinColor;
			}

			this.mGameInstance.LevelRenderer.DrawSprite(
				this.mBallTex, 
				this.Position,
				ballColor,
				this.mBody.Rotation,
				new Vector2(this.mBallTex.Width / 2f, this.mBallTex.Height / 2f), 1.0f);

			// Overlay ball texture
			this.mGameInstance.LevelRenderer.DrawSprite(
				this.mOverlayBallTex,
				this.Position,
				totalColor,
				this.mBody.Rotation,
				new Vector2(this.mBallTex.Width / 2f, this.mBallTex.Height / 2f), 1.0f);
			
			if (bTimerBlink)
			{
				this.mGameInstance.LevelRenderer.DrawSprite(
					this.mBallTimerTex,
					this.Position,
					totalColor,
					this.mBody.Rotation,
					new Vector2(this.mBallTex.Width / 2f, this.mBallTex.Height / 2f), 1.0f);
			}
		}
		/// <summary>
		/// Draw the balls trail.
		/// </summary>
		private void DrawTrail()
		{
			// A shockwave sets the fade to 0.5 and it drops by 1 per second, so the trail shows
			// for at most half a second, and only while a vehicle owns the ball.
			if (this.mfTrailFade > 0 && this.LastImpulseVehicle != null)
			{
				Vector2 vPos = Vector2.Zero;
				bool bIsFirst = true;
				
				// begin trail drawing
				this.mGameInstance.LevelRenderer.BatchStartSprite(this.mBallTrailTex);
					
				for (int i = 0; i < siTrailHistoryMax; i++)
				{
					// is this one of the latest positions?
					if (i < this.miTrailHistorySize)
					{
						// calc index
						int index = i - this.miTrailHistoryIndex;
						// The index is the entry's age rank: the write slot holds the oldest entry
						// (0) and the slot before it the newest (19). Older entries are drawn more
						// transparent and smaller, down to half scale.
						if (i < this.miTrailHistoryIndex)
							index += siTrailHistoryMax;
						
						// darkness
						float fDarkness = 1.0f - (float)index / siTrailHistoryMax;
						
						// color
						Color color = Color.Lerp(
							this.LastImpulseVehicle.Player.SkinColor, 
							Color.Transparent, 
							fDarkness) * (Math.Max(0.0f, 64 * this.mfTrailFade - fDarkness * 32) / 255);

						// batch draw sprites in trail
						this.mGameInstance.LevelRenderer.
							BatchDrawSprite(
								this.mvTrailPositions[i],
								color,
								0.0f,
								new Vector2(this.mBallTrailTex.Width / 2f, this.mBallTrailTex.Height / 2f), 0.5f + 0.5f * index / siTrailHistoryMax);

							// if connected history points, draw smooth lines more the points on the connection path
							if (!bIsFirst && index != 0)
							{
								// Skipped at age 0, because the previous slot in array order holds
								// the newest entry. Joining them would draw a line across the
								// whole trail.
								float fDistance = (vPos - this.mvTrailPositions[i]).Length();
								
								// only draw additional points if longer than a ball
								if (fDistance > 4.0f)
								{
									// draw a sprite every 4 pixels
									for (int count = 0; count < fDistance / 4.0f; count++)
									{
										// Draws one extra sprite every 4 units: a 10-unit gap gets
										// sprites at 0, 0.4 and 0.8 of the way.
										Vector2 vDrawPos = Vector2.Lerp(vPos, this.mvTrailPositions[i], (count / fDistance  * 4.0f));
										
										// batch draw
										this.mGameInstance.LevelRenderer.
											BatchDrawSprite(
												vDrawPos,
												color,
												0.0f,
												new Vector2(this.mBallTrailTex.Width / 2f, this.mBallTrailTex.Height / 2f), 1.0f);
									}
								}
							}
							vPos = this.mvTrailPositions[i];
							bIsFirst = false;
					}
				}
				
				// end trail drawing
				this.mGameInstance.LevelRenderer.BatchEndSprite();
			}
		}
		#endregion
	}
}
