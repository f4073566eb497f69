/*
 * Shows a tournament setup menu over a live playground where the player in charge picks the number
 * of rounds and how levels are chosen, then starts the tournament or returns to the main menu. The
 * constructor builds the rule definitions once. Start builds a fresh playground instance and rules
 * object, and Stop tears the instance down and unloads this state's content. Update reads the pad
 * only while the game is active and no state switch is running: it moves a row cursor or steps the
 * selected rule's value index. Draw renders the playground with the setup panel as its callback,
 * then a black overlay whose opacity follows the fade progress.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameModes;

namespace stenciL.GameStates
{
	/// <summary>
	/// Game state when setting up a tournament.
	/// </summary>
	public class GameStateTournamentSetup : GameState
	{
		private stenciL mGame;

		/// <summary>
		/// A separate ContentManager, so Unload in Stop frees only the textures loaded by this
		/// state.
		/// </summary>
		private Microsoft.Xna.Framework.Content.ContentManager mContent;

		/// <summary>
		/// Fade timers count seconds; the matching progress is time multiplied by 5, so each fade
		/// lasts 0.2 s.
		/// </summary>
		private float mfFadeInTime;

		private float mfFadeInProgress;

		private float mfFadeOutTime;

		private float mfFadeOutProgress;

		private AnimatedValue mCursorAnim;

		/// <summary>
		/// Row of the selected rule, kept within 0 to rule count minus 1 by Update.
		/// </summary>
		private int miRuleIndex;

		private Texture2D mRightArrowTex;

		private Texture2D mPanelSeparatorTex;

		private GameInstance mGameInstance;

		private RulesDef mTournamentRulesDef;

		/// <summary>
		/// Stores, per rule key, an index into that rule's Values list, not the value itself.
		/// </summary>
		private Rules mTournamentRules;

		/// <summary>
		/// Create a tournament setup state.
		/// </summary>
		/// <param name="_game">Main game object.</param>
		public GameStateTournamentSetup(stenciL _game)
			: base(_game)
		{
			mGame = _game;

			mContent = new Microsoft.Xna.Framework.Content.ContentManager(
				mGame.Services, "Content"
			);

			mTournamentRulesDef = new RulesDef();
			// Each AddValue pairs a value with a label; DrawTournamentSetup looks labels up as
			// resource keys and shows the label text itself when no resource is found.
			RuleInfo howMany = new RuleInfo("Rounds", 2);
			howMany.AddValue(3, "3");
			howMany.AddValue(4, "4");
			howMany.AddValue(5, "5");
			howMany.AddValue(6, "6");
			howMany.AddValue(7, "7");
			howMany.AddValue(8, "8");
			howMany.AddValue(9, "9");
			howMany.AddValue(10, "10");
			mTournamentRulesDef.Add(howMany);

			// Values 0, 1 and 2 are mapped to LevelSelectMode members in Update.
			RuleInfo mode = new RuleInfo("LevelSelectMode", 0);
			mode.AddValue(0, "LevelSelectModeRandom");
			mode.AddValue(1, "LevelSelectModeWinnerChooses");
			mode.AddValue(2, "LevelSelectModeLoserChooses");
			mTournamentRulesDef.Add(mode);
		}

		/// <summary>
		/// Start executing the state.
		/// </summary>
		public override void Start()
		{
			mfFadeInTime = 0.0f;
			mfFadeInProgress = 0.0f;
			mfFadeOutTime = 0.0f;
			mfFadeOutProgress = 0.0f;

			// Playground shown behind the menu, with the reduced HUD.
			mGameInstance = new GameInstance(mGame, "TournamentSetupPlayground", true);
			mGameInstance.GameMode = new PlaygroundMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;

			foreach (Player player in mGameInstance.Players.Values)
			{
				// Applies each player's chosen skin by player index, then refreshes the vehicle
				// textures so the change shows.
				player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
				player.Vehicle.UpdatePlayerSkinTexs();
			}

			mGameInstance.Start();
			// Marked after Start; the player in charge's playground entry is disabled while they
			// drive the menu.
			mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = true;

			mTournamentRules = new Rules(mTournamentRulesDef);

			// Pulsing value used as the arrow scale in DrawTournamentSetup; advanced every Update.
			mCursorAnim = new SmoothValue(
				0.6f,
				0.8f,
				0.6f,
				AnimationLoop.PingPong
			);

			miRuleIndex = 0;

			mRightArrowTex = mContent.Load<Texture2D>("Sprites/Menu/RightArrow");
			mPanelSeparatorTex = mContent.Load<Texture2D>("Sprites/Menu/PanelSeparator");

			mGame.PlayMusic(mGame.MenuSong);

			mGame.ResetElapsedTime();
		}

		/// <summary>
		/// Stop executing the state.
		/// </summary>
		public override void Stop()
		{
			mGameInstance.Stop();
			mGameInstance = null;

			mContent.Unload();
		}

		/// <summary>
		/// Update the state.
		/// </summary>
		/// <param name="_time">Time passed since the last frame.</param>
		public override bool UpdateFadeIn(GameTime _time)
		{
			// Time is added before the check. At 60 fps progress passes 1 after about 12 frames,
			// and true is returned on the following call.
			mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;

			Update(_time);

			if (mfFadeInProgress < 1.0f)
			{
				mfFadeInProgress = mfFadeInTime * 5.0f;
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Draw the state.
		/// </summary>
		public override void DrawFadeIn()
		{
			// Overlay alpha is (1 - min(1, progress)) squared: progress 0.5 gives 0.25, so the
			// black clears quickly at first.
			float fFadeProgress = (float)System.Math.Pow(1.0f - System.Math.Min(1.0f, mfFadeInProgress), 2.0f);

			Draw(fFadeProgress);
		}

		/// <summary>
		/// Update the state.
		/// </summary>
		/// <param name="_time">Time passed since the last frame.</param>
		public override bool UpdateFadeOut(GameTime _time)
		{
			Update(_time);

			if (mfFadeOutProgress < 1.0f)
			{
				// Unlike fade-in, time only accumulates while progress is below 1.
				mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
				mfFadeOutProgress = mfFadeOutTime * 5.0f;
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Draw the state.
		/// </summary>
		public override void DrawFadeOut()
		{
			// Alpha is min(1, progress) squared: 0.5 gives 0.25, reaching full black at 1.
			float fFadeProgress = (float)System.Math.Pow(System.Math.Min(1.0f, mfFadeOutProgress), 2.0f);

			Draw(fFadeProgress);
		}

		/// <summary>
		/// Update the state.
		/// </summary>
		/// <param name="_time">Time passed since the last frame.</param>
		public override void Update(GameTime _time)
		{
			// The playground pauses whenever the game window is inactive.
			mGameInstance.IsPaused = !mGame.IsActive;

			// Input is ignored during a state switch, so a press made during a fade cannot trigger
			// a second action.
			if (mGame.IsActive && !mGame.GameStateMgr.IsSwitching)
			{
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value)
					|| mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value))
				{
					// These defaults remain if a rule key is absent from the definitions.
					int iTournamentLength = 0;
					stenciL.LevelSelectMode levelSelectMode = stenciL.LevelSelectMode.Random;
					foreach (RuleInfo ruleInfo in mTournamentRulesDef)
					{
						// Turns the stored index into the real value. For example, Rounds index 0
						// gives Values[0], the first value added to that rule.
						int iValue = ruleInfo.Values[mTournamentRules[ruleInfo.Key]];

						switch (ruleInfo.Key)
						{
							case "Rounds":
								iTournamentLength = iValue;
								break;

							case "LevelSelectMode":
								switch (iValue)
								{
									case 0:
										levelSelectMode = stenciL.LevelSelectMode.Random;
										break;
									case 1:
										levelSelectMode = stenciL.LevelSelectMode.WinnerChooses;
										break;
									case 2:
										levelSelectMode = stenciL.LevelSelectMode.LoserChooses;
										break;
								}
								break;
						}
					}
					
					// Passes the resolved round count and mode on to the game object.
					mGame.SetupTournament(iTournamentLength, levelSelectMode);
				}
				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value)
					 || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value))
				{
					mGame.MenuBackSFX.Play();
					mGame.GameStateMgr.SwitchState(mGame.MainMenu);
				}

				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true)
				|| mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true))
				{
					// Clamped rather than wrapping: moving down on the last row keeps it selected.
					miRuleIndex = System.Math.Min(mTournamentRules.Count - 1, miRuleIndex + 1);
				}
				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true)
				|| mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true))
				{
					miRuleIndex = System.Math.Max(0, miRuleIndex - 1);
				}
				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value, true)
				|| mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value, true))
				{
					// Steps the selected rule's value index down, stopping at 0.
					mTournamentRules[mTournamentRulesDef[miRuleIndex].Key] =
						System.Math.Max(0, mTournamentRules[mTournamentRulesDef[miRuleIndex].Key] - 1);
				}
				else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value, true)
				|| mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value, true))
				{
					// Steps the value index up, stopping at the rule's last value.
					mTournamentRules[mTournamentRulesDef[miRuleIndex].Key] =
						System.Math.Min(mTournamentRulesDef[miRuleIndex].Values.Count - 1, mTournamentRules[mTournamentRulesDef[miRuleIndex].Key] + 1);
				}
			}

			// These run even while inactive or switching; the instance itself honours IsPaused.
			mCursorAnim.Update((float)_time.ElapsedGameTime.TotalSeconds);

			mGameInstance.Update(_time);
		}

		/// <summary>
		/// Draw the state.
		/// </summary>
		public override void Draw()
		{
			// Normal drawing uses alpha 0, so the overlay is invisible.
			Draw(0.0f);
		}

		private void Draw(float _fFadeProgress)
		{
			// The playground draws first with the setup panel as its callback; the overlay drawn
			// after it covers both.
			mGameInstance.Draw(DrawTournamentSetup);

			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

			Color blackColor = Color.Black * _fFadeProgress;
			// Covers the whole internal resolution plus one pixel on each axis, transformed by
			// SpriteMatrix like the rest.
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, Resolution.InternalMode.Width + 1, Resolution.InternalMode.Height + 1), blackColor);

			mGame.SpriteBatch.End();
		}

		private void DrawTournamentSetup()
		{
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

			// Positions are in internal-resolution units; the hint row below starts from x 1920.
			float fMenuTop = 675.0f;
			float fMenuLeft = 1050f;
			float fMenuRuleValueLeft = 1400f;

			mGame.DrawBlurredText(mGame.MenuFont, Strings.TournamentSetup, new Vector2(fMenuLeft, fMenuTop), Color.White);

			mGame.SpriteBatch.Draw(mPanelSeparatorTex, new Vector2(fMenuLeft, fMenuTop + 50f), Color.White);
			// Each rule row then adds a further 40 units.
			fMenuTop += 50f;

			int iItemIndex = 0;

			foreach (RuleInfo ruleInfo in mTournamentRulesDef)
			{
				fMenuTop += 40.0f;

				// The row label key is "Tournament" plus the rule key, e.g. "TournamentRounds";
				// the key text itself is shown if no resource exists.
				string str = Strings.ResourceManager.GetString("Tournament" + ruleInfo.Key, Strings.Culture);
				if (str == null)
				{
					str = "Tournament" + ruleInfo.Key;
				}

				string strValue = Strings.ResourceManager.GetString(ruleInfo.ValueLabels[mTournamentRules[ruleInfo.Key]], Strings.Culture);
				if (strValue == null)
				{
					strValue = ruleInfo.ValueLabels[mTournamentRules[ruleInfo.Key]];
				}

				// iItemIndex follows enumeration order, which matches how Update indexes
				// mTournamentRulesDef by position.
				bool bIsSelected = (miRuleIndex == iItemIndex);

				mGame.DrawBlurredText(mGame.SmallFont, str, 
					new Vector2(fMenuLeft, fMenuTop), Color.White, bIsSelected ? Color.Gray : Color.Black);

				mGame.DrawBlurredText(mGame.SmallFont, strValue, 
					new Vector2(fMenuRuleValueLeft, fMenuTop), Color.White, bIsSelected ? Color.Gray : Color.Black);

				if (bIsSelected)
				{
					// The left arrow (a flipped right arrow) appears only when a lower value
					// exists, matching the clamp at 0 in Update.
					if (mTournamentRules[ruleInfo.Key] > 0)
					{
						mGame.SpriteBatch.Draw(mRightArrowTex,
							new Vector2(fMenuRuleValueLeft - 15f, fMenuTop + 15f), null, Color.White, 
							0.0f, new Vector2((float)mRightArrowTex.Width, (float)mRightArrowTex.Height) / 2f, 
							mCursorAnim.CurrentValue, SpriteEffects.FlipHorizontally, 0f);
					}

					if (mTournamentRules[ruleInfo.Key] < ruleInfo.Values.Count - 1)
					{
						// The right arrow sits just past the measured value text and appears only
						// when a higher value exists.
						mGame.SpriteBatch.Draw(mRightArrowTex,
							new Vector2(fMenuRuleValueLeft + mGame.SmallFont.MeasureString(strValue).X + 15f, fMenuTop + 15f), null, Color.White,
							0.0f, new Vector2((float)mRightArrowTex.Width, (float)mRightArrowTex.Height) / 2f,
							mCursorAnim.CurrentValue, SpriteEffects.None, 0f);
					}
				}

				iItemIndex++;
			}

			// Button hints go 80 units below the last rule row.
			fMenuTop += 80.0f;
			{
				// Hints are laid out right to left: a 30 gap, the label text, then 60 for the
				// button icon, repeated for Back then Select.
				float fButtonHintsLeft = 1920;

				fButtonHintsLeft -= 30.0f;
				fButtonHintsLeft -= mGame.SmallFont.MeasureString(Strings.MenuBack).X;
				mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuBack, new Vector2(fButtonHintsLeft, fMenuTop + 10), Color.White);
				fButtonHintsLeft -= 60.0f;
				mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(fButtonHintsLeft, fMenuTop), Color.White);

				fButtonHintsLeft -= 30.0f;
				fButtonHintsLeft -= mGame.SmallFont.MeasureString(Strings.MenuSelect).X;
				mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuSelect, new Vector2(fButtonHintsLeft, fMenuTop + 10), Color.White);
				fButtonHintsLeft -= 60.0f;
				mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(fButtonHintsLeft, fMenuTop), Color.White);
			}

			mGame.SpriteBatch.End();
		}
	}
}
