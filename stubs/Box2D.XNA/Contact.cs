// Plain stand-in for Box2D.XNA written from stenciL's calls: contacts, contact edges and the narrow phase.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>
    /// Box2D's ContactEdge also names the body on the far side as Other. This one holds only the
    /// contact and its links, so the other body has to be reached through the contact's fixtures.
    /// </summary>
    public class ContactEdge
    {
        public Contact Contact;
        public ContactEdge Next;
        internal ContactEdge Prev;
    }

    public class Contact
    {
        // Skin within which circle-polygon and polygon-polygon pairs count as touching (Box2D's polygon radius)
        internal const float sfSkin = 0.01f;

        internal Fixture mFixtureA;
        internal Fixture mFixtureB;
        internal ContactEdge mNodeA = new ContactEdge();
        internal ContactEdge mNodeB = new ContactEdge();
        internal bool mbLinked;
        internal bool mbTouching;

        // Manifold: normal from A to B, up to two points (world) with their separations
        internal Vector2 mNormal;
        internal Vector2[] mPoints = new Vector2[2];
        internal float[] mafSeparations = new float[2];
        internal int miPointCount;

        // Solver data
        internal Vector2[] mrA = new Vector2[2];
        internal Vector2[] mrB = new Vector2[2];
        internal float[] mafNormalMass = new float[2];
        internal float[] mafTangentMass = new float[2];
        internal float[] mafNormalImpulse = new float[2];
        internal float[] mafTangentImpulse = new float[2];
        internal float[] mafVelocityBias = new float[2];
        internal float mfFriction;
        internal float mfRestitution;

        internal Contact(Fixture _fixtureA, Fixture _fixtureB)
        {
            mFixtureA = _fixtureA;
            mFixtureB = _fixtureB;
            mfFriction = (float)Math.Sqrt(_fixtureA.mfFriction * _fixtureB.mfFriction);
            mfRestitution = Math.Max(_fixtureA.mfRestitution, _fixtureB.mfRestitution);
        }

        public Fixture GetFixtureA()
        {
            return mFixtureA;
        }

        public Fixture GetFixtureB()
        {
            return mFixtureB;
        }

        public bool IsTouching()
        {
            return mbTouching;
        }

        internal void Link()
        {
            Body lBodyA = mFixtureA.mBody;
            Body lBodyB = mFixtureB.mBody;
            mNodeA.Contact = this;
            mNodeA.Prev = null;
            mNodeA.Next = lBodyA.mContactList;
            if (lBodyA.mContactList != null)
            {
                lBodyA.mContactList.Prev = mNodeA;
            }
            lBodyA.mContactList = mNodeA;
            mNodeB.Contact = this;
            mNodeB.Prev = null;
            mNodeB.Next = lBodyB.mContactList;
            if (lBodyB.mContactList != null)
            {
                lBodyB.mContactList.Prev = mNodeB;
            }
            lBodyB.mContactList = mNodeB;
            mbLinked = true;
        }

        internal void Unlink()
        {
            if (!mbLinked)
            {
                return;
            }
            mbLinked = false;
            UnlinkNode(mNodeA, mFixtureA.mBody);
            UnlinkNode(mNodeB, mFixtureB.mBody);
        }

        // The node keeps its Next so that a list walk standing on it can go on
        private static void UnlinkNode(ContactEdge _node, Body _body)
        {
            if (_node.Prev != null)
            {
                _node.Prev.Next = _node.Next;
            }
            if (_node.Next != null)
            {
                _node.Next.Prev = _node.Prev;
            }
            if (_body.mContactList == _node)
            {
                _body.mContactList = _node.Next;
            }
        }

        // Narrow phase: fills the manifold from the fixtures' current world geometry
        internal void Evaluate()
        {
            miPointCount = 0;
            bool lbCircleA = mFixtureA.mWorldVertices == null;
            bool lbCircleB = mFixtureB.mWorldVertices == null;
            if (lbCircleA && lbCircleB)
            {
                CollideCircles();
            }
            else if (!lbCircleA && lbCircleB)
            {
                CollidePolygonCircle(mFixtureA, mFixtureB, false);
            }
            else if (lbCircleA)
            {
                CollidePolygonCircle(mFixtureB, mFixtureA, true);
            }
            else
            {
                CollidePolygons();
            }
            mbTouching = miPointCount > 0;
        }

        private void CollideCircles()
        {
            Vector2 lCenterA = mFixtureA.mBody.mPosition;
            Vector2 lCenterB = mFixtureB.mBody.mPosition;
            Vector2 d = lCenterB - lCenterA;
            float lfRadius = mFixtureA.mfRadius + mFixtureB.mfRadius;
            float lfDistSq = d.LengthSquared();
            if (lfDistSq > lfRadius * lfRadius)
            {
                return;
            }
            float lfDist = (float)Math.Sqrt(lfDistSq);
            mNormal = lfDist > 1e-6f ? d / lfDist : new Vector2(0f, 1f);
            mafSeparations[0] = lfDist - lfRadius;
            mPoints[0] = lCenterB - mNormal * mFixtureB.mfRadius;
            miPointCount = 1;
        }

        private void CollidePolygonCircle(Fixture _polygon, Fixture _circle, bool _bFlip)
        {
            Vector2[] v = _polygon.mWorldVertices;
            Vector2[] n = _polygon.mWorldNormals;
            int liCount = v.Length;
            Vector2 c = _circle.mBody.mPosition;
            float r = _circle.mfRadius;

            int liNormalIndex = 0;
            float lfSeparation = -float.MaxValue;
            for (int i = 0; i < liCount; ++i)
            {
                float s = Vector2.Dot(n[i], c - v[i]);
                if (s > r + sfSkin)
                {
                    return;
                }
                if (s > lfSeparation)
                {
                    lfSeparation = s;
                    liNormalIndex = i;
                }
            }

            Vector2 v1 = v[liNormalIndex];
            Vector2 v2 = v[(liNormalIndex + 1) % liCount];
            Vector2 lNormal;
            float lfDistance;
            if (lfSeparation < 1e-6f)
            {
                lNormal = n[liNormalIndex];
                lfDistance = lfSeparation;
            }
            else
            {
                float u1 = Vector2.Dot(c - v1, v2 - v1);
                float u2 = Vector2.Dot(c - v2, v1 - v2);
                Vector2 lVertex;
                if (u1 <= 0f)
                {
                    lVertex = v1;
                }
                else if (u2 <= 0f)
                {
                    lVertex = v2;
                }
                else
                {
                    lVertex = Vector2.Zero;
                }
                if (u1 <= 0f || u2 <= 0f)
                {
                    lfDistance = Vector2.Distance(c, lVertex);
                    if (lfDistance > r + sfSkin)
                    {
                        return;
                    }
                    lNormal = lfDistance > 1e-6f ? (c - lVertex) / lfDistance : n[liNormalIndex];
                }
                else
                {
                    lNormal = n[liNormalIndex];
                    lfDistance = lfSeparation;
                }
            }
            mNormal = _bFlip ? -lNormal : lNormal;
            // The separation leaves out the skin, although the touching tests above allow for it.
            // Box2D counts the polygon radius in both.
            mafSeparations[0] = lfDistance - r;
            mPoints[0] = c - lNormal * r;
            miPointCount = 1;
        }

        // Separating axis test; the deepest (up to two) vertices of the other polygon are the contact points
        private void CollidePolygons()
        {
            // Box2D clips the incident edge against the side planes of the reference face, so its
            // contact points can fall along an edge. This stub does no clipping and keeps only
            // incident vertices.
            int liEdgeA;
            float lfSepA = MaxSeparation(mFixtureA, mFixtureB, out liEdgeA);
            if (lfSepA > sfSkin)
            {
                return;
            }
            int liEdgeB;
            float lfSepB = MaxSeparation(mFixtureB, mFixtureA, out liEdgeB);
            if (lfSepB > sfSkin)
            {
                return;
            }
            Fixture lReference = mFixtureA;
            Fixture lIncident = mFixtureB;
            int liEdge = liEdgeA;
            bool lbFlip = false;
            if (lfSepB > lfSepA + 0.001f)
            {
                lReference = mFixtureB;
                lIncident = mFixtureA;
                liEdge = liEdgeB;
                lbFlip = true;
            }
            Vector2 lNormal = lReference.mWorldNormals[liEdge];
            Vector2 lFacePoint = lReference.mWorldVertices[liEdge];
            float lfBest0 = float.MaxValue;
            float lfBest1 = float.MaxValue;
            Vector2 lPoint0 = Vector2.Zero;
            Vector2 lPoint1 = Vector2.Zero;
            foreach (Vector2 lVertex in lIncident.mWorldVertices)
            {
                float d = Vector2.Dot(lNormal, lVertex - lFacePoint);
                if (d < lfBest0)
                {
                    lfBest1 = lfBest0;
                    lPoint1 = lPoint0;
                    lfBest0 = d;
                    lPoint0 = lVertex;
                }
                else if (d < lfBest1)
                {
                    lfBest1 = d;
                    lPoint1 = lVertex;
                }
            }
            mNormal = lbFlip ? -lNormal : lNormal;
            mPoints[0] = lPoint0;
            mafSeparations[0] = lfBest0;
            miPointCount = 1;
            if (lfBest1 <= sfSkin)
            {
                mPoints[1] = lPoint1;
                mafSeparations[1] = lfBest1;
                miPointCount = 2;
            }
        }

        private static float MaxSeparation(Fixture _polygon1, Fixture _polygon2, out int _edge)
        {
            _edge = 0;
            float lfMax = -float.MaxValue;
            Vector2[] v1 = _polygon1.mWorldVertices;
            Vector2[] n1 = _polygon1.mWorldNormals;
            for (int i = 0; i < v1.Length; ++i)
            {
                float lfMin = float.MaxValue;
                foreach (Vector2 v2 in _polygon2.mWorldVertices)
                {
                    lfMin = Math.Min(lfMin, Vector2.Dot(n1[i], v2 - v1[i]));
                }
                if (lfMin > lfMax)
                {
                    lfMax = lfMin;
                    _edge = i;
                }
            }
            return lfMax;
        }
    }
}
