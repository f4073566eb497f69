/*
 * Shows one unlocked achievement as a framed popup. The constructor plays the unlock sound at once
 * and wraps the description. Update runs a fade-in, a three-second hold and a fade-out, and Draw
 * places the frame from the fade value and a stacking slot. The caller passes each popup's current
 * slot to Update and drops the popup once Update returns false.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using NuclearWinter.Animation;
using static NuclearWinter.Resolution;

namespace stenciL
{
    public class AchievementPopup
    {
        private stenciL mGame;

        private string mstrAchievementName;
        private List<string> mlstrAchievementDescription;

        private Texture2D mAchievementFrameTex;

        private SoundEffect mAchievementSFX;

        private AnimatedValue mFadeAnim;
        private AnimatedValue mDisplayAnim;

        private float mfY;

        public AchievementPopup(stenciL _game, string _strAchievementName, string _strAchievementDescription, int _iIndex)
        {
            mGame = _game;

            mstrAchievementName = _strAchievementName;
            mlstrAchievementDescription = mGame.WrapText(mGame.SmallFont, _strAchievementDescription, 550.0f);

            mAchievementFrameTex = mGame.Content.Load<Texture2D>("Sprites/InGame/HUD/AchievementFrame");

            mAchievementSFX = mGame.Content.Load<SoundEffect>("Sounds/AchievementUnlocked");

            mFadeAnim = new SmoothValue(0.0f, 1.0f, 0.3f);
            mDisplayAnim = new LerpValue(0.0f, 1.0f, 3.0f);

            mfY = _iIndex;

            mAchievementSFX.Play();
        }

        public bool Update(float _fElapsedTime, int _iIndex)
        {
            // Phases run in order: fade in while the fade runs forward, hold for the three-second
            // display value, then fade out. Once Direction is Backward it never goes back to
            // Forward, so fade-in cannot run again.
            if (mFadeAnim.Direction == AnimationDirection.Forward && mFadeAnim.Time < mFadeAnim.Duration)
            {
                mFadeAnim.Update(_fElapsedTime);
            }
            else if (mDisplayAnim.Time < mDisplayAnim.Duration)
            {
                mDisplayAnim.Update(_fElapsedTime);
            }
            else
            {
                mFadeAnim.Direction = AnimationDirection.Backward;
                mFadeAnim.Update(_fElapsedTime);
                if (mFadeAnim.Time <= 0.0f)
                {
                    return false;
                }
            }

            // Slides toward the current slot by dt*3 of the remaining gap on each call, about 5%
            // per frame at 60 fps, so popups glide when others leave.
            mfY = MathHelper.Lerp(mfY, _iIndex, _fElapsedTime * 3.0f);

            return true;
        }

        public void Draw()
        {
            // The frame rises 200 as the fade goes from 0 to 1, and each slot sits 175 higher;
            // slot 1, fully shown, is at Height minus 375.
            Vector2 vPosition = new Vector2(50.0f, InternalMode.Height - 200.0f * mFadeAnim.CurrentValue - 175.0f * mfY);

            mGame.SpriteBatch.Draw(mAchievementFrameTex, vPosition, Color.White * mFadeAnim.CurrentValue);

            mGame.SpriteBatch.DrawString(mGame.BigFont, mstrAchievementName, vPosition + new Vector2(150.0f, 15.0f), Color.White * mFadeAnim.CurrentValue);
            int iIndex = 0;
            foreach (string strDescription in mlstrAchievementDescription)
            {
                // Description lines start 60 below the frame top, 25 apart, at 80% of the frame's
                // opacity.
                mGame.SpriteBatch.DrawString(mGame.SmallFont, strDescription, vPosition + new Vector2(150.0f, 60.0f + iIndex * 25.0f), Color.White * 0.8f * mFadeAnim.CurrentValue);

                iIndex++;
            }
        }
    }
}
