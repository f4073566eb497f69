/*
 * Runs the arena picker: a vertical list of the pack's levels over a live playground game, then a
 * rules panel where the player in charge edits mode rules before moving to player setup. Start
 * builds the playground, loads textures and thumbnails, picks the rule set from the pack title and
 * selects level 0; Stop undoes the playground and content. Input switches between two phases kept
 * in mbIsEditingRules: browsing levels and editing rules. Each frame Update eases mfScroll toward
 * the chosen level, and Draw has the playground call DrawLevelList before a black fade quad is
 * laid over everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using NuclearWinter;
using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using stenciL.InGame;
using VectorLevel.LevelPack;
using VectorUI;
using BoundingBox = Microsoft.Xna.Framework.BoundingBox;

namespace stenciL.GameStates
{
	public class GameStateArenaSelect : GameState
	{
		public LevelPack LevelPack;
		public RulesDef GameModeRulesDef;
		public Rules GameModeRules;
		
		/// <summary>
		/// One entry per level in LevelPack.Levels, in the same order; an entry is null when that
		/// level's thumbnail failed to load.
		/// </summary>
		private List<Texture2D> mlLevelThumbnails;
		private RuleInfo mGravitronModeRuleDef;

		private stenciL mGame;
		private ContentManager mContent;

		/// <summary>
		/// Fade progress is elapsed seconds times 5, so each fade takes 0.2 seconds.
		/// </summary>
		float mfFadeInTime, mfFadeInProgress;
		float mfFadeOutTime, mfFadeOutProgress;

		AnimatedValue mCursorAnim;
		Texture2D mLevelItemTex, mLevelItemHoverTex, mLevelItemActiveTex, mPanelSeparatorTex;

		bool mbIsEditingRules;
		int miRuleIndex;
		Texture2D mRightArrowTex;

		int miLevelIndex;
		bool mbIsLevelSelected;
		/// <summary>
		/// Current vertical scroll of the level list in pixels, eased each Update toward a target
		/// derived from miLevelIndex.
		/// </summary>
		float mfScroll;
		/// <summary>
		/// Y offset that puts an item scrolled to zero in the vertical middle of the screen.
		/// </summary>
		float mfLevelListOffset;
		string mstrCurrentLevelDifficulty;
		string mstrTeamCount;

		/// <summary>
		/// miMaxTeam defaults to 2 in Start, but miMinTeam is set only by a matching pack title.
		/// </summary>
		int miMaxTeam, miMinTeam;

		GameInstance mGameInstance;

		public GameStateArenaSelect(stenciL _game) : base(_game)
		{
			mGame = _game;
			// A private ContentManager, so Stop can unload every texture this state loaded without
			// touching other states' content.
			mContent = new ContentManager(mGame.Services, "Content");
		}

		public override void Start()
		{
			mfFadeInTime = 0;
			mfFadeInProgress = 0;
			mfFadeOutTime = 0;
			mfFadeOutProgress = 0;
			
			mGameInstance = new GameInstance(mGame, "LevelSelectPlayground", true);
			mGameInstance.GameMode = new InGame.GameModes.PlaygroundMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;
			// Skins are copied from the game settings and the vehicle textures refreshed before
			// the instance starts.
			foreach (Player player in mGameInstance.Players.Values)
			{
				player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
				player.Vehicle.UpdatePlayerSkinTexs();
			}
			mGameInstance.Start();
			// The player in charge is disabled in the background playground, since their pad
			// drives this menu.
			mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = true;

			mLevelItemTex = mContent.Load<Texture2D>("Sprites/Menu/LevelItem");
			mLevelItemHoverTex = mContent.Load<Texture2D>("Sprites/Menu/LevelItemHover");
			mLevelItemActiveTex = mContent.Load<Texture2D>("Sprites/Menu/LevelItemActive");
			mPanelSeparatorTex = mContent.Load<Texture2D>("Sprites/Menu/PanelSeparator");

			InGame.GameModes.GameMode.CreateSharedRuleInfo(mGame.IsTrialMode);
			
			// If the title matches no case, GameModeRulesDef keeps its earlier value and Rules is
			// built from that.
			switch(LevelPack.Title)
			{
				case "Deathmatch":
					GameModeRulesDef = InGame.GameModes.DeathmatchMode.CreateModeRulesDef();
					break;
				case "Smashball":
					GameModeRulesDef = InGame.GameModes.SmashballMode.CreateModeRulesDef();
					break;
				case "Spot":
					GameModeRulesDef = InGame.GameModes.SpotArenaMode.CreateModeRulesDef();
					break;
				case "Domination":
					GameModeRulesDef = InGame.GameModes.DominationMode.CreateModeRulesDef();					
					break;
			}
			GameModeRules = new Rules(GameModeRulesDef);

			// Hidden rule, added to the rule set only by the stick-and-trigger combination in
			// Update; value 0 shows Disabled and 1 shows Enabled.
			mGravitronModeRuleDef = new RuleInfo("GravitronMode", 1);
			mGravitronModeRuleDef.AddValue(0, i18n.Strings.Disabled);
			mGravitronModeRuleDef.AddValue(1, i18n.Strings.Enabled);
			
			mCursorAnim = new SmoothValue(0.6f, 0.8f, 0.6f, AnimationLoop.PingPong);
			
			SetLevelIndex(0);
			mbIsLevelSelected = false;
			mfScroll = 0;
			// For example, a 1080-pixel screen and 200-pixel items give an offset of 440,
			// centering the item whose scroll matches.
			mfLevelListOffset = Resolution.InternalMode.Height / 2f - mLevelItemTex.Height / 2f;
			
			mbIsEditingRules = false;
			miRuleIndex = 0;
			mRightArrowTex = mContent.Load<Texture2D>("Sprites/Menu/RightArrow");

			miMaxTeam = 2;
			switch(mGame.ArenaSelect.LevelPack.Title)
			{
				case "Deathmatch":
					miMinTeam = 2;
					miMaxTeam = 4;
					break;
				case "Smashball":
					miMinTeam = 2;
					miMaxTeam = 2;
					break;
				case "Spot":
					miMinTeam = 2;
					miMaxTeam = 4;
					break;
				case "Domination":
					miMinTeam = 2;
					miMaxTeam = 4;
					break;
			}
			// Shows a range such as "2 - 4", or a single number like "2" when both bounds agree.
			if(miMinTeam != miMaxTeam)
			{
				mstrTeamCount = miMinTeam + " - " + miMaxTeam;
			}
			else
			{
				mstrTeamCount = miMinTeam.ToString();
			}

			mlLevelThumbnails = new List<Texture2D>();
			foreach(LevelInfo levelInfo in LevelPack.Levels)
			{
				Texture2D screenshot = null;
				try
				{
					// A missing thumbnail throws; the empty catch keeps null so the list stays
					// index-aligned with the levels.
					screenshot = mContent.Load<Texture2D>(Path.Combine("Sprites/LevelThumbnails", levelInfo.Filepath));
				}
				catch { }
				mlLevelThumbnails.Add(screenshot);
			}
			
			mGame.PlayMusic(mGame.MenuSong);
			// Resets elapsed time, presumably so loading time is not counted as one long first
			// frame by the playground or the fades.
			mGame.ResetElapsedTime();
		}
		
		public override void Stop()
		{
			mGameInstance.Stop();
			mGameInstance = null;
			// Frees every texture loaded in Start; they are loaded again the next time Start runs.
			mContent.Unload();
		}

		public override bool UpdateFadeIn(GameTime _time)
		{
			// Time advances before the check, so progress reaches 1 once 0.2 seconds have passed,
			// and Update still handles input during the fade.
			mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
			Update(_time);
			if(mfFadeInProgress < 1)
			{
				mfFadeInProgress = mfFadeInTime * 5;
				return false;
			}
			else
			{
				return true;
			}
		}
		
		public override void DrawFadeIn()
		{
			// Black overlay strength falls from 1 to 0 with a squared curve; at progress 0.5 the
			// tint is 0.25.
			float fInvFadeProgress = (float)Math.Pow(1 - Math.Min(1, mfFadeInProgress), 2);
			Draw(fInvFadeProgress);
		}
				
		public override bool UpdateFadeOut(GameTime _time)
		{
			Update(_time);
			if(mfFadeOutProgress < 1)
			{
				mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;;
				mfFadeOutProgress = mfFadeOutTime * 5;
				return false;
			}
			else
			{
				return true;
			}
		}
		
		public override void DrawFadeOut()
		{
			// The overlay grows from 0 to 1 with a squared curve, so the screen darkens slowly at
			// first.
			float fInvFadeProgress = (float)Math.Pow(Math.Min(1, mfFadeOutProgress), 2);
			Draw(fInvFadeProgress);
		}
		
		public override void Update(GameTime _time)
		{
			// The playground freezes while the window is inactive, and input is read only when it
			// is active; the animation, scroll and playground update below run every frame
			// regardless.
			mGameInstance.IsPaused = !mGame.IsActive;

			if (mGame.IsActive)
			{
				if (!mbIsEditingRules)
				{
					if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value)
					   || mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value))
					{
						// In trial mode only the first two levels, indexes 0 and 1, can be picked;
						// the others start the purchase flow instead.
						if (mGame.IsTrialMode &&
						    miLevelIndex >= 2)
						{
							mGame.StartGamePurchase();
						}
						else
						{
							mGame.ArenaInGame.LevelName = LevelPack.Levels[miLevelIndex].Filepath;
							mbIsLevelSelected = true;
							// Choosing a level moves to the rules phase; the level file is already
							// handed to the in-game state here.
							mbIsEditingRules = true;
						}
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value)
					        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value))
					{
						// Guarded so a repeated press during a transition does not queue a second
						// switch.
						if(!mGame.GameStateMgr.IsSwitching)
						{
							mGame.MenuBackSFX.Play();
							mGame.GameStateMgr.SwitchState(mGame.GameModeSelect);
						}
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true)
					        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true))
					{
						// The sound plays only when the index can actually move; SetLevelIndex is
						// still called, with the clamped index.
						if(miLevelIndex < LevelPack.Levels.Count - 1)
						{
							mGame.MenuSelectSFX.Play();
						}
						SetLevelIndex(Math.Min(LevelPack.Levels.Count - 1, miLevelIndex + 1));
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true)
					        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true))
					{
						if(miLevelIndex > 0)
						{
							mGame.MenuSelectSFX.Play();
						}
						SetLevelIndex(Math.Max(0, miLevelIndex - 1));
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.X, mGame.PlayerInCharge.Value))
					{
						// The loop redraws until it gets a different index, so it needs at least
						// two levels to end; this guard keeps it from looping forever.
						if(LevelPack.Levels.Count > 1)
						{
							int newLevelIndex;
							do
							{
								newLevelIndex = mGame.Random.Next(LevelPack.Levels.Count);
							}
							while(newLevelIndex == miLevelIndex);
							
							SetLevelIndex(newLevelIndex);
						}
					}
				}
				else
				{
					if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value)
					   || mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value))
					{
						if(!mGame.GameStateMgr.IsSwitching)
						{
							mGame.MenuValidateSFX.Play();
							mGame.GameStateMgr.SwitchState(mGame.PlayerSetup);
						}
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value)
					   || mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value))
					{
						// Going back clears both flags, returning to level browsing with the
						// current level still highlighted.
						mbIsLevelSelected = false;
						mbIsEditingRules = false;
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true)
					   || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true))
					{
						if(miRuleIndex < GameModeRules.Count - 1)
						{
							mGame.MenuSelectSFX.Play();
						}
						miRuleIndex = Math.Min(GameModeRules.Count - 1, miRuleIndex + 1);
					}
					else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true)
					        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true))
					{
						if(miRuleIndex > 0)
						{
							mGame.MenuSelectSFX.Play();
						}
						miRuleIndex = Math.Max(0, miRuleIndex - 1);
					}
					else if(mGame.GamePadMgr.GamePadStates[(int)mGame.PlayerInCharge.Value].IsButtonDown(Buttons.RightTrigger)
					        && mGame.GamePadMgr.GamePadStates[(int)mGame.PlayerInCharge.Value].IsButtonDown(Buttons.LeftTrigger)
					        && mGame.GamePadMgr.GamePadStates[(int)mGame.PlayerInCharge.Value].IsButtonDown(Buttons.RightStick)
					        && mGame.GamePadMgr.GamePadStates[(int)mGame.PlayerInCharge.Value].IsButtonDown(Buttons.LeftStick))
					{
						if(!GameModeRulesDef.Contains(mGravitronModeRuleDef))
						{
							GameModeRulesDef.Add(mGravitronModeRuleDef);
							GameModeRules.Add("GravitronMode", 1);
						}
					}
					else if(!mGame.IsTrialMode &&
					        (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value, true)
					         || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value, true)))
					{
						// Moves the highlighted rule's value down one step, clamped at 0; in trial
						// mode values cannot change.
						GameModeRules[GameModeRulesDef[miRuleIndex].Key] = Math.Max(0, GameModeRules[GameModeRulesDef[miRuleIndex].Key] - 1);
					}
					else if(!mGame.IsTrialMode &&
					        (mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value, true)
					         || mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value, true)))
					{
						// Moves the value up one step, clamped to the last defined value, so a
						// rule with three values stays within 0 to 2.
						GameModeRules[GameModeRulesDef[miRuleIndex].Key] = Math.Min(GameModeRulesDef[miRuleIndex].Values.Count - 1, GameModeRules[GameModeRulesDef[miRuleIndex].Key] + 1);
					}
					else if(mGame.IsTrialMode &&
					        (mGame.GamePadMgr.WasButtonJustPressed(Buttons.X, mGame.PlayerInCharge.Value, true)))
					{
						mGame.StartGamePurchase();
					}
				}
			}		
			
			mCursorAnim.Update((float)_time.ElapsedGameTime.TotalSeconds);
			
			// Target is miLevelIndex times the item height, clamped between offset minus 130 and
			// the last item's position minus offset plus 130, so the list does not scroll far past
			// either end.
			float fTargetScroll = Math.Min(mLevelItemTex.Height * (LevelPack.Levels.Count - 1) - mfLevelListOffset + 130, Math.Max(mfLevelListOffset - 130, miLevelIndex * mLevelItemTex.Height));
			// Eases a share of the remaining distance each frame; at 60 fps the factor is about
			// 0.083, so roughly 8 percent of the gap closes per frame.
			mfScroll = MathHelper.Lerp(mfScroll, fTargetScroll, 5 * (float)_time.ElapsedGameTime.TotalSeconds);
			
			mGameInstance.Update(_time);
		}		
		
		public override void Draw()
		{
			// Zero fade means the black overlay is fully transparent.
			Draw(0);
		}
		
		private void Draw(float _fFadeProgress)
		{
			// DrawLevelList is passed as a callback, so the menu is drawn by the playground's Draw
			// instead of separately.
			mGameInstance.Draw(DrawLevelList);
			
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			
			Color tintColor = Color.Black * _fFadeProgress;
			// One pixel is added in each direction so the quad covers the last row and column
			// after scaling by SpriteMatrix.
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, NuclearWinter.Resolution.InternalMode.Width + 1, NuclearWinter.Resolution.InternalMode.Height + 1), tintColor);
			
			mGame.SpriteBatch.End();
		}		
		
		private void DrawLevelList()
		{
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);			

			int iLevelIndex = 0;
			foreach(LevelInfo levelInfo in LevelPack.Levels)
			{
				Texture2D tex = mLevelItemTex;
				Color colorMask = Color.White;
				// The current item uses the active texture once a level is chosen and the hover
				// texture while browsing, tinted with the player in charge's skin colour.
				if(miLevelIndex == iLevelIndex)
				{
					tex = mbIsLevelSelected ? mLevelItemActiveTex : mLevelItemHoverTex;
					colorMask = Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge.Value]];
				}
				// Item y is its index times the item height, minus the scroll, plus the centering
				// offset.
				mGame.SpriteBatch.Draw(tex, new Vector2(100, iLevelIndex * mLevelItemTex.Height - mfScroll + mfLevelListOffset), colorMask);

				// Trial mode shows thumbnails only for the first two levels; later items show the
				// full-version-only text centered on x 400, with a third faded line on the current
				// item.
				if(!mGame.IsTrialMode || iLevelIndex < 2)
				{
					if(mlLevelThumbnails[iLevelIndex] != null)
					{
						mGame.SpriteBatch.Draw(mlLevelThumbnails[iLevelIndex], new Vector2(140, iLevelIndex * mLevelItemTex.Height - mfScroll + mfLevelListOffset + 50), Color.White);
					}
				}
				else
				{
					mGame.SpriteBatch.DrawString(mGame.BigFont, i18n.Strings.ArenaFullVersionOnly01, new Vector2(400 - mGame.BigFont.MeasureString(i18n.Strings.ArenaFullVersionOnly01).X / 2, 80 + iLevelIndex * mLevelItemTex.Height - mfScroll + mfLevelListOffset + 50), Color.White);
					mGame.SpriteBatch.DrawString(mGame.BigFont, i18n.Strings.ArenaFullVersionOnly02, new Vector2(400 - mGame.BigFont.MeasureString(i18n.Strings.ArenaFullVersionOnly02).X / 2, 120 + iLevelIndex * mLevelItemTex.Height - mfScroll + mfLevelListOffset + 50), Color.White);
					if(iLevelIndex == miLevelIndex)
					{
						mGame.SpriteBatch.DrawString(mGame.BigFont, i18n.Strings.ArenaFullVersionOnly03, new Vector2(400 - mGame.BigFont.MeasureString(i18n.Strings.ArenaFullVersionOnly03).X / 2, 160 + iLevelIndex * mLevelItemTex.Height - mfScroll + mfLevelListOffset + 50), Color.White * 0.5f);
					}
				}

				iLevelIndex++;
			}

			Color labelColor = Color.White;
			
			float fTextPosX;
			float fValuePosX = 1200;
			float fPosY;
			
			fTextPosX = 745;
			
			mGame.DrawBlurredText(mGame.MenuFont, LevelPack.Levels[miLevelIndex].Title, new Vector2(fTextPosX, 200), labelColor);
			fTextPosX += 15;
			// The pack title follows the level title with a 15-pixel gap, measured with the same
			// font used to draw it.
			fTextPosX += mGame.MenuFont.MeasureString(LevelPack.Levels[miLevelIndex].Title).X;
			mGame.DrawBlurredText(mGame.SmallFont, LevelPack.Title, new Vector2(fTextPosX, 215), Color.Gray);

			mGame.SpriteBatch.Draw(mPanelSeparatorTex, new Vector2(745, 250), Color.White);
			fTextPosX = 745;
			
			fPosY = 300;
			mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.LevelDifficulty, new Vector2(fTextPosX, fPosY), labelColor);
			mGame.DrawBlurredText(mGame.SmallFont, mstrCurrentLevelDifficulty, new Vector2(fValuePosX, fPosY), labelColor);

			fPosY += 40;
			mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.LevelTeams, new Vector2(fTextPosX, fPosY), labelColor);
			mGame.DrawBlurredText(mGame.SmallFont, mstrTeamCount, new Vector2(fValuePosX, fPosY), labelColor);

			// Rows start at y 300 and step by 40; the loop adds 40 before each rule, so the first
			// rule lands at y 420.
			fPosY += 40;
			int iRuleIndex = 0;
			foreach(RuleInfo ruleInfo in GameModeRulesDef)
			{
				fPosY += 40;
				
				// Labels come from resources keyed "GameMode" plus the rule key; value labels fall
				// back to the raw label text when no resource exists.
				string ruleLabel = i18n.Strings.ResourceManager.GetString("GameMode" + ruleInfo.Key, i18n.Strings.Culture);
				string ruleValue = i18n.Strings.ResourceManager.GetString(ruleInfo.ValueLabels[GameModeRules[ruleInfo.Key]], i18n.Strings.Culture);
				if(ruleValue == null) ruleValue = ruleInfo.ValueLabels[GameModeRules[ruleInfo.Key]];

				labelColor = (mbIsEditingRules && miRuleIndex == iRuleIndex) ? Color.Gray : Color.White;

				// The extra colour argument turns gray on the row being edited and black
				// elsewhere.
				mGame.DrawBlurredText(mGame.SmallFont, ruleLabel, new Vector2(fTextPosX, fPosY), Color.White, labelColor == Color.Gray ? Color.Gray : Color.Black);
				mGame.DrawBlurredText(mGame.SmallFont, ruleValue, new Vector2(fValuePosX, fPosY), Color.White, labelColor == Color.Gray ? Color.Gray : Color.Black);
				
				if(mbIsEditingRules && miRuleIndex == iRuleIndex && !mGame.IsTrialMode)
				{
					Color arrowColor = Color.White;
					
					// The flipped left arrow appears only above value 0 and the right arrow only
					// below the last value, both scaled by the pulsing cursor animation.
					if(GameModeRules[ruleInfo.Key] > 0)
					{
						mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(fValuePosX - 15, fPosY + 15), null, arrowColor, 0, new Vector2(mRightArrowTex.Width, mRightArrowTex.Height) / 2, mCursorAnim.CurrentValue, SpriteEffects.FlipHorizontally, 0);
					}
					
					if(GameModeRules[ruleInfo.Key] < ruleInfo.Values.Count - 1)
					{
						mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(fValuePosX + mGame.SmallFont.MeasureString(ruleValue).X + 15, fPosY + 15), null, arrowColor, 0, new Vector2(mRightArrowTex.Width, mRightArrowTex.Height) / 2, mCursorAnim.CurrentValue, SpriteEffects.None, 0);
					}
				}
				
				iRuleIndex++;
			}
			
			{
				// Button hints are laid out right to left from x 1875: each step subtracts a
				// 30-pixel gap and the text width, draws the text, then subtracts 60 for the
				// button icon; text 100 wide lands at 1745 with its icon at 1685.
				float buttonX = 1875;
				
				if(!mbIsEditingRules)
				{
					buttonX -= 30;
					buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.MenuSelectLevel).X;
					mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuSelectLevel, new Vector2(buttonX, 730), Color.White);
					buttonX -= 60;
					mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(buttonX, 720), null, Color.White);
					
					buttonX -= 30;
					buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.RandomLevel).X;
					mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.RandomLevel, new Vector2(buttonX, 730), Color.White);
					buttonX -= 60;
					mGame.SpriteBatch.Draw(mGame.ButtonXTex, new Vector2(buttonX, 720), null, Color.White);
					
					buttonX -= 30;
					buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.MenuBack).X;
					mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuBack, new Vector2(buttonX, 730), Color.White);
					buttonX -= 60;
					mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(buttonX, 720), null, Color.White);
				}
				else
				{
					buttonX -= 30;
					buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.MenuDone).X;
					mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuDone, new Vector2(buttonX, 730), Color.White);
					buttonX -= 60;
					mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(buttonX, 720), null, Color.White);
					
					if(mGame.IsTrialMode)
					{
						buttonX -= 30;
						buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.TrialModeRules).X;
						mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.TrialModeRules, new Vector2(buttonX, 730), Color.White);
						buttonX -= 60;
						mGame.SpriteBatch.Draw(mGame.ButtonXTex, new Vector2(buttonX, 720), null, Color.White);
					}
					
					buttonX -= 30;
					buttonX -= mGame.SmallFont.MeasureString(i18n.Strings.MenuBack).X;
					mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuBack, new Vector2(buttonX, 730), Color.White);
					buttonX -= 60;
					mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(buttonX, 720), null, Color.White);
				}

				// Ends the batch begun at the top of DrawLevelList.
				mGame.SpriteBatch.End();
			}
		}
		
		/// <summary>
		/// Callers clamp the index before calling; restarting the cursor animation time resets its
		/// pulse, and the difficulty string is looked up from a resource named after the level's
		/// difficulty value.
		/// </summary>
		private void SetLevelIndex(int _iLevelIndex)
		{
			miLevelIndex = _iLevelIndex;
			mCursorAnim.Time = 0;
			mstrCurrentLevelDifficulty = i18n.Strings.ResourceManager.GetString("LevelDifficulty" + LevelPack.Levels[miLevelIndex].LevelDifficulty.ToString(), i18n.Strings.Culture);
		}
	}
}
