////////////////////////////////////////////////////////////////////////////////

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

////////////////////////////////////////////////////////////////////////////////

namespace stenciL.InGame.HUD
{
	public class PlayerFrame
	{
		/// <summary>
		/// Fraction per second at which the shown health closes the gap to the real value.
		/// </summary>
		private const float sfHealthUpdateSpeed = 5f;
		
		private GameInstance mGameInstance;
		private Player mPlayer;
		private Texture2D mPlayerFrameTex, mPlayerColorIndicatorTex, mHealthBarTex;
		private float mfDisplayedHealth;
		private Vector2 mvPosition;
		private Texture2D mInfoFrameTex;
		/// <summary>
		/// Seconds left on the info box; the last second also controls its fade.
		/// </summary>
		private float mfInfoTime;
		private string mstrInfo;
		
		public PlayerFrame(GameInstance _gameInstance, Player _player)
		{
			mGameInstance = _gameInstance;
			mPlayer = _player;
			mPlayerFrameTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HUD/PlayerFrame");
			mPlayerColorIndicatorTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HUD/PlayerColorIndicator");
			mHealthBarTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HUD/HealthBar");
			mInfoFrameTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HUD/InfoFrame");
			
			mfDisplayedHealth = 0f;
			mfInfoTime = 0f;
			
			// Four frame slots, each the frame width plus 74, separated by three 40-pixel gaps
			// (120 in total), are centered horizontally; the player index picks the slot.
			float fWidthMargin = (NuclearWinter.Resolution.InternalMode.Width - (mPlayerFrameTex.Width + 74) * 4f - 120f) / 2f;
			mvPosition = new Vector2(fWidthMargin + (mPlayerFrameTex.Width + 74 + 40f) * (int)mPlayer.PlayerIndex, 40f);
		}
		
		public void Update(float _fElapsedTime)
		{
			mfInfoTime = Math.Max(0f, mfInfoTime - _fElapsedTime);
			
			if(mPlayer.Vehicle != null)
				mfDisplayedHealth = MathHelper.Lerp(mfDisplayedHealth, mPlayer.Vehicle.Health, _fElapsedTime * sfHealthUpdateSpeed);
		}
		
		public void Draw()
		{
			mGameInstance.Game.SpriteBatch.Draw(
				mPlayer.PlayerPicture,
				mvPosition,
				Color.White);
			
			mGameInstance.Game.SpriteBatch.Draw(
				mGameInstance.TeamSymbolTexs[mPlayer.PlayerTeam],
				mvPosition + new Vector2(-mGameInstance.TeamSymbolTexs[mPlayer.PlayerTeam].Width / 4, 64 - mGameInstance.TeamSymbolTexs[mPlayer.PlayerTeam].Height / 2),
				Color.White);
			
			mGameInstance.Game.SpriteBatch.Draw(
				mPlayerFrameTex,
				mvPosition + new Vector2(74f, 0f),
				Color.White);
			
			mGameInstance.Game.SpriteBatch.Draw(
				mPlayerColorIndicatorTex,
				mvPosition + new Vector2(81f, 7f),
				mPlayer.SkinColor);
			
			if(mPlayer.Vehicle != null)
			{
				// Two overlaid bars show the change. When losing health, the lagging bar is
				// half-transparent behind the solid real bar; when gaining, the roles swap. Widths
				// assume health runs from 0 to 100.
				Color displayedHealthColor = (mfDisplayedHealth < mPlayer.Vehicle.Health) ? Color.White : Color.White * 0.5f;
				
				mGameInstance.Game.SpriteBatch.Draw(
					mHealthBarTex,
					mvPosition + new Vector2(74f, 40f),
					new Rectangle(
						0, 0,
						(int)Math.Ceiling(mfDisplayedHealth * mHealthBarTex.Width / 100), mHealthBarTex.Height),
					displayedHealthColor);
			
				Color healthColor = (mfDisplayedHealth < mPlayer.Vehicle.Health) ? Color.White * 0.5f : Color.White;
			
				mGameInstance.Game.SpriteBatch.Draw(
					mHealthBarTex,
					mvPosition + new Vector2(74f, 40f),
					new Rectangle(
						0, 0,
						(int)Math.Ceiling(mPlayer.Vehicle.Health * mHealthBarTex.Width / 100), mHealthBarTex.Height),
					healthColor);
			}
			
			mGameInstance.Game.SpriteBatch.DrawString(
				mGameInstance.Game.SmallFont,
				mPlayer.PlayerName,
				mvPosition + new Vector2(126f, 7f),
				Color.White);
			
			if(mfInfoTime > 0f)
			{
				// Alpha equals the remaining time up to 1, so the box fades out over its final
				// second.
				Color infoFrameColor = Color.White * Math.Min(1f, mfInfoTime);
				
				mGameInstance.Game.SpriteBatch.Draw(
					mInfoFrameTex,
					mvPosition + new Vector2(74f, 60f),
					infoFrameColor);
				
				mGameInstance.Game.SpriteBatch.DrawString(
					mGameInstance.Game.SmallFont,
					mstrInfo,
					mvPosition + new Vector2(85f, 68f),
					infoFrameColor);
			}
		}
		
		public void DisplayInfo(string _strInfo)
		{
			// Shows for two seconds, with the last one fading.
			mfInfoTime = 2f;
			mstrInfo = _strInfo;
		}
	}
}
