/*
 * Platform placed from a level marker that drops once a vehicle touches it. Its body starts static
 * and inactive. A touching, non-sensor contact with a Vehicle starts a fall countdown during which
 * the sprite blinks. After the countdown the body turns dynamic and a constant force pushes it
 * along negative Y. Its physics body is switched on when it comes on screen and off after two
 * seconds off screen. Markers whose type starts with "Light" use other textures, a lower density
 * and fixed rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
	class FallingPlatform : GameObject
	{
		/// <summary>
		/// Seconds off screen before the body is deactivated.
		/// </summary>
		private const float sfDeactiveDelay = 2.0f;
		/// <summary>
		/// Seconds of blinking between being triggered and turning dynamic.
		/// </summary>
		private const float sfFallDelay = 1.5f;

		/// <summary>
		/// SetAsBox takes half extents in physics units, so this box is 17.5 by 3.25.
		/// </summary>
		public static PolygonShape PlatformShape;

		static FallingPlatform()
		{
			PlatformShape = new PolygonShape();
			PlatformShape.SetAsBox(8.75f, 1.625f);
		}

		public Body mBody;
		private Texture2D mFallingPlatformOnTex;
		private Texture2D mFallingPlatformOffTex;
		private Vector2 mvPosition;
		private float mfAngle;
		private float mfDeactivateTimer;
		private bool mbShouldFall;
		private float mfFallTimer;

		public FallingPlatform(GameInstance _gameInstance, VectorLevel.Entities.Marker _marker, bool _bIsOn)
			: base(_gameInstance, _marker)
		{
			bool bIsLight = _marker.MarkerType.StartsWith("Light");
			mFallingPlatformOnTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/" + (bIsLight ? "Light" : "Falling") + "PlatformOn");
			mFallingPlatformOffTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/" + (bIsLight ? "Light" : "Falling") + "PlatformOff");

			// A platform created "off" starts with its timer already at the delay, so it turns
			// dynamic on its first update with no blinking.
			mbShouldFall = !_bIsOn;
			if (mbShouldFall)
				mfFallTimer = sfFallDelay;

			// The marker position is offset by the rotated half-size of the texture to get the
			// center, which is used for both the body and the drawn sprite.
			Vector2 vecHalfSize = new Vector2(mFallingPlatformOnTex.Width / 2f, mFallingPlatformOnTex.Height / 2f);
			Vector2 vecHalfSizeRotated = Vector2.Transform(vecHalfSize, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + vecHalfSizeRotated;
			mfAngle = Marker.Angle;

			BodyDef bdef = new BodyDef();
			bdef.position = mvPosition / GameInstance.PhysicsRatio;
			bdef.angle = mfAngle;
			bdef.type = BodyType.Static;
			bdef.fixedRotation = bIsLight;
			bdef.angularDamping = 1f;
			// Stays inactive until Update sees it on screen.
			bdef.active = false;
			mBody = mGameInstance.Physics.CreateBody(bdef);

			FixtureDef fdef = new FixtureDef();
			fdef.shape = FallingPlatform.PlatformShape;
			fdef.density = (bIsLight ? 0.05f : 0.3f); fdef.friction = (bIsLight ? 1.0f : 1.0f); fdef.restitution = (bIsLight ? 0.0f : 0.0f);
			mBody.CreateFixture(fdef);
		}

		public override void Update(float _fElapsedTime)
		{
			if (!mbShouldFall)
			{
				for (ContactEdge ce = mBody.GetContactList(); ce != null; ce = ce.Next)
				{
					if (!ce.Contact.IsTouching())
						continue;

					Body oBody;
					GameObject oObject;
					bool bIsSensor;
					// Takes fixture A's side when its body's user data is set and is not this
					// platform; otherwise fixture B is treated as the other object.
					if ((ce.Contact.GetFixtureA().GetBody().GetUserData() != this) && (ce.Contact.GetFixtureA().GetBody().GetUserData() != null))
					{
						oBody = ce.Contact.GetFixtureA().GetBody();
						oObject = oBody.GetUserData() as GameObject;
						bIsSensor = ce.Contact.GetFixtureA().IsSensor();
					}
					else
					{
						oBody = ce.Contact.GetFixtureB().GetBody();
						oObject = oBody.GetUserData() as GameObject;
						bIsSensor = ce.Contact.GetFixtureB().IsSensor();
					}

					if (bIsSensor)
						continue;

					Vehicle vehicle = (oObject as Vehicle);
					if (vehicle != null)
						FallDown();
				}
			}

			if (mbShouldFall)
			{
				// The timer only counts while the body is still static, and the type switch
				// happens once.
				if (mBody.GetType() != BodyType.Dynamic)
				{
					mfFallTimer += _fElapsedTime;
					if (mfFallTimer >= sfFallDelay)
						mBody.SetType(BodyType.Dynamic);
				}

				// Applied every frame while falling, on top of gravity.
				mBody.ApplyForce(new Vector2(0f, -600f), mBody.GetWorldCenter());

				// Keeps the pixel-space position and angle in step with the body for drawing and
				// the on-screen test.
				mvPosition = mBody.Position * GameInstance.PhysicsRatio;
				mfAngle = mBody.Rotation;
			}

			if (!mBody.IsActive())
			{
				if (mGameInstance.IsOnScreen(mvPosition, mFallingPlatformOffTex.Width / 2f))
				{
					mBody.SetActive(true);
					mfDeactivateTimer = 0f;
				}
			}
			else
			{
				if (!mGameInstance.IsOnScreen(mvPosition, mFallingPlatformOffTex.Width / 2f))
				{
					mfDeactivateTimer += _fElapsedTime;
					if (mfDeactivateTimer >= sfDeactiveDelay)
						mBody.SetActive(false);
				}
				else
				{
					mfDeactivateTimer = 0f;
				}
			}
		}

		public override bool ApplyShockwave(GameObject _object)
		{
			return false;
		}

		public void FallDown()
		{
			mbShouldFall = true;
		}

		public override void DrawLevel()
		{
			Texture2D texToDraw = mFallingPlatformOnTex;

			if (mbShouldFall)
			{
				// Blinks with a 0.2 s period: for example, a timer of 0.35 gives 0.15, which is
				// not below 0.1, so the On texture is shown.
				if (mfFallTimer < sfFallDelay)
					texToDraw = ((mfFallTimer % 0.2f < 0.1f) ? mFallingPlatformOffTex : mFallingPlatformOnTex);
				else
					texToDraw = mFallingPlatformOffTex;
			}

			mGameInstance.LevelRenderer.DrawSprite(texToDraw, mvPosition, Color.White, mfAngle, new Vector2(mFallingPlatformOnTex.Width / 2f, mFallingPlatformOnTex.Height / 2f), 1f);
		}
	}
}
