// Plain stand-in for Box2D.XNA written from stenciL's calls: rigid bodies and their fixtures (centre of mass at the body origin).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class Body
    {
        internal World mWorld;
        internal BodyType mType;
        internal Vector2 mPosition;
        internal float mfAngle;
        internal float mfCos = 1f;
        internal float mfSin;
        internal Vector2 mLinearVelocity;
        internal float mfAngularVelocity;
        internal Vector2 mForce;
        internal float mfTorque;
        internal float mfMass;
        internal float mfInvMass;
        internal float mfI;
        internal float mfInvI;
        internal float mfLinearDamping;
        internal float mfAngularDamping;
        internal bool mbFixedRotation;
        internal bool mbActive;
        internal bool mbMoved;      // a static body once placed by Position: its fixtures leave the static grid
        internal object mUserData;
        internal List<Fixture> mlFixtures = new List<Fixture>();
        internal List<Joint> mlJoints = new List<Joint>();
        internal ContactEdge mContactList;

        internal Body(BodyDef _def, World _world)
        {
            mWorld = _world;
            mType = _def.type;
            mPosition = _def.position;
            mfAngle = _def.angle;
            mfCos = (float)Math.Cos(mfAngle);
            mfSin = (float)Math.Sin(mfAngle);
            mfLinearDamping = _def.linearDamping;
            mfAngularDamping = _def.angularDamping;
            mbFixedRotation = _def.fixedRotation;
            mbActive = _def.active;
            mUserData = _def.userData;
            if (mType == BodyType.Dynamic)
            {
                mfMass = 1f;
                mfInvMass = 1f;
            }
        }

        public Vector2 Position
        {
            get { return mPosition; }
            set
            {
                mPosition = value;
                if (mType == BodyType.Static && !mbMoved)
                {
                    mbMoved = true;
                    mWorld.RemoveFromGrid(this);
                }
                SynchronizeFixtures();
            }
        }

        public float Rotation
        {
            get { return mfAngle; }
        }

        public Fixture CreateFixture(FixtureDef _def)
        {
            Fixture lFixture = new Fixture(this, _def);
            mlFixtures.Add(lFixture);
            lFixture.Synchronize();
            if (mType == BodyType.Static && !mbMoved)
            {
                mWorld.AddToGrid(lFixture);
            }
            if (lFixture.mfDensity > 0f)
            {
                ResetMassData();
            }
            return lFixture;
        }

        public void DestroyFixture(Fixture _fixture)
        {
            if (!mlFixtures.Remove(_fixture))
            {
                return;
            }
            mWorld.RemoveFromGrid(_fixture);
            ContactEdge lEdge = mContactList;
            while (lEdge != null)
            {
                ContactEdge lNext = lEdge.Next;
                if (lEdge.Contact.mFixtureA == _fixture || lEdge.Contact.mFixtureB == _fixture)
                {
                    lEdge.Contact.Unlink();
                }
                lEdge = lNext;
            }
            ResetMassData();
        }

        public ContactEdge GetContactList()
        {
            return mContactList;
        }

        public object GetUserData()
        {
            return mUserData;
        }

        /// <summary>
        /// Gives the body origin, because this stub keeps every centre of mass there. Box2D returns
        /// the world centroid instead, which moves off the origin when fixtures are offset.
        /// </summary>
        public Vector2 GetWorldCenter()
        {
            return mPosition;
        }

        public Vector2 GetLinearVelocity()
        {
            return mLinearVelocity;
        }

        public float GetAngularVelocity()
        {
            return mfAngularVelocity;
        }

        public void SetAngularVelocity(float _w)
        {
            if (mType != BodyType.Static)
            {
                mfAngularVelocity = _w;
            }
        }

        public float GetInverseInertia()
        {
            return mfInvI;
        }

        public float GetMass()
        {
            return mfMass;
        }

        public void SetMassData(ref MassData _data)
        {
            if (mType != BodyType.Dynamic)
            {
                return;
            }
            mfMass = _data.mass > 0f ? _data.mass : 1f;
            mfInvMass = 1f / mfMass;
            mfI = 0f;
            mfInvI = 0f;
            if (_data.I > 0f && !mbFixedRotation)
            {
                mfI = _data.I;
                mfInvI = 1f / mfI;
            }
        }

        public void SetAngularDamping(float _fDamping)
        {
            mfAngularDamping = _fDamping;
        }

        public void ApplyLinearImpulse(Vector2 _impulse, Vector2 _point)
        {
            if (mType != BodyType.Dynamic)
            {
                return;
            }
            mLinearVelocity += mfInvMass * _impulse;
            mfAngularVelocity += mfInvI * MathUtils.Cross(_point - mPosition, _impulse);
        }

        public void ApplyAngularImpulse(float _fImpulse)
        {
            if (mType == BodyType.Dynamic)
            {
                mfAngularVelocity += mfInvI * _fImpulse;
            }
        }

        public void ApplyForce(Vector2 _force, Vector2 _point)
        {
            if (mType != BodyType.Dynamic)
            {
                return;
            }
            mForce += _force;
            mfTorque += MathUtils.Cross(_point - mPosition, _force);
        }

        public bool IsActive()
        {
            return mbActive;
        }

        public void SetActive(bool _bFlag)
        {
            if (_bFlag == mbActive)
            {
                return;
            }
            mbActive = _bFlag;
            if (!mbActive)
            {
                UnlinkContacts();
            }
            else
            {
                SynchronizeFixtures();
            }
        }

        public new BodyType GetType()
        {
            return mType;
        }

        public void SetType(BodyType _type)
        {
            if (_type == mType)
            {
                return;
            }
            if (mType == BodyType.Static && !mbMoved)
            {
                mWorld.RemoveFromGrid(this);
            }
            mType = _type;
            if (mType == BodyType.Static && !mbMoved)
            {
                foreach (Fixture lFixture in mlFixtures)
                {
                    mWorld.AddToGrid(lFixture);
                }
            }
            ResetMassData();
            if (mType == BodyType.Static)
            {
                mLinearVelocity = Vector2.Zero;
                mfAngularVelocity = 0f;
            }
            mForce = Vector2.Zero;
            mfTorque = 0f;
            UnlinkContacts();
        }

        /// <summary>
        /// Sums fixture mass and inertia about the body origin and finds no centroid. Box2D also
        /// computes the centre of mass and shifts the inertia onto it, so bodies with offset
        /// fixtures turn differently here.
        /// </summary>
        internal void ResetMassData()
        {
            mfMass = 0f;
            mfInvMass = 0f;
            mfI = 0f;
            mfInvI = 0f;
            if (mType != BodyType.Dynamic)
            {
                return;
            }
            foreach (Fixture lFixture in mlFixtures)
            {
                if (lFixture.mfDensity > 0f)
                {
                    float lfMass, lfI;
                    lFixture.mShape.ComputeMass(lFixture.mfDensity, out lfMass, out lfI);
                    mfMass += lfMass;
                    mfI += lfI;
                }
            }
            if (mfMass <= 0f)
            {
                mfMass = 1f;
            }
            mfInvMass = 1f / mfMass;
            if (mfI > 0f && !mbFixedRotation)
            {
                mfInvI = 1f / mfI;
            }
            else
            {
                mfI = 0f;
            }
        }

        internal void UnlinkContacts()
        {
            while (mContactList != null)
            {
                mContactList.Contact.Unlink();
            }
        }

        internal void SynchronizeFixtures()
        {
            mfCos = (float)Math.Cos(mfAngle);
            mfSin = (float)Math.Sin(mfAngle);
            for (int i = 0; i < mlFixtures.Count; ++i)
            {
                mlFixtures[i].Synchronize();
            }
        }

        /// <summary>
        /// Only joints are checked here. Box2D also rejects any pair in which neither body is
        /// dynamic.
        /// </summary>
        internal bool ShouldCollide(Body _other)
        {
            foreach (Joint lJoint in mlJoints)
            {
                if (!lJoint.mbCollideConnected && (lJoint.mBodyA == _other || lJoint.mBodyB == _other))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Fixture
    {
        internal Body mBody;
        internal Shape mShape;
        internal float mfDensity;
        internal float mfFriction;
        internal float mfRestitution;
        internal bool mbSensor;
        internal AABB mAABB;
        internal Vector2[] mWorldVertices;
        internal Vector2[] mWorldNormals;
        internal float mfRadius;
        internal int miQueryStamp;
        internal bool mbInGrid;

        internal Fixture(Body _body, FixtureDef _def)
        {
            mBody = _body;
            mShape = _def.shape.Clone();
            mfDensity = _def.density;
            mfFriction = _def.friction;
            mfRestitution = _def.restitution;
            mbSensor = _def.isSensor;
            PolygonShape lPolygon = mShape as PolygonShape;
            if (lPolygon != null)
            {
                mWorldVertices = new Vector2[lPolygon.miCount];
                mWorldNormals = new Vector2[lPolygon.miCount];
            }
            else
            {
                mfRadius = ((CircleShape)mShape)._radius;
            }
        }

        public Body GetBody()
        {
            return mBody;
        }

        public bool IsSensor()
        {
            return mbSensor;
        }

        // Updates the world-space vertices and the bounding box from the body's transform
        internal void Synchronize()
        {
            Vector2 lPosition = mBody.mPosition;
            if (mWorldVertices == null)
            {
                mAABB.lowerBound = lPosition - new Vector2(mfRadius, mfRadius);
                mAABB.upperBound = lPosition + new Vector2(mfRadius, mfRadius);
                return;
            }
            PolygonShape lPolygon = (PolygonShape)mShape;
            float c = mBody.mfCos;
            float s = mBody.mfSin;
            Vector2 lLower = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 lUpper = new Vector2(-float.MaxValue, -float.MaxValue);
            for (int i = 0; i < lPolygon.miCount; ++i)
            {
                Vector2 v = lPosition + MathUtils.Rotate(lPolygon.mVertices[i], c, s);
                mWorldVertices[i] = v;
                mWorldNormals[i] = MathUtils.Rotate(lPolygon.mNormals[i], c, s);
                lLower = Vector2.Min(lLower, v);
                lUpper = Vector2.Max(lUpper, v);
            }
            mAABB.lowerBound = lLower;
            mAABB.upperBound = lUpper;
        }
    }
}
