/*
 * A mine hovers at its marker and waits for a non-sensor body to touch it. On contact it damages
 * that body and pushes it away, then fades out, removes its physics body and respawns at the same
 * spot after a delay. The constructor fixes the spawn point and registers the mine for physics
 * steps. While unspawned, Update counts toward respawn. Once spawned, Update scans contacts for a
 * hit, counts the fade and unspawns. DrawLevel renders the fade as a growing, vanishing sprite.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using vl = VectorLevel;
using Microsoft.Xna.Framework.Audio;

namespace stenciL.InGame.GameObjects
{
	public class FloatingMine : GameObject
	{
		private static float sfRespawnDuration = 5.0f; 
		private const float sfExplodeImpulse = 5.0f;
		
		private Texture2D mFloatingMineTex;
		private Vector2 mvSpawnPosition;
		private Body mBody;
		private bool mbSpawned;
		private float mfRespawnTime;
		private bool mbCollected;
		private float mfFadeOutTime;
		private SoundEffect mDamagePickup;

		public FloatingMine(GameInstance _gameInstance, vl.Entities.Marker _marker)
			: base (_gameInstance, _marker)
		{
			this.mFloatingMineTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/FloatingMine");
			this.mDamagePickup = _gameInstance.Content.Load<SoundEffect>("Sounds/InGame/DamagePickup");
			// The texture's centre pivot is rotated by the marker angle and added to the marker
			// position, so the body sits at the sprite's centre; for a 32x32 texture at angle 0
			// the offset is (16,16).
			Vector2 vPivot = new Vector2(this.mFloatingMineTex.Width / 2f, this.mFloatingMineTex.Height / 2f);
			Vector2 vOffset = Vector2.Transform(vPivot, Matrix.CreateRotationZ(_marker.Angle));

			this.mvSpawnPosition = _marker.Position + vOffset;

			// Starting unspawned with a zero timer means the first spawn happens only after a full
			// respawn duration has passed in Update.
			this.mbSpawned = false;
			this.mfRespawnTime = 0.0f;
			this.mGameInstance.PhysicsStepGameObjects.Add(this);
		}
		
		public void Spawn(Vector2 _vPosition)
		{
			BodyDef bodydef = new BodyDef();
			bodydef.position = this.mvSpawnPosition / GameInstance.PhysicsRatio;
			bodydef.type = BodyType.Dynamic;
			bodydef.userData = this;
			this.mBody = this.mGameInstance.Physics.CreateBody(bodydef);

			FixtureDef fixturedef = new FixtureDef();
			CircleShape circleshape = new CircleShape();
			circleshape._radius = 1F;
			fixturedef.shape = circleshape;
			fixturedef.density = 0.1f;
			this.mBody.CreateFixture(fixturedef);

			this.mbCollected = false;
			this.mbSpawned = true;
			this.mfRespawnTime = 0.0f;
			this.mfFadeOutTime = 0.0f;
		}

		public void Collect()
		{
			this.mbCollected = true;
			this.mDamagePickup.Play();
		}
		
		public void Unspawn()
		{
			this.mGameInstance.Physics.DestroyBody(this.mBody);
			this.mBody = null;
			this.mbSpawned = false;
 		}
		
		public override void PhysicsStepUpdate(float _fElapsedTime)
		{
			if (!this.mbSpawned)
			{
				return;
			}

			// A force of minus gravity times mass cancels gravity each physics step, so the mine
			// floats but can still be moved by impulses.
			this.mBody.ApplyForce(-this.mGameInstance.Physics.Gravity * this.mBody.GetMass(), this.mBody.GetWorldCenter());
		}
		
		public override void Update(float _fElapsedTime)
		{
			if (!this.mbSpawned)
			{
				this.mfRespawnTime += _fElapsedTime;
				if (this.mfRespawnTime >= sfRespawnDuration)
				{
					// After spawning, the same frame continues into the contact check.
					this.Spawn(this.mvSpawnPosition);
				}
				else
				{
					return;
				}
			}

			if (!this.mbCollected)
			{
				// The loop stops at the first hit, so only one body is struck per life.
				for (ContactEdge contactedge = this.mBody.GetContactList(); contactedge != null && !this.mbCollected; contactedge = contactedge.Next)
				{
					if (contactedge.Contact.IsTouching())
					{
						Body otherBody;
						GameObject otherObj;
						bool isSensor;
						// Takes whichever fixture does not belong to this mine; if A's body is the
						// mine or has no user data, B is used.
						if (contactedge.Contact.GetFixtureA().GetBody().GetUserData() != this && contactedge.Contact.GetFixtureA().GetBody().GetUserData() != null)
						{
							otherBody = contactedge.Contact.GetFixtureA().GetBody();
							otherObj = otherBody.GetUserData() as GameObject;
							isSensor = contactedge.Contact.GetFixtureA().IsSensor();
						}
						else
						{
							otherBody = contactedge.Contact.GetFixtureB().GetBody();
							otherObj = otherBody.GetUserData() as GameObject;
							isSensor = contactedge.Contact.GetFixtureB().IsSensor();
						}

						if (!isSensor)
						{
							this.Collect();
							if (otherObj != null && this != otherObj)
							{
								// Atan2 with cos and sin turns the offset into a direction of
								// length sfExplodeImpulse; an offset of (3,4) gives angle
								// atan2(4,3), hence impulse (3,4).
								Vector2 vForce = otherBody.Position - this.mBody.Position;
								float fAngle = (float)(Math.Atan2(vForce.Y, vForce.X));
								Vector2 vImpulse = new Vector2(sfExplodeImpulse * (float)(Math.Cos(fAngle)), sfExplodeImpulse * (float)(Math.Sin(fAngle)));
								otherObj.Damage(40.0f, false);
								otherBody.ApplyLinearImpulse(vImpulse, otherBody.GetWorldCenter());
							}
						}
					}
				}
			}

			if (this.mbCollected)
			{
				this.mfFadeOutTime += _fElapsedTime;
				// Matches DrawLevel, where alpha 1-5t reaches zero and scale 1+10t reaches 3 at
				// 0.2 seconds.
				if (this.mfFadeOutTime > 0.2f)
				{
					this.Unspawn();
				}
			}
		}
		
		public override void DrawLevel()
		{
			if (!this.mbSpawned)
			{
				return;
			}

			Color color = Color.White;
			float fScale = 1.0f;
			if (mbCollected)
			{
				color = new Color(1.0f, 1.0f, 1.0f) * Math.Max(0.0f, 1.0f - (this.mfFadeOutTime * 5.0f));
				fScale = 1.0f + (this.mfFadeOutTime * 10.0f);
			}

			this.mGameInstance.LevelRenderer.DrawSprite(					mFloatingMineTex, Position, color, this.Marker.Angle,
					new Vector2(this.mFloatingMineTex.Width / 2f, this.mFloatingMineTex.Height / 2f), fScale);
		}

		public Vector2 Position
		{
			get
			{
				// Reads the body, so it is only valid while spawned; DrawLevel checks mbSpawned
				// first.
				return this.mBody.Position * GameInstance.PhysicsRatio;
			}
		}
	}
}
