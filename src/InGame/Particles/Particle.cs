using System;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
    /// <summary>
    /// One particle of an Emitter. A struct with public fields: the emitter keeps them in an array
    /// and the behaviours change the fields of its elements in place.
    /// </summary>
    public struct Particle
    {
        public Vector2 Position;
        public float Angle;
        public Vector2 Speed;
        public float Scale;
        public float Life;
        public float LifeDuration;
        public bool IsAlive;

        /// <summary>
        /// Life counts up from zero, even when LifeDuration is zero. Behaviours mark the particle
        /// dead once Life reaches LifeDuration.
        /// </summary>
        public Particle(Vector2 _vPosition, float _fAngle, Vector2 _vSpeed, float _fScale, float _fLifeDuration)
        {
            Position = _vPosition;
            Angle = _fAngle;
            Speed = _vSpeed;
            Scale = _fScale;
            Life = 0f;
            LifeDuration = _fLifeDuration;
            IsAlive = true;
        }
    }
}
