// Replacement for VectorLevel written from stenciL's calls: the light map, reduced to the ambient colour (lights and shadows are not rendered).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VectorLevel
{
    public class LightMap
    {
        public Color AmbientLightColor { get; set; }

        // Drawn over the whole screen with blend One / InverseSourceAlpha: black with alpha (1 - ambient) darkens the scene to the ambient colour
        public Texture2D LightMapTex { get; private set; }
        public float LightMapSizeFactor { get; private set; }

        private LevelRenderer mLevelRenderer;
        private Color mTexAmbientColor;

        public LightMap(LevelRenderer _levelRenderer, int _iSizeDivisor, Color _ambientLightColor)
        {
            mLevelRenderer = _levelRenderer;
            AmbientLightColor = _ambientLightColor;

            PresentationParameters pp = _levelRenderer.GraphicsDevice.PresentationParameters;
            int iWidth = System.Math.Max(1, (pp.BackBufferWidth + _iSizeDivisor - 1) / _iSizeDivisor);
            int iHeight = System.Math.Max(1, (pp.BackBufferHeight + _iSizeDivisor - 1) / _iSizeDivisor);
            LightMapTex = new Texture2D(_levelRenderer.GraphicsDevice, iWidth, iHeight);
            LightMapSizeFactor = _iSizeDivisor;
            FillTexture();
        }

        public void PrepareLightMap()
        {
            // The lights and shadows drawn from here to EndLightMap are left out
            mLevelRenderer.IsDrawingLightMap = true;
        }

        public void ClearAlphaToOne()
        {
        }

        public void EndLightMap()
        {
            mLevelRenderer.IsDrawingLightMap = false;
            if (AmbientLightColor != mTexAmbientColor)
            {
                FillTexture();
            }
        }

        private void FillTexture()
        {
            mTexAmbientColor = AmbientLightColor;
            int iAlpha = 255 - (mTexAmbientColor.R + mTexAmbientColor.G + mTexAmbientColor.B) / 3;
            Color[] aData = new Color[LightMapTex.Width * LightMapTex.Height];
            Color darkness = new Color(0, 0, 0, iAlpha);
            for (int i = 0; i < aData.Length; ++i)
            {
                aData[i] = darkness;
            }
            LightMapTex.SetData(aData);
        }
    }
}
