/////////////////////////////////////////////////////////////////////
//                RadialBehavior.cs
// -----------------------------
// Emitter behavior for radial explosions.
/////////////////////////////////////////////////////////////////////
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using stenciL.InGame;

namespace stenciL.InGame.Particles
{
    /// <summary>
    /// Particles burst outward from one point in random directions and fly in straight lines for a
    /// short random time.
    /// </summary>
    class RadialBehavior : IEmitterBehavior
    {
        public float SpeedRange;

        private Random mRandom = new Random();

        public RadialBehavior(float _fSpeedRange)
        {
            SpeedRange = _fSpeedRange;
        }

        public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
        {
            // Each velocity component is uniform in [-SpeedRange/2, SpeedRange/2), so velocities
            // fill a square rather than a circle. With SpeedRange 200 each component lies in
            // [-100, 100).
            Vector2 vRandomSpeed = new Vector2((float)_random.NextDouble() * SpeedRange - SpeedRange / 2.0f, (float)_random.NextDouble() * SpeedRange - SpeedRange / 2.0f);
            // Lifetimes are uniform between 0 and 0.3 seconds; 0 is possible.
            float fLifeDuration = 0.0f + 0.3f * (float)_random.NextDouble();

            // The rotation faces the direction of travel.
            return new Particle(
                _vPosition,
                (float)Math.Atan2(vRandomSpeed.Y, vRandomSpeed.X),
                vRandomSpeed,
                0.2f + 0.8f * (float)_random.NextDouble(),
                fLifeDuration
                );
        }

        public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
        {
            for (int i = 0; i < _aParticles.Length; i++)
            {
                // Update the particle if it's alive
                _aParticles[i].IsAlive = _aParticles[i].Life < _aParticles[i].LifeDuration;
                // Alive is decided before moving, so a particle whose Life has reached
                // LifeDuration stays put. One created with LifeDuration 0 never moves.
                if (_aParticles[i].IsAlive)
                {
                    _aParticles[i].Position += _aParticles[i].Speed * _fElapsedTime;
                    _aParticles[i].Life += _fElapsedTime;
                }
            }
        }
    }
}
