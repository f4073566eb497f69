// Replacement for VectorLevel written from stenciL's calls: a path made solid and drawable (fill triangles, stroke band, static physics body).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using VectorLevel.Entities;

namespace VectorLevel
{
    public class Block
    {
        // Fill texture coordinates tile in level space, one texture per this many pixels
        private const float sfFillTextureSize = 256f;

        public Path Path { get; private set; }

        private List<Vector2> mlOutline;          // path points without repeated points, interior on the left of each edge (positive area)
        private List<Vector2> mlFillTriangles;    // 3 points per triangle, each of positive area
        private GraphicsDevice mGraphicsDevice;
        private VertexPositionColorTexture[] maFillVertices;
        private VertexPositionColorTexture[] maStrokeVertices;

        public Block(Path _path)
        {
            Path = _path;

            mlOutline = new List<Vector2>();
            foreach (Vector2 vPoint in _path.Subpaths[0].Vertices)
            {
                if (mlOutline.Count == 0 || Vector2.DistanceSquared(mlOutline[mlOutline.Count - 1], vPoint) > 1e-6f)
                {
                    mlOutline.Add(vPoint);
                }
            }
            if (mlOutline.Count > 1 && Vector2.DistanceSquared(mlOutline[0], mlOutline[mlOutline.Count - 1]) <= 1e-6f)
            {
                mlOutline.RemoveAt(mlOutline.Count - 1);
            }
            if (SignedArea(mlOutline) < 0f)
            {
                mlOutline.Reverse();
            }

            mlFillTriangles = Triangulate(mlOutline);
        }

        // _fUnused is always 0; shadows are not drawn, so _fShadowHeight is not used either
        public void InitRender(GraphicsDevice _graphicsDevice, float _fUnused, float _fShadowHeight)
        {
            mGraphicsDevice = _graphicsDevice;

            maFillVertices = new VertexPositionColorTexture[mlFillTriangles.Count];
            for (int i = 0; i < mlFillTriangles.Count; ++i)
            {
                Vector2 vPoint = mlFillTriangles[i];
                maFillVertices[i] = new VertexPositionColorTexture(new Vector3(vPoint, 0f), Path.FillColor, vPoint / sfFillTextureSize);
            }

            maStrokeVertices = BuildStroke();
        }

        public void DrawFill()
        {
            if (maFillVertices.Length > 0)
            {
                mGraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, maFillVertices, 0, maFillVertices.Length / 3);
            }
        }

        public void DrawStroke()
        {
            if (maStrokeVertices.Length > 0)
            {
                mGraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, maStrokeVertices, 0, maStrokeVertices.Length / 3);
            }
        }

        // The light map holds only the ambient colour: no shadow geometry
        public void DrawShadow(Light _light)
        {
        }

        // One static body (null user data) with one polygon per fill triangle, in metres (pixels / _fPhysicsRatio)
        public void CreateBody(World _world, float _fPhysicsRatio, float _fFriction, float _fRestitution)
        {
            Body body = _world.CreateBody(new BodyDef());
            for (int i = 0; i + 2 < mlFillTriangles.Count; i += 3)
            {
                Vector2[] aVertices = new Vector2[3];
                aVertices[0] = mlFillTriangles[i] / _fPhysicsRatio;
                aVertices[1] = mlFillTriangles[i + 1] / _fPhysicsRatio;
                aVertices[2] = mlFillTriangles[i + 2] / _fPhysicsRatio;
                PolygonShape shape = new PolygonShape();
                shape.Set(aVertices, 3);

                FixtureDef fixtureDef = new FixtureDef();
                fixtureDef.shape = shape;
                fixtureDef.friction = _fFriction;
                fixtureDef.restitution = _fRestitution;
                fixtureDef.density = 0f;
                body.CreateFixture(fixtureDef);
            }
        }

        // A band of StrokeWidth along the outline, on the inner side of the fill edge (so the drawn edge is where bodies collide),
        // narrowed on thin shapes to about half their thickness (area / perimeter); u runs along the outline, v from 0 on the outline to 1 inside
        private VertexPositionColorTexture[] BuildStroke()
        {
            int iCount = mlOutline.Count;
            if (iCount < 2)
            {
                return new VertexPositionColorTexture[0];
            }
            bool bIsClosed = Path.IsClosed && iCount > 2;
            int iSegmentCount = bIsClosed ? iCount : iCount - 1;
            float fPerimeter = 0f;
            for (int i = 0; i < iCount; ++i)
            {
                fPerimeter += Vector2.Distance(mlOutline[i], mlOutline[(i + 1) % iCount]);
            }
            float fWidth = Path.StrokeWidth;
            if (iCount > 2 && fPerimeter > 0f)
            {
                fWidth = Math.Min(fWidth, Math.Max(1f, SignedArea(mlOutline) / fPerimeter));
            }

            Vector2[] avOuter = new Vector2[iSegmentCount + 1];
            Vector2[] avInner = new Vector2[iSegmentCount + 1];
            float[] afU = new float[iSegmentCount + 1];
            float fLength = 0f;
            for (int i = 0; i <= iSegmentCount; ++i)
            {
                int iIndex = i % iCount;
                Vector2 vPoint = mlOutline[iIndex];
                bool bHasPrevious = bIsClosed || iIndex > 0;
                bool bHasNext = bIsClosed || iIndex < iCount - 1;
                Vector2 vPreviousNormal = bHasPrevious ? InnerNormal(mlOutline[(iIndex + iCount - 1) % iCount], vPoint) : Vector2.Zero;
                Vector2 vNextNormal = bHasNext ? InnerNormal(vPoint, mlOutline[(iIndex + 1) % iCount]) : Vector2.Zero;
                Vector2 vMiter = vPreviousNormal + vNextNormal;
                if (vMiter.LengthSquared() < 1e-6f)
                {
                    vMiter = bHasNext ? vNextNormal : vPreviousNormal;
                }
                vMiter.Normalize();
                float fDot = Vector2.Dot(vMiter, bHasNext ? vNextNormal : vPreviousNormal);
                float fOffset = fWidth / Math.Max(fDot, 0.33f);

                if (i > 0)
                {
                    fLength += Vector2.Distance(mlOutline[(i - 1) % iCount], vPoint);
                }
                avOuter[i] = vPoint;
                avInner[i] = vPoint + vMiter * fOffset;
                afU[i] = fLength / Math.Max(Path.StrokeWidth, 1f);
            }

            VertexPositionColorTexture[] aVertices = new VertexPositionColorTexture[iSegmentCount * 6];
            Color color = Path.StrokeColor;
            for (int i = 0; i < iSegmentCount; ++i)
            {
                VertexPositionColorTexture outer0 = new VertexPositionColorTexture(new Vector3(avOuter[i], 0f), color, new Vector2(afU[i], 0f));
                VertexPositionColorTexture inner0 = new VertexPositionColorTexture(new Vector3(avInner[i], 0f), color, new Vector2(afU[i], 1f));
                VertexPositionColorTexture outer1 = new VertexPositionColorTexture(new Vector3(avOuter[i + 1], 0f), color, new Vector2(afU[i + 1], 0f));
                VertexPositionColorTexture inner1 = new VertexPositionColorTexture(new Vector3(avInner[i + 1], 0f), color, new Vector2(afU[i + 1], 1f));
                SetTriangle(aVertices, i * 6, outer0, outer1, inner0);
                SetTriangle(aVertices, i * 6 + 3, outer1, inner1, inner0);
            }
            return aVertices;
        }

        // Triangles are stored with positive area (clockwise on screen, y down), the winding Box2D and the default cull mode keep
        private static void SetTriangle(VertexPositionColorTexture[] _aVertices, int _iOffset, VertexPositionColorTexture _a, VertexPositionColorTexture _b, VertexPositionColorTexture _c)
        {
            bool bPositive = Cross(new Vector2(_b.Position.X - _a.Position.X, _b.Position.Y - _a.Position.Y), new Vector2(_c.Position.X - _a.Position.X, _c.Position.Y - _a.Position.Y)) >= 0f;
            _aVertices[_iOffset] = _a;
            _aVertices[_iOffset + 1] = bPositive ? _b : _c;
            _aVertices[_iOffset + 2] = bPositive ? _c : _b;
        }

        private static Vector2 InnerNormal(Vector2 _vFrom, Vector2 _vTo)
        {
            Vector2 vDirection = _vTo - _vFrom;
            vDirection.Normalize();
            return new Vector2(-vDirection.Y, vDirection.X);
        }

        private static float Cross(Vector2 _a, Vector2 _b)
        {
            return _a.X * _b.Y - _a.Y * _b.X;
        }

        private static float SignedArea(List<Vector2> _lPoints)
        {
            float fArea = 0f;
            for (int i = 0; i < _lPoints.Count; ++i)
            {
                fArea += Cross(_lPoints[i], _lPoints[(i + 1) % _lPoints.Count]);
            }
            return fArea / 2f;
        }

        // Ear clipping of a simple polygon of positive area; collinear points are dropped
        private static List<Vector2> Triangulate(List<Vector2> _lPolygon)
        {
            List<Vector2> lTriangles = new List<Vector2>();
            List<Vector2> lPoints = new List<Vector2>(_lPolygon);
            while (lPoints.Count >= 3)
            {
                int iCount = lPoints.Count;
                int iEar = -1;
                int iFirstConvex = -1;
                bool bDroppedPoint = false;
                for (int i = 0; i < iCount; ++i)
                {
                    Vector2 a = lPoints[(i + iCount - 1) % iCount];
                    Vector2 b = lPoints[i];
                    Vector2 c = lPoints[(i + 1) % iCount];
                    float fCross = Cross(b - a, c - b);
                    if (Math.Abs(fCross) <= 1e-4f * (b - a).Length() * (c - b).Length())
                    {
                        lPoints.RemoveAt(i);
                        bDroppedPoint = true;
                        break;
                    }
                    if (fCross < 0f)
                    {
                        continue;
                    }
                    if (iFirstConvex < 0)
                    {
                        iFirstConvex = i;
                    }
                    bool bIsEar = true;
                    for (int j = 0; j < iCount && bIsEar; ++j)
                    {
                        Vector2 p = lPoints[j];
                        if (p == a || p == b || p == c)
                        {
                            continue;
                        }
                        bIsEar = !(Cross(b - a, p - a) >= 0f && Cross(c - b, p - b) >= 0f && Cross(a - c, p - c) >= 0f);
                    }
                    if (bIsEar)
                    {
                        iEar = i;
                        break;
                    }
                }
                if (bDroppedPoint)
                {
                    continue;
                }
                if (iEar < 0)
                {
                    // Not a simple polygon: clip a convex corner anyway, or stop
                    if (iFirstConvex < 0)
                    {
                        break;
                    }
                    iEar = iFirstConvex;
                }
                lTriangles.Add(lPoints[(iEar + iCount - 1) % iCount]);
                lTriangles.Add(lPoints[iEar]);
                lTriangles.Add(lPoints[(iEar + 1) % iCount]);
                lPoints.RemoveAt(iEar);
            }
            return lTriangles;
        }
    }
}
