/*
 * Pulls each particle toward Target along a straight line, faster as it ages, and kills it once it
 * is within about 31.6 pixels (squared distance 1000) or has outlived its duration.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
	internal class ChannelBehavior : IEmitterBehavior
	{
		float mfSpeed;
		public Vector2 Target;

		public ChannelBehavior(Vector2 _vTarget, float _fSpeed)
		{
			Target = _vTarget;
			mfSpeed = _fSpeed;
		}

		public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
		{
			return new Particle(_vPosition, 0f, Vector2.Zero, 0.2f + 0.8f * (float)_random.NextDouble(), 1f);
		}

		public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
		{
			for (int i = 0; i < _aParticles.Length; i++)
			{
				if (_aParticles[i].IsAlive)
				{
					Vector2 vDirection = Target - _aParticles[i].Position;

					_aParticles[i].IsAlive = (vDirection.LengthSquared() > 1000 && _aParticles[i].Life < _aParticles[i].LifeDuration);

					float fDistance = vDirection.Length();
					vDirection.Normalize();
					// The step is capped at the remaining distance, so a particle never overshoots
					// Target; speed 200, age 0.5 s and a 0.1 s frame give 200 × 1.5 × 0.1 = 30
					// pixels.
					_aParticles[i].Position += vDirection * Math.Min(fDistance, mfSpeed * (1+_aParticles[i].Life) * _fElapsedTime);

					_aParticles[i].Life += _fElapsedTime;
				}
			}
		}
	}
}
