// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: the base game class, its components and text helpers.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace NuclearWinter
{
    public enum TargetPlatform
    {
        Windows,
        Xbox360,
        WindowsPhone
    }

    public class NuclearGame : Game
    {
        public GraphicsDeviceManager Graphics;
        public SpriteBatch SpriteBatch;

        public PlayerIndex? PlayerInCharge;
        public SaveHandler NuclearSaveHandler;

        public GameFlow.GameStateMgr GameStateMgr { get; private set; }
        public Input.GamePadManager GamePadMgr { get; private set; }

        Song mCurrentSong;

        static readonly Vector2[] saBlurOffsets = new Vector2[] {
            new Vector2(-2f, -2f), new Vector2(2f, -2f), new Vector2(-2f, 2f), new Vector2(2f, 2f) };
        const float sfBlurAlpha = 0.3f;

        public NuclearGame(TargetPlatform _platform)
        {
            Graphics = new GraphicsDeviceManager(this);

            // pads are read before the states update
            GamePadMgr = new Input.GamePadManager(this);
            GamePadMgr.UpdateOrder = -1;
            Components.Add(GamePadMgr);

            GameStateMgr = new GameFlow.GameStateMgr(this);
            Components.Add(GameStateMgr);
        }

        protected override void Initialize()
        {
            // the game's LoadContent (run by base.Initialize) already switches state
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            base.Initialize();
        }

        public virtual string GetUIString(string _strId)
        {
            return _strId;
        }

        protected override void OnExiting(object _sender, ExitingEventArgs _args)
        {
            OnExiting(_sender, (EventArgs)_args);
            base.OnExiting(_sender, _args);
        }

        protected virtual void OnExiting(object _sender, EventArgs _args)
        {
            // the options changed in the menus are only kept by this save
            if (NuclearSaveHandler != null)
            {
                NuclearSaveHandler.SaveGameSettings();
            }
        }

        public void PlayMusic(Song _song)
        {
            if (_song == null)
            {
                mCurrentSong = null;
                MediaPlayer.Stop();
                return;
            }

            if (_song == mCurrentSong)
                return;

            mCurrentSong = _song;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(_song);
        }

        public void ShowDeviceSelector(Action _onSelected)
        {
            // no storage device to pick on this platform
            _onSelected();
        }

        public List<string> WrapText(SpriteFont _font, string _strText, float _fLineWidth)
        {
            List<string> lstrLines = new List<string>();
            StringBuilder strbLine = new StringBuilder();

            foreach (string strWord in _strText.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (strbLine.Length > 0 && _font.MeasureString(strbLine.ToString() + " " + strWord).X > _fLineWidth)
                {
                    lstrLines.Add(strbLine.ToString());
                    strbLine.Clear();
                }

                if (strbLine.Length > 0)
                    strbLine.Append(' ');
                strbLine.Append(strWord);
            }

            if (strbLine.Length > 0)
                lstrLines.Add(strbLine.ToString());

            return lstrLines;
        }

        public void DrawBlurredText(SpriteFont _font, string _strText, Vector2 _vPosition)
        {
            DrawBlurredText(_font, _strText, _vPosition, Color.White, Color.Black, Vector2.Zero, 1f);
        }

        public void DrawBlurredText(SpriteFont _font, string _strText, Vector2 _vPosition, Color _color)
        {
            DrawBlurredText(_font, _strText, _vPosition, _color, Color.Black, Vector2.Zero, 1f);
        }

        public void DrawBlurredText(SpriteFont _font, string _strText, Vector2 _vPosition, Color _color, Color _blurColor)
        {
            DrawBlurredText(_font, _strText, _vPosition, _color, _blurColor, Vector2.Zero, 1f);
        }

        public void DrawBlurredText(SpriteFont _font, string _strText, Vector2 _vPosition, Color _color, Color _blurColor, Vector2 _vOrigin, float _fScale)
        {
            Color blurColor = _blurColor * (sfBlurAlpha * _color.A / 255f);
            foreach (Vector2 vOffset in saBlurOffsets)
            {
                SpriteBatch.DrawString(_font, _strText, _vPosition + vOffset * _fScale, blurColor, 0f, _vOrigin, _fScale, SpriteEffects.None, 0f);
            }
            SpriteBatch.DrawString(_font, _strText, _vPosition, _color, 0f, _vOrigin, _fScale, SpriteEffects.None, 0f);
        }

        public void DrawBlurredText(SpriteFont _font, StringBuilder _strbText, Vector2 _vPosition)
        {
            DrawBlurredText(_font, _strbText, _vPosition, Color.White, Color.Black);
        }

        public void DrawBlurredText(SpriteFont _font, StringBuilder _strbText, Vector2 _vPosition, Color _color)
        {
            DrawBlurredText(_font, _strbText, _vPosition, _color, Color.Black);
        }

        public void DrawBlurredText(SpriteFont _font, StringBuilder _strbText, Vector2 _vPosition, Color _color, Color _blurColor)
        {
            Color blurColor = _blurColor * (sfBlurAlpha * _color.A / 255f);
            foreach (Vector2 vOffset in saBlurOffsets)
            {
                SpriteBatch.DrawString(_font, _strbText, _vPosition + vOffset, blurColor);
            }
            SpriteBatch.DrawString(_font, _strbText, _vPosition, _color);
        }
    }
}
