// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: the 1920x1080 internal canvas letterboxed into the window.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NuclearWinter
{
    public struct ScreenMode
    {
        public int Width;
        public int Height;

        public ScreenMode(int _iWidth, int _iHeight)
        {
            Width = _iWidth;
            Height = _iHeight;
        }
    }

    public static class Resolution
    {
        const int siWindowWidth = 1280;
        const int siWindowHeight = 720;

        public static ScreenMode InternalMode { get; } = new ScreenMode(1920, 1080);
        public static ScreenMode Mode { get; private set; }
        public static Matrix Scale { get; private set; }
        public static Viewport Viewport { get; private set; }
        public static Viewport DefaultViewport { get; private set; }

        public static ScreenMode Initialize(GraphicsDeviceManager _graphics)
        {
            _graphics.PreferredBackBufferWidth = siWindowWidth;
            _graphics.PreferredBackBufferHeight = siWindowHeight;
            _graphics.ApplyChanges();

            PresentationParameters pp = _graphics.GraphicsDevice.PresentationParameters;
            Mode = new ScreenMode(pp.BackBufferWidth, pp.BackBufferHeight);
            DefaultViewport = new Viewport(0, 0, Mode.Width, Mode.Height);

            // uniform scale, black bars on the sides that don't fit 16:9
            float fScale = Math.Min((float)Mode.Width / InternalMode.Width, (float)Mode.Height / InternalMode.Height);
            int iWidth = (int)Math.Round(InternalMode.Width * fScale);
            int iHeight = (int)Math.Round(InternalMode.Height * fScale);
            Viewport = new Viewport((Mode.Width - iWidth) / 2, (Mode.Height - iHeight) / 2, iWidth, iHeight);
            Scale = Matrix.CreateScale(fScale, fScale, 1f);

            return Mode;
        }
    }
}
