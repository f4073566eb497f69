/*
 * Plays the credits as a game state: the CreditsPlayground level runs under CreditsMode with a
 * reduced HUD and the campaign music. Update pauses the instance while the window is inactive. It
 * switches to NextGameState when the player in charge presses Start or the instance has ended.
 * Each fade runs for about a fifth of a second over a black overlay, and Stop stops the instance
 * and unloads this state's content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;

using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.i18n;

namespace stenciL.GameStates
{
	public class GameStateCredits : GameState
	{
		/// <summary>
		/// Set from outside this class and passed directly to SwitchState when the credits end or
		/// are skipped.
		/// </summary>
		public GameState		NextGameState;

		private stenciL				mGame;
		private ContentManager		mContent;

		private float			mfFadeInTime;
		private float			mfFadeInProgress;
		private float			mfFadeOutTime;
		private float			mfFadeOutProgress;

		private GameInstance	mGameInstance;
		
		//= Constructor ======================================================//
		public GameStateCredits(stenciL _game)
			: base(_game)
		{
			mGame = _game;
			mContent = new ContentManager(mGame.Services, "Content");
		}

		//= Management =======================================================//
		public override void Start()
		{
			mfFadeInTime = 0f;
			mfFadeInProgress = 0f;
			mfFadeOutTime = 0f;
			mfFadeOutProgress = 0f;

			//= Creates the level ================================//
			mGameInstance = new GameInstance(mGame, "CreditsPlayground", false);
			// CreditsMode replaces the instance's game mode before Start, and the instance starts
			// at once with no countdown.
			mGameInstance.GameMode = new CreditsMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;
			
			foreach(Player lPlayer in mGameInstance.Players.Values)
			{
				lPlayer.SkinIndex = mGame.PlayerSkinIndices[(int) lPlayer.PlayerIndex];
                lPlayer.Vehicle.UpdatePlayerSkinTexs();
			}
				
			mGameInstance.Start();
			
			mGame.PlayMusic(mGame.CampaignSong);
			mGame.ResetElapsedTime();
		}

		public override void Stop()
		{
			mGameInstance.Stop();
			mGameInstance = null;
			
			mContent.Unload();
		}
		
		public override	bool	UpdateFadeIn(GameTime _time)
		{
			// Update runs before the progress check, so the final call that returns true also
			// updates. Progress is five times the elapsed seconds, so the fade takes about 0.2 s.
			Update(_time);
			
			if(mfFadeInProgress < 1f)
			{
				mfFadeInTime += (float) _time.ElapsedGameTime.TotalSeconds;
				mfFadeInProgress = mfFadeInTime * 5f;
				return false;
			}
			else
			{
				return true;
			}
		}
		
		public override void DrawFadeIn()
		{
			Draw();
			
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			Color lFadeInColor = Color.Black * (1f - mfFadeInProgress);
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), lFadeInColor);
			mGame.SpriteBatch.End();
		}
		
		public override	bool	UpdateFadeOut(GameTime _time)
		{
			Update(_time);
			
			if(mfFadeOutProgress < 1f)
			{
				mfFadeOutTime += (float) _time.ElapsedGameTime.TotalSeconds;
				mfFadeOutProgress = mfFadeOutTime * 5f;
				return false;
			}
			else
			{
				return true;
			}
		}
		
		public override void DrawFadeOut()
		{
			Draw();
			
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			Color lFadeOutColor = Color.Black * (mfFadeOutProgress);
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), lFadeOutColor);
			mGame.SpriteBatch.End();
		}
		
		public override void Update(GameTime _time)
		{
			// Losing focus pauses the credits. Skip and end checks run only while the window is
			// active and no switch is already in progress.
			mGameInstance.IsPaused = !mGame.IsActive;
			
			if(mGame.IsActive && !mGame.GameStateMgr.IsSwitching)
			{
				if(
					mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value) ||
					mGameInstance.HasEnded
				)
				{
					mGame.GameStateMgr.SwitchState(NextGameState);
				}
			}
			
			mGameInstance.Update(_time);
		}

		void	DrawMenu()
		{
		}

		public override void Draw()
		{
			mGameInstance.Draw();
			
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			mGame.SpriteBatch.End();
		}
	}
}
