/*
 * Builds a level door from a map marker, using two static Box2D bodies stacked along the marker's
 * rotated vertical axis to block passage while the door is locked. A SwitchOn message arrives
 * directly or through the parent group the door subscribes to; it plays a sound and unlocks the
 * door. From then on, Update advances mOpenAnimation each frame and slides the two halves apart by
 * its current value. It moves the bodies and caches their positions for DrawLevel. DrawLevel shows
 * one full sprite while locked, and the two half sprites at the cached positions once unlocked.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using stenciL.InGame.GameObjects;

using NuclearWinter.Animation;
using Box2D.XNA;

using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    class Door : GameObject
    {
        Texture2D mLockedDoorTex;
        Texture2D mUnlockedDoorTopTex;
        Texture2D mUnlockedDoorBottomTex;
        SoundEffect mDoorOpenSFX;

        public Vector2 Position;

        Vector2 mvTopPosition;
        Vector2 mvBottomPosition;

        public bool IsLocked;
        public AnimatedValue mOpenAnimation;

        private Body mTopBody;
        private Body mBottomBody;

        public Door(GameInstance _gameInstance, Marker _marker, bool _bIsLocked)
            : base(_gameInstance, _marker) 
        {
            mLockedDoorTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/DoorLockedFull");
            mUnlockedDoorTopTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/DoorUnlockedTop");
            mUnlockedDoorBottomTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/DoorUnlockedBottom");
            mDoorOpenSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/DoorOpen");

            // If the doors groups parent is group, subscribe it to the group
            if (_marker.Parent.Type == EntityType.GROUP)
            {
                mGameInstance.SubscribeToGroup(_marker.Parent.Name, this);
            }

            IsLocked = _bIsLocked;
            // Its CurrentValue is the distance each half has slid away from its closed spot,
            // applied in Update.
            mOpenAnimation = new SmoothValue(0f, 250f, 1.0f);

            Vector2 dist = new Vector2(mLockedDoorTex.Width/2f, mLockedDoorTex.Height/2f);
            Vector2 rot = Vector2.Transform(dist, Matrix.CreateRotationZ(Marker.Angle));
            // The marker sits at the texture's corner, so half the texture size, rotated by the
            // marker angle, is added to reach the door's centre.
            Position = Marker.Position + rot;

            //Construct BodyDef
            BodyDef def = new BodyDef();
            //set angle to map angle
            def.angle = Marker.Angle;
            def.type = BodyType.Static;

            //Construct bodies
            Vector2 max = new Vector2(0, -250f) / 2f;
            Vector2 maxTrans = Vector2.Transform(max, Matrix.CreateRotationZ(Marker.Angle));
            // Body positions are in physics units, so level coordinates are divided by
            // PhysicsRatio. The top half's centre sits 125 units above the door centre along the
            // rotated axis.
            def.position = (Position + maxTrans) / GameInstance.PhysicsRatio;
            mTopBody = mGameInstance.Physics.CreateBody(def);

            //Construct bodies
            Vector2 min = new Vector2(0, 250f) / 2f;
            Vector2 minTrans = Vector2.Transform(min, Matrix.CreateRotationZ(Marker.Angle));
            def.position = (Position + minTrans) / GameInstance.PhysicsRatio;
            mBottomBody = mGameInstance.Physics.CreateBody(def);

            //Construct FixtureDef
            FixtureDef fixture = new FixtureDef();
            PolygonShape PBox = new PolygonShape();
            // The second value is a half-extent, so each half is 250 level units tall and the
            // halves together span 500 units. Both bodies share this one fixture definition.
            PBox.SetAsBox(2.625f, 250f / 2 / GameInstance.PhysicsRatio);
            fixture.shape = PBox;

            mTopBody.CreateFixture(fixture);
            mBottomBody.CreateFixture(fixture);
        }

        public override void Update(float _fElapsedTime)
        {
            if (!IsLocked)
            {
                mOpenAnimation.Update(_fElapsedTime);

                Vector2 max = new Vector2(0, -125f) - (new Vector2(0, mOpenAnimation.CurrentValue));
                Vector2 maxTrans = Vector2.Transform(max, Matrix.CreateRotationZ(Marker.Angle));

                // The top half moves out by CurrentValue. At a value of 100, its centre is at -225
                // along the rotated axis and the bottom half's centre is at +225.
                mTopBody.Position = (Position + maxTrans) / GameInstance.PhysicsRatio;

                Vector2 min = new Vector2(0, 125f) + (new Vector2(0, mOpenAnimation.CurrentValue));
                Vector2 minTrans = Vector2.Transform(min, Matrix.CreateRotationZ(Marker.Angle));

                mBottomBody.Position = (Position + minTrans) / GameInstance.PhysicsRatio;

                // Read back from the bodies and scaled to level units so DrawLevel can place the
                // half sprites. These are refreshed only while the door is unlocked.
                mvTopPosition = mTopBody.Position * GameInstance.PhysicsRatio;
                mvBottomPosition = mBottomBody.Position * GameInstance.PhysicsRatio;
            }
        }

        public override void DrawLevel()
        {
            if (IsLocked)
            {
                mGameInstance.LevelRenderer.DrawSprite(mLockedDoorTex, Position, Color.White, Marker.Angle, 
                    new Vector2(mLockedDoorTex.Width/2f, mLockedDoorTex.Height/2f), 1f);
            }
            else
            {
                mGameInstance.LevelRenderer.DrawSprite(mUnlockedDoorTopTex, mvTopPosition , Color.White, Marker.Angle, 
                    new Vector2(mUnlockedDoorTopTex.Width / 2f, mUnlockedDoorTopTex.Height / 2f), 1f);
                mGameInstance.LevelRenderer.DrawSprite(mUnlockedDoorBottomTex, mvBottomPosition, Color.White, Marker.Angle,
                    new Vector2(mUnlockedDoorBottomTex.Width / 2f, mUnlockedDoorBottomTex.Height / 2f), 1f);
            }
        }

        public override void ReceiveMessage(string _strGroupName, string _strMessage)
        {
            // Any other message is ignored. Once unlocked, nothing here locks the door again.
            if (_strMessage == "SwitchOn")
            {
                mDoorOpenSFX.Play();
                IsLocked = false;
            }
        }
    }
}
