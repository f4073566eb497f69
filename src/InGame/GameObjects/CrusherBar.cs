/*
 * Models two sensor bars placed symmetrically on either side of the marker's centre along one
 * axis. Both slide in the same direction at 100 pixels per second, and any vehicle touching either
 * bar is exploded as crunched. The constructor loads the axis-specific textures and creates one
 * static body with a sensor fixture per bar. SetScroll re-centres the pair, and Update moves the
 * bodies, copies their positions into the pixel fields used by DrawLevel and Position, and scans
 * contacts. Pixel values are divided by GameInstance.PhysicsRatio to get physics units.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VectorLevel.Entities;
using Box2D.XNA;
using static NuclearWinter.Resolution;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
	public class CrusherBar : GameObject
	{
		/// <summary>
		/// True puts the bars above and below the centre and moves them along Y; false puts them
		/// left and right and moves them along X.
		/// </summary>
		public bool IsVertical;
		/// <summary>
		/// Sign of the motion: true moves toward negative Y (or X), false toward positive.
		/// </summary>
		public bool IsUp;

		public CrusherBar(GameInstance _gameInstance, Marker _marker, bool _bIsVertical, bool _bIsUp)
			: base(_gameInstance, _marker)
		{
			IsVertical = _bIsVertical;
			IsUp = _bIsUp;

			Vector2 vCenter = Marker.Position + Marker.Size / 2f;

			if (_bIsVertical)
			{
				mFrontCrusherBarTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/CrusherBarBottom");
				mBackCrusherBarTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/CrusherBarTop");

				// Each bar sits 1.25 times half the internal screen height from the centre, pulled
				// in by a quarter of the texture height. For example, a height of 720 and a
				// 200-pixel texture give 360 × 1.25 − 50 = 400, so the bar centres are 800 pixels
				// apart, with the front bar below.
				mvFrontPosition = vCenter + new Vector2(0, InternalMode.Height / 2f * 1.25f - mFrontCrusherBarTex.Height / 4f);
				mvBackPosition = vCenter - new Vector2(0, InternalMode.Height / 2f * 1.25f - mFrontCrusherBarTex.Height / 4f);
			}
			else
			{
				mFrontCrusherBarTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/CrusherBarRight");
				mBackCrusherBarTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/CrusherBarLeft");

				mvFrontPosition = vCenter + new Vector2(InternalMode.Width / 2f * 1.25f - mFrontCrusherBarTex.Width / 4f, 0);
				mvBackPosition = vCenter - new Vector2(InternalMode.Width / 2f * 1.25f - mFrontCrusherBarTex.Width / 4f, 0);
			}

			BodyDef frontBodyDef = new BodyDef();
			frontBodyDef.type = BodyType.Static;
			frontBodyDef.position = mvFrontPosition / GameInstance.PhysicsRatio;

			mFrontBody = mGameInstance.Physics.CreateBody(frontBodyDef);

			BodyDef backBodyDef = new BodyDef();
			backBodyDef.type = BodyType.Static;
			backBodyDef.position = mvBackPosition / GameInstance.PhysicsRatio;

			mBackBody = mGameInstance.Physics.CreateBody(backBodyDef);

			FixtureDef fixtureDef = new FixtureDef();
			PolygonShape boxShape = new PolygonShape();

			// SetAsBox takes half-extents, so the box covers the texture's full width but only
			// half its height along the moving axis, and the reverse for horizontal bars; the
			// front texture's size is used for both bars.
			if (IsVertical)
				boxShape.SetAsBox(mFrontCrusherBarTex.Width / 2f / GameInstance.PhysicsRatio, mFrontCrusherBarTex.Height / 4f / GameInstance.PhysicsRatio, new Vector2(0, 0), 0);
			else
				boxShape.SetAsBox(mFrontCrusherBarTex.Width / 4f / GameInstance.PhysicsRatio, mFrontCrusherBarTex.Height / 2f / GameInstance.PhysicsRatio, new Vector2(0, 0), 0);
			
			fixtureDef.shape = boxShape;
			// A sensor reports contacts without pushing anything, so vehicles are detected, not
			// blocked.
			fixtureDef.isSensor = true;

			mFrontSensorFixture = mFrontBody.CreateFixture(fixtureDef);
			mBackSensorFixture = mBackBody.CreateFixture(fixtureDef);
		}

		/// <summary>
		/// Replaces the centre coordinate along the moving axis with _fOffset while the other
		/// coordinate still comes from the marker, then rebuilds both bar positions as the
		/// constructor does and teleports the bodies there.
		/// </summary>
		public void SetScroll(float _fOffset)
		{
			Vector2 vCenter = Marker.Position + Marker.Size / 2f;

			if (IsVertical)
			{
				vCenter.Y = _fOffset;

				mvFrontPosition = vCenter + new Vector2(0, InternalMode.Height / 2f * 1.25f - mFrontCrusherBarTex.Height / 4f);
				mvBackPosition = vCenter - new Vector2(0, InternalMode.Height / 2f * 1.25f - mFrontCrusherBarTex.Height / 4f);
			}
			else
			{
				vCenter.X = _fOffset;
				mvFrontPosition = vCenter + new Vector2(InternalMode.Width / 2f * 1.25f - mFrontCrusherBarTex.Width / 4f, 0);
				mvBackPosition = vCenter - new Vector2(InternalMode.Width / 2f * 1.25f - mFrontCrusherBarTex.Width / 4f, 0);
			}

			mFrontBody.Position = mvFrontPosition / GameInstance.PhysicsRatio;
			mBackBody.Position = mvBackPosition / GameInstance.PhysicsRatio;
		}

		public override void Update(float _fElapsedTime)
		{
			if (IsVertical)
			{
				// Both bars take the same step of 100 pixels per second, converted to physics
				// units, so their spacing never changes.
				mFrontBody.Position = new Vector2(mFrontBody.Position.X, mFrontBody.Position.Y + (IsUp ? -1 : 1) * 100 / GameInstance.PhysicsRatio * _fElapsedTime);
				mBackBody.Position = new Vector2(mBackBody.Position.X, mBackBody.Position.Y + (IsUp ? -1 : 1) * 100 / GameInstance.PhysicsRatio * _fElapsedTime);
			}
			else
			{
				mFrontBody.Position = new Vector2(mFrontBody.Position.X + (IsUp ? -1 : 1) * 100 / GameInstance.PhysicsRatio * _fElapsedTime, mFrontBody.Position.Y);
				mBackBody.Position = new Vector2(mBackBody.Position.X + (IsUp ? -1 : 1) * 100 / GameInstance.PhysicsRatio * _fElapsedTime, mBackBody.Position.Y);
			}

			mvFrontPosition = mFrontBody.Position * GameInstance.PhysicsRatio;
			mvBackPosition = mBackBody.Position * GameInstance.PhysicsRatio;

			if (mFrontBody.GetContactList() != null)
			{
				ContactEdge contact = mFrontBody.GetContactList();

				while (contact != null)
				{
					// Only contacts that are touching count; the fixture test finds which side of
					// the contact is this bar.
					if (contact.Contact.IsTouching() && (contact.Contact.GetFixtureA() == mFrontSensorFixture || contact.Contact.GetFixtureB() == mFrontSensorFixture))
					{
						Fixture otherSensor = contact.Contact.GetFixtureA() == mFrontSensorFixture ? contact.Contact.GetFixtureB() : contact.Contact.GetFixtureA();

						// Only bodies whose user data is a Vehicle are crushed; others, such as a
						// Rock, which stores itself there, are skipped.
						Vehicle vehicle = otherSensor.GetBody().GetUserData() as Vehicle;
						if (vehicle != null)
						{
							vehicle.Explode(ExplodeReason.Crunched);
							// Stops at the first vehicle found, so each bar crushes at most one
							// vehicle per frame.
							break;
						}
					}

					contact = contact.Next;
				}
			}

			if (mBackBody.GetContactList() != null)
			{
				ContactEdge contact = mBackBody.GetContactList();

				while (contact != null)
				{
					if (contact.Contact.IsTouching() && (contact.Contact.GetFixtureA() == mBackSensorFixture || contact.Contact.GetFixtureB() == mBackSensorFixture))
					{
						Fixture otherSensor = contact.Contact.GetFixtureA() == mBackSensorFixture ? contact.Contact.GetFixtureB() : contact.Contact.GetFixtureA();

						Vehicle vehicle = otherSensor.GetBody().GetUserData() as Vehicle;
						if (vehicle != null)
						{
							vehicle.Explode(ExplodeReason.Crunched);
							break;
						}
					}

					contact = contact.Next;
				}
			}
		}

		public override void DrawLevel()
		{
			mGameInstance.LevelRenderer.DrawSprite(mFrontCrusherBarTex, mvFrontPosition, Color.White, 0,
									  new Vector2(mFrontCrusherBarTex.Width / 2f, mFrontCrusherBarTex.Height / 2f), 1);
			mGameInstance.LevelRenderer.DrawSprite(mBackCrusherBarTex, mvBackPosition, Color.White, 0,
						  new Vector2(mBackCrusherBarTex.Width / 2f, mBackCrusherBarTex.Height / 2f), 1);
		}

		public Vector2 Position
		{
			get { return (mvFrontPosition + mvBackPosition) / 2f; }
		}

		#region Private Fields

		Texture2D mFrontCrusherBarTex;
		Texture2D mBackCrusherBarTex;

		Body mFrontBody;
		Fixture mFrontSensorFixture;
		Vector2 mvFrontPosition;

		Body mBackBody;
		Fixture mBackSensorFixture;
		Vector2 mvBackPosition;

		#endregion
	}
}
