/*
 * A level booster created from a marker. Each update it checks every player, pushes each living
 * vehicle within 50 units along the marker's angle (strength 5 when strong, 1 otherwise), and is
 * flagged active while any vehicle is in range. It draws the active texture while flagged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
	class Booster : GameObject
	{
		private Vector2 mvPosition;
		private Texture2D mBoosterTex;
		private Texture2D mActiveBoosterTex;
		private bool mbIsActive;
		private bool mbStrong;

		public Booster(GameInstance _gameInstance, Marker _marker, bool _bStrongBooster)
			: base(_gameInstance, _marker)
		{
			mBoosterTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/" + (_bStrongBooster ? "Strong" : "") + "Booster");
			mActiveBoosterTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/Active" + (_bStrongBooster ? "Strong" : "") + "Booster");
			mbStrong = _bStrongBooster;

			// The marker position is the texture's corner; rotating half the texture size by the
			// marker angle gives the centre.
			Vector2 tOffset = new Vector2(mBoosterTex.Width / 2f, mBoosterTex.Height / 2f);
			Vector2 tWorldOffset = Vector2.Transform(tOffset, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + tWorldOffset;
			mbIsActive = false;
		}

		public override void Update(float _fElapsedTime)
		{
			// Cleared every update, so the flag holds only while a vehicle is in range during this
			// frame.
			mbIsActive = false;
			foreach (Player ePlayer in mGameInstance.Players.Values) {
				if (ePlayer.Vehicle.IsAlive && Vector2.Distance(mvPosition, ePlayer.Vehicle.Position) < 50) {
					mbIsActive = true;
					if (mbStrong)
						ePlayer.Vehicle.ExternalBoost(Marker.Angle, 5);
					else
						ePlayer.Vehicle.ExternalBoost(Marker.Angle, 1);
				}
			}
		}

		public override void DrawUnder()
		{
			Texture2D tTex = IsActive ? mActiveBoosterTex : mBoosterTex;
			// Both textures use the inactive texture's size for the origin.
			mGameInstance.LevelRenderer.DrawSprite(tTex, mvPosition, Color.White, Marker.Angle, new Vector2(mBoosterTex.Width / 2f, mBoosterTex.Height / 2f), 1f);
		}

		public Vector2 Position
		{
			get { return mvPosition; }
		}

		public bool IsActive
		{
			get { return mbIsActive; }
			set { mbIsActive = value; }
		}
	}
}
