/*
 * Shows an achievements screen over a live background game instance, with a scrollable list
 * grouped by category that the player in charge moves through. Start builds the background
 * playground instance and loads textures. It then flattens the static achievement table into
 * category infos with unlocked counts, summing the list's pixel height into a maximum scroll.
 * Update moves the selection across category boundaries, recomputes a target scroll and eases the
 * shown scroll toward it. Draw renders the instance, whose HUD callback draws the panel, scroll
 * bar and clipped list, then a black fade overlay; Stop releases the instance and content, so
 * Start must run again before drawing.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using VectorLevel.LevelPack;
using NuclearWinter;
using NuclearWinter.GameFlow;
using stenciL.i18n;
#endregion

namespace stenciL.GameStates
{
	public class GameStateAchievements : GameState
	{
		public LevelPack LevelPack;

		private stenciL mGame;
		private ContentManager mContent;

		private float mfFadeInTime;
		private float mfFadeInProgress;
		private float mfFadeOutTime;
		private float mfFadeOutProgress;

		private Texture2D mMenuControlPanelTex;

		// Achievements
		private int miAchievementCategoryIndex;
		/// <summary>
		/// Index of the selected row within the category at miAchievementCategoryIndex.
		/// </summary>
		private int miAchievementIndex;
		/// <summary>
		/// Scroll currently shown, in internal pixels; it eases toward
		/// mfAchievementListTargetScroll.
		/// </summary>
		private float mfAchievementListScroll;
		/// <summary>
		/// Total list height minus the visible height, never below 0; it is the upper clamp for the
		/// target scroll.
		/// </summary>
		private float mfAchievementListMaxScroll;
		private float mfAchievementListTargetScroll;

		private Texture2D mPanelSeparatorTex;
		private Texture2D mLockedAchievementTex;
		private Texture2D mUnlockedAchievementTex;
		private Texture2D mAchievementPanelTex;
		private Texture2D mScrollHandleTex;
		private Texture2D mRightArrowTex;

		/// <summary>
		/// Built once per Start from Achievements.AchievementList, so unlocks made while this
		/// screen is open are not reflected.
		/// </summary>
		private List<AchievementCategoryInfo> mlAchievementCategories;

		private InGame.GameInstance mGameInstance;

		public GameStateAchievements(stenciL _game)
			: base(_game)
		{
			mGame = _game;
			mContent = new ContentManager(mGame.Services, "Content");
		}

		#region Menu management
		public override void Start()
		{
			// Init fade values
			mfFadeInTime = 0;
			mfFadeInProgress = 0;
			mfFadeOutTime = 0;
			mfFadeOutProgress = 0;

			// Background instance
			mGameInstance = new InGame.GameInstance(mGame, "AchievementsPlayground", true);
			mGameInstance.GameMode = new InGame.GameModes.PlaygroundMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;
			foreach (InGame.Player tPlayer in mGameInstance.Players.Values) {
				tPlayer.SkinIndex = mGame.PlayerSkinIndices[(int)tPlayer.PlayerIndex];
				tPlayer.Vehicle.UpdatePlayerSkinTexs();
			}
			mGameInstance.Start();
			// The in-charge player is disabled only after the instance has started; that player's
			// stick and d-pad input are what move the list selection.
			mGameInstance.Players[(int)mGame.PlayerInCharge].IsDisabled = true;

			// Load textures
			mMenuControlPanelTex = mContent.Load<Texture2D>("Sprites/Menu/MenuControlPanel");
			mPanelSeparatorTex = mContent.Load<Texture2D>("Sprites/Menu/PanelSeparator");
			mLockedAchievementTex = mContent.Load<Texture2D>("Sprites/Menu/Achievements/AchievementLocked");
			mUnlockedAchievementTex = mContent.Load<Texture2D>("Sprites/Menu/Achievements/AchievementUnlocked");
			mAchievementPanelTex = mContent.Load<Texture2D>("Sprites/Menu/Achievements/AchievementPanel");
			mScrollHandleTex = mContent.Load<Texture2D>("Sprites/Menu/Achievements/ScrollHandle");
			mRightArrowTex = mContent.Load<Texture2D>("Sprites/Menu/RightArrow");

			// Init achievement list
			mfAchievementListScroll = 0;
			mfAchievementListMaxScroll = 0;
			mfAchievementListTargetScroll = 0;
			mlAchievementCategories = new List<AchievementCategoryInfo>();
			// Row heights here (70 header, 80 per achievement, 20 gap) must match
			// ComputeAchievementListTargetScroll and the layout in DrawHUD.
			foreach (KeyValuePair<string, List<Achievements.Achievement>> tKeyValue in Achievements.AchievementList) {
				int iUnlockedForCat = 0;
				List<AchievementInfo> tAchievementInfos = new List<AchievementInfo>();
				foreach (Achievements.Achievement eAchievement in tKeyValue.Value) {
					string sAchievementName = eAchievement.ToString();
					tAchievementInfos.Add(new AchievementInfo(
						AchievementStrings.ResourceManager.GetString(sAchievementName + "Name", AchievementStrings.Culture),
						AchievementStrings.ResourceManager.GetString(sAchievementName + "Description", AchievementStrings.Culture),
						mGame.SaveDataHandler.UnlockedAchievements[(int)eAchievement]));
					// The unlock flags are indexed by the achievement's enum value.
					if (mGame.SaveDataHandler.UnlockedAchievements[(int)eAchievement])
						iUnlockedForCat++;
				}
				AchievementCategoryInfo tCategoryInfo = new AchievementCategoryInfo(tKeyValue.Key, iUnlockedForCat, tKeyValue.Value.Count, tAchievementInfos);
				mlAchievementCategories.Add(tCategoryInfo);

				mfAchievementListMaxScroll += 70; // Catgory header
				mfAchievementListMaxScroll += 80 * tKeyValue.Value.Count; // Achievement
				mfAchievementListMaxScroll += 20; // Category spacing
			}
			// 550 is the visible height; for example categories of 3 and 5 achievements give
			// (70+240+20)+(70+400+20)=820, so max scroll is 270.
			mfAchievementListMaxScroll = Math.Max(0, mfAchievementListMaxScroll - 550);
			miAchievementIndex = 0;
			miAchievementCategoryIndex = 0;

			mGame.PlayMusic(mGame.MenuSong);
			mGame.ResetElapsedTime();
		}

		public override void Stop()
		{
			mGameInstance.Stop();
			mGameInstance = null;
			mContent.Unload();
		}
		#endregion

		#region Fade
		/// <summary>
		/// Progress is elapsed time times 5, so the fade lasts about 0.2 s. Progress is updated
		/// after the check, so true is returned on the first call after it reaches 1.
		/// </summary>
		public override bool UpdateFadeIn(GameTime _time)
		{
			mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
			Update(_time);
			if (mfFadeInProgress < 1) {
				mfFadeInProgress = mfFadeInTime * 5f;
				return false;
			} else
				return true;
		}

		public override void DrawFadeIn()
		{
			// Overlay alpha falls quadratically: progress 0.5 gives (1-0.5)^2 = 0.25.
			float fFadeProgress = (float)Math.Pow(1f - System.Math.Min(1, mfFadeInProgress), 2);
			Draw(fFadeProgress);
		}

		public override bool UpdateFadeOut(GameTime _time)
		{
			Update(_time);
			if (mfFadeOutProgress < 1) {
				mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
				mfFadeOutProgress = mfFadeOutTime * 5f;
				return false;
			} else
				return true;
		}

		public override void DrawFadeOut()
		{
			// Overlay alpha rises as progress squared, reaching fully black at 1.
			float fFadeProgress = (float)Math.Pow(System.Math.Min(1, mfFadeOutProgress), 2);
			Draw(fFadeProgress);
		}
		#endregion

		public override void Update(GameTime _time)
		{
			float fTimeStep = (float)_time.ElapsedGameTime.TotalSeconds;

			// Update background instance
			mGameInstance.IsPaused = !mGame.IsActive;

			// Input is ignored while a state switch is in progress, so back presses during a fade
			// do not request a second switch.
			if (mGame.IsActive && !mGame.GameStateMgr.IsSwitching) {
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value) ||
					mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value) ||
					mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value)) {
					mGame.GameStateMgr.SwitchState(mGame.MainMenu);
				}
				// Achievements
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true) ||
					mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true)) {
					// Moving up past the first row wraps to the last row of the previous category;
					// in the first category it stays at 0.
					miAchievementIndex -= 1;
					if (miAchievementIndex < 0) {
						if (miAchievementCategoryIndex > 0) {
							miAchievementCategoryIndex -= 1;
							miAchievementIndex = mlAchievementCategories[miAchievementCategoryIndex].Achievements.Count - 1;
						} else
							miAchievementIndex = 0;
					}
					ComputeAchievementListTargetScroll();
				}
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true) ||
					mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true)) {
					// Moving down past the last row goes to row 0 of the next category; in the
					// last category it stays on the last row.
					miAchievementIndex += 1;
					if (miAchievementIndex >= mlAchievementCategories[miAchievementCategoryIndex].Achievements.Count) {
						if (miAchievementCategoryIndex < mlAchievementCategories.Count - 1) {
							miAchievementCategoryIndex += 1;
							miAchievementIndex = 0;
						} else
							miAchievementIndex = mlAchievementCategories[miAchievementCategoryIndex].Achievements.Count - 1;
					}
					ComputeAchievementListTargetScroll();
				}
			}

			// Moves a frame-rate-dependent fraction of the gap each frame, for example about 8% at
			// 60 fps.
			mfAchievementListScroll = MathHelper.Lerp(mfAchievementListScroll, mfAchievementListTargetScroll, fTimeStep * 5);

			// Update background instance
			mGameInstance.Update(_time);
		}

		/// <summary>
		/// Sums the heights of all rows above the selection, then subtracts 225 to place it
		/// mid-view. Example: with a first category of 3 and row 2 of the second selected,
		/// -225+330+70+160=335, which is clamped down to the max scroll of 270.
		/// </summary>
		private void ComputeAchievementListTargetScroll()
		{
			mfAchievementListTargetScroll = -225;
			for (int i = 0; i < miAchievementCategoryIndex; i++)
				mfAchievementListTargetScroll += 70 + mlAchievementCategories[i].Achievements.Count * 80 + 20;
			mfAchievementListTargetScroll += 70 + miAchievementIndex * 80;
			mfAchievementListTargetScroll = Math.Min(mfAchievementListMaxScroll, Math.Max(0, mfAchievementListTargetScroll));
		}

		public override void Draw()
		{
			// Progress 0 gives a fully transparent overlay.
			Draw(0);
		}

		private void Draw(float _fFadeProgress)
		{
			mGameInstance.Draw(DrawHUD);

			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			Color tBlackFilter = Color.Black * _fFadeProgress;
			// The extra pixel on each side makes sure the overlay covers the whole internal
			// resolution.
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, Resolution.InternalMode.Width + 1, Resolution.InternalMode.Height + 1), tBlackFilter);
			mGame.SpriteBatch.End();
		}

		/// <summary>
		/// Draws the fixed panel, scroll bar and control hints first, then the list in a second
		/// batch clipped to the panel by a scissor rectangle.
		/// </summary>
		private void DrawHUD()
		{
			float fPanelY = 150;
			float fControlPanelY = 810;
			float fPanelX = 400;
			float fPanelX2 = 1520;
			int iPanelHeight = 535;

			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

			// Second panel
			mGame.SpriteBatch.Draw(mAchievementPanelTex, new Vector2(Resolution.InternalMode.Width / 2f - mAchievementPanelTex.Width / 2f, fPanelY - 90), Color.White);
			// Scroll bar		
			float fHandleHeight = (int)(iPanelHeight / (mfAchievementListMaxScroll / iPanelHeight));
			Vector2 vHandlePos = new Vector2(fPanelX2 + 15, fPanelY + (int)((iPanelHeight - fHandleHeight - 5) * mfAchievementListScroll / mfAchievementListMaxScroll));
			// The handle is drawn in three slices: a square top cap the texture's width tall, a
			// stretched middle, and a square bottom cap.
			mGame.SpriteBatch.Draw(mScrollHandleTex, vHandlePos,
				new Rectangle(0, 0, mScrollHandleTex.Width, mScrollHandleTex.Width), Color.White);
			mGame.SpriteBatch.Draw(mScrollHandleTex,
				new Rectangle((int)vHandlePos.X, (int)vHandlePos.Y + mScrollHandleTex.Width, mScrollHandleTex.Width, (int)fHandleHeight - mScrollHandleTex.Width * 2),
				new Rectangle(0, mScrollHandleTex.Width, mScrollHandleTex.Width, mScrollHandleTex.Height - mScrollHandleTex.Width * 2), Color.White);
			mGame.SpriteBatch.Draw(mScrollHandleTex, vHandlePos + new Vector2(0, fHandleHeight - mScrollHandleTex.Width),
				new Rectangle(0, mScrollHandleTex.Height - mScrollHandleTex.Width, mScrollHandleTex.Width, mScrollHandleTex.Width), Color.White);

			// Control panel
			fPanelX2 = 1850;
			mGame.SpriteBatch.Draw(mMenuControlPanelTex, new Vector2(1200, fControlPanelY - 50), Color.White);
			fPanelX2 -= 30;
			fPanelX2 -= mGame.SmallFont.MeasureString(Strings.MenuDone).X;
			mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuDone, new Vector2(fPanelX2, fControlPanelY + 10), Color.White);
			fPanelX2 -= 60;
			mGame.SpriteBatch.Draw(mGame.ButtonStartTex, new Vector2(fPanelX2, fControlPanelY), Color.White);

			mGame.SpriteBatch.End();

			// Update scrolling
			fControlPanelY = fPanelY - mfAchievementListScroll;

			fPanelX2 = 1520;

			// Prepare scissor mask
			int iScissorX = (int)mGame.InternalToScreenX(fPanelX - 100);
			// Converts the panel area from internal to screen coordinates; the height is scaled by
			// the mode to internal width ratio and divided by ScreenSizeFactor.
			mGame.GraphicsDevice.ScissorRectangle = new Rectangle(iScissorX,
				(int)mGame.ModeToScreenY(Resolution.Viewport.Y + (int)fPanelY * Resolution.Mode.Width / Resolution.InternalMode.Width),
				(int)(mGame.InternalToScreenX(fPanelX + 1220) - iScissorX),
				(int)(iPanelHeight * Resolution.Mode.Width / Resolution.InternalMode.Width / mGame.SaveDataHandler.ScreenSizeFactor));

			// The scissor rectangle takes effect only through ScissorRasterizerState passed here.
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, mGame.ScissorRasterizerState, null, mGame.SpriteMatrix);

			int iCategoryIndex = 0;
			foreach (AchievementCategoryInfo tCategory in mlAchievementCategories) {
				mGame.SpriteBatch.DrawString(mGame.MenuFont, tCategory.CategoryName, new Vector2(fPanelX, fControlPanelY), Color.White);
				// The progress text is right-aligned to x 1520.
				mGame.SpriteBatch.DrawString(mGame.MenuFont, tCategory.CategoryProgress, new Vector2(fPanelX2 - mGame.MenuFont.MeasureString(tCategory.CategoryProgress).X, fControlPanelY), Color.White);
				// Panel separator
				mGame.SpriteBatch.Draw(mPanelSeparatorTex, new Vector2(fPanelX, fControlPanelY + 50), Color.White);
				fControlPanelY += 70;

				int iIndex = 0;
				foreach (AchievementInfo eAchievement in tCategory.Achievements) {
					mGame.SpriteBatch.Draw(eAchievement.Unlocked ? mUnlockedAchievementTex : mLockedAchievementTex, new Vector2(fPanelX, fControlPanelY), Color.White);
					mGame.SpriteBatch.DrawString(mGame.BigFont, eAchievement.AchievementName, new Vector2(fPanelX + 80, fControlPanelY), Color.White * (eAchievement.Unlocked ? 1 : 0.6f));
					// Locked rows draw at 0.6 alpha, and descriptions take a further 0.6, so a
					// locked description is at 0.36.
					mGame.SpriteBatch.DrawString(mGame.SmallFont, eAchievement.AchievementDescription, new Vector2(fPanelX + 80, fControlPanelY + 40), Color.White * (eAchievement.Unlocked ? 1 : 0.6f) * 0.6f);
					// The arrow marks the row matching both selection indices.
					if (iCategoryIndex == miAchievementCategoryIndex && miAchievementIndex == iIndex)
						mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(fPanelX - 30, fControlPanelY + 20), Color.White);
					fControlPanelY += 80;
					iIndex++;
				}
				fControlPanelY += 20; // Category separator
				iCategoryIndex++;
			}

			mGame.SpriteBatch.End();
			// Resets the rasterizer state so later drawing is not clipped by the scissor.
			mGame.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
		}
	}
}
