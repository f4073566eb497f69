/*
 * Creates a loose dynamic disc that only the physics engine moves. The constructor places the body
 * at the marker corner plus the rotated half sprite size and stores itself as the body's user
 * data, so contact code can reach it. Update does nothing, and DrawLevel reads position and
 * rotation back from the body each frame.
 */
using System.Linq;
using VectorLevel.Entities;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.GameObjects
{
    class Pebble : GameObject
    {
        Texture2D mPebbleTex;
        Body mBody;

        public Pebble(GameInstance _gameInstance, Marker _marker) :
            base(_gameInstance, _marker)
        {
            mPebbleTex = _gameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Pebble");

            Vector2 vOffset = new Vector2(mPebbleTex.Width / 2.0f, mPebbleTex.Height / 2.0f);
            Vector2 vRotatedOffset = Vector2.Transform(vOffset, Matrix.CreateRotationZ(Marker.Angle));

            //create dynamic body from marker
            BodyDef bodyDef = new BodyDef();
            bodyDef.position = (Marker.Position + vRotatedOffset) / GameInstance.PhysicsRatio;
            bodyDef.angle = Marker.Angle;
            bodyDef.type = BodyType.Dynamic;
            bodyDef.userData = this;
            bodyDef.angularDamping = 0.8f;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            // The radius is half the texture width less 3 pixels, in physics units, so the sprite
            // edge overhangs the collision circle slightly.
            float fRadius = (mPebbleTex.Width-6.0f) / 2.0f / GameInstance.PhysicsRatio;
            circleShape._radius = fRadius;
            fixtureDef.shape = circleShape;
            fixtureDef.density = 0.02f;
            fixtureDef.friction = 0.5f;
            fixtureDef.restitution = 0.3f;

            mBody.CreateFixture(fixtureDef);
        }

        public override void Update(float _fElapsedTime)
        {

        }

        public override void DrawLevel()
        {
            mGameInstance.LevelRenderer.DrawSprite(mPebbleTex, Position,
                Color.White, mBody.Rotation, new Vector2(mPebbleTex.Width / 2.0f, mPebbleTex.Height / 2.0f),1.0f);
        }

        public Vector2 Position
        {
            // The body position is in physics units. Multiplying by PhysicsRatio converts it back
            // to the pixel space used for drawing.
            get { return mBody.Position * GameInstance.PhysicsRatio; }
        }
    }
}
