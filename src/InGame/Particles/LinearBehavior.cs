/*
 * Emitter behaviour for particles that drift in a straight line. Each gets a constant random
 * velocity in [-range/2, range/2) on both axes.
 */
using System;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
    class LinearBehavior : IEmitterBehavior
    {
        private float mfSpeedRange;

        public LinearBehavior(float _fSpeedRange)
        {
            mfSpeedRange = _fSpeedRange;
        }

        public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
        {
            return new Particle(_vPosition, 0.0f, new Vector2((float)_random.NextDouble() * mfSpeedRange - mfSpeedRange / 2.0f, (float)_random.NextDouble() * mfSpeedRange - mfSpeedRange / 2.0f), 0.2f + 0.8f * (float)_random.NextDouble(), 0.2f + 0.5f * (float)_random.NextDouble());
        }

        public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
        {
            for (int i = 0; i < _aParticles.Length; i++)
            {
                // Aliveness is tested before Life grows, so the final step still moves the
                // particle, and the next call marks it dead and skips it.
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
