/*
 * A healing pickup at its marker that starts hidden and appears once it has been hidden for ten
 * seconds and the game mode allows collectible respawn. It heals the first living nearby player by
 * 10, then grows and fades for 0.2 seconds before hiding again. Update drives this cycle through
 * Spawn, Collect and Unspawn. DrawAbove draws the sprite only while it is spawned but always draws
 * the emitter, so the collect burst outlives the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using VectorLevel.Entities;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class HealthPickup : GameObject
    {
		public HealthPickup(GameInstance _gameInstance, Marker _marker)
			: base(_gameInstance, _marker)
        {
            mHealthPickupTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HealthPickup");
            mHealthParticleTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HealthParticle");

            mPickupSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/HealthPickup");

            mEmitter = new Emitter(new SuckerBehavior(500, false), mGameInstance, mHealthParticleTex, 10);

			// The marker position is the sprite's rotated corner; rotating the half-size by the
			// marker angle gives the centre. For example, a 64×64 texture at angle 0 gives an
			// offset of (32, 32).
			Vector2 vCenter = new Vector2(mHealthPickupTex.Width / 2f, mHealthPickupTex.Height / 2f);
			Vector2 vPosition = Vector2.Transform(vCenter, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + vPosition;

            mbSpawned = false;
            mfRespawnTime = 0;
        }

        public void Spawn(Vector2 _vPosition)
        {
            mbCollected = false;
            mfFadeOutTime = 0;

            mbSpawned = true;
            mfRespawnTime = 0;
            mfFadeOutTime = 0;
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
                mfRespawnTime += _fElapsedTime;
                // Both conditions are needed, and until then Update returns before any collection
                // test. The timer keeps growing while the mode forbids respawn, so the pickup
                // appears at once when the mode allows it.
                if (mfRespawnTime >= sfRespawnDuration && mGameInstance.GameMode.CollectibleRespawn)
                {
                    Spawn(mvPosition);
                }
                else
                    return;
            }


            if (!mbCollected)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    if (player.Vehicle.IsAlive)
                    {
                        // The test is within 50 pixels of the centre; players are tested in
                        // Players.Values order, and the break lets only the first one heal.
                        if (Vector2.Distance(mvPosition, player.Vehicle.Position) < 50)
                        {
                            // We've got a pickup!
                            player.Vehicle.Heal(10);
                            Collect();
							break;
                        }
                    }
                }
            }

            if (mbCollected)
            {
                mfFadeOutTime += _fElapsedTime;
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
                Color cTint = Color.White;

                float fScale = 1f;
                if (mbCollected)
                {
                    // Over the 0.2-second fade, alpha falls as 1 − 5t and reaches 0 at 0.2, while
                    // scale grows as 1 + 10t and reaches 3.
                    cTint = new Color(1f, 1f, 1f) * Math.Max(0, 1 - mfFadeOutTime * 5f);
                    fScale = 1 + mfFadeOutTime * 10f;
                }

                mGameInstance.LevelRenderer.DrawSprite(mHealthPickupTex, mvPosition, cTint, Marker.Angle, new Vector2(mHealthPickupTex.Width / 2f, mHealthPickupTex.Height / 2f), fScale);
            }
			mEmitter.Draw();
		}

        #region Private Fields

		static float sfRespawnDuration = 10f;

        Vector2 mvPosition;

        Texture2D mHealthPickupTex;
        Texture2D mHealthParticleTex;

        bool mbSpawned;
        float mfRespawnTime;

        bool mbCollected;
        float mfFadeOutTime;

        Emitter mEmitter;
        SoundEffect mPickupSFX;

        #endregion
    }
}
