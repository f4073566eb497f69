/*
 * Hangs a rock sprite from a pivot at its top centre, using a Box2D revolute joint to the static
 * body, and draws it at the angle the physics gives. The dynamic body starts inactive. Update
 * turns it on when the rock comes near the screen and off once it has stayed away for two seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects {
    internal class RopeRock : GameObject {

        /// <summary>
        /// Seconds the rock must stay off screen before its body is deactivated.
        /// </summary>
        private const float sfDeactiveDelay = 2f;

        /// <summary>
        /// Margin passed to IsOnScreen, so the body wakes before the rock becomes visible.
        /// </summary>
        private const float sfExtendedRadius = 200f;

        private Vector2 mvPosition;

        private float mfAngle;

        // Rendering info
        private Texture2D mRopeRockTex;

        // Physics info
        private Box2D.XNA.Body mRockBody;
        private Box2D.XNA.Joint mJoint;

        private float mfDeactivateTimer;

        public RopeRock(GameInstance _gameInstance, Marker _marker)
            : base (_gameInstance, _marker)
        {
            // Graphical part
            mRopeRockTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/RopeRock");
            
            Vector2 vHalfSize = new Vector2(mRopeRockTex.Width / 2f, mRopeRockTex.Height / 2f);
            // The marker gives a corner; adding the half size rotated by the marker angle moves
            // mvPosition to the sprite centre.
            Vector2 vRotatedHalfSize = Vector2.Transform(vHalfSize, Matrix.CreateRotationZ(Marker.Angle));
            
            mvPosition = Marker.Position + vRotatedHalfSize;

            // Physics part
            #region Body creation
            BodyDef bodyDef = new BodyDef();
            // The body centre sits 50 units above the sprite's bottom edge, converted to physics
            // units by PhysicsRatio.
            bodyDef.position = new Vector2(mvPosition.X, mvPosition.Y + mRopeRockTex.Height / 2f - 30f - 20f) / GameInstance.PhysicsRatio;
            // The body carries an extra quarter-pi rotation, which Update subtracts again to get
            // the drawing angle.
            bodyDef.angle = Marker.Angle + (float)Math.PI / 4f;
            bodyDef.type = BodyType.Dynamic;
            bodyDef.userData = this;
            bodyDef.active = false;

            mRockBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef rockFixtureDef = new FixtureDef();
            CircleShape circle = new CircleShape();
            circle._radius = 1.4f;
            rockFixtureDef.shape = circle;
            rockFixtureDef.density = 0.010f;
            rockFixtureDef.friction = 0.1f;
            rockFixtureDef.restitution = 0.0f;

            mRockBody.CreateFixture(rockFixtureDef);

            RevoluteJointDef rockPivotJointDef = new RevoluteJointDef();
            // The pivot at the sprite's top centre matches the draw origin in DrawLevel, so the
            // sprite swings about the joint.
            rockPivotJointDef.Initialize(mGameInstance.StaticBody, mRockBody, new Vector2(mvPosition.X, mvPosition.Y - mRopeRockTex.Height / 2f) / GameInstance.PhysicsRatio);

            mJoint = mGameInstance.Physics.CreateJoint(rockPivotJointDef);
            #endregion
        }

        public override bool ApplyShockwave(GameObject _object) {
            // Returns false for every object.
            return false;
        }

        public override void Update(float _fElapsedTime) {
            // Activation is immediate once the rock is near the screen. Deactivation needs
            // sfDeactiveDelay seconds off screen in a row, since any frame back on screen resets
            // the timer; at 60 fps that is about 120 frames.
            if (!mRockBody.IsActive()) {
                if (mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius)) {
                    mRockBody.SetActive(true);
                    mfDeactivateTimer = 0f;
                }
            }
            else if (!mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius)) {
                mfDeactivateTimer += _fElapsedTime;
                if (mfDeactivateTimer >= sfDeactiveDelay) {
                    mRockBody.SetActive(false);
                }
            }
            else {
                mfDeactivateTimer = 0f;
            }

            // Read every frame, active or not; an inactive Box2D body is not simulated, so it
            // keeps its last rotation.
            mfAngle = mRockBody.Rotation - (float)Math.PI / 4f;
        }

        public override void DrawLevel() {
            // The origin (half width, 0) rotates the sprite about its top centre, the same point
            // as the joint anchor.
            mGameInstance.LevelRenderer.DrawSprite(mRopeRockTex, new Vector2(mvPosition.X, mvPosition.Y - mRopeRockTex.Height / 2f), Color.White, mfAngle, new Vector2(mRopeRockTex.Width / 2f, 0), 1f);
        }
    }
}
