/*
 * Runs the title screen and main menu over a live playground match that plays in the background.
 * Start builds the match, assets and, if a player already has control, the main menu. Otherwise
 * the stack stays empty and a looping video with a "press start" prompt is shown until a pad
 * presses A. Update routes that player's pad input to the menu stack, which holds lists of entries
 * whose callbacks change saved options or switch game states. Draw passes DrawMenu to the match so
 * the menu renders inside the scene, then overlays the logo, version text and a white blink. Stop
 * releases everything Start created, so the state can be started again.
 */
using System;
using System.Collections.Generic;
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
using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameModes;

namespace stenciL.GameStates
{
    public class GameStateMainMenu : GameState
    {
        /// <summary>
        /// The game object, which owns shared fonts, the sprite batch, save data, pad input and the
        /// state manager used throughout.
        /// </summary>
        private stenciL mGame;
        /// <summary>
        /// A content manager private to this state, so Unload in Stop frees only the logo and video
        /// loaded here.
        /// </summary>
        private ContentManager mContent;
        
        /// <summary>
        /// Seconds spent fading; each progress value is five times its time, so a fade lasts 0.2
        /// seconds.
        /// </summary>
        private float mfFadeInTime;
        private float mfFadeInProgress;

        private float mfFadeOutTime;
        private float mfFadeOutProgress;

        /// <summary>
        /// Measured size of the "press start" text, used to centre it; it is measured again when
        /// control is released, after a language change.
        /// </summary>
        private Vector2 mvPressStartSize;
        private AnimatedValue mPressStartFade;

        /// <summary>
        /// Holds the stack of entry lists; an empty stack means the "press start" screen is showing
        /// instead of a menu.
        /// </summary>
        private Menu mMenu;
        private List<MenuEntry> mlMainMenu;
        private List<MenuEntry> mlPlayMenu;
        private List<MenuEntry> mlOptionsMenu;
        /// <summary>
        /// Kept as fields so the slider callbacks can read their current SliderValue.
        /// </summary>
        private MenuEntry mSFXVolumeMenuEntry;
        private MenuEntry mMusicVolumeMenuEntry;
        private MenuEntry mVibrationMenuEntry;
        private MenuEntry mLanguageMenuEntry;
        private MenuEntry mScreenSizeMenuEntry;
        /// <summary>
        /// Built once in Start rather than in CreateMainMenu; it is only added to the main menu in
        /// trial mode.
        /// </summary>
        private MenuEntry mBuyMenuEntry;

        private Texture2D mLogoTex;
        private string mstrVersionText;

        private VideoPlayer mVideoPlayer;
        private Video mDemoVideo;

        /// <summary>
        /// Drives the full-screen white overlay drawn last in Draw; its alpha is the current value.
        /// </summary>
        private AnimatedValue mBlinkAnim;

        /// <summary>
        /// The background match; it is created in Start and set to null in Stop, so OnActivated and
        /// Update rely on Start having run.
        /// </summary>
        private GameInstance mGameInstance;

        public GameStateMainMenu(stenciL _game)
            : base(_game)
        {
            mGame = _game;
            mContent = new ContentManager(mGame.Services, "Content");
        }

        public override void OnActivated()
        {
            // Requires Start to have run, since the instance is created there.
            mGameInstance.ResetRendering();
        }

        public override void Start()
        {
            mfFadeInTime = 0.0f;
            mfFadeInProgress = 0.0f;

            mfFadeOutTime = 0.0f;
            mfFadeOutProgress = 0.0f;

            // The instance is restarted fresh on every Start, and each player is given the skin
            // saved on the game before it starts.
            mGameInstance = new GameInstance(mGame, "MainMenuPlayground", true);
            mGameInstance.GameMode = new PlaygroundMode(mGameInstance);
            mGameInstance.DisplayFullHUD = false;

            foreach ( Player player in mGameInstance.Players.Values )
            {
                player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
                player.Vehicle.UpdatePlayerSkinTexs();
            }

            mGameInstance.Start();

            // Assets
            mLogoTex = mContent.Load<Texture2D>("Sprites/Menu/BravoNorLogo");
            SetupVersionString();

            mvPressStartSize = mGame.BigFont.MeasureString(Strings.PressStart);
            mPressStartFade = new SmoothValue(0.5f, 1.0f, 1.0f, 0.2f, AnimationLoop.PingPong);

            mGame.ResetTournament();
            mBuyMenuEntry = new MenuEntry(Strings.MenuItemBuy, OnMenuItemBuy);

            // Menus
            mMenu = new Menu(mGame, null);
            // A player already in charge, for example after coming back from another state, skips
            // the "press start" screen: their vehicle is disabled and the main menu with menu
            // lighting is shown at once.
            if (mGame.PlayerInCharge.HasValue)
            {
                mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = true;

                CreateMainMenu();
                mMenu.Stack.Push(mlMainMenu);

                mGameInstance.LightMap.AmbientLightColor = mGameInstance.MenuAmbientLightColor;
            }

            mBlinkAnim = new BounceValue(1, 0, 0.3f, 3);
            // Setting the time to the duration leaves the blink finished, so no white flash plays
            // on entry; OnDeviceSelected rewinds it to 0 to flash once.
            mBlinkAnim.Time = mBlinkAnim.Duration;

            mDemoVideo = mContent.Load<Video>("Movies/Intro01");
            // The video is looped and muted so the menu music keeps playing under it.
            mVideoPlayer = new VideoPlayer();
            mVideoPlayer.Play(mDemoVideo);
            mVideoPlayer.IsLooped = true;
            mVideoPlayer.IsMuted = true;

            mGame.PlayMusic(mGame.MenuSong);
            // Resets the game's elapsed-time tracking after the loading above.
            mGame.ResetElapsedTime();
        }

        /// <summary>
        /// Builds the options entries from the saved settings and must run before mlOptionsMenu is
        /// pushed. Each slider is bounded by its min and max, and its callback writes the new value
        /// back to save data.
        /// </summary>
        private void CreateOptionsMenu()
        {
            mlOptionsMenu = new List<MenuEntry>();
            mSFXVolumeMenuEntry = new MenuEntry(
                Strings.MenuItemSFXVolume,
                null,
                mGame.SaveDataHandler.SFXVolume,
                0,
                100,
                OnOptionSliderChanged
            );
            mSFXVolumeMenuEntry.SliderValueUnit = "%";
            mlOptionsMenu.Add(mSFXVolumeMenuEntry);

            mMusicVolumeMenuEntry = new MenuEntry(
                Strings.MenuItemMusicVolume,
                null,
                mGame.SaveDataHandler.MusicVolume,
                0,
                100,
                OnOptionSliderChanged
            );
            mMusicVolumeMenuEntry.SliderValueUnit = "%";
            mlOptionsMenu.Add(mMusicVolumeMenuEntry);

            // Vibration is a 0..1 slider: 1 for on, 0 for off, turned back into a bool by
            // OnMenuItemVibration.
            mVibrationMenuEntry = new MenuEntry(
                Strings.MenuItemVibration,
                null,
                mGame.SaveDataHandler.Vibration ? 1 : 0,
                0,
                1,
                OnMenuItemVibration
            );
            mVibrationMenuEntry.SliderValueUnit = "on/off";
            mlOptionsMenu.Add(mVibrationMenuEntry);

            // The slider value is an index into SupportedLanguages, so its range is 0..Count-1 and
            // its shown label is replaced by that list's entry.
            mLanguageMenuEntry = new MenuEntry(
                Strings.Language,
                null,
                mGame.SaveDataHandler.Language,
                0,
                mGame.SaveDataHandler.SupportedLanguages.Count - 1,
                OnOptionLanguageChanged
            );
            mLanguageMenuEntry.SliderValueOverride = mGame.SaveDataHandler.SupportedLanguages[mLanguageMenuEntry.SliderValue];
            mlOptionsMenu.Add(mLanguageMenuEntry);

            // Screen size runs from 80 to 120 percent in steps of 1; OnScreenSizeChange applies it
            // to the camera and sprite matrix.
            mScreenSizeMenuEntry = new MenuEntry(
                Strings.ScreenSize,
                null,
                mGame.SaveDataHandler.ScreenSize,
                80,
                120,
                OnScreenSizeChange
            );
            mScreenSizeMenuEntry.SliderStep = 1;
            mScreenSizeMenuEntry.SliderValueUnit = "%";
            mlOptionsMenu.Add(mScreenSizeMenuEntry);
        }

        /// <summary>
        /// Builds "major.minor.build" from the running assembly's version, e.g. 1.2.30, and appends
        /// a trial marker and a fixed suffix.
        /// </summary>
        private void SetupVersionString()
        {
            mstrVersionText =
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." +
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
            if (mGame.IsTrialMode)
                mstrVersionText += " DEMO";
            mstrVersionText += " - VEHICLEARENA.EXAMPLE";
        }

        /// <summary>
        /// Rebuilds every menu list from the current strings, which is why OnOptionLanguageChanged
        /// calls it to relabel the entries. In trial mode it inserts the Buy entry after Controls
        /// and marks the Hall of Fame, Achievements and Tournament entries as locked.
        /// </summary>
        private void CreateMainMenu()
        {
            SetupVersionString();
            
            CreateOptionsMenu();

            mlMainMenu = new List<MenuEntry>();
            mlMainMenu.Add(new MenuEntry(Strings.MenuItemPlay, OnMenuItemPlay));
            mlMainMenu.Add(new MenuEntry(Strings.MenuItemControls, OnMenuControls));
            if (mGame.IsTrialMode)
            {
                mlMainMenu.Add(mBuyMenuEntry);
            }
            mlMainMenu.Add(new MenuEntry(Strings.MenuItemOptions, OnMenuItemOptions));
            MenuEntry hallOfFameMenuEntry = new MenuEntry(Strings.MenuItemHallOfFame, OnMenuItemHallOfFame);
            hallOfFameMenuEntry.IsLocked = mGame.IsTrialMode;
            mlMainMenu.Add(hallOfFameMenuEntry);
            MenuEntry achivementsMenuEntry = new MenuEntry(Strings.MenuItemAchievements, OnMenuItemAchievements);
            achivementsMenuEntry.IsLocked = mGame.IsTrialMode;
            mlMainMenu.Add(achivementsMenuEntry);
            mlMainMenu.Add(new MenuEntry(Strings.MenuItemCredits, OnMenuItemCredits));
            mlMainMenu.Add(new MenuEntry(Strings.MenuItemQuit, OnMenuItemQuit));

            mlPlayMenu = new List<MenuEntry>();
            mlPlayMenu.Add(new MenuEntry(Strings.MenuItemSingleArena, OnMenuItemSingleArena));
            MenuEntry tournamentMenuItem = new MenuEntry(Strings.MenuItemTournament, OnMenuItemTournament);
            if (mGame.IsTrialMode)
                tournamentMenuItem.IsLocked = true;
            mlPlayMenu.Add(tournamentMenuItem);
            mlPlayMenu.Add(new MenuEntry(Strings.MenuItemCampaign, OnMenuItemCampaign));
        }

        /// <summary>
        /// Disposes the video, stops the match and unloads this state's content; Start must run
        /// again before the state is used.
        /// </summary>
        public override void Stop()
        {
            mVideoPlayer.Dispose();
            mGameInstance.Stop();
            mGameInstance = null;
            mContent.Unload();
        }

        /// <summary>
        /// Keeps the scene running during the fade and reports done once progress reaches 1.
        /// Example: after 0.1 s progress is 0.5; by 0.2 s it is 1 and the call returns true.
        /// </summary>
        public override bool UpdateFadeIn(GameTime _time)
        {
            Update(_time);
            if (mfFadeInProgress < 1.0f)
            {
                mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
                mfFadeInProgress = mfFadeInTime * 5;
                return false;
            }
            return true;
        }

        public override void DrawFadeIn()
        {
            Draw();

            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
            // The black overlay's alpha falls as progress rises, revealing the scene.
            Color c = Color.Black * (1.0f - mfFadeInProgress);
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), c);
            mGame.SpriteBatch.End();
        }

        /// <summary>
        /// Same timing as UpdateFadeIn: five times the elapsed seconds, so the fade lasts 0.2
        /// seconds.
        /// </summary>
        public override bool UpdateFadeOut(GameTime _time)
        {
            Update(_time);
            if (mfFadeOutProgress < 1.0f)
            {
                mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
                mfFadeOutProgress = mfFadeOutTime * 5;
                return false;
            }
            return true;
        }

        public override void DrawFadeOut()
        {
            Draw();

            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
            // The black overlay's alpha rises with progress, hiding the scene.
            Color c = Color.Black * mfFadeOutProgress;
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), c);
            mGame.SpriteBatch.End();
        }

        /// <summary>
        /// Pauses the background match while the window is inactive and ignores input then. With a
        /// menu open, only the player in charge drives it, and only when the menu can interact and
        /// no state switch is under way. With no menu, the first pad to press A takes control.
        /// </summary>
        public override void Update(GameTime _time)
        {
            mGameInstance.IsPaused = !mGame.IsActive;

            if (mGame.IsActive)
            {
                if (mMenu.Stack.Count > 0)
                {
                    mMenu.Update((float)_time.ElapsedGameTime.TotalSeconds);
                    
                    // Input is read only when no state switch is under way, so an action cannot
                    // start a second switch.
                    if (mGame.PlayerInCharge.HasValue && mMenu.CanInteract && !mGame.GameStateMgr.IsSwitching)
                    {
                        // A and B both confirm; entries without an Action, such as the sliders,
                        // are not activated and respond only to left and right.
                        if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value) ||
                            mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value))
                        {
                            // If this menu item does something, act upon it
                            if (mMenu.Stack.Peek()[mMenu.EntryIndex].Action != null)
                                mMenu.ActivateEntry();
                        }
                        else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value) ||
                            mGame.GamePadMgr.WasButtonJustPressed(Buttons.Y, mGame.PlayerInCharge.Value))
                        {
                            mMenu.PopMenu();
                            // When one list remains after popping, control is released: the
                            // player's vehicle is enabled again, lighting returns to default and
                            // the prompt is measured again in the current language.
                            if (mMenu.Stack.Count == 1)
                            {
                                mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = false;

                                mGame.PlayerInCharge = null;

                                mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
                                mvPressStartSize = mGame.BigFont.MeasureString(Strings.PressStart);
                            }
                        }
                        else if (mMenu.CanInteract)
                        {
                            if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value) ||
                                mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value))
                            {
                                mMenu.MoveDown();
                            }
                            else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value) ||
                                     mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value))
                            {
                                mMenu.MoveUp();
                            }
                            else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value) ||
                                     mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value))
                            {
                                mMenu.MoveLeft();
                            }
                            else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value) ||
                                     mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value))
                            {
                                mMenu.MoveRight();
                            }
                        }
                    }
                }
                else
                {
                    // The prompt only animates while it is visible, that is while the stack is
                    // empty.
                    mPressStartFade.Update((float)_time.ElapsedGameTime.TotalSeconds);

                    if (!mGame.GameStateMgr.IsSwitching && !mGame.PlayerInCharge.HasValue)
                    {
                        PlayerIndex pi;
                        if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, null, out pi))
                        {
                            // The pad that pressed A becomes the player in charge; their vehicle
                            // is blown up and disabled so it leaves the background match while
                            // they use the menu.
                            mGame.PlayerInCharge = pi;
                            mGameInstance.Players[(int)mGame.PlayerInCharge.Value].Vehicle.Explode(InGame.GameObjects.ExplodeReason.Suicide);
                            mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = true;
                            // Building the menu is deferred to OnDeviceSelected, so the save data
                            // is loaded from the chosen device before the options read it.
                            mGame.ShowDeviceSelector(OnDeviceSelected);
                        }
                    }
                }
            }

            // The blink and the background match update every frame, even when the window is
            // inactive or a menu is open.
            mBlinkAnim.Update((float)_time.ElapsedGameTime.TotalSeconds);
            mGameInstance.Update(_time);
        }

        /// <summary>
        /// Callback from the device selector: loads saved data, builds the menus from it, shows the
        /// main menu, plays the white blink once and switches to menu lighting.
        /// </summary>
        private void OnDeviceSelected()
        {
            mGame.SaveDataHandler.LoadGameData();
            CreateMainMenu();
            mMenu.Stack.Push(mlMainMenu);
            
            mBlinkAnim.Time = 0;

            mGameInstance.LightMap.AmbientLightColor = mGameInstance.MenuAmbientLightColor;
        }

        /// <summary>
        /// Handed to the game instance's Draw as a callback, so it runs inside the match's
        /// rendering.
        /// </summary>
        private void DrawMenu()
        {
            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
            if (mMenu.Stack.Count > 0)
            {
                // The menu is tinted with the skin colour of the player in charge, or white if
                // there is none.
                mMenu.Draw(new Vector2(1350f, 175), mGame.PlayerInCharge.HasValue ? Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge.Value]] : Color.White);
            }
            else
            {
                mGame.SpriteBatch.Draw(mVideoPlayer.GetTexture(), new Vector2(1375, 160), Color.White);
                // The prompt is centred on (1600, 950) and lifted by up to 20 units as its fade
                // value rises. Example: at 0.5 it sits 10 units higher at half alpha.
                mGame.DrawBlurredText(mGame.BigFont, Strings.PressStart, new Vector2((int)(1600f - (mvPressStartSize.X / 2f)), (int)(950f - (mvPressStartSize.Y/2f)) - (20 * mPressStartFade.CurrentValue)), Color.White * mPressStartFade.CurrentValue);
            }
            mGame.SpriteBatch.End();
        }

        /// <summary>
        /// Opening a submenu pushes its list and resets the selection to the first entry.
        /// </summary>
        private void OnMenuItemPlay(Menu _menu)
        {
            mMenu.Stack.Push(mlPlayMenu);
            mMenu.EntryIndex = 0;
        }
        
        private void OnMenuItemOptions(Menu _menu)
        {
            mMenu.Stack.Push(mlOptionsMenu);
            mMenu.EntryIndex = 0;
        }

        /// <summary>
        /// Both volume sliders share this callback, so both values are written whichever one moved.
        /// Percentages map to 0..1, e.g. 75 becomes 0.75.
        /// </summary>
        private void OnOptionSliderChanged(Menu _menu)
        {
            mGame.SaveDataHandler.SFXVolume = mSFXVolumeMenuEntry.SliderValue;
            mGame.SaveDataHandler.MusicVolume = mMusicVolumeMenuEntry.SliderValue;

            SoundEffect.MasterVolume = mGame.SaveDataHandler.SFXVolume / 100.0f;
            MediaPlayer.Volume = mGame.SaveDataHandler.MusicVolume / 100.0f;
        }

        private void OnTournamentStart(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
                mGame.GameStateMgr.SwitchState(mGame.GameModeSelect);
        }
        
        private void OnMenuItemVibration(Menu _menu)
        {
            mGame.SaveDataHandler.Vibration = mVibrationMenuEntry.SliderValue != 0;
        }

        /// <summary>
        /// Switching language rebuilds all lists so their labels are translated. The stack is
        /// rebuilt as main menu under options, so going back still leads to the main menu;
        /// EntryIndex is not reset, so the language entry stays selected.
        /// </summary>
        private void OnOptionLanguageChanged(Menu _menu)
        {
            // Save previous size of menu item
            int itemWidth = mlOptionsMenu[mMenu.EntryIndex].ItemWidth;

            mGame.SetupI18n(mGame.SaveDataHandler.SupportedLanguages[mLanguageMenuEntry.SliderValue]);
            mGame.SaveDataHandler.Language = (byte)mLanguageMenuEntry.SliderValue;
            mLanguageMenuEntry.SliderValueOverride = mGame.SaveDataHandler.SupportedLanguages[mGame.SaveDataHandler.Language];
            
            CreateMainMenu();
            mMenu.Stack.Clear();
            mMenu.Stack.Push(mlMainMenu);
            mMenu.Stack.Push(mlOptionsMenu);

            // Restore menu item size
            mlOptionsMenu[mMenu.EntryIndex].ItemWidth = itemWidth;
        }

        /// <summary>
        /// Camera projection and sprite matrix are both rebuilt so the 3D scene and 2D overlays
        /// follow the new percentage.
        /// </summary>
        private void OnScreenSizeChange(Menu _menu)
        {
            mGame.SaveDataHandler.ScreenSize = mScreenSizeMenuEntry.SliderValue;
            mGameInstance.Camera.ResetProjection();
            mGame.ResetSpriteMatrix();
        }

        private void OnMenuItemSingleArena(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
                mGame.GameStateMgr.SwitchState(mGame.GameModeSelect);
        }

        /// <summary>
        /// In trial mode this starts a purchase instead. It then clears the stack and releases the
        /// player in charge, which returns the screen to the "press start" prompt; Hall of Fame,
        /// Achievements and Buy do the same.
        /// </summary>
        private void OnMenuItemTournament(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
            {
                if (!mGame.IsTrialMode)
                {
                    mGame.GameStateMgr.SwitchState(mGame.TournamentSetup);
                }
                else
                {
                    mGame.StartGamePurchase();
                    mMenu.Stack.Clear();
                    mMenu.EntryIndex = 0;
                    // Reads PlayerInCharge before clearing it, since the index is needed to enable
                    // that player's vehicle again.
                    mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = false;
                    mGame.PlayerInCharge = null;
                    mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
                }
            }
        }

        private void OnMenuItemCampaign(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
                mGame.GameStateMgr.SwitchState(mGame.CampaignLevelSelect);
        }

        private void OnMenuItemHallOfFame(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
            {
                if (!mGame.IsTrialMode)
                {
                    mGame.ArenaStats.DisplayLastMatchStats = false;
                    mGame.GameStateMgr.SwitchState(mGame.ArenaStats);
                }
                else
                {
                    mGame.StartGamePurchase();
                    mMenu.Stack.Clear();
                    mMenu.EntryIndex = 0;
                    mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = false;
                    mGame.PlayerInCharge = null;
                    mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
                }
            }
        }

        private void OnMenuItemAchievements(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
            {
                if (!mGame.IsTrialMode)
                {
                    mGame.ArenaStats.DisplayLastMatchStats = false;
                    mGame.GameStateMgr.SwitchState(mGame.Achievements);
                }
                else
                {
                    mGame.StartGamePurchase();
                    mMenu.Stack.Clear();
                    mMenu.EntryIndex = 0;
                    mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = false;
                    mGame.PlayerInCharge = null;
                    mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
                }
            }
        }

        private void OnMenuControls(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
                mGame.GameStateMgr.SwitchState(mGame.Controls);
        }

        private void OnMenuItemCredits(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
            {
                // Credits is told to come back to this state when it ends.
                mGame.Credits.NextGameState = this;
                mGame.GameStateMgr.SwitchState(mGame.Credits);
            }
        }

        /// <summary>
        /// The state-switch check keeps the game from exiting while another state is being entered.
        /// </summary>
        private void OnMenuItemQuit(Menu _menu)
        {
            if (!mGame.GameStateMgr.IsSwitching)
                mGame.Exit();
        }

        private void OnMenuItemBuy(Menu _menu)
        {
            mGame.StartGamePurchase();
            mMenu.Stack.Clear();
            mMenu.EntryIndex = 0;
            mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = false;
            mGame.PlayerInCharge = null;
            mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
        }

        /// <summary>
        /// The match and menu are drawn first, then the logo, with the version text centred beneath
        /// it at half alpha: x = 35 + logo width / 2 - text width / 2. The white blink overlay is
        /// drawn last so it covers everything.
        /// </summary>
        public override void Draw()
        {
            mGameInstance.Draw(DrawMenu);

            // Draw logo
            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
            mGame.SpriteBatch.Draw(mLogoTex, new Vector2(35f, 830), Color.White);
            Game.SpriteBatch.DrawString(mGame.SmallFont, mstrVersionText,
                new Vector2(35f + mLogoTex.Width / 2f - mGame.SmallFont.MeasureString(mstrVersionText).X / 2f, 1020),
                   Color.White * 0.5f);

            // Blinking effect 
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width, InternalMode.Height), Color.White * mBlinkAnim.CurrentValue);
            mGame.SpriteBatch.End();
        }
    }
}
