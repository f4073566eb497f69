using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace stenciL.InGame.Particles
{
	internal class Emitter
	{
		GameInstance mGameInstance;
		public IEmitterBehavior Behavior;

		Texture2D mParticleTex;
		Rectangle mParticleSourceRect;

		Particle[] maParticles;

		/// <summary>
		/// initializes a new instance of Emitter
		/// </summary>
		/// <param name="_behaviour">Emitter behavior - i.e. the class that defines how the particle system behaves.</param>
		/// <param name="_gameInstance">Reference to the game instance</param>
		/// <param name="_particleTex">Texture to use for particle appearance.</param>
		/// <param name="_iMaxParticles">Maximum amount of particles in this system</param>
		public Emitter(IEmitterBehavior _behaviour, GameInstance _gameInstance, Texture2D _particleTex, int _iMaxParticles)
			: this(_behaviour, _gameInstance, _particleTex, Rectangle.Empty, _iMaxParticles) { }

		/// <summary>
		/// initializes a new instance of Emitter
		/// </summary>
		/// <param name="_behaviour">Emitter behavior - i.e. the class that defines how the particle system behaves.</param>
		/// <param name="_gameInstance">Reference to the game instance</param>
		/// <param name="_particleTex">Texture containing particle images.</param>
		/// <param name="_particleSourceRect">Texture rectangle to use for particle appearance.</param>
		/// <param name="_iMaxParticles">Maximum amount of particles in this system</param>
		public Emitter(IEmitterBehavior _behaviour, GameInstance _gameInstance, Texture2D _particleTex, Rectangle _particleSourceRect, int _iMaxParticles)
		{
			mGameInstance = _gameInstance;
			mParticleTex = _particleTex;
			mParticleSourceRect = _particleSourceRect;

			// If we are given an empty source rectangle, we assume that we want whole texture.
			if (mParticleSourceRect.IsEmpty)
				mParticleSourceRect = new Rectangle(0, 0, _particleTex.Width, _particleTex.Height);

			maParticles = new Particle[_iMaxParticles];

			Behavior = _behaviour;
		}

		/// <summary>
		/// Spawns a number of new Particles.
		/// </summary>
		/// <param name="_position">Position of the particles</param>
		/// <param name="_particleCount">Amount of particles to create</param>
		public void SpawnParticles(Vector2 _position, int _particleCount)
		{
			// Free slots are reused in array order. If fewer are free than requested, only as many
			// as fit are spawned. A negative count never matches, so every free slot gets filled.
			if (_particleCount == 0)
				return;
			
			int iAlreadyCreated = 0;
			for (int i = 0; i < maParticles.Length; i++)
			{
				if (!maParticles[i].IsAlive)
				{
					maParticles[i] = Behavior.CreateRandomParticle(_position, mGameInstance.Random);
					iAlreadyCreated++;
				}

				// This is checked after the slot is filled, so the loop stops right after the
				// requested particle is created.
				if(iAlreadyCreated == _particleCount)
					return;
			}
		}

		public void Update(float _fElapsedTime)
		{
			// The array is passed by ref so the behavior updates the emitter's own slots.
			Behavior.UpdateParticles(ref maParticles, _fElapsedTime);
		}

		public void Draw()
		{
			// Every draw must sit between BatchStartSprite and BatchEndSprite for this texture.
			mGameInstance.LevelRenderer.BatchStartSprite(mParticleTex);

			// With the origin at the centre of the source rectangle, rotation and scale happen
			// around the particle's centre.
			Vector2 vOrigin = new Vector2(mParticleSourceRect.Width, mParticleSourceRect.Height) / 2;
			for (int i = 0; i < maParticles.Length; i++)
			{
				if(maParticles[i].IsAlive)
				{
					// The tint falls linearly from full to zero over the lifetime. For example,
					// Life 0.5 of 2 gives 0.75.
					Color cTint = new Color(1f, 1f, 1f) * (1 - maParticles[i].Life / maParticles[i].LifeDuration); // Make it slowly fade out the longer it's alive

					mGameInstance.LevelRenderer.BatchDrawSprite(maParticles[i].Position, mParticleSourceRect, cTint, maParticles[i].Angle, vOrigin, maParticles[i].Scale);					
				}
			}

			mGameInstance.LevelRenderer.BatchEndSprite();
		}
	}
}
