// Replacement for VectorLevel written from stenciL's calls: a light (position, angle, range, texture, colour) that game objects carry.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VectorLevel
{
    public class Light
    {
        public Vector2 Position;
        public float Angle;
        public float Range;
        public Texture2D LightTex;
        public Color Color;

        public Light(Vector2 _vPosition, float _fAngle, float _fRange, Texture2D _lightTex, Color _color)
        {
            Position = _vPosition;
            Angle = _fAngle;
            Range = _fRange;
            LightTex = _lightTex;
            Color = _color;
        }
    }
}
