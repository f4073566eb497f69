// Replacement for VectorUI written from stenciL's calls: the fonts, sounds and screen matrix that UI sheets are drawn with.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace VectorUI
{
    public class UIStyle
    {
        public SpriteFont Font;
        public SpriteFont SmallFont;
        public SoundEffect MenuValidateSFX;
        public SoundEffect MenuClickSFX;
        public Matrix SpriteMatrix;

        public UIStyle()
        {
            SpriteMatrix = Matrix.Identity;
        }
    }
}
