/*
 * Contract for particle emitters: create a randomized particle at a position, then advance a
 * particle array by elapsed time.
 */
using System;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.Particles
{
    interface IEmitterBehavior
    {
        Particle CreateRandomParticle(Vector2 _vPosition, Random _random);
        void UpdateParticles(ref Particle[] _aParticles, float _fElapsedTime); 
    }
}
