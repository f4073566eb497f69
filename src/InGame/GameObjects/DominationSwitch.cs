/*
 * Implements a capture point that a team takes over by having only its own alive vehicles on it. A
 * static sensor box the size of the sprite collects contacts, and each Update decides whether the
 * point is empty, held by one team, or contested. One team differing from ActiveTeam builds time
 * until sfTakeOverDuration makes it the owner. -1 means no team, and team numbers index
 * maColorTexs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using NuclearWinter.GameFlow;
using VectorLevel;
using VectorLevel.Entities;
using Box2D.XNA;
using SpriteSheetRuntime;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class DominationSwitch : GameObject
    {
        /// <summary>
        /// Seconds of uncontested presence needed to capture. DrawUnder also divides by it for the
        /// preview alpha.
        /// </summary>
        private const float sfTakeOverDuration = 0.1f;

        /// <summary>
        /// Team currently capturing, or -1. After a capture it keeps the new owner's number until
        /// the point empties, and DrawUnder ignores it while it equals ActiveTeam.
        /// </summary>
        private int miTakeOverTeam;

        private float mfTakeOverProgress;

        private Texture2D mDisabledSwitchTex;

        private Texture2D[] maColorTexs;

        private Body mBody;

        private Fixture mFixture;

        public DominationSwitch(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            mDisabledSwitchTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/DominationSwitch");

            // Indexed by team number, so ActiveTeam and miTakeOverTeam must stay within 0..3
            // whenever they are not -1.
            maColorTexs = new Texture2D[4];
            maColorTexs[0] = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/BlueDominationSwitch");
            maColorTexs[1] = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/RedDominationSwitch");
            maColorTexs[2] = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/GreenDominationSwitch");
            maColorTexs[3] = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/YellowDominationSwitch");

            BodyDef bodyDef = new BodyDef();
            bodyDef.position = (Marker.Position + new Vector2(mDisabledSwitchTex.Width / 2f, mDisabledSwitchTex.Height / 2f)) / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;
            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            PolygonShape polygonShape = new PolygonShape();
            // Half-extents come from the sprite, in physics units, so the sensor covers the drawn
            // switch.
            polygonShape.SetAsBox(mDisabledSwitchTex.Width / 2f / GameInstance.PhysicsRatio, mDisabledSwitchTex.Height / 2f / GameInstance.PhysicsRatio);
            fixtureDef.shape = polygonShape;
            fixtureDef.isSensor = true;
            mFixture = mBody.CreateFixture(fixtureDef);

            ActiveTeam = -1;
            miTakeOverTeam = -1;
        }

        public override void Update(float _fElapsedTime)
        {
            if (mBody.GetContactList() != null)
            {
                // iTeam holds the first team seen. iVehicle becomes 1 for it and grows by one for
                // each alive vehicle of any other team, so 1 means uncontested. For example, red,
                // red, blue gives 2.
                int iTeam = -1;
                int iVehicle = 0;
                for (ContactEdge ce = mBody.GetContactList(); ce != null; ce = ce.Next)
                {
                    // Only touching contacts that involve this switch's own fixture count.
                    if (ce.Contact.IsTouching() && (ce.Contact.GetFixtureA() == mFixture
                        || ce.Contact.GetFixtureB() == mFixture))
                    {
                        Fixture otherFixture = ce.Contact.GetFixtureA() == mFixture ? ce.Contact.GetFixtureB() : ce.Contact.GetFixtureA();
                        // Bodies whose user data is not a Vehicle are skipped.
                        Vehicle otherVehicle = otherFixture.GetBody().GetUserData() as Vehicle;
                        if (otherVehicle != null
                            && otherVehicle.IsAlive)
                        {
                            if (iTeam == -1)
                            {
                                iTeam = otherVehicle.Player.PlayerTeam;
                                iVehicle++;
                            }
                            else if (iTeam != otherVehicle.Player.PlayerTeam)
                            {
                                iVehicle++;
                            }
                        }
                    }
                }
                if (iVehicle == 1)
                {
                    if (ActiveTeam != iTeam)
                    {
                        // A new capturing team restarts progress at 0 that frame. Time is only
                        // added from the next frame, so a capture takes at least 0.1 s plus a
                        // frame.
                        if (miTakeOverTeam != iTeam)
                        {
                            miTakeOverTeam = iTeam;
                            mfTakeOverProgress = 0f;
                        }
                        else
                        {
                            mfTakeOverProgress += _fElapsedTime;
                            if (mfTakeOverProgress >= sfTakeOverDuration)
                            {
                                ActiveTeam = miTakeOverTeam;
                            }
                        }
                    }
                }
                else if (iVehicle == 0)
                {
                    // An empty point cancels any pending capture. When contested (2 or more)
                    // neither branch runs and progress stays frozen.
                    miTakeOverTeam = -1;
                    mfTakeOverProgress = 0f;
                }
            }
            else
            {
                // With no contacts at all the pending capture is also cancelled, but ownership is
                // kept.
                miTakeOverTeam = -1;
                mfTakeOverProgress = 0f;
            }
        }

        /// <summary>
        /// Clears ownership and any pending capture at once.
        /// </summary>
        public void SwitchOff()
        {
            ActiveTeam = -1;
            miTakeOverTeam = -1;
            mfTakeOverProgress = 0f;
        }

        public override void DrawUnder()
        {
            Texture2D activeTex = (ActiveTeam >= 0) ? maColorTexs[ActiveTeam] : mDisabledSwitchTex;
            mGameInstance.LevelRenderer.DrawSprite(
                activeTex,
                Position,
                Color.White,
                0f,
                new Vector2(mDisabledSwitchTex.Width / 2f, mDisabledSwitchTex.Height / 2f),
                1f);
            // The capturing team's colour is drawn on top, with alpha rising from 0.5 to 1;
            // halfway to the duration gives 0.75.
            if (miTakeOverTeam != -1
                && miTakeOverTeam != ActiveTeam)
            {
                mGameInstance.LevelRenderer.DrawSprite(
                    maColorTexs[miTakeOverTeam],
                    Position,
                    Color.White * (0.5f + (mfTakeOverProgress / sfTakeOverDuration) * 0.5f),
                    0f,
                    new Vector2(mDisabledSwitchTex.Width / 2f, mDisabledSwitchTex.Height / 2f),
                    1f);
            }
        }

        public Vector2 Position
        {
            // The body was placed at the sprite centre, so this is the switch centre in level
            // pixels.
            get { return mBody.Position * GameInstance.PhysicsRatio; }
        }

        public int ActiveTeam
        {
            get;
            private set;
        }
    }
}
