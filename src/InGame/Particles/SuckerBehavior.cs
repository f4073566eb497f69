/*
 * Emits particles that converge on the emitter. Each one starts offset back along its velocity by
 * its lifetime, so it reaches the emission point as its life ends. Speeds are uniform within plus
 * or minus half of mfSpeedRange on each axis, and UpdateParticles moves live particles in a
 * straight line.
 */
using System;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
    class SuckerBehavior : IEmitterBehavior
    {
        private float mfSpeedRange;
        private bool mbOriented;

        private Random mRandom = new Random();
        public SuckerBehavior(float _fSpeedRange, bool _bOriented)
        {
            mfSpeedRange = _fSpeedRange;
            mbOriented = _bOriented;
        }

        public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
        {
            Vector2 vSpeed = new Vector2(
                (float)_random.NextDouble() * mfSpeedRange - mfSpeedRange / 2, 
                (float)_random.NextDouble() * mfSpeedRange - mfSpeedRange / 2);

            // Life is 0.1 to 0.3 s. For example, speed (100,0) with life 0.2 starts 20 pixels left
            // of the point.
            float fLifeDuration = 0.1f + 0.2f * (float)_random.NextDouble();
            return new Particle(
                _vPosition - vSpeed * fLifeDuration,
                mbOriented ? (float)Math.Atan2(vSpeed.Y, vSpeed.X) : 0,
                vSpeed,
                0.2f + 0.8f * (float)_random.NextDouble(),
                fLifeDuration);
        }

        public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
        {
            for (int i = 0; i < _aParticles.Length; i++)
            {
                // IsAlive is recomputed before moving, so the last step can push Life past
                // LifeDuration and the particle dies on the next call.
                _aParticles[i].IsAlive = _aParticles[i].Life < _aParticles[i].LifeDuration;
                if (_aParticles[i].IsAlive)
                {
                    _aParticles[i].Position += _aParticles[i].Speed * _fElapsedTime;
                    _aParticles[i].Life += _fElapsedTime;
                }
            }
        }
    }
}
