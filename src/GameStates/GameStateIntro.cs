/*
 * Shows a logo splash that fades in from black, holds, then fades back to black while control
 * passes to the main menu state. One timer, mfElapsedTime, runs through every phase: it is zeroed
 * in Start, the fade-in is done past 0.3 s, Update switches state at 1.3 s, and the fade-out is
 * done past 1.6 s. The logo comes from a private ContentManager that Start loads and Stop unloads.
 * Each frame draws the logo centred and slowly growing under a black overlay whose opacity depends
 * on the phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;

namespace stenciL.GameStates
{
    public class GameStateIntro : GameState
    {
        /// <summary>
        /// Seconds for each fade. With sfDisplayDuration between them, the whole intro spans 0.3 +
        /// 1.0 + 0.3 = 1.6 s.
        /// </summary>
        const float sfFadeDuration = 0.3f;
        const float sfDisplayDuration = 1.0f;

        stenciL mGame;

        ContentManager mContent;
        Texture2D mLogoTex;

        private float mfElapsedTime;

        public GameStateIntro(stenciL _game)
            : base(_game)
        {
            mGame = _game;

            mContent = new ContentManager(Game.Services, "Content");
        }

        public override void Start()
        {
            mfElapsedTime = 0.0f;

            mLogoTex = mContent.Load<Texture2D>("Backgrounds/CreativePatterns");

            // NECCESSARY TO CALL!!
            Game.ResetElapsedTime();
        }

        public override void Stop()
        {
            mContent.Unload();
        }

        public override bool UpdateFadeIn(GameTime _time)
        {
            // The check runs before this frame's time is added, so the fade-in reports done one
            // frame after the timer passes 0.3 s.
            bool bDone = (mfElapsedTime > GameStateIntro.sfFadeDuration);

            mfElapsedTime += (float)_time.ElapsedGameTime.TotalSeconds;

            return bDone;
        }

        public override void DrawFadeIn()
        {
            Draw(1.0f - mfElapsedTime / GameStateIntro.sfFadeDuration);
        }

        public override bool UpdateFadeOut(GameTime _time)
        {
            bool bDone = (mfElapsedTime > (GameStateIntro.sfFadeDuration + GameStateIntro.sfDisplayDuration + GameStateIntro.sfFadeDuration));

            mfElapsedTime += (float)_time.ElapsedGameTime.TotalSeconds;

            return bDone;
        }

        public override void DrawFadeOut()
        {
            // Overlay opacity rises from 0 at 1.3 s to 1 at 1.6 s. At 1.45 s it is (1.45 - 1.3) /
            // 0.3 = 0.5.
            Draw((mfElapsedTime - (GameStateIntro.sfFadeDuration + GameStateIntro.sfDisplayDuration)) / GameStateIntro.sfFadeDuration);
        }

        public override void Update(GameTime _time)
        {
            mfElapsedTime += (float)_time.ElapsedGameTime.TotalSeconds;
            if (mfElapsedTime >= sfFadeDuration + sfDisplayDuration)
            {
                Game.GameStateMgr.SwitchState(mGame.MainMenu);
            }
        }

        public override void Draw()
        {
            Draw(0.0f);
        }

        public void Draw(float _fProgress)
        {
            Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

            Vector2 position = new Vector2(InternalMode.Width/2f, InternalMode.Height/2f);
            Vector2 origin = new Vector2(mLogoTex.Width / 2f, mLogoTex.Height / 2f);
            // Scale grows by 10% per second of elapsed time, reaching 1.13 at the 1.3 s switch.
            Game.SpriteBatch.Draw(mLogoTex, position, null, Color.White, 0.0f, origin, 1.0f + mfElapsedTime * 0.1f, SpriteEffects.None, 0.0f);

            // Fade
            Color fadeCol = Color.Black * _fProgress;

            Game.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width, InternalMode.Height), fadeCol);

            Game.SpriteBatch.End();
        }
    }
}
