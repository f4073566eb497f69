/*
 * Campaign level-select screen, run as a game state over a live playground game instance whose
 * in-charge player is disabled. Start merges the just-finished level's stats into the save data
 * and unlocks the next level. It also checks achievements, sums the campaign time and saves once
 * if anything changed. Update turns the in-charge gamepad into cursor moves over a five-per-row
 * grid of level blocks, a switch to the campaign or main menu, or a skin change. ChangeLevelIndex
 * keeps LevelIndex, the level name and the stats panel in step. Draw lets the game instance render
 * and calls DrawLevelList as its overlay, then lays a black fade over it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static NuclearWinter.Resolution;
using NuclearWinter.GameFlow;
using stenciL.InGame;
using stenciL.InGame.GameModes;

namespace stenciL.GameStates
{
    public class GameStateCampaignLevelSelect : GameState
    {
        /// <summary>
        /// Grid width used both for drawing (column = i % 5, row = i / 5) and for up/down
        /// navigation, which moves by one full row.
        /// </summary>
        private const int siBlocksPerRow = 5;

        private stenciL mGame;
        private ContentManager mContent; 

        // Fade in and out
        private float mfFadeInTime;
        /// <summary>
        /// Fade-in progress is elapsed fade time times 5, so the fade lasts about 0.2 s; values of
        /// 1 or more mean done.
        /// </summary>
        private float mfFadeInProgress;

        private float mfFadeOutTime;        
        private float mfFadeOutProgress;
		
		/// <summary>
		/// Index of the highlighted level (0-based). Only Start and ChangeLevelIndex write it, and
		/// it is used to index SaveDataHandler.LevelStats.
		/// </summary>
		public int LevelIndex;
		
		/// <summary>
		/// Becomes true once a playable level is confirmed, which switches the highlighted block to
		/// the active texture during the fade-out.
		/// </summary>
		private bool mbIsLevelSelected;
        private String mstrTotalCampaignTime;

        private GameInstance mGameInstance; 

        private Texture2D mLevelPanelTex;

        private Texture2D mLevelBlockTex;
        private Texture2D mLevelBlockHoverTex;
        private Texture2D mLevelBlockActiveTex;
        private Texture2D mLevelBlockLockedTex;

        private Texture2D mLevelBlockStarTex;

        /// <summary>
        /// Label/value rows for the highlighted level's stats. An empty list means the level has no
        /// stats, and a message is drawn instead.
        /// </summary>
        private List<KeyValuePair<String,String>> mPlayerStatPanel;
        private Texture2D mPanelSeparatorTex;

        private string mstrLevelName;

        #region Constructor/Initializer

        public GameStateCampaignLevelSelect(stenciL _game)
        : base(_game)
        {
            mGame = _game;

            // Own ContentManager so Stop can unload every texture this screen loaded without
            // touching the game's shared content.
            mContent = new ContentManager(mGame.Services, "Content"); 
        }

        public override void Start()
        {
            mfFadeInTime = 0f;
            mfFadeInProgress = 0f;

            mfFadeOutTime = 0f;
            mfFadeOutProgress = 0f;

            mGameInstance = new GameInstance(mGame, "CampaignLevelSelectPlayground", true);

            mGameInstance.LightMap.AmbientLightColor = Color.White; 
            
            mGameInstance.GameMode = new PlaygroundMode(mGameInstance);
           
            mGameInstance.DisplayFullHUD = false; 

            mGameInstance.Start();

            // Disabling the in-charge player leaves the playground running but keeps the menu
            // input from also steering that player's vehicle.
            mGameInstance.Players[(int)mGame.PlayerInCharge].IsDisabled = true;

            mLevelPanelTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelPanel");

            mLevelBlockTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelBlock");
            mLevelBlockHoverTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelBlockHover");
            mLevelBlockActiveTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelBlockActive");
            mLevelBlockLockedTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelBlockLocked");
            mLevelBlockStarTex = mContent.Load<Texture2D>("Sprites/Menu/CampaignLevelSelect/LevelBlockStar");

            mPanelSeparatorTex = mContent.Load<Texture2D>("Sprites/Menu/PanelSeparator");

			mbIsLevelSelected = false;
			
        	bool bSave = false;
			
			// Capped at 10 before it is used to index LevelStats below.
			LevelIndex = Math.Min(LevelIndex, 10);
			
            if (mGame.CampaignInGame.HasFinishedLevel == true) {        
				
                GamerStatsData levelStats = mGame.CampaignInGame.LevelGamerStats;

                // A saved cheated result is wiped when this run is clean. Attempts is set to
                // Int32.MaxValue and Time to infinity so the Min merges below take the new run's
                // values. A cheated run keeps zero stars, so it cannot raise the saved star count.
                if (mGame.SaveDataHandler.LevelStats[LevelIndex].HasCheated == true &&
                	levelStats.HasCheated == false){
                    mGame.SaveDataHandler.LevelStats[LevelIndex].TotalStarPickUps = 0;
                    mGame.SaveDataHandler.LevelStats[LevelIndex].TotalEnemies = 0;
                    mGame.SaveDataHandler.LevelStats[LevelIndex].StarsPickedUpCount = 0;
                    mGame.SaveDataHandler.LevelStats[LevelIndex].DestroyedEnemiesCount = 0;
                    mGame.SaveDataHandler.LevelStats[LevelIndex].Attempts = Int32.MaxValue;
                    mGame.SaveDataHandler.LevelStats[LevelIndex].Time = Single.PositiveInfinity;
                } else if (levelStats.HasCheated == true){
                    levelStats.StarsPickedUpCount = 0;
                }

				// Else-if chain keyed on LevelIndex, so at most one level-specific achievement is
				// checked per finished run. For example, finishing index 0 in 38.5 s unlocks
				// FastLearner.
				if (LevelIndex == 0 && levelStats.Time <= 40.0f) {
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.FastLearner);
				} else if (LevelIndex == 2 && levelStats.Attempts == 0) {
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.SafetyFirst);
				} else if (LevelIndex == 4 && levelStats.DestroyedEnemiesCount == levelStats.TotalEnemies) {
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.DeepCleaning);
				} else if (LevelIndex == 7 && levelStats.StarsPickedUpCount == 0) {
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.FullDarkNoStars);
				}

                // Best-of merge: stars and destroyed enemies keep the maximum, attempts and time
                // keep the minimum. Totals and the cheat flag take the latest run. For example, a
                // saved time of 55 s and a new time of 48 s store 48 s.
                mGame.SaveDataHandler.LevelStats[LevelIndex].StarsPickedUpCount = Math.Max(levelStats.StarsPickedUpCount, mGame.SaveDataHandler.LevelStats[LevelIndex].StarsPickedUpCount);
                mGame.SaveDataHandler.LevelStats[LevelIndex].TotalStarPickUps = levelStats.TotalStarPickUps;
                
                mGame.SaveDataHandler.LevelStats[LevelIndex].DestroyedEnemiesCount = Math.Max(levelStats.DestroyedEnemiesCount, mGame.SaveDataHandler.LevelStats[LevelIndex].DestroyedEnemiesCount);
                mGame.SaveDataHandler.LevelStats[LevelIndex].TotalEnemies = levelStats.TotalEnemies;
                
                mGame.SaveDataHandler.LevelStats[LevelIndex].Attempts = Math.Min(levelStats.Attempts, mGame.SaveDataHandler.LevelStats[LevelIndex].Attempts);
                mGame.SaveDataHandler.LevelStats[LevelIndex].HasCheated = levelStats.HasCheated;
                mGame.SaveDataHandler.LevelStats[LevelIndex].Time = Math.Min(levelStats.Time, mGame.SaveDataHandler.LevelStats[LevelIndex].Time);

                // Unlocks the level after the finished one, capped at index 9. Finishing index 3
                // with LastUnlockedLevel 3 gives 4. Finishing index 9 leaves it at 9, and
                // replaying an earlier level never lowers it.
                mGame.SaveDataHandler.LastUnlockedLevel = Math.Min(9, Math.Max(mGame.SaveDataHandler.LastUnlockedLevel, LevelIndex+1));

                bSave = true;

            } else if (mGame.CampaignInGame.LastCheckPointName == null) {
                /* If the player arrived from level-end, 
                 * we want to position the cursor to the next level
                 * If the player just died (LastCheckPointName != null),
                 * we put him back to the same level and see
                 * what is the best position to start 
                 */
                ChangeLevelIndex(mGame.SaveDataHandler.LastUnlockedLevel);
            }
		
            // Runs only after the finished-level stats and checkpoint name above have been read.
            mGame.CampaignInGame.ResetLevelProgress();


    		// Collector needs every level to have a nonzero star total and all stars collected. A
    		// level whose TotalStarPickUps is still 0 fails the check.
    		bool collectorBadge = true;
            foreach (GamerStatsData val in mGame.SaveDataHandler.LevelStats) {
            	if (val.TotalStarPickUps == 0 || val.StarsPickedUpCount < val.TotalStarPickUps) {
            		collectorBadge = false; break;
            	}
            }

            // Short-circuit: UnlockAchievement is only called when the collector check passed, and
            // a save is requested only when it returns true.
            if (collectorBadge && mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Collector)) {
                bSave = true; 
            }

            mstrTotalCampaignTime = "--:--";
        	{
	            float _fTotalCampaignTime = 0f;
				// The total is shown only once the last level (index 9) has a star total recorded.
				// Until then it stays "--:--".
				if (mGame.SaveDataHandler.LevelStats[9].TotalStarPickUps > 0) {
					foreach (GamerStatsData val in mGame.SaveDataHandler.LevelStats) {
						_fTotalCampaignTime += val.Time;
					}

                    // SpeedRun needs the summed best times of all levels to be under 1200 s.
                    if (_fTotalCampaignTime < 1200f && mGame.UnlockAchievement(Achievements.Achievement.SpeedRun)) {
                        bSave = true;
                    }

		            // Minutes and seconds are truncated. For example, 754.3 s gives 754/60 = 12
		            // and 754.3 % 60 = 34.3, so "12:34". Minutes above 99 simply print with more
		            // digits.
		            mstrTotalCampaignTime = String.Format("{0:00}:{1:00}", (int)(_fTotalCampaignTime / 60), (int)(_fTotalCampaignTime % 60));
				}

                mPlayerStatPanel = RaceMode.CreateStatsList(mGame.SaveDataHandler.LevelStats[LevelIndex]);

                // One save covers the stat merge and any achievement that reported true above.
                if (bSave) {
                    mGame.SaveDataHandler.SaveGameData();
                }

				mGame.PlayMusic(mGame.MenuSong);
			}
            // To avoid updating with first DT 
            mGame.ResetElapsedTime(); 
        }

        public override void Stop()
        {
            // Stop ends the playground and unloads all textures from mContent. Start must run
            // again before Draw, since it recreates the instance and reloads them.
            mGameInstance.Stop();
            mGameInstance = null; 

            mContent.Unload();            
        }

        #endregion
        #region update/draw main
        // Draws the fade in animation
        public override bool UpdateFadeIn(GameTime _time)
        {
            // Calculates the progress
            mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
            // The screen keeps updating, input included, while it fades in.
            Update(_time);
            if (mfFadeInProgress < 1.0f)
            {
                // Progress is set from the accumulated time after the check, so the first frame
                // returns false. For example, 0.1 s gives 0.5, and true is returned from the frame
                // after it reaches 1.
                mfFadeInProgress = mfFadeInTime * 5.0f;
                return false;
            }

            return true; // normal update 
        }

        public override void DrawFadeIn()
        {
            // Overlay alpha is (1 - progress)², so the screen starts fully black and clears
            // quickly. Progress 0.5 gives 0.25.
            float _fFadeProgress = (float)Math.Pow((1.0f - Math.Min(1.0f, mfFadeInProgress)), 2);
            Draw(_fFadeProgress);
        }

        // Draws the fade out animation
        public override bool UpdateFadeOut(GameTime _time)
        {
            // Update runs during the fade-out too, so the playground keeps animating.
            Update(_time);
            if (mfFadeOutProgress < 1.0f)
            {
                // Calculates the progress
                mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
                // Time accumulates only while progress is below 1, and 1 is reached after about
                // 0.2 s.
                mfFadeOutProgress = mfFadeOutTime * 5.0f;
                return false;
            }

            return true; // normal update 
        }

        public override void DrawFadeOut()
        {
            // Overlay alpha is progress², going from clear to fully black.
            float _fFadeProgress = (float)Math.Pow((Math.Min(1.0f, mfFadeOutProgress)), 2);
            Draw(_fFadeProgress);
        }
		
        /// <summary>
        /// Does no bounds check: the callers in Update and Start keep the index between 0 and
        /// LastUnlockedLevel.
        /// </summary>
        private void ChangeLevelIndex(int _iLevelIndex) {
			LevelIndex = _iLevelIndex;
			
			// Update level name
			mstrLevelName = String.Format(global::stenciL.i18n.Strings.CampaignLevel, LevelIndex + 1);
			// The name shows the index plus one, so index 0 reads as level 1.
			mPlayerStatPanel = RaceMode.CreateStatsList(mGame.SaveDataHandler.LevelStats[LevelIndex]);
        }

        #endregion
        #region update/draw game states
        // Updates the level select screen
        public override void Update(GameTime _time)
        {            
            // The playground pauses whenever the game window is inactive, but its Update below is
            // still called every frame.
            mGameInstance.IsPaused = !mGame.IsActive;  

            // Input is ignored while a state switch is in progress, which stops repeated confirms
            // or backs from queuing more switches.
            if (mGame.IsActive && !mGame.GameStateMgr.IsSwitching) {
                // Checks if the player has pressed start
                if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value)) {
                    mGame.MenuValidateSFX.Play();

                    // In trial mode only the first three levels (indices 0–2) can be started.
                    // Confirming a later one opens the purchase flow and keeps this screen active.
                    if (!mGame.IsTrialMode || LevelIndex < 3) {
                        mGame.GameStateMgr.SwitchState(mGame.CampaignInGame);
                        mbIsLevelSelected = true;
                    } else {
                        mGame.StartGamePurchase(); 
                    } 
                }
                else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value)) {
                    mGame.MenuBackSFX.Play();
                    mGame.GameStateMgr.SwitchState(mGame.MainMenu);
                } else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value, true)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value, true)) { 
					// Left/right step through the list linearly, so they wrap between rows: index
					// 5 goes left to 4, and index 4 goes right to 5.
					if (LevelIndex - 1 >= 0) {
						mGame.MenuSelectSFX.Play();
						ChangeLevelIndex(LevelIndex -1); 
					}
				} else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value, true)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value, true)) { 
					// The cursor can never move past LastUnlockedLevel, so locked levels cannot be
					// highlighted.
					if (LevelIndex + 1 <= mGame.SaveDataHandler.LastUnlockedLevel) {
						mGame.MenuSelectSFX.Play();
						ChangeLevelIndex(LevelIndex + 1); 
					}
				} else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true)) {
					// Up/down move a whole row (five levels) and only when the target row exists
					// and is unlocked. From index 7 up gives 2, and down from 2 gives 7 only if
					// level 7 is unlocked.
					if (LevelIndex - siBlocksPerRow >= 0) {
						mGame.MenuSelectSFX.Play();
						ChangeLevelIndex(LevelIndex - siBlocksPerRow);
					}
				} else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true)
                || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true)) {                
                    if (LevelIndex + siBlocksPerRow <= mGame.SaveDataHandler.LastUnlockedLevel) {
						mGame.MenuSelectSFX.Play();
						ChangeLevelIndex(LevelIndex + siBlocksPerRow); 
					}
                }

				// Checks if the player has pressed a shoulder button
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftShoulder, mGame.PlayerInCharge.Value, true))
				{
					// The shoulder buttons sit outside the navigation chain, so a skin change can
					// happen in the same frame as a cursor move.
					int iPlayerIndex = (int)mGame.PlayerInCharge;
					int iSkinIndex = mGameInstance.Players[iPlayerIndex].SkinIndex;
					// Adding Length − 1 before the modulo steps back without going negative. With
					// 4 skins, index 0 becomes 3.
					iSkinIndex = (iSkinIndex + Player.PlayerSkinNames.Length - 1) % Player.PlayerSkinNames.Length;

					// The new skin is stored both in the game-wide index, which also tints the
					// highlighted block, and on the playground player. The vehicle textures are
					// refreshed to show it.
					mGame.PlayerSkinIndices[iPlayerIndex] = iSkinIndex;
					mGameInstance.Players[iPlayerIndex].SkinIndex = iSkinIndex;
					mGameInstance.Players[iPlayerIndex].Vehicle.UpdatePlayerSkinTexs();
				}
				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.RightShoulder, mGame.PlayerInCharge.Value, true))
				{
					int iPlayerIndex = (int)mGame.PlayerInCharge;
					int iSkinIndex = mGameInstance.Players[iPlayerIndex].SkinIndex;					
					iSkinIndex = (iSkinIndex + 1) % Player.PlayerSkinNames.Length;

					mGame.PlayerSkinIndices[iPlayerIndex] = iSkinIndex;
					mGameInstance.Players[iPlayerIndex].SkinIndex = iSkinIndex;
					mGameInstance.Players[iPlayerIndex].Vehicle.UpdatePlayerSkinTexs();
				}
            }

            mGameInstance.Update(_time);
        }

        // Draws the level select screen
        public override void Draw()
        {
            // A fade of 0 makes the overlay fully transparent.
            Draw(0f);
        }

        private void Draw(float _fFadeProgress)
        {
            // The instance draws the world and invokes DrawLevelList as its overlay callback, so
            // the menu appears on top of the playground.
            mGameInstance.Draw(DrawLevelList);

            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

            // Draw the fade.
            Color _fadeColor = Color.Black * _fFadeProgress;
            // The quad is one pixel larger than the internal resolution in each direction. Scaling
            // Color.Black by the fade gives black at that opacity.
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex,
                                    new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1),
                                    _fadeColor);

            mGame.SpriteBatch.End();


        }

        private void DrawLevelList()
		{
            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);


            // The panel and all block offsets are relative to this corner in internal
            // (sprite-matrix) coordinates.
            Vector2 v2TopLeft = new Vector2(125, 175);

            mGame.SpriteBatch.Draw(mLevelPanelTex, v2TopLeft, Color.White);

            for (int i = 0; i < stenciL.CampaignLevelCount; ++i) {
                // Blocks are 125 px apart with a 50 px inset. For example, i = 7 lies in column 2,
                // row 1, so its offset is (300, 175).
                Vector2 v2Offset = new Vector2(50 + ((i % siBlocksPerRow) * 125), 50 + ((i / siBlocksPerRow) * 125));

                Texture2D tex;
                // Only the highlighted block keeps the player's skin color. Other blocks draw
                // white, with the locked texture beyond LastUnlockedLevel.
                Color blockColor = Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge]];

                if (LevelIndex == i) {
                    tex = mbIsLevelSelected ? mLevelBlockActiveTex : mLevelBlockHoverTex;
                } else if (i <= mGame.SaveDataHandler.LastUnlockedLevel) {
                    tex = mLevelBlockTex;
                    blockColor = Color.White;
                } else {
                    tex = mLevelBlockLockedTex;
                    blockColor = Color.White;
                }

                mGame.SpriteBatch.Draw(tex, v2TopLeft + v2Offset, blockColor);

                float starsRatio = 0f;

                if (mGame.SaveDataHandler.LevelStats[i].TotalStarPickUps > 0) {
                    starsRatio = mGame.SaveDataHandler.LevelStats[i].StarsPickedUpCount / (float)mGame.SaveDataHandler.LevelStats[i].TotalStarPickUps;
                }

                // The star bar crops the texture's width: 25 px always show, plus the fraction of
                // the remaining width minus 50. For a 125 px-wide texture at half the stars, that
                // is 25 + 37 = 62 px.
                mGame.SpriteBatch.Draw(mLevelBlockStarTex, v2TopLeft + v2Offset, new Rectangle(0,0,25+(int)((mLevelBlockStarTex.Width-50)*starsRatio),mLevelBlockStarTex.Height), Color.White);

                String strLevelNumber = String.Format("{0:00}", i+1);
                // The number is centered over the block texture's size. It is drawn only for
                // unlocked levels, so locked blocks stay blank.
                Vector2 v2LevelNumberO = new Vector2(tex.Width, tex.Height)/2 - mGame.MenuFont.MeasureString(strLevelNumber)/2;

                if (i <= mGame.SaveDataHandler.LastUnlockedLevel) {
                    mGame.DrawBlurredText(mGame.MenuFont, strLevelNumber, v2TopLeft + v2Offset + v2LevelNumberO, Color.White);
                }
            }

            // Button hints are laid out right to left from x = 850. Each label is measured and
            // drawn, then its button icon goes 60 px further left, with a 30 px gap before the
            // next hint.
            float fRight = 850, fBottom = 775;

            // Select level
            fRight -= 30;
            fRight -= mGame.SmallFont.MeasureString(global::stenciL.i18n.Strings.MenuSelectLevel).X;

            mGame.DrawBlurredText(mGame.SmallFont, global::stenciL.i18n.Strings.MenuSelectLevel, new Vector2(fRight, fBottom + 10), Color.White);

            fRight -= 60;
            mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(fRight, fBottom), Color.White);

            // Quit
            fRight -= 30;
            fRight -= mGame.SmallFont.MeasureString(global::stenciL.i18n.Strings.MenuBack).X;

            mGame.DrawBlurredText(mGame.SmallFont, global::stenciL.i18n.Strings.MenuBack, new Vector2(fRight, fBottom + 10), Color.White);
            fRight -= 60;
            mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(fRight, fBottom), Color.White);

            // Change skin
            fRight -= 30;
            fRight -= mGame.SmallFont.MeasureString(global::stenciL.i18n.Strings.MenuChangeSkin).X;
            mGame.DrawBlurredText(mGame.SmallFont, global::stenciL.i18n.Strings.MenuChangeSkin, new Vector2(fRight, fBottom + 10), Color.White);
            fRight -= 60;
            // Change skin shows both shoulder icons, RB first and then LB to its left.
            mGame.SpriteBatch.Draw(mGame.ButtonRBTex, new Vector2(fRight, fBottom), Color.White);
            fRight -= 60;
            mGame.SpriteBatch.Draw(mGame.ButtonLBTex, new Vector2(fRight, fBottom), Color.White);



            float fLeft = 200;
            fBottom = 500; 

            mGame.DrawBlurredText(mGame.MenuFont, mstrLevelName, new Vector2(fLeft, fBottom), Color.White);
            mGame.SpriteBatch.Draw(mPanelSeparatorTex, new Vector2(fLeft, fBottom + 50), null, Color.White, 0f, Vector2.Zero, new Vector2(0.5f, 1f), SpriteEffects.None, 0f); 

            if (mPlayerStatPanel != null) {
                if (mPlayerStatPanel.Count > 0) {
                    int i = 0; 
                    foreach (KeyValuePair<String,String> statLine in mPlayerStatPanel) {
                        // Keys are left-aligned at fLeft and values right-aligned to fLeft + 600,
                        // with a 40 px row spacing.
                        mGame.SpriteBatch.DrawString(mGame.SmallFont, statLine.Key, new Vector2(fLeft, fBottom + 75 + 40 * i), Color.White);
                        mGame.SpriteBatch.DrawString(mGame.SmallFont, statLine.Value, new Vector2(fLeft + 600 - mGame.SmallFont.MeasureString(statLine.Value).X, fBottom + 75 + 40 * i), Color.White);  

                        ++i; 
                    }
                } else {
                    // An empty stats list gets a message: trial mode beyond the third level asks
                    // for a purchase, otherwise the level is reported as not finished.
                    if (mGame.IsTrialMode && LevelIndex >= 3) {
                        mGame.SpriteBatch.DrawString(mGame.SmallFont, global::stenciL.i18n.Strings.LevelNeedPurchase, new Vector2(fLeft, fBottom + 75), Color.White);
                    } else {
                        mGame.SpriteBatch.DrawString(mGame.SmallFont, global::stenciL.i18n.Strings.LevelNotFinishedYet, new Vector2(fLeft, fBottom + 75), Color.White);
                    }
                }
            }

            // The campaign time is centered horizontally on x = 1350.
            mGame.DrawBlurredText(mGame.MenuFont, mstrTotalCampaignTime, new Vector2(1350 - mGame.MenuFont.MeasureString(mstrTotalCampaignTime).X/2, 630), Color.White, Color.Gray);

			mGame.SpriteBatch.End();
        }
        #endregion
    }
}
