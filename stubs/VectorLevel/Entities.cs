// Replacement for VectorLevel written from stenciL's calls: the level entity tree (groups, markers, paths, texts) that the level reader builds.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VectorLevel.Entities
{
    public enum EntityType
    {
        GROUP,
        MARKER,
        PATH,
        TEXT
    }

    public abstract class Entity
    {
        public string Name { get; private set; }
        public EntityType Type { get; private set; }
        public Group Parent { get; private set; }

        protected Entity(string _strName, Group _parent, EntityType _type)
        {
            Name = _strName;
            Parent = _parent;
            Type = _type;
        }
    }

    public class Group : Entity
    {
        public List<Entity> Entities { get; private set; }

        public Group(string _strName, Group _parent)
            : base(_strName, _parent, EntityType.GROUP)
        {
            Entities = new List<Entity>();
        }
    }

    public class Marker : Entity
    {
        public string MarkerType { get; private set; }
        public Vector2 Position { get; private set; }   // top-left corner of the marker image, level pixels
        public Vector2 Size { get; private set; }
        public float Angle { get; private set; }        // radians, about the top-left corner
        public Vector2 Scale { get; private set; }
        public Color Color { get; private set; }

        // _strUnused: the game passes "" and nothing reads it
        public Marker(string _strName, Group _parent, string _strMarkerType, string _strUnused, Vector2 _vPosition, Vector2 _vSize, float _fAngle, Vector2 _vScale, Color _color)
            : base(_strName, _parent, EntityType.MARKER)
        {
            MarkerType = _strMarkerType;
            Position = _vPosition;
            Size = _vSize;
            Angle = _fAngle;
            Scale = _vScale;
            Color = _color;
        }
    }

    public class Subpath
    {
        public List<Vector2> Vertices { get; private set; }

        public Subpath(List<Vector2> _lVertices)
        {
            Vertices = _lVertices;
        }
    }

    public class Path : Entity
    {
        public List<Subpath> Subpaths { get; private set; }
        // The path's points in order: the game walks them as a loop of way-points (saw and grab point rails)
        public Vector2[] MeshVertices { get; private set; }
        public bool IsClosed { get; private set; }
        public Color FillColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }

        public const float DefaultStrokeWidth = 4f;

        public Path(string _strName, Group _parent, List<Vector2> _lPoints, bool _bIsClosed, Color _fillColor, Color _strokeColor)
            : base(_strName, _parent, EntityType.PATH)
        {
            Subpaths = new List<Subpath>();
            Subpaths.Add(new Subpath(_lPoints));
            MeshVertices = _lPoints.ToArray();
            IsClosed = _bIsClosed;
            FillColor = _fillColor;
            StrokeColor = _strokeColor;
            StrokeWidth = DefaultStrokeWidth;
        }
    }

    public class TextSpan
    {
        public string Value { get; private set; }

        public TextSpan(string _strValue)
        {
            Value = _strValue;
        }
    }

    public class Text : Entity
    {
        public List<TextSpan> TextSpans { get; private set; }
        public Vector2 Position { get; private set; }

        public Text(string _strName, Group _parent, string _strValue, Vector2 _vPosition)
            : base(_strName, _parent, EntityType.TEXT)
        {
            TextSpans = new List<TextSpan>();
            TextSpans.Add(new TextSpan(_strValue));
            Position = _vPosition;
        }
    }
}
