// Replacement for SpriteSheetRuntime written from stenciL's calls: named source rectangles in one texture, and its content reader
// for the JSON sheet format {"texture":"<asset name>","sprites":{"Name":[x,y,w,h],...}}.
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        public Texture2D Texture { get; private set; }

        private List<Rectangle> mlSourceRectangles;
        private Dictionary<string, int> mdSpriteIndices;

        public SpriteSheet(Texture2D _texture, List<Rectangle> _lSourceRectangles, Dictionary<string, int> _dSpriteIndices)
        {
            Texture = _texture;
            mlSourceRectangles = _lSourceRectangles;
            mdSpriteIndices = _dSpriteIndices;
        }

        // Throws KeyNotFoundException for an unknown name
        public int GetIndex(string _strName)
        {
            return mdSpriteIndices[_strName];
        }

        public Rectangle SourceRectangle(int _iIndex)
        {
            return mlSourceRectangles[_iIndex];
        }

        // Throws KeyNotFoundException for an unknown name (GameInstance skips scenery markers that have no sprite)
        public Rectangle SourceRectangle(string _strName)
        {
            return mlSourceRectangles[mdSpriteIndices[_strName]];
        }
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        public SpriteSheetReader()
        {
        }

        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            string json = input.ReadString();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                Texture2D texture = input.ContentManager.Load<Texture2D>(root.GetProperty("texture").GetString());
                List<Rectangle> lSourceRectangles = new List<Rectangle>();
                Dictionary<string, int> dSpriteIndices = new Dictionary<string, int>();
                foreach (JsonProperty sprite in root.GetProperty("sprites").EnumerateObject())
                {
                    JsonElement rect = sprite.Value;
                    dSpriteIndices.Add(sprite.Name, lSourceRectangles.Count);
                    lSourceRectangles.Add(new Rectangle(rect[0].GetInt32(), rect[1].GetInt32(), rect[2].GetInt32(), rect[3].GetInt32()));
                }
                return new SpriteSheet(texture, lSourceRectangles, dSpriteIndices);
            }
        }
    }
}
