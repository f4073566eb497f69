/////////////////////////////////////////////////////////////////////
//                Spikes.cs
// -----------------------------
// Implements simple spikes.
/////////////////////////////////////////////////////////////////////

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

using SpriteSheetRuntime;

using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.InGame.GameObjects;
using VectorLevel;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    /// <summary>
    /// Spikes object, killing whatever touches it.
    /// </summary>
    class Spikes : GameObject
    {
        #region Variables

        /// <summary>
        /// Seconds the spikes must stay off screen in a row before their physics body is switched
        /// off.
        /// </summary>
        private const float sfDeactiveDelay = 2.0f;

        /// <summary>
        /// The sprite centre in pixels, also used as the body position and the on-screen test
        /// point.
        /// </summary>
        private Vector2 mvPosition;
        private float mfDeactivateTimer;

        private Texture2D mSpikesTex;
        private Body mBody;
        private Fixture mSensorFixture;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the Spikes class.
        /// </summary>
        public Spikes(
            GameInstance _gameInstance, Marker _marker) :
            base(_gameInstance, _marker)
        {
            mSpikesTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Spikes");

            Vector2 vHalfSize = new Vector2(mSpikesTex.Width / 2.0f, mSpikesTex.Height / 2.0f);
            // Rotating the half size by the marker angle finds the centre from the marker corner.
            // For a 100×50 texture the offset is (50,25) at angle 0 and (-25,50) at a quarter
            // turn.
            Vector2 vRadius = Vector2.Transform(vHalfSize, Matrix.CreateRotationZ(Marker.Angle));

            mvPosition = Marker.Position + vRadius;

            BodyDef bodyDef = new BodyDef();
            bodyDef.position = mvPosition / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;
            bodyDef.angle = Marker.Angle;
            // The body starts inactive, so off-screen spikes take part in no collisions until
            // Update wakes them.
            bodyDef.active = false;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            PolygonShape polygonShape = new PolygonShape();

            // The two 25.0f's are here to help collisions for the sides, making them a bit thiner
            polygonShape.SetAsBox((mSpikesTex.Width / 2.0f - 25.0f) / GameInstance.PhysicsRatio, (mSpikesTex.Height / 2.0f) / 2.0f / GameInstance.PhysicsRatio, new Vector2(0.0f, 0.0f), 0.0f);
            // The box is a quarter of the texture height tall on each side of centre. A 200×100
            // texture gives half sizes of 75 × 25 pixels.
            fixtureDef.shape = polygonShape;
            fixtureDef.isSensor = true;

            mSensorFixture = mBody.CreateFixture(fixtureDef);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            // Being within half the texture width of the screen counts as on screen.
            if (!mBody.IsActive())
            {
                if(mGameInstance.IsOnScreen(mvPosition, mSpikesTex.Width / 2.0f))
                {
                    mBody.SetActive(true);
                    mfDeactivateTimer = 0.0f;
                }
            }
            else
            {
                // While active but off screen the timer runs, and the body switches off after 2
                // seconds. The return skips contact checks for the whole time the spikes are off
                // screen.
                if (!mGameInstance.IsOnScreen(mvPosition, mSpikesTex.Width / 2.0f))
                {
                    mfDeactivateTimer += _fElapsedTime;
                    if (mfDeactivateTimer >= sfDeactiveDelay)
                    {
                        mBody.SetActive(false);
                    }
                    return;
                }
                // Coming back on screen resets the timer, so brief exits never deactivate the
                // body.
                mfDeactivateTimer = 0.0f;

                for (ContactEdge contactEdge = mBody.GetContactList(); contactEdge != null; contactEdge = contactEdge.Next)
                {
                    if (contactEdge.Contact.IsTouching())
                    {
                        Body contactBody;
                        GameObject relatedObject;
                        bool bIsSensor;

                        // This body is created without user data, so when it is fixture A the null
                        // test moves the choice to fixture B. Otherwise A is the other body.
                        if (contactEdge.Contact.GetFixtureA().GetBody().GetUserData() != this && 
                            contactEdge.Contact.GetFixtureA().GetBody().GetUserData() != null)
                        {
                            contactBody = contactEdge.Contact.GetFixtureA().GetBody();
                            relatedObject = contactBody.GetUserData() as GameObject;
                            bIsSensor = contactEdge.Contact.GetFixtureA().IsSensor();
                        }
                        else
                        {
                            contactBody = contactEdge.Contact.GetFixtureB().GetBody();
                            relatedObject = contactBody.GetUserData() as GameObject;
                            bIsSensor = contactEdge.Contact.GetFixtureB().IsSensor();
                        }

                        // Only solid fixtures belonging to a game object are hit. Infinite damage
                        // kills them whatever their health.
                        if (!bIsSensor && relatedObject != null && this != relatedObject)
                        {
                            relatedObject.Damage(float.PositiveInfinity, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Called to draw the different elements of this GameObject in the level.
        /// </summary>
        public override void DrawLevel()
        {
            // Drawn around its centre and rotated by the marker angle, so it matches the rotated
            // body.
            mGameInstance.LevelRenderer.DrawSprite(
            mSpikesTex, mvPosition, Color.White, Marker.Angle,
            new Vector2(mSpikesTex.Width / 2.0f, mSpikesTex.Height / 2.0f), 1.0f);
        }

        #endregion
    }

}
