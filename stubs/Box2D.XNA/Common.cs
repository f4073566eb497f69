// Plain stand-in for Box2D.XNA written from stenciL's calls: definitions, enums and plain data types.
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public enum BodyType
    {
        Static = 0,
        Kinematic = 1,
        Dynamic = 2,
    }

    public class BodyDef
    {
        public BodyType type = BodyType.Static;
        public Vector2 position;
        public float angle;
        public float linearDamping;
        public float angularDamping;
        public object userData;
        public bool allowSleep = true;
        public bool active = true;
        public bool fixedRotation;
    }

    public class FixtureDef
    {
        public Shape shape;
        public float density;
        public float friction = 0.2f;
        public float restitution;
        public bool isSensor;
    }

    public struct MassData
    {
        public float mass;
        public float I;
    }

    public struct AABB
    {
        public Vector2 lowerBound;
        public Vector2 upperBound;

        public Vector2 GetCenter()
        {
            return 0.5f * (lowerBound + upperBound);
        }

        public Vector2 GetExtents()
        {
            return 0.5f * (upperBound - lowerBound);
        }
    }

    /// <summary>
    /// Unlike the Box2D manifold, which carries the contact points and normal, this stub holds no
    /// fields, so PreSolve's oldManifold gives no data.
    /// </summary>
    public struct Manifold
    {
    }

    public struct ContactImpulse
    {
        public float[] normalImpulses;
    }

    public interface IContactListener
    {
        void BeginContact(Contact contact);
        void EndContact(Contact contact);
        void PreSolve(Contact contact, ref Manifold oldManifold);
        void PostSolve(Contact contact, ref ContactImpulse impulse);
    }

    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    internal static class MathUtils
    {
        public static float Cross(Vector2 _a, Vector2 _b)
        {
            return _a.X * _b.Y - _a.Y * _b.X;
        }

        // w x r for a scalar angular velocity w
        public static Vector2 Cross(float _w, Vector2 _r)
        {
            return new Vector2(-_w * _r.Y, _w * _r.X);
        }

        public static Vector2 Rotate(Vector2 _v, float _c, float _s)
        {
            return new Vector2(_c * _v.X - _s * _v.Y, _s * _v.X + _c * _v.Y);
        }
    }
}
