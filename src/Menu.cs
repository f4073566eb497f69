/*
 * Runs a stack of menus where only the top list of entries is shown and driven. Up and down move
 * EntryIndex, and left and right step slider values within their bounds. Activating or leaving
 * doesn't act at once: it records a pending action and plays the list animation backward, and
 * Update runs the entry's Action or pops the stack when that animation reaches zero. It then plays
 * the list forward again unless a game state switch is in progress. CanInteract is false while an
 * action is pending. Draw fades entries in one after another, draws slider fills that ease toward
 * their values, a hover strip and button hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter.Animation;
using stenciL.InGame;
using NuclearWinter.Input;

namespace stenciL
{
    /// <summary>
    /// An entry counts as a slider only when SliderMax is nonzero, and every slider test in Menu
    /// checks just that. A null Action hides the select hint in Menu.Draw.
    /// </summary>
    public class MenuEntry
    {
        public string Label;
        public Action<Menu> Action;
        public int SliderValue;
        public int SliderMin;
        public int SliderMax;
        public int SliderStep;
        public Action<Menu> SliderValueChangedAction;
        public bool DisplaySliderValue;
        public string SliderValueUnit;
        public string SliderValueOverride;
        public bool IsLocked;

        /// <summary>
        /// Pixel width of the slider fill on a 500-wide scale. Menu.Update eases it toward the
        /// value, and Draw places the hover strip at its right end.
        /// </summary>
        public int ItemWidth;

        public MenuEntry(string _strLabel, Action<Menu> _action)
            : this(_strLabel, _action, 0, 0, 0, null)
        {
        }

        public MenuEntry(string _strLabel, Action<Menu> _action, int _iSliderValue, int _iSliderMin, int _iSliderMax)
            : this(_strLabel, _action, _iSliderValue, _iSliderMin, _iSliderMax, null)
        {
        }

        /// <summary>
        /// SliderStep defaults to 10 and DisplaySliderValue to true; callers change them through
        /// the public fields.
        /// </summary>
        public MenuEntry(string _strLabel, Action<Menu> _action, int _iSliderValue, int _iSliderMin, int _iSliderMax, Action<Menu> _sliderValueChangedAction)
        {
            Label = _strLabel;
            Action = _action;
            SliderValue = _iSliderValue;
            SliderMin = _iSliderMin;
            SliderMax = _iSliderMax;
            SliderStep = 10;
            SliderValueChangedAction = _sliderValueChangedAction;
            DisplaySliderValue = true;
            IsLocked = false;

            if (SliderMax != 0)
            {
                // The width is scaled by value over max, with SliderMin ignored: value 30 with max
                // 60 gives 250.
                ItemWidth = (int)((float)(500 * SliderValue) / SliderMax);
            }
            else
            {
                // Entries that aren't sliders are full width, so the hover strip ends at the right
                // edge of the tile.
                ItemWidth = 500;
            }
        }
    }

    public class Menu
    {
        private enum MenuAction
        {
            None,
            Enter,
            Leave
        }

        /// <summary>
        /// Peek on an empty Stack throws, so Draw and the Move methods need at least one menu
        /// pushed. EntryIndex is shared by all levels, and only a pop resets it here.
        /// </summary>
        public Stack<List<MenuEntry>> Stack;
        public int EntryIndex;

        private stenciL            mGame;
        /// <summary>
        /// Its CurrentValue staggers the entries' fade-in in Draw; Update compares its Time with 0
        /// and Duration to detect the end of each run.
        /// </summary>
        private AnimatedValue      mMenuListAnim;
        private MenuAction         mCurrentMenuAction;

        private AnimatedValue mCursorAnim;
        private Texture2D mMenuItemTex;
        private Texture2D mMenuItemHoverTex;
        private Texture2D mMenuItemHoverCursorTex;
        private Texture2D mMenuItemSliderTex;
        private Texture2D mMenuItemActiveTex;
        private Texture2D mMenuBottomTex;
        private Texture2D mRightArrowTex;
        private Texture2D mMenuItemLockTex;

        public Menu(stenciL _game, List<MenuEntry> _lInitialMenu)
        {
            mGame = _game;
            mMenuItemTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItem");
            mMenuItemHoverTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItemHover");
            mMenuItemHoverCursorTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItemHoverCursor");
            mMenuItemSliderTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItemSlider");
            mMenuItemActiveTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItemActive");
            mMenuBottomTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuBottom");
            mRightArrowTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/RightArrow");
            mMenuItemLockTex = mGame.Content.Load<Texture2D>(@"Sprites/Menu/MenuItemLock");

            mMenuListAnim = new SmoothValue(0.0f, 2.0f, 0.2f);
            mCurrentMenuAction = MenuAction.None;

            // Looping cursor animation that sizes the hover strip; the Move methods restart it at
            // time 0.
            mCursorAnim = new SmoothValue(0.5f, 1.0f, 1.0f, AnimationLoop.RepeatForward);

            Stack = new Stack<List<MenuEntry>>();
            if (_lInitialMenu != null)
                Stack.Push(_lInitialMenu);
        }

        public void Update(float _fElapsedTime)
        {
            mMenuListAnim.Update(_fElapsedTime);
            mCursorAnim.Update(_fElapsedTime);

            // Stopping at the end holds the list fully shown until an action sends it backward.
            if ((mMenuListAnim.Time == mMenuListAnim.Duration)
                && (mMenuListAnim.Direction == AnimationDirection.Forward))
            {
                mMenuListAnim.Direction = AnimationDirection.Stop;
            }
            else if ((mMenuListAnim.Time == 0.0f)
                && (mMenuListAnim.Direction == AnimationDirection.Backward))
            {
                // The pending action runs only once the list has fully faded out, so the new or
                // parent menu appears with a fresh fade-in.
                switch (mCurrentMenuAction)
                {
                    case MenuAction.Enter:
                        Stack.Peek()[EntryIndex].Action(this);
                        break;
                    case MenuAction.Leave:
                        Stack.Pop();
                        EntryIndex = 0;
                        break;
                }
                mCurrentMenuAction = MenuAction.None;
                // When the action started a game state switch, the direction stays Backward at
                // time 0, which leaves the list hidden.
                if (!mGame.GameStateMgr.IsSwitching)
                {
                    mMenuListAnim.Direction = AnimationDirection.Forward;
                }
            }

            if (Stack.Count > 0)
            {
                foreach (MenuEntry e in Stack.Peek())
                {
                    if (e.SliderMax != 0)
                    {
                        // The factor is min(1, dt × 10). At about 60 fps it is 0.167, so a width
                        // of 250 heading to 300 becomes 258 after truncation.
                        e.ItemWidth = (int)MathHelper.Lerp(e.ItemWidth, (int)((float)(500 * e.SliderValue) / e.SliderMax), Math.Min(1.0f, _fElapsedTime * 10.0f));
                    }
                }
            }
        }

        /// <summary>
        /// The sound plays at once, but the entry's Action waits for Update to see the fade-out
        /// finish.
        /// </summary>
        public void ActivateEntry()
        {
            mGame.MenuValidateSFX.Play();
            mCurrentMenuAction = MenuAction.Enter;
            mMenuListAnim.Direction = AnimationDirection.Backward;
        }

        public void PopMenu()
        {
            mGame.MenuBackSFX.Play();
            mCurrentMenuAction = MenuAction.Leave;
            mMenuListAnim.Direction = AnimationDirection.Backward;
        }

        public void MoveDown()
        {
            // The sound plays only when the index will really move; the index is then clamped at
            // the last entry.
            if (EntryIndex < Stack.Peek().Count - 1)
            {
                mGame.MenuSelectSFX.Play();
            }
            EntryIndex = Math.Min(Stack.Peek().Count - 1, EntryIndex + 1);
            // Restarting the cursor animation makes the hover strip grow again on the new entry.
            mCursorAnim.Time = 0.0f;
        }

        public void MoveUp()
        {
            if (EntryIndex >= 1)
            {
                mGame.MenuSelectSFX.Play();
            }
            EntryIndex = Math.Max(0, EntryIndex - 1);
            mCursorAnim.Time = 0.0f;
        }

        public void MoveLeft()
        {
            MenuEntry e = Stack.Peek()[EntryIndex];
            if (e.SliderMax != 0)
            {
                // Value 5 with min 0 and step 10 clamps to 0. The change callback runs even when
                // the value was already at the minimum.
                if (e.SliderValue > e.SliderMin)
                {
                    mGame.MenuSelectSFX.Play();
                }
                e.SliderValue = Math.Max(e.SliderMin, e.SliderValue - e.SliderStep);
                if (e.SliderValueChangedAction != null)
                {
                    e.SliderValueChangedAction(this);
                }
            }
        }

        public void MoveRight()
        {
            MenuEntry e = Stack.Peek()[EntryIndex];
            if (e.SliderMax != 0)
            {
                if (e.SliderValue < e.SliderMax)
                {
                    mGame.MenuSelectSFX.Play();
                }
                // Mirrors MoveLeft: the value is clamped at SliderMax, and the callback runs even
                // with no change.
                e.SliderValue = Math.Min(e.SliderMax, e.SliderValue + e.SliderStep);
                if (e.SliderValueChangedAction != null)
                {
                    e.SliderValueChangedAction(this);
                }
            }
        }

        public void Draw(Vector2 _vPos, Color _playerColor)
        {
            int i = 0;
            Vector2 vCenter = new Vector2(mMenuItemTex.Width, mMenuItemTex.Height) / 2.0f;
            foreach (MenuEntry e in Stack.Peek())
            {
                // Entry i of n fades in at CurrentValue − i/n, capped at 1. With 4 entries and a
                // value of 0.5, entries 0 to 2 get 0.5, 0.25 and 0.
                float fMenuAppearAnim = Math.Min(1.0f, mMenuListAnim.CurrentValue - i / (float)Stack.Peek().Count);
                Color menuItemColor = Color.White * fMenuAppearAnim;
                Color menuItemColorForPlayer = _playerColor * fMenuAppearAnim;
                Color menuItemFaintColor = Color.White * fMenuAppearAnim;

                // Entries grow from 80% to full size as they appear.
                float fMenuScale = 0.8f + 0.2f * fMenuAppearAnim;

                Texture2D menuItemTex = mMenuItemTex;
                string strValue = "";

                // Order of precedence: the override text, then the "on/off" unit (1 shows On,
                // anything else Off), then the number followed by its unit.
                if (e.DisplaySliderValue)
                {
                    if (!String.IsNullOrEmpty(e.SliderValueOverride))
                    {
                        strValue = e.SliderValueOverride;
                    }
                    else if (e.SliderValueUnit == "on/off")
                    {
                        strValue = (e.SliderValue == 1) ? "On" : "Off";
                    }
                    else
                    {
                        strValue = e.SliderValue.ToString() + e.SliderValueUnit;
                    }
                }

                // A selected slider draws the base tile, then the fill from the slider texture's
                // left part, ItemWidth − 25 wide, then a cap cut from source x 475.
                if (e.SliderMax != 0 && i == EntryIndex)
                {
                    mGame.SpriteBatch.Draw(mMenuItemTex, new Vector2(_vPos.X, _vPos.Y + 90 * i) + vCenter,
                        null, menuItemColor, 0.0f, vCenter, fMenuScale, SpriteEffects.None, 0.0f);

                    mGame.SpriteBatch.Draw(mMenuItemSliderTex, new Rectangle((int)_vPos.X, (int)_vPos.Y + 90 * i, e.ItemWidth - 25, mMenuItemTex.Height),
                        new Rectangle(0, 0, e.ItemWidth - 25, mMenuItemSliderTex.Height), menuItemColorForPlayer);

                    // The cap width keeps fill plus cap within 500: (ItemWidth − 25) + (525 −
                    // ItemWidth) = 500.
                    int iSourceWidth = Math.Min(mMenuItemSliderTex.Width - 475, 525 - e.ItemWidth);
                    // For fills under 25, this crops the cap's left side. With ItemWidth 10 the
                    // offset is 15, and the cap starts at X + 10 − 25 + 15 = X.
                    int iOffset = Math.Max(0, 25 - e.ItemWidth);

                    mGame.SpriteBatch.Draw(mMenuItemSliderTex, new Rectangle((int)_vPos.X + e.ItemWidth - 25 + iOffset, (int)_vPos.Y + 90 * i, iSourceWidth, mMenuItemTex.Height),
                        new Rectangle(475 + iOffset, 0, iSourceWidth - iOffset, mMenuItemSliderTex.Height), menuItemColorForPlayer);

                    // Arrows on both sides (the left one flipped) mark a selected slider as
                    // adjustable.
                    mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(_vPos.X - 15.0f, _vPos.Y + 30.0f + 90 * i),
                        null, menuItemColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);

                    mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(_vPos.X + mMenuItemTex.Width - 15.0f, _vPos.Y + 30.0f + 90 * i),
                        menuItemColor);


                    if (e.DisplaySliderValue)
                    {
                        // The value is right-aligned 30 units inside the 500-wide tile, at half of
                        // the faint alpha; unselected sliders use 0.2.
                        mGame.DrawBlurredText(mGame.MenuFont, strValue,
                            new Vector2(_vPos.X + 500.0f - 30.0f - mGame.MenuFont.MeasureString(strValue).X, _vPos.Y + 15.0f + 90 * i), menuItemFaintColor * 0.5f);
                    }
                }
                else
                {
                    Color menuItemColorToUse = menuItemColor;
                    if (i == EntryIndex)
                    {
                        // hover bar
                        menuItemTex = mCurrentMenuAction != MenuAction.Enter ? mMenuItemHoverTex : mMenuItemActiveTex;
                        menuItemColorToUse = menuItemColorForPlayer;
                    }

                    mGame.SpriteBatch.Draw(menuItemTex, new Vector2(_vPos.X, _vPos.Y + 90 * i) + vCenter,
                        null, menuItemColorToUse, 0.0f, vCenter, fMenuScale, SpriteEffects.None, 0.0f);
                        

                    if (e.SliderMax != 0 && e.DisplaySliderValue)
                    {
                        mGame.DrawBlurredText(mGame.MenuFont, strValue,
                            new Vector2(_vPos.X + 500.0f - 30.0f - mGame.MenuFont.MeasureString(strValue).X, _vPos.Y + 15.0f + 90 * i), menuItemFaintColor * 0.2f);
                    }
                }

                if (i == EntryIndex)
                {
                    // hover strip + text
                    float fHoverBarWidth = mMenuItemHoverCursorTex.Width * mCursorAnim.CurrentValue;
                    // As the cursor animation runs toward 1, the label slides in from 40 units to
                    // the right.
                    float fTextOffset = 40.0f * (1.0f - mCursorAnim.CurrentValue);
                    // The strip is right-aligned to ItemWidth, and this crops whatever would fall
                    // left of the tile. With ItemWidth 100 and strip width 150 it crops 50, so it
                    // draws from X using source x 50 and width 100.
                    int iCropOffset = (int)Math.Max(0.0f, -(e.ItemWidth - fHoverBarWidth));

                    mGame.SpriteBatch.Draw(mMenuItemHoverCursorTex, new Vector2(_vPos.X + e.ItemWidth - fHoverBarWidth + iCropOffset, _vPos.Y + 90 * i),
                        new Rectangle(iCropOffset, 0, (int)fHoverBarWidth - iCropOffset, mMenuItemHoverCursorTex.Height), menuItemColorForPlayer);

                    mGame.DrawBlurredText(mGame.MenuFont, e.Label, new Vector2(_vPos.X + 25.0f + (int)fTextOffset, _vPos.Y + 15.0f + 90 * i), menuItemFaintColor);
                }
                else
                {
                    mGame.DrawBlurredText(mGame.MenuFont, e.Label, new Vector2(_vPos.X + 25.0f, _vPos.Y + 15.0f + 90 * i), menuItemFaintColor);
                }

                // The lock icon is flush with the tile's right edge.
                if (e.IsLocked)
                {
                    mGame.SpriteBatch.Draw(mMenuItemLockTex,
                        new Vector2(_vPos.X + mMenuItemTex.Width - mMenuItemLockTex.Width, _vPos.Y + 90 * i),
                        menuItemFaintColor);
                }
                ++i;
            }

            // bottom part
            Color menuBottomColor = Color.White * mMenuListAnim.CurrentValue;
            // After the loop, i equals the entry count, so the bottom panel sits just below the
            // last entry and fades with the raw list value.
            mGame.SpriteBatch.Draw(mMenuBottomTex, new Vector2(_vPos.X, _vPos.Y + 90 * i), menuBottomColor);
            float fButtonY = _vPos.Y + 15.0f + 90 * Stack.Peek().Count;
            // Hints are placed right to left from X + 500: each takes a 30 gap, then its text,
            // then 60 for the button icon. The select hint appears only when the current entry has
            // an Action.
            float fNextx = _vPos.X + 500.0f;
            if (Stack.Peek()[EntryIndex].Action != null)
            {
                fNextx -= 30.0f;
                fNextx -= mGame.SmallFont.MeasureString(i18n.Strings.MenuSelect).X;
                mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuSelect, new Vector2(fNextx, fButtonY + 10.0f), menuBottomColor);
                fNextx -= 60.0f;
                mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(fNextx, fButtonY), menuBottomColor);
            }
            fNextx -= 30.0f;
            fNextx -= mGame.SmallFont.MeasureString(i18n.Strings.MenuBack).X;
            mGame.DrawBlurredText(mGame.SmallFont, i18n.Strings.MenuBack, new Vector2(fNextx, fButtonY + 10.0f), menuBottomColor);
            fNextx -= 60.0f;
            mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(fNextx, fButtonY), menuBottomColor);
        }

        /// <summary>
        /// False from the moment ActivateEntry or PopMenu is called until Update has carried out
        /// the pending action after the fade-out.
        /// </summary>
        public bool CanInteract
        {
            get { return (mCurrentMenuAction == MenuAction.None); }
        }
    }
}
