/*
 * Shows a translated, word-wrapped message on a board sprite placed at a level marker. The
 * constructor looks up the first text span in the in-game string resources, wraps the result to
 * 270 units with the terminal font and works out the draw position. With a path attached, the
 * board starts off and Update turns it on when a living player vehicle enters the path's bounding
 * box, playing a sound. From then on, text is revealed at 100 characters per second. DrawUnder
 * always draws the board and, while it is on, adds a flickering overlay and the revealed text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Box2D.XNA;
using VectorLevel.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace stenciL.InGame.GameObjects
{
    class InfoBoard : GameObject
    {
        public Text Text;
        public bool IsOn;

        private Microsoft.Xna.Framework.Audio.SoundEffect mSFX;
        private AABB mAABB;
        private List<string> mlstrWrappedText;
        private float mfTextProgress;

        private Texture2D mInfoBoardTex;
        private Texture2D mInfoBoardLinesTex;
        private Vector2 mvPosition;

        public InfoBoard(GameInstance _gameInstance, Marker _marker, Path _path, Text _text)
            : base(_gameInstance, _marker, _path)
        {
            Text = _text;
            IsOn = true;
            // A negative progress turns off the typewriter reveal, so DrawUnder prints every line
            // at once. Boards without a path keep this value and stay on from the start.
            mfTextProgress = -1.0f;

            if (Text != null)
            {
                // Only the first span is used. A resource lookup that finds no key returns null,
                // so the raw span value is shown untranslated.
                string strTextTr = i18n.InGameStrings.ResourceManager.GetString(Text.TextSpans[0].Value, i18n.InGameStrings.Culture);
                if (strTextTr == null)
                {
                    strTextTr = Text.TextSpans[0].Value;
                }

                mlstrWrappedText = mGameInstance.Game.WrapText(mGameInstance.Game.TerminalFont, strTextTr, 270.0f);
                if (Path != null)
                {
                    // Only the first subpath serves as the trigger area that Update tests vehicle
                    // positions against.
                    mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);
                    IsOn = false;
                    mfTextProgress = 0.0f;
                }
            }
            else
            {
                mlstrWrappedText = new List<string>();
                IsOn = false;
            }

            mInfoBoardTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/InfoBoard");
            mInfoBoardLinesTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/InfoBoardLines");
            mSFX = mGameInstance.Content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"Sounds/InGame/InfoBoardOn");

            // DrawSprite is given the texture centre as its origin, so the position is the marker
            // plus the half-size rotated by the marker angle; for a 400x300 texture at angle 0 the
            // offset is (200, 150).
            Vector2 vCenter = new Vector2(mInfoBoardTex.Width, mInfoBoardTex.Height) / 2.0f;
            Vector2 vOffset = Vector2.Transform(vCenter, Matrix.CreateRotationZ(Marker.Angle));
            mvPosition = Marker.Position + vOffset;
        }

        public override void Update(float _fElapsedTime)
        {
            // Turning on happens once: no shown code sets IsOn back to false, so the check stops
            // after the first living vehicle is found inside.
            if (!IsOn && Path != null)
            {
                foreach (Player p in mGameInstance.Players.Values)
                {
                    if (p.Vehicle.IsAlive && mGameInstance.IsPointInAABB(p.Vehicle.Position, mAABB))
                    {
                        IsOn = true;
                        mSFX.Play();
                        break;
                    }
                }
            }
            else if (IsOn)
            {
                // The counter is in characters: after 0.5 s on, 50 characters are visible.
                mfTextProgress += _fElapsedTime * 100.0f;
            }
        }

        public override void DrawUnder()
        {
            mGameInstance.LevelRenderer.DrawSprite(mInfoBoardTex, mvPosition,
                Color.White, Marker.Angle, new Vector2(mInfoBoardTex.Width / 2.0f, mInfoBoardTex.Height / 2.0f), 1.0f);

            if (IsOn)
            {
                // The overlay sits 10 units below the board, and its alpha is redrawn from 0 to
                // 0.5 each frame, which makes it flicker.
                mGameInstance.LevelRenderer.DrawSprite(mInfoBoardLinesTex, mvPosition + new Vector2(0.0f, 10.0f),
                    Color.White * (float)mGameInstance.Random.NextDouble() * 0.5f, Marker.Angle, new Vector2(mInfoBoardLinesTex.Width / 2.0f, mInfoBoardLinesTex.Height / 2.0f), 1.0f);

                // A separate batch with the camera view times the sprite matrix puts the text in
                // world space; it is closed after the loop.
                mGameInstance.Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null,
                    mGameInstance.Camera.View * mGameInstance.Game.SpriteMatrix);

                // Next(20) gives 0 to 19, so about one frame in twenty each line has one random
                // letter from 'a' to 'y' replaced by '?'. Replace keeps the length, so the reveal
                // count is unaffected.
                int iGlitch = mGameInstance.Random.Next(20);
                int iLine = 0;
                int iTotalCharCount = 0;
                bool bCutText = false;

                foreach (string strLine in mlstrWrappedText)
                {
                    string strLineApplied;
                    if (iGlitch < 1)
                    {
                        strLineApplied = strLine.Replace((char)('a' + mGameInstance.Random.Next(25)), '?');
                    }
                    else
                    {
                        strLineApplied = strLine;
                    }

                    if (mfTextProgress >= 0.0f)
                    {
                        // With progress 12.7 and lines "Hello" and "World wide", the first adds 5
                        // to the total; the second needs 5 + 10 > 12, so it is cut to 7
                        // characters, "World w", and the loop stops.
                        if (iTotalCharCount + strLineApplied.Length > (int)mfTextProgress)
                        {
                            strLineApplied = strLineApplied.Substring(0, (int)mfTextProgress - iTotalCharCount);
                            bCutText = true;
                        }
                        else
                        {
                            iTotalCharCount += strLineApplied.Length;
                        }
                    }

                    // The text uses the board centre as origin and the marker angle, so it turns
                    // with the board; lines are 0.7 of the font spacing apart and their alpha
                    // flickers between 0.5 and 1.
                    mGameInstance.Game.SpriteBatch.DrawString(mGameInstance.Game.TerminalFont, strLineApplied, mvPosition + new Vector2(60.0f, 100.0f + iLine * mGameInstance.Game.TerminalFont.LineSpacing * 0.7f),
                        new Color(126, 184, 104) * (0.5f + (float)mGameInstance.Random.NextDouble() * 0.5f), Marker.Angle, new Vector2(mInfoBoardTex.Width / 2.0f, mInfoBoardTex.Height / 2.0f), 1.0f,
                        SpriteEffects.None, 0.0f);

                    ++iLine;

                    if (bCutText)
                        break;
                }

                mGameInstance.Game.SpriteBatch.End();
            }
        }
    }
}
