/*
 * Emitter behaviour for bubbles. Each bubble starts with a random velocity of up to 500 per axis.
 * Its sideways speed dies away, and its vertical speed is pushed toward mfLiquidLevel from either
 * side.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
    class BubbleBehavior : IEmitterBehavior
    {
        private float mfLiquidLevel;

        public BubbleBehavior(float _fLiquidLevel)
        {
            mfLiquidLevel = _fLiquidLevel;
        }

        public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
        {
            return new Particle(_vPosition, 0.0f, new Vector2((float)_random.NextDouble() * 1000.0f - 500.0f, (float)_random.NextDouble() * 1000.0f - 500.0f), 0.2f + 0.8f * (float)_random.NextDouble(), 0.2f + 0.5f * (float)_random.NextDouble());
        }

        public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
        {
            for (int i = 0; i < _aParticles.Length; i++)
            {
                // IsAlive is tested before Life grows, so a particle stays flagged alive for the
                // call in which it reaches LifeDuration, and dead particles are left untouched.
                _aParticles[i].IsAlive = _aParticles[i].Life < _aParticles[i].LifeDuration;
                if (_aParticles[i].IsAlive)
                {
                    _aParticles[i].Position += _aParticles[i].Speed * _fElapsedTime;
                    if (_aParticles[i].Speed.X > 0.0f)
                    {
                        // Sideways speed falls by 1000 per second without crossing zero, so a
                        // start of 500 is gone in half a second.
                        _aParticles[i].Speed.X = Math.Max(0.0f, _aParticles[i].Speed.X - _fElapsedTime * 1000.0f);
                    }
                    else if (_aParticles[i].Speed.X < 0.0f)
                    {
                        _aParticles[i].Speed.X = Math.Min(0.0f, _aParticles[i].Speed.X + _fElapsedTime * 1000.0f);
                    }

                    if (_aParticles[i].Position.Y < mfLiquidLevel)
                    {
                        // While Y is less than the level, vertical speed gains 4000 per second up
                        // to 1000. Otherwise it loses 3000 per second down to -1000, so bubbles
                        // overshoot and bob around the level.
                        _aParticles[i].Speed.Y = Math.Min(_aParticles[i].Speed.Y + _fElapsedTime * 4000.0f, 1000.0f);
                    }
                    else
                    {
                        _aParticles[i].Speed.Y = Math.Max(_aParticles[i].Speed.Y - _fElapsedTime * 3000.0f, -1000.0f);
                    }

                    _aParticles[i].Life += _fElapsedTime;
                }
            }
        }
    }
}
