/*
 * A one-time collectible that Start spawns only if its marker name is not among the game
 * instance's saved collected stars. When a living player's vehicle comes within 50 pixels, it
 * credits that player, reports the star by marker name, plays a sound, then grows and fades for
 * 0.2 seconds before hiding. Nothing in this class spawns it again once hidden.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using VectorLevel.Entities;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class StarPickup : GameObject
    {
		public StarPickup(GameInstance _gameInstance, Marker _marker)
			: base(_gameInstance, _marker)
        {
			mPointPickupTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/PointPickup");
			mPickupSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/PointPickup");

			Vector2 vCenter = new Vector2(mPointPickupTex.Width / 2f, mPointPickupTex.Height / 2f);
			Vector2 vPosition = Vector2.Transform(vCenter, Matrix.CreateRotationZ(Marker.Angle));

			mvPosition = Marker.Position + vPosition;

			mbSpawned = false;
		}

		public override void Start()
		{
			// Marker.Name is the key shared with NotifyStarPickedUp; when it is already saved, the
			// star never spawns, and Update and DrawAbove return at once.
			if (!mGameInstance.SavedCollectedStarPickUps.Contains(Marker.Name))
			{
				Spawn(Marker.Position);
			}
		}

		public void Spawn(Vector2 _vPosition)
		{
			mbCollected = false;
			mfFadeOutTime = 0;

			mbSpawned = true;
			mfFadeOutTime = 0;
		}

        public void Collect()
        {
			mGameInstance.GameMode.NotifyStarPickedUp(null, Marker.Name);
			mbCollected = true;

			mPickupSFX.Play();
        }

        public void Unspawn()
        {
            mbSpawned = false;
        }

        public override void Update(float _fElapsedTime)
        {
			if (!mbSpawned)
				return;

            if (!mbCollected)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    if (player.Vehicle.IsAlive)
                    {
                        if (Vector2.Distance(mvPosition, player.Vehicle.Position) < 50)
                        {
                            // We've got a pickup!
							mGameInstance.GameMode.NotifyPointPickedUp(player);
							Collect();
							break;
                        }
                    }
                }
            }

            if (mbCollected)
            {
                mfFadeOutTime += _fElapsedTime;
                // The 0.2 seconds matches the fade in DrawAbove, where alpha 1 − 5t reaches zero.
                if (mfFadeOutTime > 0.2f)
                {
                    Unspawn();
                }
            }
        }

		public override void DrawAbove()
		{
			if (!mbSpawned)
				return;

			Color cTint = Color.White;
			float fScale = 1f;
			if (mbCollected)
			{
				cTint = new Color(1f, 1f, 1f) * Math.Max(0, 1 - mfFadeOutTime * 5f);
				fScale = 1 + mfFadeOutTime * 10f;
			}

			mGameInstance.LevelRenderer.DrawSprite(mPointPickupTex, mvPosition, cTint, Marker.Angle, new Vector2(mPointPickupTex.Width / 2f, mPointPickupTex.Height / 2f), fScale);
		}

		#region Private Fields

		Vector2 mvPosition;

		Texture2D mPointPickupTex;

		bool mbSpawned;

		bool mbCollected;
		float mfFadeOutTime;

		SoundEffect mPickupSFX;

		#endregion
    }
}
