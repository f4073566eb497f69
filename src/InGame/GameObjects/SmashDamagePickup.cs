/*
 * Runs a pickup that the first living vehicle within 50 pixels collects, which calls
 * PickUpSmashDamage on that vehicle. While unspawned, Update counts up the respawn timer. While
 * spawned and not collected, it checks the vehicles. After collection it waits 0.2 seconds before
 * unspawning, and DrawAbove grows and fades the sprite over that window. The marker type text
 * decides whether the pickup starts spawned, whether it ever returns, and whether the wait is 14.5
 * or 30 seconds.
 */
using System;
using System.Linq;
using VectorLevel.Entities;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class SmashDamagePickup : GameObject
    {
        Vector2 mvPosition;

        Texture2D mSmashDamagePickupTex;
        Texture2D mSmashDamageParticleTex;

        bool mbSpawned;
        bool mbShouldRespawn;
        float mfRespawnTime;
        float mfRespawnDuration;
        static float sfLongRespawnDuration = 30.0f;
        static float sfShortRespawnDuration = 14.5f;

        bool mbCollected;

        float mfFadeOutTime;

        Emitter mEmitter;
        SoundEffect mPickupSFX;

        public SmashDamagePickup(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            mSmashDamagePickupTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/SmashDamage");
            mSmashDamageParticleTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/SmashDamageParticle");
            mPickupSFX = mGameInstance.Content.Load<SoundEffect>(@"Sounds/InGame/SmashDamage");
            mEmitter = new Emitter(new SuckerBehavior(500.0f, false), mGameInstance, mSmashDamageParticleTex, 10);

            Vector2 vOffset = new Vector2(mSmashDamagePickupTex.Width / 2.0f, mSmashDamagePickupTex.Height / 2.0f);
            Vector2 vRotatedOffset = Vector2.Transform(vOffset, Matrix.CreateRotationZ(Marker.Angle));
            
            mvPosition = Marker.Position + vRotatedOffset;

            mbCollected = false;
            mfFadeOutTime = 0.0f;


            mfFadeOutTime = 0.0f;
            mfRespawnTime = 0.0f;
            // Only NoRespawn and FastRespawn markers start visible. A plain marker starts
            // unspawned and first appears after the long wait.
            mbSpawned = _marker.MarkerType.Contains("NoRespawn") || _marker.MarkerType.Contains("FastRespawn");
            mbShouldRespawn = !_marker.MarkerType.Contains("NoRespawn");
            mfRespawnDuration = _marker.MarkerType.Contains("FastRespawn") ? sfShortRespawnDuration : sfLongRespawnDuration;
        }

        public void Spawn(Vector2 _vPosition)
        {
            //if spawning close to vehicle, don't respawn
            foreach (Player player in mGameInstance.Players.Values)
            {
                // If any living vehicle is within 100 pixels, the respawn is put off. The timer
                // restarts at zero while mbSpawned stays false, so a full wait follows.
                if (player.Vehicle.IsAlive && Vector2.Distance(mvPosition, player.Vehicle.Position) < 100)
                {
                    mbCollected = false;
                    mfFadeOutTime = 0.0f;

                    mfFadeOutTime = 0.0f;
                    mfRespawnTime = 0.0f;
                    return;
                }
            }

            mbCollected = false;
            mfFadeOutTime = 0.0f;

            mbSpawned = true;
            mfFadeOutTime = 0.0f;
            mfRespawnTime = 0.0f;
        }

        public void Collect()
        {
            mEmitter.SpawnParticles(mvPosition, 10);
            mbCollected = true;
            mPickupSFX.Play();
            
        }

        public void Unspawn()
        {
            mbSpawned = false;
        }

        public override void Update(float _fElapsedTime)
        {
           
            mEmitter.Update(_fElapsedTime);
            if (!mbSpawned)
            {
                // Reappearing needs the wait to be over, the game mode to have smash damage, and a
                // respawning marker. Until all three hold, Update returns early every frame.
                mfRespawnTime += _fElapsedTime;
                if (mfRespawnTime >= mfRespawnDuration && mGameInstance.GameMode.HasSmashDamage && mbShouldRespawn)
                {
                    Spawn(mvPosition);
                }
                else
                {
                    return;
                }
            }

            if (!mbCollected)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    // Only the first qualifying player, in the order of Players, collects the
                    // pickup.
                    if (player.Vehicle.IsAlive && Vector2.Distance(mvPosition, player.Vehicle.Position) < 50)
                    {

                        player.Vehicle.PickUpSmashDamage();
                        Collect();
                        break;
                    }
                }
            }


            


            if (mbCollected)
            {

                mfFadeOutTime += _fElapsedTime;
                // The 0.2 second limit matches DrawAbove, where the alpha 1 - t*5 reaches zero at
                // t = 0.2.
                if (mfFadeOutTime > 0.2f)
                {
                    Unspawn();
                }
            }
           

        }

        public override void DrawAbove()
        {
            if (mbSpawned)
            {

                Color drawColor = Color.White;
                float fScale = 1.0f;
                if (mbCollected)
                {
                    // For example, at t = 0.1 s the sprite is drawn at half alpha and scale 2, and
                    // at 0.2 s it is transparent at scale 3.
                    drawColor = new Color(1.0f, 1.0f, 1.0f) * Math.Max(0.0f, 1.0f - mfFadeOutTime * 5);
                    fScale = 1.0f + mfFadeOutTime * (1.0f / 0.1f);
                }

                mGameInstance.LevelRenderer.DrawSprite(mSmashDamagePickupTex, mvPosition, drawColor, Marker.Angle, new Vector2(mSmashDamagePickupTex.Width / 2.0f, mSmashDamagePickupTex.Height / 2.0f), fScale);
            }
            // The emitter is drawn even when unspawned, so collection particles keep showing after
            // the pickup disappears.
            mEmitter.Draw();
        }
    }
}
