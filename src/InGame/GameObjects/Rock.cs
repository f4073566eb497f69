/*
 * Creates a dynamic circular body from its marker. Box2D then moves it entirely, and the class
 * only draws the texture at the body's position and rotation converted back to pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    class Rock : GameObject
    {
        public Rock(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            mRockTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Rock");


            Vector2 vCenter = new Vector2(mRockTex.Width / 2f, mRockTex.Height / 2f);
            Vector2 vPosition = Vector2.Transform(vCenter, Matrix.CreateRotationZ(Marker.Angle));

            BodyDef bodyDef = new BodyDef();
            bodyDef.position = (Marker.Position + vPosition) / GameInstance.PhysicsRatio;
            bodyDef.angle = Marker.Angle;
            bodyDef.type = BodyType.Dynamic;
            // Contact code reads this back; CrusherBar's Vehicle cast yields null for a rock, so
            // rocks are not crushed.
            bodyDef.userData = this;
            bodyDef.angularDamping = 15;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            // The radius is half the texture width less 6 pixels, slightly inside the drawn
            // sprite; a 70-pixel texture gives (70 − 6) / 2 = 32 pixels before conversion to
            // physics units.
            circleShape._radius = ((mRockTex.Width - 6) / 2f) / GameInstance.PhysicsRatio;

            fixtureDef.shape = circleShape;
            fixtureDef.density = 0.003f;
            fixtureDef.friction = 1;
            // Zero restitution means no bounce on impact.
            fixtureDef.restitution = 0;

            mBody.CreateFixture(fixtureDef);
        }

        public override void Update(float _fElapsedTime)
        {
        }

        public override void DrawLevel()
        {
            mGameInstance.LevelRenderer.DrawSprite(mRockTex, Position, Color.White, mBody.Rotation, new Vector2(mRockTex.Width / 2f, mRockTex.Height / 2f), 1);
        }

        public Vector2 Position
        {
            get { return mBody.Position * GameInstance.PhysicsRatio; }
        }

        #region Private Fields

        Texture2D mRockTex;

        Body mBody;

        #endregion
    }
}
