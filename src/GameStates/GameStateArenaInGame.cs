/*
 * Runs one arena match as a game state. Start builds the pause and options menus and the
 * GameInstance for the chosen level and rules, applies each player's skin, and schedules a
 * Ready/Set/Fight countdown on a Timeline that starts the match at 3 seconds. Update treats a
 * non-empty menu stack as paused. It opens the pause menu when a playing pad disconnects, when the
 * window loses focus or when Start is pressed, and it sends pad input to the menu while paused.
 * The fade methods keep updating the match under a black overlay. Stop silences vibration, adds
 * victories for the winning team and commits the match stats.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;

using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.i18n;

namespace stenciL.GameStates
{
	public class GameStateArenaInGame : GameState
	{
		/// <summary>
		/// Copied from the game instance at the end of Start so other states can read them; Stop
		/// also relies on both.
		/// </summary>
		public GameMode		GameMode;
		public MatchGamerStats	MatchGamerStats;
		public string			LevelName;

		private stenciL				mGame;
		private ContentManager		mContent;

		/// <summary>
		/// Seconds elapsed in each fade and the progress derived from them. Start resets all four
		/// so the state fades again each time it starts.
		/// </summary>
		private float			mfFadeInTime;
		private float			mfFadeInProgress;
		private float			mfFadeOutTime;
		private float			mfFadeOutProgress;

		private GameInstance	mGameInstance;

		/// <summary>
		/// Recomputed every Update. While true, Resume does nothing and backing out of the last
		/// pause menu is refused, so play cannot continue without that pad.
		/// </summary>
		private bool				mbActiveGamePadDisconnected;
		
		private Timeline			mTimeline;

		private Texture2D		mMenuFrameTex;
		private Menu			mMenu;
		private VectorUI.UISheet mPauseMenuControlsSheet;
		/// <summary>
		/// These lists are pushed onto the menu stack: the pause list at the bottom, with the
		/// options list pushed on top of it.
		/// </summary>
		private System.Collections.Generic.List<MenuEntry> mlPauseMenu;
		private System.Collections.Generic.List<MenuEntry> mlOptionsMenu;
		private MenuEntry		mSFXVolumeMenuEntry;
		private MenuEntry		mMusicVolumeMenuEntry;
		private MenuEntry		mVibrationMenuEntry;

		//= Constructor ======================================================//
		public GameStateArenaInGame(stenciL _game)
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
			
			mPauseMenuControlsSheet = new VectorUI.UISheet(mGame, mContent.Load<VectorLevel.LevelDesc>("UI/PauseMenuControls"), mGame.UIStyle);
			// Setup the menus
			mlPauseMenu = new System.Collections.Generic.List<MenuEntry>();
			mlPauseMenu.Add(new MenuEntry(Strings.MenuItemResume, OnMenuItemResume));
			mlPauseMenu.Add(new MenuEntry(Strings.MenuItemOptions, OnMenuItemOptions));
			mlPauseMenu.Add(new MenuEntry(Strings.MenuItemExit, OnMenuItemExit));
			
			mlOptionsMenu = new System.Collections.Generic.List<MenuEntry>();
			// Sliders start from the saved settings and run from 0 to 100. They are created with a
			// null action, so A and Start never activate them.
			mSFXVolumeMenuEntry = new MenuEntry(Strings.MenuItemSFXVolume, null, mGame.SaveDataHandler.SFXVolume, 0, 100, OnOptionSliderChanged);
			mSFXVolumeMenuEntry.SliderValueUnit = "%";
			mlOptionsMenu.Add(mSFXVolumeMenuEntry);
			
			mMusicVolumeMenuEntry = new MenuEntry(Strings.MenuItemMusicVolume, null, mGame.SaveDataHandler.MusicVolume, 0, 100, OnOptionSliderChanged);
			mMusicVolumeMenuEntry.SliderValueUnit = "%";
			mlOptionsMenu.Add(mMusicVolumeMenuEntry);
            
			// Vibration is a 0..1 slider, starting at 1 when the saved flag is true.
			mVibrationMenuEntry = new MenuEntry(Strings.MenuItemVibration, null, mGame.SaveDataHandler.Vibration ? 1 : 0, 0, 1, OnMenuItemVibration);
			mVibrationMenuEntry.SliderValueUnit = "on/off";
			mlOptionsMenu.Add(mVibrationMenuEntry);

			
			mMenuFrameTex = mContent.Load<Texture2D>("Sprites/PauseMenu/PauseMenuFrame");
			// The menu starts with an empty stack, so the match starts unpaused.
			mMenu = new Menu(mGame, null);
			
			//= Creates the level ================================//
			mGameInstance = new GameInstance(mGame, LevelName, mGame.PlayerSetup.PlayerTeams, false);
			// Rules are read from the arena selection state, which needs to hold them before this
			// state starts.
			mGameInstance.SetupGameMode(mGame.ArenaSelect.GameModeRules, mGame.ArenaSelect.GameModeRulesDef);
            
			foreach(Player lPlayer in mGameInstance.Players.Values)
			{
				// The skin comes from the per-pad index table, and the textures are rebuilt after
				// it is set.
				lPlayer.SkinIndex = mGame.PlayerSkinIndices[(int) lPlayer.PlayerIndex];
                lPlayer.Vehicle.UpdatePlayerSkinTexs();
			}
			
			// The camera stays zoomed out through the countdown. The 3-second event zooms in and
			// starts the instance, so gameplay begins only then.
			mGameInstance.Camera.ZoomedOut = true;
			
			mTimeline = new Timeline();
			// Times are seconds of unpaused play, because Update advances the timeline only while
			// the match is not paused.
			mTimeline.AddEvent(new TimelineEvent(0.5f, () => mGameInstance.DisplayAnimatedText(Strings.CountdownReady, Color.White, 0.8f) ));
			mTimeline.AddEvent(new TimelineEvent(1.5f, () => mGameInstance.DisplayAnimatedText(Strings.CountdownSet, Color.White, 0.8f) ));
			mTimeline.AddEvent(new TimelineEvent(2.5f, () => mGameInstance.DisplayAnimatedText(Strings.CountdownFight, Color.White, 1.5f) ));
			mTimeline.AddEvent(new TimelineEvent(3f, () => {
				mGameInstance.Camera.ZoomedOut = false;
				mGameInstance.Start();
			} ));
			
			GameMode = mGameInstance.GameMode;
			MatchGamerStats = mGameInstance.MatchGamerStats;
			
			mGame.PlayMusic(mGame.ArenaSong);
			mGame.ResetElapsedTime();
		}
		
		public override	void	Stop()
		{
			// All four pads are cleared so none keeps rumbling after the match.
			GamePad.SetVibration(PlayerIndex.One, 0f, 0f);
			GamePad.SetVibration(PlayerIndex.Two, 0f, 0f);
			GamePad.SetVibration(PlayerIndex.Three, 0f, 0f);
			GamePad.SetVibration(PlayerIndex.Four, 0f, 0f);

			// Each present player whose team index equals this winning team gets one victory
			// before the stats are committed.
			int winningTeam = GameMode.GetWinningTeam().TeamIndex;

			// Count our victories
			for (int playerIndex = 0; playerIndex < stenciL.MaxPlayers; ++playerIndex)
			{
				// Pad slots without a player are skipped. The dictionary key is the same index
				// used into the stats data array.
				if (mGameInstance.Players.ContainsKey(playerIndex))
				{
					var player = mGameInstance.Players[playerIndex];
					if (player.PlayerTeam == winningTeam)
					{
						MatchGamerStats.MatchGamerStatsData[playerIndex].Victories++;
					}
				}
			}

			// Stats are committed while the instance still exists, before it is stopped and
			// released.
			mGameInstance.CommitMatchStats();

			mGameInstance.Stop();
            mGameInstance = null;
		}
        private void    OnMenuItemResume(Menu _menu)
        {
            // While a playing pad is disconnected, Resume leaves the pause menu on screen.
            if (!mbActiveGamePadDisconnected)
            {
                _menu.Stack.Pop();
            }
        }
		
		private void	OnMenuItemOptions(Menu _menu)
		{
			// Pushes the options list over the pause list and selects its first entry.
			_menu.Stack.Push(mlOptionsMenu);
			_menu.EntryIndex = 0;
		}
        
		private void	OnOptionSliderChanged(Menu _menu)
		{
			// Both volume sliders share this callback, so both values are copied on every change.
			// The audio systems take 0..1, so 75 becomes 0.75. The settings are saved only when
			// backing out of the options menu.
			mGame.SaveDataHandler.SFXVolume = mSFXVolumeMenuEntry.SliderValue;
			mGame.SaveDataHandler.MusicVolume = mMusicVolumeMenuEntry.SliderValue;
			
			SoundEffect.MasterVolume = mGame.SaveDataHandler.SFXVolume / 100f;
			MediaPlayer.Volume = mGame.SaveDataHandler.MusicVolume / 100f;
		}
        
		void	OnMenuItemVibration(Menu _menu)
		{
			// Any non-zero slider value turns vibration on.
			mGame.SaveDataHandler.Vibration = (mVibrationMenuEntry.SliderValue != 0);
		}

		private void	OnMenuItemExit(Menu _menu)
		{
			// Exiting goes to the stats screen showing this match, the same as when the match ends
			// on its own.
			mGame.ArenaStats.DisplayLastMatchStats = true;
			mGame.GameStateMgr.SwitchState(mGame.ArenaStats);
		}

		public override	bool	UpdateFadeIn(GameTime _time)
		{
			// Progress is three times the elapsed seconds, so the fade lasts about a third of a
			// second. The check uses the previous call's progress, so the call that pushes
			// progress past 1 still updates and returns false, and the next call returns true
			// without updating.
			mfFadeInTime += (float) _time.ElapsedGameTime.TotalSeconds;
			
			if(mfFadeInProgress <= 1f)
			{
				mfFadeInProgress = mfFadeInTime * 3f;
				Update(_time);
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
			
			mGame.SpriteBatch.Begin();
			// The overlay goes from opaque black toward clear as progress rises.
			Color lFadeInColor = Color.Black * (1f - mfFadeInProgress);
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), lFadeInColor);
			mGame.SpriteBatch.End();
		}
		
		public override	bool	UpdateFadeOut(GameTime _time)
		{
			mfFadeOutTime += (float) _time.ElapsedGameTime.TotalSeconds;
			
			if(mfFadeOutProgress <= 1f)
			{
				mfFadeOutProgress = mfFadeOutTime * 3f;
				Update(_time);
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
			
			mGame.SpriteBatch.Begin();
			// The overlay darkens from clear to black as progress rises.
			Color lFadeOutColor = Color.Black * (mfFadeOutProgress);
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), lFadeOutColor);
			mGame.SpriteBatch.End();
		}
		
		public override void Update(GameTime _time)
		{
			float lfElapsedTime = (float) _time.ElapsedGameTime.TotalSeconds;
			PlayerIndex lActivatingPlayer;
			
			// Cleared first, so it drops back to false once every playing pad is connected again.
			mbActiveGamePadDisconnected = false;
			
			foreach(Player lPlayer in mGameInstance.Players.Values)
			{
				if(!mGame.GamePadMgr.GamePadStates[(int)lPlayer.PlayerIndex].IsConnected)
				{
					mbActiveGamePadDisconnected = true;
				}
			}
			
			// Pause is read from the stack before input is handled. A menu pushed below therefore
			// pauses the game only from the next frame, and this frame's timeline and instance
			// updates still run unpaused.
			mGameInstance.IsPaused = (mMenu.Stack.Count > 0);
			
			// No pause or menu input is handled while a state switch is in progress.
			if(!mGame.GameStateMgr.IsSwitching)
			{
				if(!mGameInstance.IsPaused)
				{
					// A lost pad or lost focus pauses at any time. Start pauses only while the
					// game mode is not completed.
					if(mbActiveGamePadDisconnected || !mGame.IsActive)
					{
						mGame.MenuValidateSFX.Play();
						mMenu.Stack.Push(mlPauseMenu);
					}
					else if(!mGameInstance.GameMode.IsCompleted())
					{
						if(
							mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, null, out lActivatingPlayer)
						)
						{
							mGame.MenuValidateSFX.Play();
							mMenu.Stack.Push(mlPauseMenu);
						}
					}
				}
				else if(mGame.IsActive)
				{
					// Menu updates and menu input happen only while the window is active.
					mPauseMenuControlsSheet.Update(lfElapsedTime, false);
					mMenu.Update(lfElapsedTime);
					
					if(mMenu.Stack.Count > 0)
					{
						if(
							mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, null, out lActivatingPlayer) ||
							mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, null, out lActivatingPlayer)
						  )
						{
							// Entries with no action, such as the sliders, ignore A and Start.
							if(mMenu.Stack.Peek()[mMenu.EntryIndex].Action != null)
							{
								mMenu.ActivateEntry();
							}
						}
						else if(
							mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, null, out lActivatingPlayer) ||
							mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, null, out lActivatingPlayer)
						)
						{
							// Backing out is refused only when it would close the last pause menu
							// while a pad is disconnected. Leaving the options menu saves the
							// settings changed there.
							if(mMenu.Stack.Count > 1 || !mbActiveGamePadDisconnected)
							{
								if(mMenu.Stack.Peek() == mlOptionsMenu)
								{
									mGame.SaveDataHandler.SaveGameSettings();
								}
								
								mMenu.PopMenu();
							}
						}
						else if(mMenu.CanInteract)
						{
							if(
							   	mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, null, out lActivatingPlayer)  ||
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, null, out lActivatingPlayer)
							  )
							{
								mMenu.MoveDown();
							}
							else if(
							   	mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, null, out lActivatingPlayer)  ||
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, null, out lActivatingPlayer)
							  )
							{
								mMenu.MoveUp();
							}
							else if(
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, null, out lActivatingPlayer)  ||
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, null, out lActivatingPlayer)
							)
							{
								mMenu.MoveLeft();
							}
							else if(
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, null, out lActivatingPlayer)  ||
								mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, null, out lActivatingPlayer)
							)
							{
								mMenu.MoveRight();
							}
						}
					}
				}
			}
			
			// The countdown advances only while the match is unpaused.
			if(!mGameInstance.IsPaused)
			{
				mTimeline.Update(lfElapsedTime);
			}
			
			if(mGame.IsActive)
			{
				// A finished match switches to the stats screen. The IsSwitching check stops the
				// switch from being requested again during the transition.
				if(mGameInstance.HasEnded && !mGame.GameStateMgr.IsSwitching)
				{
					mGame.ArenaStats.DisplayLastMatchStats = true;
					mGame.GameStateMgr.SwitchState(mGame.ArenaStats);
				}
			}
			
			// The instance is updated every frame, including while paused and during the fades.
			mGameInstance.Update(_time);
		}
		
		public override void Draw()
		{
			mGameInstance.Draw();
			
			if(mMenu.Stack.Count > 0)
			{
				mPauseMenuControlsSheet.Draw();
				
				mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
				
				// Centers the frame texture on the internal resolution. Menu entries and the title
				// are placed relative to its top-left corner.
				Vector2 lOffset = new Vector2(
					InternalMode.Width / 2f - mMenuFrameTex.Width / 2f,
					InternalMode.Height / 2f - mMenuFrameTex.Height / 2f
				);
				mGame.SpriteBatch.Draw(mMenuFrameTex, lOffset, Color.White);
				// The menu color follows the skin of the player in charge. PlayerInCharge is read
				// with .Value, so it has to hold a player here.
				mMenu.Draw(lOffset + new Vector2(50f, 150f), Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int) mGame.PlayerInCharge.Value]]);
				// The title says the pad is disconnected rather than paused when that is why the
				// menu is open.
				string lStringPaused = mbActiveGamePadDisconnected ? Strings.GamePadDisconnected : Strings.GamePaused;
				mGame.DrawBlurredText(mGame.BigFont, lStringPaused, new Vector2(InternalMode.Width / 2f  - mGame.BigFont.MeasureString(lStringPaused).X / 2f, lOffset.Y + 75f), Color.White);
				mGame.SpriteBatch.End();
			}
		}
	}
}
