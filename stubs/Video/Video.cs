// Plain stand-in for XNA's Video, which MonoGame cannot play on DesktopGL: compiled into the game in place of MonoGame's
// own type, it holds only the blank frame the stand-in VideoPlayer hands out.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video : IDisposable
    {
        internal Texture2D BlankFrame { get; private set; }

        internal Video(GraphicsDevice _graphicsDevice)
        {
            BlankFrame = new Texture2D(_graphicsDevice, 1, 1);
            BlankFrame.SetData(new Color[] { Color.Transparent });
        }

        public void Dispose()
        {
            BlankFrame.Dispose();
        }
    }
}
