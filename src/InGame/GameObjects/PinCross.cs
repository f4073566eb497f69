/*
 * A cross-shaped spinner pinned to the level. A dynamic Box2D body carries two crossed box
 * fixtures. A revolute joint binds it to the instance's static body at its centre, so the physics
 * world can only rotate it. Update does nothing, and drawing reads the body's current rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VectorLevel.Entities;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
	class PinCross : GameObject
	{
		private Texture2D mPinCrossTex;
		private Vector2 mvPosition; // In pixel
		private Body mBody;
		private Joint mJoint;

		public PinCross(GameInstance _gameInstance, Marker _marker)
			: base(_gameInstance, _marker)
		{
			mPinCrossTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/PinCross");

			// The marker position is the texture's corner; rotating half the texture size by the
			// marker angle gives the centre.
			Vector2 tOffset = new Vector2(mPinCrossTex.Width / 2f, mPinCrossTex.Height / 2f);
			Vector2 tWorldOffset = Vector2.Transform(tOffset, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + tWorldOffset;

			BodyDef bodyDef = new BodyDef();
			// Pixel positions are divided by PhysicsRatio to get physics units.
			bodyDef.position = mvPosition / GameInstance.PhysicsRatio;
			bodyDef.angle = Marker.Angle;
			bodyDef.type = BodyType.Dynamic;
			mBody = mGameInstance.Physics.CreateBody(bodyDef);
			// Horizontal bar
			FixtureDef fixtureDef = new FixtureDef();
			PolygonShape shape = new PolygonShape();
			// SetAsBox takes half-extents, so the bar is 15 by 2.5 physics units; the vertical bar
			// mirrors it.
			shape.SetAsBox(7.5f, 1.25f);
			fixtureDef.shape = shape;
			// The very low density gives the cross little mass.
			fixtureDef.density = 0.01f;
			fixtureDef.friction = 1f;
			fixtureDef.restitution = 0f;
			mBody.CreateFixture(fixtureDef);
			// Vertical bar
			FixtureDef fixtureDef2 = new FixtureDef();
			PolygonShape shape2 = new PolygonShape();
			shape2.SetAsBox(1.25f, 7.5f);
			fixtureDef2.shape = shape2;
			fixtureDef2.density = 0.01f;
			fixtureDef2.friction = 1f;
			fixtureDef2.restitution = 0f;
			mBody.CreateFixture(fixtureDef2);

			// Join
			RevoluteJointDef jointDef = new RevoluteJointDef();
			// The anchor is the cross's centre in world physics units, so the body pivots about
			// its middle.
			jointDef.Initialize(mGameInstance.StaticBody, mBody, mvPosition / GameInstance.PhysicsRatio);
			mJoint = mGameInstance.Physics.CreateJoint(jointDef);
		}

		public override void Update(float _fElapsedTime)
		{
		}

		public override void DrawAbove()
		{
			// The joint keeps the centre fixed, so only the rotation is read from the body, and
			// the stored pixel position is reused.
			mGameInstance.LevelRenderer.DrawSprite(mPinCrossTex, mvPosition, Color.White, mBody.Rotation, new Vector2(mPinCrossTex.Width / 2f, mPinCrossTex.Height / 2f), 1f);
		}
	}
}
