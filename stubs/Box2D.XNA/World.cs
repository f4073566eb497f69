// Plain stand-in for Box2D.XNA written from stenciL's calls: the world, its pairing rules, solver, static grid and ray cast.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class World
    {
        private const int siVelocityIterations = 8;
        private const int siPositionIterations = 3;
        private const float sfLinearSlop = 0.005f;
        private const float sfBaumgarte = 0.2f;
        private const float sfMaxLinearCorrection = 0.2f;
        private const float sfVelocityThreshold = 1f;
        private const float sfMaxTranslation = 2f;
        private const float sfMaxRotation = 0.5f * (float)Math.PI;
        private const float sfAABBMargin = 0.1f;
        private const float sfCellSize = 4f;
        private const int siMaxCellsPerFixture = 4096;

        private Vector2 mGravity;
        private List<Body> mlBodies = new List<Body>();
        private List<Joint> mlJoints = new List<Joint>();
        private List<Contact> mlContacts = new List<Contact>();
        private List<Contact> mlSolidContacts = new List<Contact>();
        private List<Body> mlDynamicBodies = new List<Body>();
        private List<Body> mlOtherBodies = new List<Body>();
        private Dictionary<long, List<Fixture>> maGrid = new Dictionary<long, List<Fixture>>();
        private List<Fixture> mlBigStaticFixtures = new List<Fixture>();
        private List<Fixture> mlQueryResult = new List<Fixture>();
        private int miQueryStamp;
        private ContactImpulse mImpulse;

        /// <summary>
        /// The sleep flag is ignored and no body is ever put to sleep here, unlike Box2D, where
        /// allowing sleep lets resting bodies drop out of the simulation until something wakes
        /// them.
        /// </summary>
        public World(Vector2 _gravity, bool _bDoSleep)
        {
            mGravity = _gravity;
            mImpulse.normalImpulses = new float[2];
        }

        /// <summary>
        /// Setting this has no effect, because Step runs no time-of-impact pass, unlike Box2D,
        /// where it turns on continuous collision so fast bodies do not pass through others.
        /// </summary>
        public bool ContinuousPhysics { get; set; }

        public IContactListener ContactListener { get; set; }

        public Vector2 Gravity
        {
            get { return mGravity; }
        }

        public Body CreateBody(BodyDef _def)
        {
            Body lBody = new Body(_def, this);
            mlBodies.Add(lBody);
            return lBody;
        }

        public void DestroyBody(Body _body)
        {
            if (!mlBodies.Remove(_body))
            {
                return;
            }
            foreach (Joint lJoint in _body.mlJoints.ToArray())
            {
                DestroyJoint(lJoint);
            }
            _body.UnlinkContacts();
            RemoveFromGrid(_body);
        }

        public Joint CreateJoint(JointDef _def)
        {
            Joint lJoint = new Joint(_def);
            mlJoints.Add(lJoint);
            lJoint.mBodyA.mlJoints.Add(lJoint);
            lJoint.mBodyB.mlJoints.Add(lJoint);
            return lJoint;
        }

        public void DestroyJoint(Joint _joint)
        {
            if (mlJoints.Remove(_joint))
            {
                _joint.mBodyA.mlJoints.Remove(_joint);
                _joint.mBodyB.mlJoints.Remove(_joint);
            }
        }

        /// <summary>
        /// Both iteration counts are ignored in favour of eight velocity passes and three position
        /// passes, unlike Box2D, which runs the numbers of passes it is given.
        /// </summary>
        public void Step(float _dt, int _iVelocityIterations, int _iPositionIterations)
        {
            // A zero or negative step returns here before any contact is found, whereas Box2D
            // still updates its contacts and skips only the solver.
            if (_dt <= 0f)
            {
                return;
            }
            // Contacts are rebuilt from nothing each step, so none outlives a step, and unlike
            // Box2D the listener never gets BeginContact, EndContact or PreSolve calls, only
            // PostSolve.
            FindContacts();

            // Integrate velocities
            foreach (Body b in mlDynamicBodies)
            {
                b.mLinearVelocity += _dt * (mGravity + b.mfInvMass * b.mForce);
                b.mfAngularVelocity += _dt * b.mfInvI * b.mfTorque;
                b.mLinearVelocity *= MathHelper.Clamp(1f - _dt * b.mfLinearDamping, 0f, 1f);
                b.mfAngularVelocity *= MathHelper.Clamp(1f - _dt * b.mfAngularDamping, 0f, 1f);
            }

            // Velocity constraints
            InitContactConstraints(_dt);
            List<Joint> lJoints = new List<Joint>();
            foreach (Joint lJoint in mlJoints)
            {
                if (lJoint.mBodyA.mbActive && lJoint.mBodyB.mbActive)
                {
                    lJoint.InitVelocityConstraints(_dt);
                    lJoints.Add(lJoint);
                }
            }
            for (int i = 0; i < siVelocityIterations; ++i)
            {
                foreach (Joint lJoint in lJoints)
                {
                    lJoint.SolveVelocityConstraints();
                }
                SolveContactVelocities();
            }

            // Integrate positions
            foreach (Body b in mlBodies)
            {
                if (b.mType == BodyType.Static || !b.mbActive)
                {
                    continue;
                }
                Vector2 lTranslation = _dt * b.mLinearVelocity;
                if (lTranslation.LengthSquared() > sfMaxTranslation * sfMaxTranslation)
                {
                    b.mLinearVelocity *= sfMaxTranslation / lTranslation.Length();
                }
                float lfRotation = _dt * b.mfAngularVelocity;
                if (lfRotation * lfRotation > sfMaxRotation * sfMaxRotation)
                {
                    b.mfAngularVelocity *= sfMaxRotation / Math.Abs(lfRotation);
                }
                b.mPosition += _dt * b.mLinearVelocity;
                b.mfAngle += _dt * b.mfAngularVelocity;
                b.SynchronizeFixtures();
            }

            // Position constraints
            for (int i = 0; i < siPositionIterations; ++i)
            {
                SolveContactPositions();
                foreach (Joint lJoint in lJoints)
                {
                    lJoint.SolvePositionConstraints();
                }
            }

            if (ContactListener != null)
            {
                foreach (Contact lContact in mlSolidContacts)
                {
                    mImpulse.normalImpulses[0] = lContact.mafNormalImpulse[0];
                    mImpulse.normalImpulses[1] = lContact.mafNormalImpulse[1];
                    ContactListener.PostSolve(lContact, ref mImpulse);
                }
            }

            foreach (Body b in mlBodies)
            {
                b.mForce = Vector2.Zero;
                b.mfTorque = 0f;
            }
        }

        public void RayCast(RayCastCallback _callback, Vector2 _point1, Vector2 _point2)
        {
            List<KeyValuePair<float, Fixture>> llHits = new List<KeyValuePair<float, Fixture>>();
            List<Vector2> llNormals = new List<Vector2>();
            Vector2 d = _point2 - _point1;
            foreach (Body lBody in mlBodies)
            {
                if (!lBody.mbActive)
                {
                    continue;
                }
                foreach (Fixture lFixture in lBody.mlFixtures)
                {
                    float lfFraction;
                    Vector2 lNormal;
                    if (RayCastFixture(lFixture, _point1, d, out lfFraction, out lNormal))
                    {
                        llHits.Add(new KeyValuePair<float, Fixture>(lfFraction, lFixture));
                        llNormals.Add(lNormal);
                    }
                }
            }
            int[] laOrder = new int[llHits.Count];
            for (int i = 0; i < laOrder.Length; ++i)
            {
                laOrder[i] = i;
            }
            // Hits reach the callback nearest first here, while Box2D's broad phase hands them
            // over in no set order, so a callback should not rely on this order.
            Array.Sort(laOrder, (x, y) => llHits[x].Key.CompareTo(llHits[y].Key));
            float lfMaxFraction = 1f;
            foreach (int i in laOrder)
            {
                float lfFraction = llHits[i].Key;
                if (lfFraction > lfMaxFraction)
                {
                    break;
                }
                float lfResult = _callback(llHits[i].Value, _point1 + lfFraction * d, llNormals[i], lfFraction);
                if (lfResult == 0f)
                {
                    return;
                }
                if (lfResult > 0f)
                {
                    lfMaxFraction = Math.Min(lfMaxFraction, lfResult);
                }
            }
        }

        private static bool RayCastFixture(Fixture _fixture, Vector2 _p1, Vector2 _d, out float _fraction, out Vector2 _normal)
        {
            _fraction = 0f;
            _normal = Vector2.Zero;
            if (_fixture.mWorldVertices == null)
            {
                Vector2 s = _p1 - _fixture.mBody.mPosition;
                float b = Vector2.Dot(s, s) - _fixture.mfRadius * _fixture.mfRadius;
                float c = Vector2.Dot(s, _d);
                float rr = Vector2.Dot(_d, _d);
                float lfSigma = c * c - rr * b;
                if (lfSigma < 0f || rr < 1e-12f)
                {
                    return false;
                }
                float a = -(c + (float)Math.Sqrt(lfSigma));
                if (a < 0f || a > rr)
                {
                    return false;
                }
                _fraction = a / rr;
                _normal = Vector2.Normalize(s + _fraction * _d);
                return true;
            }
            float lfLower = 0f;
            float lfUpper = 1f;
            int liIndex = -1;
            Vector2[] v = _fixture.mWorldVertices;
            Vector2[] n = _fixture.mWorldNormals;
            for (int i = 0; i < v.Length; ++i)
            {
                float lfNumerator = Vector2.Dot(n[i], v[i] - _p1);
                float lfDenominator = Vector2.Dot(n[i], _d);
                if (lfDenominator == 0f)
                {
                    if (lfNumerator < 0f)
                    {
                        return false;
                    }
                }
                else if (lfDenominator < 0f && lfNumerator < lfLower * lfDenominator)
                {
                    lfLower = lfNumerator / lfDenominator;
                    liIndex = i;
                }
                else if (lfDenominator > 0f && lfNumerator < lfUpper * lfDenominator)
                {
                    lfUpper = lfNumerator / lfDenominator;
                }
                if (lfUpper < lfLower)
                {
                    return false;
                }
            }
            if (liIndex < 0)
            {
                return false;
            }
            _fraction = lfLower;
            _normal = n[liIndex];
            return true;
        }

        // Rebuilds every contact with Box2D's pairing rules: bounding boxes overlap, at least one body dynamic,
        // both bodies active, two different bodies, not joined by a joint that forbids collision
        private void FindContacts()
        {
            foreach (Contact lContact in mlContacts)
            {
                lContact.Unlink();
            }
            mlContacts.Clear();
            mlDynamicBodies.Clear();
            mlOtherBodies.Clear();
            foreach (Body b in mlBodies)
            {
                if (!b.mbActive || b.mlFixtures.Count == 0)
                {
                    continue;
                }
                if (b.mType == BodyType.Dynamic)
                {
                    mlDynamicBodies.Add(b);
                }
                else if (b.mType == BodyType.Kinematic || b.mbMoved)
                {
                    mlOtherBodies.Add(b);
                }
            }
            for (int i = 0; i < mlDynamicBodies.Count; ++i)
            {
                Body lBodyA = mlDynamicBodies[i];
                foreach (Fixture lFixtureA in lBodyA.mlFixtures)
                {
                    for (int j = i + 1; j < mlDynamicBodies.Count; ++j)
                    {
                        AddPairs(lFixtureA, mlDynamicBodies[j]);
                    }
                    foreach (Body lBodyB in mlOtherBodies)
                    {
                        AddPairs(lFixtureA, lBodyB);
                    }
                    QueryGrid(lFixtureA.mAABB);
                    foreach (Fixture lFixtureB in mlQueryResult)
                    {
                        AddPair(lFixtureA, lFixtureB);
                    }
                    foreach (Fixture lFixtureB in mlBigStaticFixtures)
                    {
                        AddPair(lFixtureA, lFixtureB);
                    }
                }
            }
        }

        private void AddPairs(Fixture _fixtureA, Body _bodyB)
        {
            foreach (Fixture lFixtureB in _bodyB.mlFixtures)
            {
                AddPair(_fixtureA, lFixtureB);
            }
        }

        private void AddPair(Fixture _fixtureA, Fixture _fixtureB)
        {
            Body lBodyA = _fixtureA.mBody;
            Body lBodyB = _fixtureB.mBody;
            if (lBodyA == lBodyB || !lBodyB.mbActive || !Overlap(_fixtureA.mAABB, _fixtureB.mAABB) || !lBodyA.ShouldCollide(lBodyB))
            {
                return;
            }
            Contact lContact = new Contact(_fixtureA, _fixtureB);
            lContact.Evaluate();
            lContact.Link();
            mlContacts.Add(lContact);
        }

        private static bool Overlap(AABB _a, AABB _b)
        {
            return _a.lowerBound.X - sfAABBMargin <= _b.upperBound.X + sfAABBMargin && _b.lowerBound.X - sfAABBMargin <= _a.upperBound.X + sfAABBMargin
                && _a.lowerBound.Y - sfAABBMargin <= _b.upperBound.Y + sfAABBMargin && _b.lowerBound.Y - sfAABBMargin <= _a.upperBound.Y + sfAABBMargin;
        }

        private void InitContactConstraints(float _dt)
        {
            mlSolidContacts.Clear();
            foreach (Contact c in mlContacts)
            {
                if (!c.mbTouching || c.mFixtureA.mbSensor || c.mFixtureB.mbSensor)
                {
                    continue;
                }
                Body a = c.mFixtureA.mBody;
                Body b = c.mFixtureB.mBody;
                Vector2 lTangent = new Vector2(-c.mNormal.Y, c.mNormal.X);
                for (int p = 0; p < c.miPointCount; ++p)
                {
                    Vector2 rA = c.mPoints[p] - a.mPosition;
                    Vector2 rB = c.mPoints[p] - b.mPosition;
                    c.mrA[p] = rA;
                    c.mrB[p] = rB;
                    float rnA = MathUtils.Cross(rA, c.mNormal);
                    float rnB = MathUtils.Cross(rB, c.mNormal);
                    float lfK = a.mfInvMass + b.mfInvMass + a.mfInvI * rnA * rnA + b.mfInvI * rnB * rnB;
                    c.mafNormalMass[p] = lfK > 0f ? 1f / lfK : 0f;
                    float rtA = MathUtils.Cross(rA, lTangent);
                    float rtB = MathUtils.Cross(rB, lTangent);
                    lfK = a.mfInvMass + b.mfInvMass + a.mfInvI * rtA * rtA + b.mfInvI * rtB * rtB;
                    c.mafTangentMass[p] = lfK > 0f ? 1f / lfK : 0f;
                    // Impulses start from zero every step, with none of the warm starting from the
                    // previous step that Box2D does.
                    c.mafNormalImpulse[p] = 0f;
                    c.mafTangentImpulse[p] = 0f;
                    float lfVn = Vector2.Dot(c.mNormal, RelativeVelocity(a, b, rA, rB));
                    c.mafVelocityBias[p] = 0f;
                    if (c.mafSeparations[p] > 0f)
                    {
                        c.mafVelocityBias[p] = -c.mafSeparations[p] / _dt;
                    }
                    else if (lfVn < -sfVelocityThreshold)
                    {
                        c.mafVelocityBias[p] = -c.mfRestitution * lfVn;
                    }
                }
                c.mafNormalImpulse[1] = c.miPointCount > 1 ? c.mafNormalImpulse[1] : 0f;
                mlSolidContacts.Add(c);
            }
        }

        private static Vector2 RelativeVelocity(Body _a, Body _b, Vector2 _rA, Vector2 _rB)
        {
            return _b.mLinearVelocity + MathUtils.Cross(_b.mfAngularVelocity, _rB) - _a.mLinearVelocity - MathUtils.Cross(_a.mfAngularVelocity, _rA);
        }

        private static void ApplyImpulse(Body _a, Body _b, Vector2 _rA, Vector2 _rB, Vector2 _impulse)
        {
            _a.mLinearVelocity -= _a.mfInvMass * _impulse;
            _a.mfAngularVelocity -= _a.mfInvI * MathUtils.Cross(_rA, _impulse);
            _b.mLinearVelocity += _b.mfInvMass * _impulse;
            _b.mfAngularVelocity += _b.mfInvI * MathUtils.Cross(_rB, _impulse);
        }

        private void SolveContactVelocities()
        {
            foreach (Contact c in mlSolidContacts)
            {
                Body a = c.mFixtureA.mBody;
                Body b = c.mFixtureB.mBody;
                Vector2 lTangent = new Vector2(-c.mNormal.Y, c.mNormal.X);
                for (int p = 0; p < c.miPointCount; ++p)
                {
                    // Normal: no approach (beyond what the gap allows), restitution as bias
                    float lfVn = Vector2.Dot(c.mNormal, RelativeVelocity(a, b, c.mrA[p], c.mrB[p]));
                    float lfLambda = -c.mafNormalMass[p] * (lfVn - c.mafVelocityBias[p]);
                    float lfNew = Math.Max(c.mafNormalImpulse[p] + lfLambda, 0f);
                    lfLambda = lfNew - c.mafNormalImpulse[p];
                    c.mafNormalImpulse[p] = lfNew;
                    ApplyImpulse(a, b, c.mrA[p], c.mrB[p], lfLambda * c.mNormal);

                    // Coulomb friction
                    float lfVt = Vector2.Dot(lTangent, RelativeVelocity(a, b, c.mrA[p], c.mrB[p]));
                    lfLambda = -c.mafTangentMass[p] * lfVt;
                    float lfMaxFriction = c.mfFriction * c.mafNormalImpulse[p];
                    lfNew = MathHelper.Clamp(c.mafTangentImpulse[p] + lfLambda, -lfMaxFriction, lfMaxFriction);
                    lfLambda = lfNew - c.mafTangentImpulse[p];
                    c.mafTangentImpulse[p] = lfNew;
                    ApplyImpulse(a, b, c.mrA[p], c.mrB[p], lfLambda * lTangent);
                }
            }
        }

        // Positional push-out from a fresh narrow phase at the current positions
        private void SolveContactPositions()
        {
            foreach (Contact c in mlSolidContacts)
            {
                Body a = c.mFixtureA.mBody;
                Body b = c.mFixtureB.mBody;
                c.Evaluate();
                for (int p = 0; p < c.miPointCount; ++p)
                {
                    float C = MathHelper.Clamp(sfBaumgarte * (c.mafSeparations[p] + sfLinearSlop), -sfMaxLinearCorrection, 0f);
                    if (C >= 0f)
                    {
                        continue;
                    }
                    Vector2 rA = c.mPoints[p] - a.mPosition;
                    Vector2 rB = c.mPoints[p] - b.mPosition;
                    float rnA = MathUtils.Cross(rA, c.mNormal);
                    float rnB = MathUtils.Cross(rB, c.mNormal);
                    float lfK = a.mfInvMass + b.mfInvMass + a.mfInvI * rnA * rnA + b.mfInvI * rnB * rnB;
                    if (lfK <= 0f)
                    {
                        continue;
                    }
                    Vector2 P = (-C / lfK) * c.mNormal;
                    a.mPosition -= a.mfInvMass * P;
                    a.mfAngle -= a.mfInvI * MathUtils.Cross(rA, P);
                    b.mPosition += b.mfInvMass * P;
                    b.mfAngle += b.mfInvI * MathUtils.Cross(rB, P);
                }
                if (a.mType != BodyType.Static)
                {
                    a.SynchronizeFixtures();
                }
                if (b.mType != BodyType.Static)
                {
                    b.SynchronizeFixtures();
                }
            }
        }

        /////////////////////////////////////////////////
        // Uniform grid of the static fixtures that never moved

        internal void AddToGrid(Fixture _fixture)
        {
            int x0, y0, x1, y1;
            CellRange(_fixture.mAABB, out x0, out y0, out x1, out y1);
            _fixture.mbInGrid = true;
            if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) > siMaxCellsPerFixture)
            {
                mlBigStaticFixtures.Add(_fixture);
                return;
            }
            for (int x = x0; x <= x1; ++x)
            {
                for (int y = y0; y <= y1; ++y)
                {
                    List<Fixture> lCell;
                    if (!maGrid.TryGetValue(CellKey(x, y), out lCell))
                    {
                        lCell = new List<Fixture>();
                        maGrid[CellKey(x, y)] = lCell;
                    }
                    lCell.Add(_fixture);
                }
            }
        }

        internal void RemoveFromGrid(Body _body)
        {
            foreach (Fixture lFixture in _body.mlFixtures)
            {
                RemoveFromGrid(lFixture);
            }
        }

        internal void RemoveFromGrid(Fixture _fixture)
        {
            if (!_fixture.mbInGrid)
            {
                return;
            }
            _fixture.mbInGrid = false;
            if (mlBigStaticFixtures.Remove(_fixture))
            {
                return;
            }
            int x0, y0, x1, y1;
            CellRange(_fixture.mAABB, out x0, out y0, out x1, out y1);
            for (int x = x0; x <= x1; ++x)
            {
                for (int y = y0; y <= y1; ++y)
                {
                    List<Fixture> lCell;
                    if (maGrid.TryGetValue(CellKey(x, y), out lCell))
                    {
                        lCell.Remove(_fixture);
                    }
                }
            }
        }

        private void QueryGrid(AABB _aabb)
        {
            mlQueryResult.Clear();
            miQueryStamp++;
            int x0, y0, x1, y1;
            _aabb.lowerBound -= new Vector2(2f * sfAABBMargin);
            _aabb.upperBound += new Vector2(2f * sfAABBMargin);
            CellRange(_aabb, out x0, out y0, out x1, out y1);
            for (int x = x0; x <= x1; ++x)
            {
                for (int y = y0; y <= y1; ++y)
                {
                    List<Fixture> lCell;
                    if (maGrid.TryGetValue(CellKey(x, y), out lCell))
                    {
                        foreach (Fixture lFixture in lCell)
                        {
                            if (lFixture.miQueryStamp != miQueryStamp)
                            {
                                lFixture.miQueryStamp = miQueryStamp;
                                mlQueryResult.Add(lFixture);
                            }
                        }
                    }
                }
            }
        }

        private static void CellRange(AABB _aabb, out int _x0, out int _y0, out int _x1, out int _y1)
        {
            _x0 = (int)Math.Floor(MathHelper.Clamp(_aabb.lowerBound.X / sfCellSize, -1e6f, 1e6f));
            _y0 = (int)Math.Floor(MathHelper.Clamp(_aabb.lowerBound.Y / sfCellSize, -1e6f, 1e6f));
            _x1 = (int)Math.Floor(MathHelper.Clamp(_aabb.upperBound.X / sfCellSize, -1e6f, 1e6f));
            _y1 = (int)Math.Floor(MathHelper.Clamp(_aabb.upperBound.Y / sfCellSize, -1e6f, 1e6f));
        }

        private static long CellKey(int _x, int _y)
        {
            return ((long)_x << 32) ^ (uint)_y;
        }
    }
}
