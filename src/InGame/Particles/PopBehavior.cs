/*
 * Makes bursts that fly up and fall. Each particle starts with a random horizontal speed within
 * ±SpeedRange/2, an upward speed up to SpeedRange and a random lifetime from 1 to 3.5, and every
 * update adds Gravity downward before moving it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace stenciL.InGame.Particles
{
	internal class PopBehavior : IEmitterBehavior
	{
		public float SpeedRange;
		public float Gravity = 2000;

		private Random mRandom = new Random();

		public PopBehavior(float _fSpeedRange)
		{
			SpeedRange = _fSpeedRange;
		}

		public Particle CreateRandomParticle(Vector2 _vPosition, Random _random)
		{
			Vector2 vDirection = new Vector2((float)_random.NextDouble() * SpeedRange - SpeedRange / 2f, -(float)_random.NextDouble() * SpeedRange);
			float fLifetime = 1f + 2.5f * (float)_random.NextDouble();

			return new Particle(_vPosition, (float)(_random.NextDouble() * Math.PI * 2), vDirection, 0.2f + 0.8f * (float)_random.NextDouble(), fLifetime);
		}

		public void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime)
		{
			for (int i = 0; i < _aParticles.Length; i++)
			{
				_aParticles[i].IsAlive = (_aParticles[i].Life < _aParticles[i].LifeDuration);

				if (_aParticles[i].IsAlive)
				{
					// Speed is updated before position; with Gravity 2000 and a 0.01 s frame, the
					// downward speed grows by 20 pixels per second.
					_aParticles[i].Speed += new Vector2(0, Gravity * _fElapsedTime);
					_aParticles[i].Position += _aParticles[i].Speed * _fElapsedTime;
					_aParticles[i].Life += _fElapsedTime;
				}
			}
		}
	}
}
