/*
 * A static sensor mine that damages a non-sensor game object touching it. It then plays a sound,
 * fades and grows for 0.2 seconds, removes its physics body and respawns 5 seconds later. The
 * constructor creates no body: mbSpawned starts false with a zero timer, so the first Spawn
 * happens after 5 seconds of Update. Each Update runs the spawn timer, then switches the body on
 * or off by screen visibility, then sweeps contacts, then advances the fade. DrawAbove uses the
 * same fade time to drive alpha and scale.
 */
#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VectorLevel.Entities;
using Box2D.XNA;
#endregion

namespace stenciL.InGame.GameObjects
{
    public class Mine : GameObject
    {
        public Body Body;

        Vector2 mvPosition;

        Texture2D mMineTex;

        /// <summary>
        /// Seconds the mine must stay off screen before its body is deactivated.
        /// </summary>
        const float sfDeactiveDelay = 2.00f;
        float mfDeactivateTimer;
        
        bool mbSpawned;
        /// <summary>
        /// Seconds between Unspawn and the next Spawn.
        /// </summary>
        static float sfRespawnDuration = 5f;
        float mfRespawnTime;

        bool mbCollected;
        float mfFadeOutTime;
        SoundEffect mDamagePickup;

        public Mine(GameInstance _gameInstance, Marker _marker) : base(_gameInstance, _marker)
        {
            mMineTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Mine");
            mDamagePickup = _gameInstance.Content.Load<SoundEffect>("Sounds/InGame/DamagePickup");

            Vector2 vOffset = new Vector2(mMineTex.Width / 2f, mMineTex.Height / 2f);
            Vector2 vRotatedOset = Vector2.Transform(vOffset, Matrix.CreateRotationZ(Marker.Angle));

            mvPosition = Marker.Position + vRotatedOset;
            
            mbSpawned = false;
            mfRespawnTime = 0;
        }

        public void Spawn(Vector2 _vPosition)
        {
            BodyDef bodyDef = new BodyDef();
            // Pixel positions are divided by PhysicsRatio to get physics units. userData lets
            // contact code map the body back to this mine.
            bodyDef.position = mvPosition / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;
            bodyDef.userData = this;

            Body = mGameInstance.Physics.CreateBody(bodyDef);
            FixtureDef fixDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();

            circleShape._radius = 1f;
            fixDef.shape = circleShape;
            fixDef.density = 0.1f;
            // As a sensor the fixture reports overlaps without pushing anything. The radius of 1
            // is in physics units.
            fixDef.isSensor = true;
            Body.CreateFixture(fixDef);

            mbCollected = false;
            mbSpawned = true;
            // Both timers are reset so a later collect and respawn count from zero again.
            mfRespawnTime = 0;
            mfFadeOutTime = 0;
        }

        public void Collect()
        {
            mbCollected = true;

            mDamagePickup.Play();
        }

        public void Unspawn()
        {
            mGameInstance.Physics.DestroyBody(Body);
            // Body is cleared and mbSpawned dropped, so Update only runs the respawn timer until
            // Spawn builds a new body.
            Body = null;
            mbSpawned = false;
        }

        public override void Update(float _fElapsedTime)
        {
            if(!mbSpawned)
            {
                mfRespawnTime += _fElapsedTime;
                if(mfRespawnTime >= sfRespawnDuration)
                {
                    // After Spawn the method falls through, so the new body is handled in the same
                    // frame. Until the timer is due it returns, so Body is never used while null.
                    Spawn(mvPosition);
                }
                else
                    return;
            }

            // An inactive Box2D body takes part in no collisions, so off-screen mines cost nothing
            // until they come back into view.
            if(!Body.IsActive())
            {
                // Wait until we're on screen before reactivating
                if (mGameInstance.IsOnScreen(mvPosition, mMineTex.Width))
                {
                    Body.SetActive(true);
                    mfDeactivateTimer = 0f;
                }
            }
            else
            {
                // Wait a bit until we're off screen before deactivating
                if (!mGameInstance.IsOnScreen(mvPosition, mMineTex.Width))
                {
                    mfDeactivateTimer += _fElapsedTime;

                    if (mfDeactivateTimer >= sfDeactiveDelay)
                    {
                        Body.SetActive(false);
                    }
                }
                else
                {
                    // Any frame back on screen restarts the 2 second countdown.
                    mfDeactivateTimer = 0f;
                }
            }


            if (!mbCollected)
            {
                // Sweep for ball hits
                ContactEdge contacts = Body.GetContactList();
                while (contacts != null && !mbCollected)
                {
                    if (contacts.Contact.IsTouching())
                    {
                        Body body;
                        GameObject go;
                        bool bSensor;
                        // The other fixture in the contact is chosen. If fixture A belongs to this
                        // mine or has no userData, fixture B is used.
                        if (contacts.Contact.GetFixtureA().GetBody().GetUserData() != this && contacts.Contact.GetFixtureA().GetBody().GetUserData() != null)
                        {
                            body = contacts.Contact.GetFixtureA().GetBody();
                            go = body.GetUserData() as GameObject;
                            bSensor = contacts.Contact.GetFixtureA().IsSensor();
                        }
                        else
                        {
                            body = contacts.Contact.GetFixtureB().GetBody();
                            go = body.GetUserData() as GameObject;
                            bSensor = contacts.Contact.GetFixtureB().IsSensor();
                        }

                        // Sensor fixtures and bodies without a GameObject are skipped. The mine is
                        // only collected when Damage returns true; otherwise it stays armed and
                        // checks again next frame.
                        if (!bSensor && go != null && this != go)
                        {
                            if (go.Damage(30, false))
                            {
                                Collect();
                            }
                        }
                    }
                    contacts = contacts.Next;
                }
            }

            if (mbCollected)
            {
                mfFadeOutTime += _fElapsedTime;
                // After just over 0.2 seconds of fading the body is removed, which starts the
                // respawn timer.
                if (mfFadeOutTime > 0.2f)
                {
                    Unspawn();
                }
            }
        }
        /// <summary>
        /// Nothing is drawn while the mine is unspawned.
        /// </summary>
        public override void DrawAbove()
        {
            if(!mbSpawned)
                return;

            Color modulate = Color.White;
            float fScale = 1f;
            if (mbCollected)
            {
                // FADE 'er OUT!
                modulate = new Color(1f, 1f, 1f) * Math.Max(0f, 1f - (mfFadeOutTime * 5f));
                fScale = 1f + (mfFadeOutTime * 10f);
            }

            mGameInstance.LevelRenderer.DrawSprite(mMineTex, mvPosition, modulate, Marker.Angle, new Vector2(mMineTex.Width / 2f, mMineTex.Height / 2f), fScale);
        }
    }
}
