/*
 * A switch placed from a level marker that turns on when a spawned ball from any of the game's
 * ball spawners comes within 150 units of its center. When that happens it tells its parent group
 * "SwitchOn", plays a sound and unspawns that ball. Start first sends "SwitchOff" to the group
 * name. Update only checks while the switch is off, so it turns on at most once and then stays on.
 * DrawUnder picks the on or off texture from IsOn.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VectorLevel.Entities;
#endregion

namespace stenciL.InGame.GameObjects
{
    class BallSwitch : GameObject
    {
        public bool IsOn;

        SoundEffect mSFX;

        string mstrGroupToNotify;
        Texture2D mBallSwitchOffTex;
        Texture2D mBallSwitchOnTex;

        Vector2 mvPosition;

        public BallSwitch(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            IsOn = false;

            mstrGroupToNotify = "";

            // Only a marker whose parent is a group gets a group to notify; otherwise the name
            // stays empty and SwitchOn is not published.
            if (_marker.Parent.Type == EntityType.GROUP)
            {
                mstrGroupToNotify = _marker.Parent.Name;
            }

            mBallSwitchOffTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallSwitchOff");
            mBallSwitchOnTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/BallSwitchOn");

            mSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/InfoBoardOn");

            // The marker position is treated as the sprite's corner, so a half-size offset rotated
            // by the marker angle gives the center. For a 64x64 texture at angle π/2, (32,32)
            // becomes (-32,32).
            Vector2 vOffset = new Vector2(mBallSwitchOffTex.Width / 2f, mBallSwitchOffTex.Height / 2f);
            Vector2 vRotatedOset = Vector2.Transform(vOffset, Matrix.CreateRotationZ(Marker.Angle));

            mvPosition = Marker.Position + vRotatedOset;
        }

        public override void Start()
        {
            mGameInstance.PublishToGroup(mstrGroupToNotify, "SwitchOff");
        }

        public override void Update(float _fElapsedTime)
        {
            if (!IsOn)
            {
                foreach(BallSpawner spawner in mGameInstance.BallSpawners)
                {
                    if (spawner.Ball.IsSpawned)
                    {
                        if (Vector2.Distance(mvPosition, spawner.Ball.Position) < 150f)
                        {
                            IsOn = true;
                            if (mstrGroupToNotify != "")
                            {
                                mGameInstance.PublishToGroup(mstrGroupToNotify, "SwitchOn");
                            }
                            mSFX.Play();

                            // The ball is consumed, and break stops the loop so only one ball is
                            // taken.
                            spawner.Ball.Unspawn();
                            break;
                        }
                    }
                }
            }
        }

        public override void DrawUnder()
        {
            Texture2D switchTex;
            if (IsOn)
                switchTex = mBallSwitchOnTex;
            else
                switchTex = mBallSwitchOffTex;

            // The origin is the texture's center, matching the centered mvPosition.
            mGameInstance.LevelRenderer.DrawSprite(switchTex, mvPosition, Color.White, Marker.Angle, new Vector2(switchTex.Width / 2f, switchTex.Height / 2f), 1f);
        }
    }
}
