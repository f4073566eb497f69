// Plain stand-in for Box2D.XNA written from stenciL's calls: circle and convex polygon shapes (body-local, metres).
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public abstract class Shape
    {
        internal abstract Shape Clone();

        // Mass and rotational inertia about the body origin
        internal abstract void ComputeMass(float _fDensity, out float _fMass, out float _fInertia);
    }

    /// <summary>
    /// This circle has no local centre and always sits on its body origin, whereas Box2D's
    /// CircleShape has a position _p that offsets it.
    /// </summary>
    public class CircleShape : Shape
    {
        public float _radius;

        internal override Shape Clone()
        {
            CircleShape lClone = new CircleShape();
            lClone._radius = _radius;
            return lClone;
        }

        internal override void ComputeMass(float _fDensity, out float _fMass, out float _fInertia)
        {
            _fMass = _fDensity * (float)Math.PI * _radius * _radius;
            _fInertia = _fMass * 0.5f * _radius * _radius;
        }
    }

    public class PolygonShape : Shape
    {
        internal Vector2[] mVertices = new Vector2[0];
        internal Vector2[] mNormals = new Vector2[0];
        internal int miCount;

        public void SetAsBox(float _hx, float _hy)
        {
            SetAsBox(_hx, _hy, Vector2.Zero, 0f);
        }

        public void SetAsBox(float _hx, float _hy, Vector2 _center, float _angle)
        {
            float c = (float)Math.Cos(_angle);
            float s = (float)Math.Sin(_angle);
            Vector2[] lBox = new Vector2[]
            {
                new Vector2(-_hx, -_hy), new Vector2(_hx, -_hy), new Vector2(_hx, _hy), new Vector2(-_hx, _hy)
            };
            for (int i = 0; i < 4; ++i)
            {
                lBox[i] = _center + MathUtils.Rotate(lBox[i], c, s);
            }
            Set(lBox, 4);
        }

        // Convex polygon; either winding is accepted
        public void Set(Vector2[] _vertices, int _count)
        {
            miCount = _count;
            mVertices = new Vector2[_count];
            mNormals = new Vector2[_count];
            float lfArea = 0f;
            for (int i = 0; i < _count; ++i)
            {
                mVertices[i] = _vertices[i];
                lfArea += MathUtils.Cross(_vertices[i], _vertices[(i + 1) % _count]);
            }
            if (lfArea < 0f)
            {
                Array.Reverse(mVertices);
            }
            for (int i = 0; i < _count; ++i)
            {
                Vector2 lEdge = mVertices[(i + 1) % _count] - mVertices[i];
                Vector2 lNormal = new Vector2(lEdge.Y, -lEdge.X);
                if (lNormal.LengthSquared() > 0f)
                {
                    lNormal.Normalize();
                }
                mNormals[i] = lNormal;
            }
        }

        internal override Shape Clone()
        {
            PolygonShape lClone = new PolygonShape();
            lClone.miCount = miCount;
            lClone.mVertices = (Vector2[])mVertices.Clone();
            lClone.mNormals = (Vector2[])mNormals.Clone();
            return lClone;
        }

        internal override void ComputeMass(float _fDensity, out float _fMass, out float _fInertia)
        {
            // Box2D also returns the centroid from this fan sum. Here only the mass and the
            // inertia about the origin come out.
            float lfArea = 0f;
            float lfI = 0f;
            for (int i = 0; i < miCount; ++i)
            {
                Vector2 e1 = mVertices[i];
                Vector2 e2 = mVertices[(i + 1) % miCount];
                float D = MathUtils.Cross(e1, e2);
                lfArea += 0.5f * D;
                float lfIntX2 = e1.X * e1.X + e2.X * e1.X + e2.X * e2.X;
                float lfIntY2 = e1.Y * e1.Y + e2.Y * e1.Y + e2.Y * e2.Y;
                lfI += (0.25f / 3f * D) * (lfIntX2 + lfIntY2);
            }
            _fMass = _fDensity * lfArea;
            _fInertia = _fDensity * lfI;
        }
    }
}
