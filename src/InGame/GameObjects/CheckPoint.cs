/////////////////////////////////////////////////////////////////////
//                CheckPoint.cs
// -----------------------------
// Implements checkpoints.
/////////////////////////////////////////////////////////////////////

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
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
    /// Checkpoint object, allowing players to revive from where they died.
    /// </summary>
    public class CheckPoint : GameObject
    {
        #region Variables

        /// <summary>
        /// Is this checkpoint available for use?
        /// </summary>
        public bool IsAvailable;

        /// <summary>
        /// Is this checkpoint active?
        /// </summary>
        public bool IsActive;

        /// <summary>
        /// Was this checkpoint active?
        /// </summary>
        public bool WasActive;

        /// <summary>
        /// Both sprites share one origin and offset computed from mCheckPointTex, so the active
        /// texture is drawn as if it had the same size.
        /// </summary>
        private Texture2D mCheckPointTex, mActiveCheckPointTex;
        private SoundEffect mCheckPointSFX;

        /// <summary>
        /// A static circular sensor whose only job is to see whether something solid is sitting on
        /// the checkpoint, which makes it unavailable.
        /// </summary>
        private Body mBody;
        /// <summary>
        /// The activation zone. It is the bounding box of the path's first subpath, separate from
        /// the physics circle.
        /// </summary>
        private AABB mAABB;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CheckPoint class.
        /// </summary>
        public CheckPoint(
            GameInstance _gameInstance, Marker _marker, Path _path) :
            base(_gameInstance, _marker, _path)
        {
            mCheckPointTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/CheckPoint");
            mActiveCheckPointTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/ActiveCheckPoint");
            mCheckPointSFX = _gameInstance.Content.Load<SoundEffect>("Sounds/InGame/CheckPointActivated");

            IsActive = false;
            IsAvailable = false;

            BodyDef bodyDef = new BodyDef();
            // The marker is treated as the sprite's top-left corner, so half the texture size is
            // added to reach its centre. The pixel value is divided by PhysicsRatio to get physics
            // units, matching the Position property.
            bodyDef.position = (Marker.Position + new Vector2(mCheckPointTex.Width / 2.0f, mCheckPointTex.Height / 2.0f)) / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);
            
            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            // The radius is in physics units, not pixels.
            circleShape._radius = 1.5f;
            fixtureDef.shape = circleShape;
            // As a sensor it reports overlaps without pushing bodies away.
            fixtureDef.isSensor = true;

            mBody.CreateFixture(fixtureDef);

            mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            // Availability is rebuilt on every update. It starts true and becomes false while any
            // non-sensor fixture touches the circle, so it only describes the current step.
            IsAvailable = true;

            if (mBody.GetContactList() != null)
            {
                for (ContactEdge contactEdge = mBody.GetContactList(); contactEdge != null; contactEdge = contactEdge.Next)
                {
                    if (contactEdge.Contact.IsTouching())
                    {
                        // This body may be either side of the contact, so the test looks at
                        // whichever fixture is the other one. Other sensors are ignored and never
                        // block the checkpoint.
                        if ((contactEdge.Contact.GetFixtureA().GetBody() == mBody && !contactEdge.Contact.GetFixtureB().IsSensor()) ||
                            (contactEdge.Contact.GetFixtureB().GetBody() == mBody && !contactEdge.Contact.GetFixtureA().IsSensor()))
                        {
                            IsAvailable = false;
                            break;
                        }
                    }
                }
            }

            // Activation is only tried while both flags are false. This class never sets either
            // flag to true itself.
            if (!IsActive && !WasActive)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    // The first alive player whose vehicle position lies inside the path box
                    // activates the checkpoint. The break stops any second activation, text or
                    // sound in the same update.
                    if (player.Vehicle.IsAlive && mGameInstance.IsPointInAABB(player.Vehicle.Position, mAABB))
                    {
                        mGameInstance.SetActiveCheckPoint(this, player);
                        mGameInstance.DisplayAnimatedText("Checkpoint", new Color(169, 232, 63));
                        mCheckPointSFX.Play();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the under part of the instance.
        /// </summary>
        public override void DrawUnder()
        {
            // The texture depends on IsActive, but the origin always comes from the inactive
            // texture.
            Texture2D tex = IsActive ? mActiveCheckPointTex : mCheckPointTex;

            mGameInstance.LevelRenderer.DrawSprite(
                tex, Position, Color.White, 0.0f, new Vector2(mCheckPointTex.Width / 2.0f, mCheckPointTex.Height / 2.0f), 1.0f);
        }

        /// <summary>
        /// The sprite centre in pixels: the marker corner plus half the texture size. This is the
        /// same point used for the physics body.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return Marker.Position + new Vector2(mCheckPointTex.Width / 2.0f, mCheckPointTex.Height / 2.0f);
            }
        }

        #endregion
    }


}
