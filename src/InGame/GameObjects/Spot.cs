/////////////////////////////////////////////////////////////////////
//                Spot.cs
// -----------------------------
// Implements the team spot.
/////////////////////////////////////////////////////////////////////
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

using VectorLevel;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    /// <summary>
    /// A team spot that some other code switches on through IsActive. While active, it blinks a
    /// light and hands a pickup to the game mode for the first alive vehicle that touches it. It
    /// switches itself off after a pickup or after 8 seconds.
    /// </summary>
    public class Spot : GameObject
    {
        #region Variables

        /// <summary>
        /// Set to true from outside; this class only ever clears it.
        /// </summary>
        public bool IsActive;
        /// <summary>
        /// The range starts at 0, so the light shows nothing until the spot is activated.
        /// </summary>
        public VectorLevel.Light Light;
        /// <summary>
        /// Seconds since activation. It is reset to zero whenever the spot deactivates.
        /// </summary>
        float mfActiveTime;
        Texture2D mSpotTex, mActiveSpotTex;
        Body mBody;
        Fixture mFixture;

        #endregion
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the Spot class.
        /// </summary>
        public Spot(
            GameInstance _gameInstance, Marker _marker) :
            base(_gameInstance, _marker)
        {
            mSpotTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Spot");
            mActiveSpotTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/ActiveSpot");

            // The marker is the sprite's top-left corner; this is the centre in pixels.
            Vector2 vPosition = Marker.Position + new Vector2(mSpotTex.Width / 2.0f, mSpotTex.Height / 2.0f);

            BodyDef bodyDef = new BodyDef();
            bodyDef.position = vPosition / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            PolygonShape polygonShape = new PolygonShape();
            // A fixed 50×50-pixel sensor square, independent of the texture size.
            polygonShape.SetAsBox(25.0f / GameInstance.PhysicsRatio, 25.0f / GameInstance.PhysicsRatio);
            fixtureDef.shape = polygonShape;
            fixtureDef.isSensor = true;

            mFixture = mBody.CreateFixture(fixtureDef);

            IsActive = false;
            mfActiveTime = 0.0f;

            Light = new VectorLevel.Light(vPosition, 0.0f, 256.0f, _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Light"), new Color(195, 235, 132));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            if (IsActive)
            {
                mfActiveTime += _fElapsedTime;

                // Check the light effect
                if (mfActiveTime < 1.0f || mfActiveTime >= 7.0f)
                {
                    // During the first second and from 7 seconds on, the light toggles every tenth
                    // of a second. At t = 0.35, (int)3.5 = 3 is odd, giving range 512; at t = 0.42
                    // it gives 4, so range 0.
                    Light.Range = ((int)(mfActiveTime * 10.0f) % 2 == 0 ? 0.0f : 512.0f);
                }
                else
                {
                    Light.Range = 512.0f;
                }

                if (mBody.GetContactList() != null)
                {
                    // The loop also stops once IsActive turns false, so only one vehicle can claim
                    // the spot.
                    for (ContactEdge contactEdge = mBody.GetContactList(); contactEdge != null && IsActive; contactEdge = contactEdge.Next)
                    {
                        // Only contacts involving this spot's own fixture count.
                        if (contactEdge.Contact.IsTouching() && (contactEdge.Contact.GetFixtureA() == this.mFixture || contactEdge.Contact.GetFixtureB() == this.mFixture))
                        {
                            Fixture otherFixture = (contactEdge.Contact.GetFixtureA() == this.mFixture ? contactEdge.Contact.GetFixtureB() : contactEdge.Contact.GetFixtureA());
                            Vehicle vehicleObject = otherFixture.GetBody().GetUserData() as Vehicle;
                            if (vehicleObject != null && vehicleObject.IsAlive)
                            {
                                // The game mode is told about the pickup before the spot
                                // deactivates.
                                mGameInstance.GameMode.NotifySpotPickedUp(vehicleObject.Player);
                                vehicleObject.Player.DisplayInfo("Spot reached!");
                                IsActive = false;
                                mfActiveTime = 0.0f;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the under part of the instance.
        /// </summary>
        public override void DrawUnder()
        {
            // The texture blinks on the same tenth-second pattern as the light. The 8-second
            // timeout is applied here in DrawUnder rather than in Update.
            Texture2D tex = mSpotTex;
            if (IsActive)
            {
                if (mfActiveTime < 1.0f || mfActiveTime >= 7.0f)
                {
                    tex = ((int)(mfActiveTime * 10.0f) % 2 == 0 ? mSpotTex : mActiveSpotTex);

                    if (mfActiveTime >= 8.0f)
                    {
                        IsActive = false;
                        mfActiveTime = 0.0f;
                    }
                }
                else
                {
                    tex = mActiveSpotTex;
                }
            }

            // Drawn at the physics body's position converted back to pixels.
            mGameInstance.LevelRenderer.DrawSprite(
            tex, mBody.Position * GameInstance.PhysicsRatio, Color.White, 0.0f,
            new Vector2(mSpotTex.Width / 2.0f, mSpotTex.Height / 2.0f), 1.0f);
        }

        #endregion
    }


}
