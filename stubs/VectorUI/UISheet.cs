// Replacement for VectorUI written from stenciL's calls: draws a level file as a screen, its markers as the textures they name and its texts in the style's font.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VectorLevel;
using VectorLevel.Entities;

namespace VectorUI
{
    public class UISheet
    {
        private UIStyle mStyle;
        private SpriteBatch mSpriteBatch;
        private List<Marker> mlMarkers;
        private List<Texture2D> mlMarkerTextures;
        private List<Text> mlTexts;

        // Each marker's MarkerType is the asset name of its texture, loaded through the game's ContentManager
        public UISheet(Game _game, LevelDesc _sheet, UIStyle _style)
        {
            mStyle = _style;
            mSpriteBatch = new SpriteBatch(_game.GraphicsDevice);
            mlMarkers = new List<Marker>();
            mlMarkerTextures = new List<Texture2D>();
            mlTexts = new List<Text>();
            Collect(_game, _sheet.Root);
        }

        private void Collect(Game _game, Group _group)
        {
            foreach (Entity entity in _group.Entities)
            {
                switch (entity.Type)
                {
                    case EntityType.GROUP:
                        Collect(_game, entity as Group);
                        break;
                    case EntityType.MARKER:
                        Marker marker = entity as Marker;
                        mlMarkers.Add(marker);
                        mlMarkerTextures.Add(_game.Content.Load<Texture2D>(marker.MarkerType));
                        break;
                    case EntityType.TEXT:
                        mlTexts.Add(entity as Text);
                        break;
                    default:
                        break;
                }
            }
        }

        // The sheet has no animation, and the game never lets it handle input
        public void Update(float _fElapsedTime, bool _bHandleInput)
        {
        }

        public void Draw()
        {
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mStyle.SpriteMatrix);
            for (int i = 0; i < mlMarkers.Count; ++i)
            {
                Marker marker = mlMarkers[i];
                Texture2D texture = mlMarkerTextures[i];
                // A marker without a size shows its texture at its own size
                Vector2 vSize = marker.Size == Vector2.Zero ? new Vector2(texture.Width, texture.Height) : marker.Size;
                Vector2 vScale = vSize / new Vector2(texture.Width, texture.Height) * marker.Scale;
                mSpriteBatch.Draw(texture, marker.Position, null, marker.Color, marker.Angle, Vector2.Zero, vScale, SpriteEffects.None, 0f);
            }
            foreach (Text text in mlTexts)
            {
                foreach (TextSpan span in text.TextSpans)
                {
                    mSpriteBatch.DrawString(mStyle.Font, span.Value, text.Position, Color.White);
                }
            }
            mSpriteBatch.End();
        }
    }
}
