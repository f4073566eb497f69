// Plain stand-in for Box2D.XNA written from stenciL's calls: distance, revolute and max-distance joints.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public abstract class JointDef
    {
        internal Body bodyA;
        internal Body bodyB;
        public bool collideConnected;
    }

    /// <summary>
    /// Box2D's DistanceJointDef also carries frequencyHz and dampingRatio. This one has neither, so
    /// every distance joint built from it is rigid.
    /// </summary>
    public class DistanceJointDef : JointDef
    {
        internal Vector2 localAnchorA;
        internal Vector2 localAnchorB;
        internal float length = 1f;

        public void Initialize(Body _bodyA, Body _bodyB, Vector2 _anchorA, Vector2 _anchorB)
        {
            bodyA = _bodyA;
            bodyB = _bodyB;
            localAnchorA = Joint.LocalPoint(_bodyA, _anchorA);
            localAnchorB = Joint.LocalPoint(_bodyB, _anchorB);
            length = (_anchorB - _anchorA).Length();
        }
    }

    /// <summary>
    /// There is no reference angle, limit or motor here, unlike Box2D's RevoluteJointDef, so the
    /// joint built from this only pins the two anchors together.
    /// </summary>
    public class RevoluteJointDef : JointDef
    {
        internal Vector2 localAnchorA;
        internal Vector2 localAnchorB;

        public void Initialize(Body _bodyA, Body _bodyB, Vector2 _anchor)
        {
            bodyA = _bodyA;
            bodyB = _bodyB;
            localAnchorA = Joint.LocalPoint(_bodyA, _anchor);
            localAnchorB = Joint.LocalPoint(_bodyB, _anchor);
        }
    }

    // A rope: a soft distance joint that only pulls once the anchors are further apart than maxLength
    public class MaxDistanceJointDef : JointDef
    {
        internal Vector2 localAnchorA;
        internal Vector2 localAnchorB;
        internal float maxLength;
        public float frequencyHz;
        public float dampingRatio;

        public void Initialize(Body _bodyA, Body _bodyB, Vector2 _anchorA, Vector2 _anchorB, float _fMaxLength)
        {
            bodyA = _bodyA;
            bodyB = _bodyB;
            localAnchorA = Joint.LocalPoint(_bodyA, _anchorA);
            localAnchorB = Joint.LocalPoint(_bodyB, _anchorB);
            maxLength = _fMaxLength;
        }
    }

    /// <summary>
    /// One class serves every joint kind through mbPoint and mbRope, whereas Box2D has a separate
    /// subclass for each kind and a joint type to tell them apart.
    /// </summary>
    public class Joint
    {
        private const float sfLinearSlop = 0.005f;
        private const float sfMaxCorrection = 0.2f;

        internal Body mBodyA;
        internal Body mBodyB;
        internal bool mbCollideConnected;
        private Vector2 mLocalAnchorA;
        private Vector2 mLocalAnchorB;
        private bool mbPoint;       // revolute or zero-length distance: the anchors coincide
        private bool mbRope;        // max distance: one-sided
        private float mfLength;
        private float mfFrequencyHz;
        private float mfDampingRatio;

        // Per-step data
        private Vector2 mrA;
        private Vector2 mrB;
        private Vector2 mU;
        private float mfMass;
        private float mfGamma;
        private float mfBias;
        private float mfImpulse;
        private bool mbActiveRope;

        internal Joint(JointDef _def)
        {
            mBodyA = _def.bodyA;
            mBodyB = _def.bodyB;
            mbCollideConnected = _def.collideConnected;
            if (_def is DistanceJointDef)
            {
                DistanceJointDef lDef = (DistanceJointDef)_def;
                mLocalAnchorA = lDef.localAnchorA;
                mLocalAnchorB = lDef.localAnchorB;
                mfLength = lDef.length;
                mbPoint = mfLength < sfLinearSlop;
            }
            else if (_def is RevoluteJointDef)
            {
                RevoluteJointDef lDef = (RevoluteJointDef)_def;
                mLocalAnchorA = lDef.localAnchorA;
                mLocalAnchorB = lDef.localAnchorB;
                mbPoint = true;
            }
            else
            {
                MaxDistanceJointDef lDef = (MaxDistanceJointDef)_def;
                mLocalAnchorA = lDef.localAnchorA;
                mLocalAnchorB = lDef.localAnchorB;
                mfLength = lDef.maxLength;
                mfFrequencyHz = lDef.frequencyHz;
                mfDampingRatio = lDef.dampingRatio;
                mbRope = true;
            }
        }

        public Body GetBodyA()
        {
            return mBodyA;
        }

        public Body GetBodyB()
        {
            return mBodyB;
        }

        internal static Vector2 LocalPoint(Body _body, Vector2 _worldPoint)
        {
            return MathUtils.Rotate(_worldPoint - _body.mPosition, _body.mfCos, -_body.mfSin);
        }

        internal void InitVelocityConstraints(float _dt)
        {
            Body a = mBodyA;
            Body b = mBodyB;
            mrA = MathUtils.Rotate(mLocalAnchorA, a.mfCos, a.mfSin);
            mrB = MathUtils.Rotate(mLocalAnchorB, b.mfCos, b.mfSin);
            // The accumulated impulse restarts at zero every step. Box2D's distance and revolute
            // joints carry it over from the last step as a warm start.
            mfImpulse = 0f;
            if (mbPoint)
            {
                return;
            }
            mU = b.mPosition + mrB - a.mPosition - mrA;
            float lfLength = mU.Length();
            mU = lfLength > sfLinearSlop ? mU / lfLength : Vector2.Zero;
            float crA = MathUtils.Cross(mrA, mU);
            float crB = MathUtils.Cross(mrB, mU);
            float lfInvMass = a.mfInvMass + a.mfInvI * crA * crA + b.mfInvMass + b.mfInvI * crB * crB;
            mfMass = lfInvMass != 0f ? 1f / lfInvMass : 0f;
            mfGamma = 0f;
            mfBias = 0f;
            mbActiveRope = !mbRope || lfLength > mfLength;
            if (mbRope && mfFrequencyHz > 0f && mfMass > 0f)
            {
                float C = lfLength - mfLength;
                float lfOmega = 2f * (float)Math.PI * mfFrequencyHz;
                float d = 2f * mfMass * mfDampingRatio * lfOmega;
                float k = mfMass * lfOmega * lfOmega;
                mfGamma = _dt * (d + _dt * k);
                mfGamma = mfGamma != 0f ? 1f / mfGamma : 0f;
                mfBias = C * _dt * k * mfGamma;
                mfMass = lfInvMass + mfGamma;
                mfMass = mfMass != 0f ? 1f / mfMass : 0f;
            }
        }

        internal void SolveVelocityConstraints()
        {
            Body a = mBodyA;
            Body b = mBodyB;
            Vector2 lvA = a.mLinearVelocity + MathUtils.Cross(a.mfAngularVelocity, mrA);
            Vector2 lvB = b.mLinearVelocity + MathUtils.Cross(b.mfAngularVelocity, mrB);
            if (mbPoint)
            {
                Vector2 lCdot = lvB - lvA;
                ApplyPointImpulse(-Solve22(lCdot));
                return;
            }
            if (!mbActiveRope)
            {
                return;
            }
            float lfCdot = Vector2.Dot(mU, lvB - lvA);
            float lfImpulse = -mfMass * (lfCdot + mfBias + mfGamma * mfImpulse);
            if (mbRope)
            {
                float lfOld = mfImpulse;
                mfImpulse = Math.Min(0f, mfImpulse + lfImpulse);
                lfImpulse = mfImpulse - lfOld;
            }
            else
            {
                mfImpulse += lfImpulse;
            }
            ApplyPointImpulse(lfImpulse * mU);
        }

        internal void SolvePositionConstraints()
        {
            if (mbRope && mfFrequencyHz > 0f)
            {
                return;
            }
            Body a = mBodyA;
            Body b = mBodyB;
            mrA = MathUtils.Rotate(mLocalAnchorA, a.mfCos, a.mfSin);
            mrB = MathUtils.Rotate(mLocalAnchorB, b.mfCos, b.mfSin);
            Vector2 d = b.mPosition + mrB - a.mPosition - mrA;
            Vector2 lImpulse;
            if (mbPoint)
            {
                lImpulse = -Solve22(d);
            }
            else
            {
                float lfLength = d.Length();
                if (lfLength < 1e-6f)
                {
                    return;
                }
                Vector2 u = d / lfLength;
                float C = MathHelper.Clamp(lfLength - mfLength, -sfMaxCorrection, sfMaxCorrection);
                if (mbRope && C < 0f)
                {
                    return;
                }
                float crA = MathUtils.Cross(mrA, u);
                float crB = MathUtils.Cross(mrB, u);
                float lfInvMass = a.mfInvMass + a.mfInvI * crA * crA + b.mfInvMass + b.mfInvI * crB * crB;
                if (lfInvMass == 0f)
                {
                    return;
                }
                lImpulse = -C / lfInvMass * u;
            }
            a.mPosition -= a.mfInvMass * lImpulse;
            a.mfAngle -= a.mfInvI * MathUtils.Cross(mrA, lImpulse);
            b.mPosition += b.mfInvMass * lImpulse;
            b.mfAngle += b.mfInvI * MathUtils.Cross(mrB, lImpulse);
            a.SynchronizeFixtures();
            b.SynchronizeFixtures();
        }

        // Solves K * x = _rhs for the point constraint's 2x2 effective mass K
        private Vector2 Solve22(Vector2 _rhs)
        {
            float mA = mBodyA.mfInvMass, mB = mBodyB.mfInvMass, iA = mBodyA.mfInvI, iB = mBodyB.mfInvI;
            float k11 = mA + mB + iA * mrA.Y * mrA.Y + iB * mrB.Y * mrB.Y;
            float k12 = -iA * mrA.X * mrA.Y - iB * mrB.X * mrB.Y;
            float k22 = mA + mB + iA * mrA.X * mrA.X + iB * mrB.X * mrB.X;
            float lfDet = k11 * k22 - k12 * k12;
            if (lfDet == 0f)
            {
                return Vector2.Zero;
            }
            lfDet = 1f / lfDet;
            return new Vector2(lfDet * (k22 * _rhs.X - k12 * _rhs.Y), lfDet * (k11 * _rhs.Y - k12 * _rhs.X));
        }

        private void ApplyPointImpulse(Vector2 _impulse)
        {
            mBodyA.mLinearVelocity -= mBodyA.mfInvMass * _impulse;
            mBodyA.mfAngularVelocity -= mBodyA.mfInvI * MathUtils.Cross(mrA, _impulse);
            mBodyB.mLinearVelocity += mBodyB.mfInvMass * _impulse;
            mBodyB.mfAngularVelocity += mBodyB.mfInvI * MathUtils.Cross(mrB, _impulse);
        }
    }
}
