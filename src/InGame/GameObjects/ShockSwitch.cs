/*
 * Draws a wall switch that turns on when a living player's vehicle emits a shock wave within 150
 * units of it, and tells the level group it belongs to. The constructor takes the group name from
 * the marker's parent, loads the off/on textures and sound, and computes a centre point from the
 * marker's corner. Start sends "SwitchOff" to that group, Update watches for the first qualifying
 * shock wave, and DrawUnder picks the texture from IsOn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using VectorLevel.Entities;
using VectorLevel;

namespace stenciL.InGame.GameObjects
{
    class ShockSwitch : GameObject
    {
        public bool IsOn;

        SoundEffect mSFX;
        string mstrGroupToNotify;

        Texture2D mShockSwitchOffTex;
        Texture2D mShockSwitchOnTex;

        Vector2 mvPosition;

        public ShockSwitch(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            IsOn = false;

            mstrGroupToNotify = "";
            // Only a parent of type GROUP supplies a name; otherwise the name stays empty and
            // Update sends no "SwitchOn".
            if (_marker.Parent.Type == EntityType.GROUP)
                mstrGroupToNotify = _marker.Parent.Name;


            mShockSwitchOffTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/ShockSwitchOff");
            mShockSwitchOnTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/ShockSwitchOn");
            mSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/InfoBoardOn");

            // The marker sits at the sprite's corner, so half the off texture's size is rotated by
            // the marker angle to find the centre. For a 64x32 texture at angle π/2, (32,16)
            // becomes (-16,32).
            Vector2 vMarkerOffset = new Vector2( mShockSwitchOffTex.Width / 2f, mShockSwitchOffTex.Height / 2f);
            Vector2 vRotatedOffset = Vector2.Transform(vMarkerOffset, Matrix.CreateRotationZ(Marker.Angle));
            mvPosition = Marker.Position + vRotatedOffset;
        }

        public override void Start()
        {
            // turn off when game starts
            mGameInstance.PublishToGroup(mstrGroupToNotify, "SwitchOff");
        }

        public override void Update(float _fElapsedTime)
        {
            // Once on, nothing shown here sets IsOn back to false, so the switch triggers at most
            // once.
            if (IsOn == false)
            {
                // test whether a nearby player has just emitted a shock wave and make the switch turn on
                foreach(Player player in mGameInstance.Players.Values)
                {
                    if (player.Vehicle.IsAlive &&
                        player.Vehicle.HasJustEmittedShockWave &&
                        Vector2.Distance(mvPosition, player.Vehicle.Position) < 150f)
                    {
                        IsOn = true;
                        if(mstrGroupToNotify != "")
                            mGameInstance.PublishToGroup(mstrGroupToNotify, "SwitchOn");

                        mSFX.Play();
                        // Stops at the first matching player so the sound and the group message go
                        // out only once per activation.
                        break;
                    }
                }
            }
        }

        public override void DrawUnder()
        {
            Texture2D texture = IsOn ? mShockSwitchOnTex : mShockSwitchOffTex;
            // The origin is the texture centre, matching mvPosition, which was computed as the
            // centre.
            mGameInstance.LevelRenderer.DrawSprite(texture, mvPosition, Color.White, Marker.Angle, new Vector2(texture.Width / 2f, texture.Height / 2f), 1f);
        }


    }
}
