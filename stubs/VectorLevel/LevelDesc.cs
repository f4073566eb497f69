// Replacement for VectorLevel written from stenciL's calls: a level (map size and entity tree) and its content reader for the JSON level format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VectorLevel.Entities;

namespace VectorLevel
{
    public class LevelDesc
    {
        public Group Root { get; private set; }
        public int MapWidth { get; private set; }
        public int MapHeight { get; private set; }

        public LevelDesc(int _iMapWidth, int _iMapHeight, Group _root)
        {
            MapWidth = _iMapWidth;
            MapHeight = _iMapHeight;
            Root = _root;
        }

        // {"width","height","layers":[{"group","items"}]}; items are groups, markers, paths or texts
        public static LevelDesc FromJson(string _strJson)
        {
            using (JsonDocument document = JsonDocument.Parse(_strJson))
            {
                JsonElement root = document.RootElement;
                Group rootGroup = new Group("Root", null);
                JsonElement layers;
                if (root.TryGetProperty("layers", out layers))
                {
                    foreach (JsonElement layer in layers.EnumerateArray())
                    {
                        rootGroup.Entities.Add(ReadEntity(layer, rootGroup));
                    }
                }
                return new LevelDesc((int)root.GetProperty("width").GetSingle(), (int)root.GetProperty("height").GetSingle(), rootGroup);
            }
        }

        private static Entity ReadEntity(JsonElement _item, Group _parent)
        {
            JsonElement value;
            if (_item.TryGetProperty("group", out value))
            {
                Group group = new Group(value.GetString(), _parent);
                JsonElement items;
                if (_item.TryGetProperty("items", out items))
                {
                    foreach (JsonElement child in items.EnumerateArray())
                    {
                        group.Entities.Add(ReadEntity(child, group));
                    }
                }
                return group;
            }
            if (_item.TryGetProperty("marker", out value))
            {
                return new Marker(
                    GetString(_item, "name", ""), _parent, value.GetString(), "",
                    new Vector2(GetFloat(_item, "x", 0f), GetFloat(_item, "y", 0f)),
                    new Vector2(GetFloat(_item, "w", 0f), GetFloat(_item, "h", 0f)),
                    MathHelper.ToRadians(GetFloat(_item, "angle", 0f)),
                    new Vector2(GetFloat(_item, "sx", 1f), GetFloat(_item, "sy", 1f)),
                    GetColor(_item, "color", Color.White));
            }
            if (_item.TryGetProperty("path", out value))
            {
                List<Vector2> lPoints = new List<Vector2>();
                JsonElement points;
                if (_item.TryGetProperty("points", out points))
                {
                    List<float> lCoords = new List<float>();
                    foreach (JsonElement coord in points.EnumerateArray())
                    {
                        lCoords.Add(coord.GetSingle());
                    }
                    for (int i = 0; i + 1 < lCoords.Count; i += 2)
                    {
                        lPoints.Add(new Vector2(lCoords[i], lCoords[i + 1]));
                    }
                }
                JsonElement closed;
                bool bIsClosed = _item.TryGetProperty("closed", out closed) && closed.GetBoolean();
                return new Path(value.GetString(), _parent, lPoints, bIsClosed, GetColor(_item, "fill", Color.Transparent), GetColor(_item, "stroke", Color.Transparent));
            }
            if (_item.TryGetProperty("text", out value))
            {
                return new Text(value.GetString(), _parent, GetString(_item, "value", ""), new Vector2(GetFloat(_item, "x", 0f), GetFloat(_item, "y", 0f)));
            }
            throw new FormatException("Level item is none of group, marker, path, text: " + _item.GetRawText());
        }

        private static string GetString(JsonElement _item, string _strName, string _strDefault)
        {
            JsonElement value;
            return _item.TryGetProperty(_strName, out value) ? value.GetString() : _strDefault;
        }

        private static float GetFloat(JsonElement _item, string _strName, float _fDefault)
        {
            JsonElement value;
            return _item.TryGetProperty(_strName, out value) ? value.GetSingle() : _fDefault;
        }

        // ARGB hex, "AARRGGBB" (or "RRGGBB", opaque)
        private static Color GetColor(JsonElement _item, string _strName, Color _default)
        {
            JsonElement value;
            if (!_item.TryGetProperty(_strName, out value))
            {
                return _default;
            }
            string strHex = value.GetString();
            uint uiArgb = uint.Parse(strHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (strHex.Length <= 6)
            {
                uiArgb |= 0xFF000000;
            }
            return new Color((int)((uiArgb >> 16) & 0xFF), (int)((uiArgb >> 8) & 0xFF), (int)(uiArgb & 0xFF), (int)(uiArgb >> 24));
        }
    }

    public class LevelDescReader : ContentTypeReader<LevelDesc>
    {
        public LevelDescReader()
        {
        }

        protected override LevelDesc Read(ContentReader input, LevelDesc existingInstance)
        {
            string json = input.ReadString();
            return LevelDesc.FromJson(json);
        }
    }
}
