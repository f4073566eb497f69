/*
 * A purely visual marker object that loads one texture and draws it above the level, rotated by
 * the marker angle around its centre; it has no body and its Update does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using VectorLevel.Entities;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class PipeCrack : GameObject
    {
		public PipeCrack(GameInstance _gameInstance, Marker _marker)
			: base(_gameInstance, _marker)
        {
			mPipeCrackTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/PipeCrack");

			// The rotated half-size offset turns the marker's corner position into the sprite
			// centre.
			Vector2 vCenter = new Vector2(mPipeCrackTex.Width / 2f, mPipeCrackTex.Height / 2f);
			Vector2 vPosition = Vector2.Transform(vCenter, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + vPosition;
        }
        
        public override void Update(float _fElapsedTime)
        {
        }

		public override void DrawAbove()
		{
			mGameInstance.LevelRenderer.DrawSprite(mPipeCrackTex, mvPosition, Color.White, Marker.Angle, new Vector2(mPipeCrackTex.Width / 2f, mPipeCrackTex.Height / 2f), 1);
		}

		#region Private Fields

		Vector2 mvPosition;

		Texture2D mPipeCrackTex;

		#endregion
    }
}
