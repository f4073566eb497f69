/*
 * Runs the game-mode selection screen: a live playground match plays in the background while the
 * player in charge scrolls a horizontal list with one entry per level pack. Start builds the
 * background GameInstance and loads one icon per pack, in LevelPacks order, so icons and packs
 * share an index; Stop drops the instance and unloads this state's content. Each Update sends
 * input either to the overlay Menu, when its stack is non-empty, or to the mode list. It then
 * eases the scroll toward the highlighted entry and updates the background game. Drawing passes
 * DrawGameModeList to the game instance as a callback, then draws the optional menu and a black
 * fade quad on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;
using VectorLevel;
using VectorLevel.LevelPack;
using stenciL.InGame;
using stenciL.i18n;

namespace stenciL.GameStates
{
    public class GameStateGameModeSelect : GameState
    {
        #region member variables

        /// <summary>
        /// Index into mGame.LevelPacks and mlGameModeTexs of the highlighted entry. The left/right
        /// handling keeps it between 0 and LevelPacks.Count - 1. It is reset to 0 only when backing
        /// out to the main menu, not in Start, so it keeps its value when the state is entered
        /// again.
        /// </summary>
        public int GameModeIndex;

        private stenciL mGame;

        /// <summary>
        /// A separate content manager lets Stop unload every texture this state loaded in one call.
        /// </summary>
        private ContentManager mContent;

        /// <summary>
        /// Seconds since fade-in began. UpdateFadeIn multiplies it by 5 to get mfFadeInProgress, so
        /// the fade takes about 0.2 s.
        /// </summary>
        private float mfFadeInTime;

        private float mfFadeInProgress;

        /// <summary>
        /// Same pair for the fade-out. Progress can overshoot 1 by one frame's worth, which is why
        /// the draw methods clamp it.
        /// </summary>
        private float mfFadeOutTime;

        private float mfFadeOutProgress;

        /// <summary>
        /// Created in Start and set to null in Stop, so Update and Draw are only valid between
        /// those two calls.
        /// </summary>
        private GameInstance mGameInstance;

        /// <summary>
        /// Overlay menu. While its stack holds a menu, that menu takes input and the background
        /// game is paused.
        /// </summary>
        private Menu mMenu;

        private Texture2D mMenuFrameTex;

        /// <summary>
        /// Loaded in LevelPacks order, so DrawGameModeList can index it with the same counter as
        /// its pack loop.
        /// </summary>
        private List<Texture2D> mlGameModeTexs;

        /// <summary>
        /// Set when a pack is confirmed, which swaps the highlighted entry to the active texture;
        /// Start clears it.
        /// </summary>
        private bool mbIsGameModeSelected;

        /// <summary>
        /// Current horizontal scroll in internal pixels, eased toward a clamped target each Update
        /// and subtracted from every item's X.
        /// </summary>
        private float mfScroll;

        /// <summary>
        /// Base X of the list. It is set so that item 0's centre lands at 7/9 of the internal width
        /// when mfScroll is 0.
        /// </summary>
        private float mfMenuOffset;

        /// <summary>
        /// Background for entries that are not highlighted. Its Width is also the spacing between
        /// entries and drives the scroll target.
        /// </summary>
        private Texture2D mMenuItemTex;

        /// <summary>
        /// The highlighted entry uses the hover texture while browsing and the active texture once
        /// a pack is confirmed.
        /// </summary>
        private Texture2D mMenuItemHoverTex;

        private Texture2D mMenuItemActiveTex;

        #endregion

        #region construction and destruction

        public GameStateGameModeSelect(stenciL _game)
            : base(_game)
        {
            mGame = _game;
            // Stop only unloads this manager, so the same instance serves every Start/Stop cycle.
            mContent = new ContentManager(mGame.Services, "Content");
        }

        #endregion

        #region methods

        /// <summary>
        /// Must run before Update or Draw, since both use mGameInstance and the textures loaded
        /// here.
        /// </summary>
        public override void Start()
        {
            mfFadeInTime = 0;
            mfFadeInProgress = 0;

            mfFadeOutTime = 0;
            mfFadeOutProgress = 0;

            mGameInstance = new GameInstance(mGame, "GameModeSelectPlayground", true);
            mGameInstance.GameMode = new InGame.GameModes.PlaygroundMode(mGameInstance);
            mGameInstance.DisplayFullHUD = false;
            // Copies each player's chosen skin into the new instance and refreshes the vehicle
            // textures so the background cars use those skins.
            foreach (InGame.Player p in mGameInstance.Players.Values)
            {
                p.SkinIndex = mGame.PlayerSkinIndices[(int)p.PlayerIndex];
                p.Vehicle.UpdatePlayerSkinTexs();
            }
            mGameInstance.Start();
            // The player in charge is disabled in the background match after it starts, while the
            // same pad is read below for menu input.
            mGameInstance.Players[(int)mGame.PlayerInCharge.Value].IsDisabled = true;

            mMenuFrameTex = mContent.Load<Texture2D>("Sprites/PauseMenu/SmallPauseMenuFrame");
            mMenu = new Menu(mGame, null);

            mMenuItemTex = mContent.Load<Texture2D>("Sprites/Menu/HorizontalMenuItem");
            mMenuItemHoverTex = mContent.Load<Texture2D>("Sprites/Menu/HorizontalMenuItemHover");
            mMenuItemActiveTex = mContent.Load<Texture2D>("Sprites/Menu/HorizontalMenuItemActive");
            mbIsGameModeSelected = false;
            mfScroll = 0f;
            // For example, an internal width of 1800 and a 400-pixel item give 1400 - 200 = 1200.
            mfMenuOffset = InternalMode.Width * 7f / 9f - mMenuItemTex.Width / 2f;
            mlGameModeTexs = new List<Texture2D>();
            foreach (LevelPack p in mGame.LevelPacks)
            {
                // The asset name is the pack title plus "Icon", so a pack without a matching asset
                // makes Load throw here.
                mlGameModeTexs.Add(mContent.Load<Texture2D>("Sprites/Menu/" + p.Title + "Icon"));
            }

            mGame.PlayMusic(mGame.MenuSong);

            // Keeps the time spent loading above from counting as elapsed game time in the next
            // update.
            mGame.ResetElapsedTime();
        }

        /// <summary>
        /// Start must be called again before the next Update or Draw, because the instance is gone
        /// and the textures are unloaded.
        /// </summary>
        public override void Stop()
        {
            mGameInstance.Stop();
            mGameInstance = null;

            mContent.Unload();
        }

        // consider the state "unpausing" until it reaches max fade in progress
        public override bool UpdateFadeIn(GameTime _time)
        {
            // Time is added before the check, and Update runs on every fade frame so the scene
            // keeps moving. At 60 fps progress reaches 1 after about 12 frames, and true is
            // returned on the following frame.
            mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
            Update(_time);

            if (mfFadeInProgress < 1)
            {
                mfFadeInProgress = mfFadeInTime * 5;
                return false;
            }
            return true;
        }

        public override void DrawFadeIn()
        {
            // Overlay alpha falls quadratically from 1 to 0. For example, progress 0.5 gives (1 -
            // 0.5)^2 = 0.25.
            float fFade = (float)Math.Pow(1 - Math.Min(1, mfFadeInProgress), 2);
            Draw(fFade);
        }

        // consider the state "pausing" until it reaches max fade out progress
        public override bool UpdateFadeOut(GameTime _time)
        {
            Update(_time);
            // Unlike the fade-in, time is added only inside the branch, so it stops growing once
            // progress reaches 1.
            if (mfFadeOutProgress < 1)
            {
                mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
                mfFadeOutProgress = mfFadeOutTime * 5;
                return false;
            }
            return true;
        }

        public override void DrawFadeOut()
        {
            // Overlay alpha rises as progress squared, reaching full black at 1. For example,
            // progress 0.5 gives 0.25.
            float fFade = (float)Math.Pow(Math.Min(1, mfFadeOutProgress), 2);
            Draw(fFade);
        }

        public override void Update(GameTime _time)
        {
            float fElapsedTime = (float)_time.ElapsedGameTime.TotalSeconds;

            // The background match is paused when the window is inactive or the overlay is open.
            // Input is read only while active, and PlayerInCharge must have a value because .Value
            // is read throughout.
            mGameInstance.IsPaused = !mGame.IsActive || mMenu.Stack.Count > 0;
            if (mGame.IsActive)
            {
                mMenu.Update(fElapsedTime);
                if (mMenu.Stack.Count > 0)
                {
                    // Confirm only activates an entry that has an Action. A or Start on an entry
                    // without one falls through to the back and navigation checks.
                    if ((mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value))
                        && mMenu.Stack.Peek()[mMenu.EntryIndex].Action != null)
                    {
                        mMenu.ActivateEntry();
                    }
                    else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value))
                    {
                        mMenu.PopMenu();
                    }
                    else if (mMenu.CanInteract)
                    {
                        // Navigation is gated by CanInteract, while confirm and back above are
                        // not.
                        if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, mGame.PlayerInCharge.Value, true)
                            || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, mGame.PlayerInCharge.Value, true))
                        {
                            mMenu.MoveDown();
                        }
                        else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, mGame.PlayerInCharge.Value, true)
                            || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, mGame.PlayerInCharge.Value, true))
                        {
                            mMenu.MoveUp();
                        }
                        else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value, true)
                            || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value, true))
                        {
                            mMenu.MoveLeft();
                        }
                        else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value, true)
                            || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value, true))
                        {
                            mMenu.MoveRight();
                        }
                    }
                }
                else
                {
                    if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value))
                    {
                        // This guard stops a second press from requesting another switch while a
                        // transition is running.
                        if (!mGame.GameStateMgr.IsSwitching)
                        {
                            mGame.MenuValidateSFX.Play();

                            // The chosen pack is set on the arena-select state before the switch
                            // is requested.
                            mGame.ArenaSelect.LevelPack = mGame.LevelPacks[GameModeIndex];

                            mbIsGameModeSelected = true;

                            mGame.GameStateMgr.SwitchState(mGame.ArenaSelect);
                        }
                    }
                    else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value))
                    {
                        if (!mGame.GameStateMgr.IsSwitching)
                        {
                            // In a tournament, back opens the abort-tournament overlay instead of
                            // leaving, and the overlay branch handles input from the next frame.
                            if (mGame.IsInTournament)
                            {
                                mMenu.Stack.Push(mGame.AbortTournamentMenu);
                            }
                            else
                            {
                                // This is the only path that resets the index, so the list starts
                                // at the first pack after returning through the main menu.
                                GameModeIndex = 0;
                                mGame.MenuBackSFX.Play();
                                mGame.GameStateMgr.SwitchState(mGame.MainMenu);
                            }
                        }
                    }
                    else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, mGame.PlayerInCharge.Value, true)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, mGame.PlayerInCharge.Value, true))
                    {
                        // The sound plays only when the index actually changes. At the last pack
                        // the press is silent, and Min keeps the index in range.
                        if (GameModeIndex < mGame.LevelPacks.Count - 1)
                        {
                            mGame.MenuSelectSFX.Play();
                        }
                        GameModeIndex = Math.Min(mGame.LevelPacks.Count - 1, GameModeIndex + 1);
                    }
                    else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, mGame.PlayerInCharge.Value, true)
                        || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, mGame.PlayerInCharge.Value, true))
                    {
                        // Mirrors the right move: the sound plays only above 0, and Max clamps the
                        // index at 0.
                        if (GameModeIndex > 0)
                        {
                            mGame.MenuSelectSFX.Play();
                        }
                        GameModeIndex = Math.Max(0, GameModeIndex - 1);
                    }
                }
            }
            
            {
                // The target is the highlighted item's offset, clamped to 220..440. With 400-pixel
                // items, index 0 targets 220, index 1 targets 400, and index 2 or higher targets
                // 440.
                float fTargetX = Math.Min(440, Math.Max(220, (float)GameModeIndex * mMenuItemTex.Width));

                // A factor of 8*dt closes about 13% of the remaining gap per frame at 60 fps. This
                // runs even while paused or inactive.
                mfScroll = MathHelper.Lerp(
                    mfScroll,
                    fTargetX,
                    8 * (float)_time.ElapsedGameTime.TotalSeconds);
            }

            // Updated every frame, after IsPaused was set at the top of this method.
            mGameInstance.Update(_time);
        }

        public override void Draw()
        {
            // Zero fade makes the black overlay fully transparent.
            Draw(0);
        }

        /// <summary>
        /// Shared by Draw, DrawFadeIn and DrawFadeOut. _fFadeProgress is the overlay alpha, from 0
        /// (clear) to 1 (black).
        /// </summary>
        private void Draw(float _fFadeProgress)
        {
            // DrawGameModeList is passed as a callback for the game instance to call; this
            // method's own batch begins after that call returns.
            mGameInstance.Draw(DrawGameModeList);

            mGame.SpriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                null,
                null,
                null,
                null,
                mGame.SpriteMatrix);

            if (mMenu.Stack.Count > 0)
            {
                // Centres the menu frame on the internal resolution.
                Vector2 vMenuPosition = new Vector2(
                    InternalMode.Width / 2f - mMenuFrameTex.Width / 2f,
                    InternalMode.Height / 2f - mMenuFrameTex.Height / 2f);

                mGame.SpriteBatch.Draw(
                    mMenuFrameTex,
                    vMenuPosition,
                    Color.White);

                // Entries start 50,150 inside the frame and are tinted with the skin colour of the
                // player in charge.
                mMenu.Draw(vMenuPosition + new Vector2(50, 150),
                    Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge.Value]]);

                // The title is fixed to the cancel-tournament string, which matches the only menu
                // this state pushes.
                string sMessage = Strings.CancelTournament;
                mGame.DrawBlurredText(
                    mGame.BigFont,
                    sMessage,
                    new Vector2(InternalMode.Width / 2f - mGame.BigFont.MeasureString(sMessage).X / 2f, vMenuPosition.Y + 75),
                    Color.White);
            }

            // Drawn last in the batch, so it darkens the background and the overlay menu alike.
            Color colorFade = Color.Black * _fFadeProgress;
            mGame.SpriteBatch.Draw(
                mGame.WhitePixelTex,
                new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1),
                colorFade);

            mGame.SpriteBatch.End();
        }

        /// <summary>
        /// Draws the pack list clipped to the screen area right of internal X 1100, then draws the
        /// select/back hints unclipped in a second batch.
        /// </summary>
        private void DrawGameModeList()
        {
            // The scissor rectangle is in screen pixels, so the internal X is converted first and
            // Mode supplies the screen size.
            int x = (int)mGame.InternalToScreenX(1100);
            int width = Mode.Width - x;
            mGame.GraphicsDevice.ScissorRectangle = new Rectangle(
                x,
                0,
                width,
                Mode.Height);

            // This batch uses the game's ScissorRasterizerState, while the hints batch below uses
            // CullNone.
            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, mGame.ScissorRasterizerState, null, mGame.SpriteMatrix);

            int iGameModeIndex = 0;
            foreach (LevelPack pack in mGame.LevelPacks)
            {
                // Item X is index * item width - scroll + base offset. For example, with 400-pixel
                // items, scroll 400 and offset 1200, item 1 sits at 1200.
                Vector2 vPosition = new Vector2(iGameModeIndex * mMenuItemTex.Width - mfScroll + mfMenuOffset, 180);
                Texture2D tex = mMenuItemTex;
                Color color = Color.White;
                // Only the highlighted entry changes texture and takes the skin colour of the
                // player in charge.
                if(GameModeIndex == iGameModeIndex)
                {
                    tex = mbIsGameModeSelected ? mMenuItemActiveTex : mMenuItemHoverTex;
                    color = Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge.Value]];
                }
                mGame.SpriteBatch.Draw(
                    tex,
                    vPosition,
                    color);
                // The icon is drawn untinted at the same top-left corner as its background.
                mGame.SpriteBatch.Draw(
                    mlGameModeTexs[iGameModeIndex],
                    vPosition,
                    Color.White);

                // The title is right-aligned 10 pixels inside the item's right edge, 50 pixels
                // above its bottom.
                Vector2 textPosition = new Vector2(
                    iGameModeIndex * mMenuItemTex.Width - mfScroll + mfMenuOffset + mMenuItemTex.Width - mGame.BigFont.MeasureString(pack.Title).X - 10,
                    180 + mMenuItemTex.Height - 50);
                
                mGame.DrawBlurredText(mGame.BigFont, pack.Title, textPosition, Color.White);

                iGameModeIndex++;
            }
            
            mGame.SpriteBatch.End();

            mGame.SpriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                null,
                null,
                RasterizerState.CullNone,
                null,
                mGame.SpriteMatrix);

            {
                Vector2 vMessagePosition;

                // Hints are laid out right to left from X 1860. Each label is measured and placed,
                // its button icon goes 60 pixels further left, and 30 more pixels separate the two
                // pairs.
                float fMessageLineY = 340 + 60;

                vMessagePosition = new Vector2(
                    1890 - 30,
                    fMessageLineY);
                vMessagePosition.X -= mGame.SmallFont.MeasureString(Strings.MenuSelect).X;
                // Text is nudged down 10 pixels to line up with the button icons.
                mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuSelect, vMessagePosition + new Vector2(0, 10), Color.White);
                vMessagePosition.X -= 60;
                mGame.SpriteBatch.Draw(mGame.ButtonATex, vMessagePosition, Color.White);
                vMessagePosition.X -= 30;
                vMessagePosition.X -= mGame.SmallFont.MeasureString(Strings.MenuBack).X;
                mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuBack, vMessagePosition + new Vector2(0, 10), Color.White);
                vMessagePosition.X -= 60;
                mGame.SpriteBatch.Draw(mGame.ButtonBTex, vMessagePosition, Color.White);

                mGame.SpriteBatch.End();
            }
        }

        #endregion
    }
}
