/*
 * Marks each living player's vehicle as being in the dead zone when its position lies inside the
 * bounding box of the path's first subpath. The flag is only ever set here, never cleared, and
 * dead or already-flagged vehicles are skipped.
 */
using Microsoft.Xna.Framework;
using VectorLevel.Entities;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
    public class DeathZone : GameObject
    {
        private AABB mAABB;
        
        public DeathZone(GameInstance _gameInstance, VectorLevel.Entities.Path _path)
            : base(_gameInstance, _path)
        {
            mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);
        }

        public override void Update(float _fElapsedTime)
        {
            foreach (Player lPlayer in mGameInstance.Players.Values)
            {
                if (lPlayer.Vehicle.IsAlive && !lPlayer.Vehicle.IsInDeadZone)
                {
                    lPlayer.Vehicle.IsInDeadZone = mGameInstance.IsPointInAABB(lPlayer.Vehicle.Position, mAABB);
                }
            }
        }
    }
}
