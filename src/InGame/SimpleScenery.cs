/*
 * Turns a level marker into a fixed sprite placement once, so BatchDraw only hands stored values
 * to the level renderer.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VectorLevel.Entities;

namespace stenciL.InGame
{
    public class SimpleScenery
    {
        private Vector2 mvPosition;
        private Rectangle mSourceRectangle;
        private float mfAngle;
        private Vector2 mvOrigin;
        private Vector2 mvScale;
        private Color mColor;

        public SimpleScenery(Rectangle _sourceRectangle, Marker _marker)
        {
            mSourceRectangle = _sourceRectangle;

            Matrix transformationMatrix = Matrix.CreateScale(_marker.Scale.X, _marker.Scale.Y, 0.0f) * Matrix.CreateRotationZ(_marker.Angle);
            // Reading the angle back from the scale-and-rotation matrix folds a negative X scale
            // into it: angle 0 with an X scale of -1 gives atan2(0, -1) = π.
            mfAngle = (float)Math.Atan2(transformationMatrix.M12, transformationMatrix.M11);

            Vector2 vCenter = Vector2.Transform(_marker.Size / 2.0f, transformationMatrix);
            mvPosition = _marker.Position + vCenter;
            mvOrigin = new Vector2(mSourceRectangle.Width, mSourceRectangle.Height) / 2.0f;
            // A 200x100 marker over a 100x100 source at scale 1 draws at (2, 1).
            mvScale = _marker.Size / new Vector2(mSourceRectangle.Width, mSourceRectangle.Height) * _marker.Scale;
            mColor = _marker.Color;
        }

        public void BatchDraw(VectorLevel.LevelRenderer _levelRenderer)
        {
            _levelRenderer.BatchDrawSprite(mvPosition, mSourceRectangle, mColor, mfAngle, mvOrigin, mvScale);
        }
    }
}
