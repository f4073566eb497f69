/*
 * Detects the end of the level by checking each living player's vehicle position against the
 * bounding box of the path's first subpath. On the first hit it plays the end sound and reports
 * that player to the game mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using VectorLevel.Entities;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
    public class LevelEnd : GameObject
    {
        private AABB mAABB;
        private SoundEffect mLevelEndSFX;
        /// <summary>
        /// A latch that limits the sound and the game-mode notification to at most once per
        /// instance.
        /// </summary>
        private bool mbHasLevelEndBeenReached;

        public LevelEnd(GameInstance _gameInstance, Marker _marker, VectorLevel.Entities.Path _path)
            : base(_gameInstance, _marker, _path)
        {
            mLevelEndSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/EndDoor");

            mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);
            mbHasLevelEndBeenReached = false;
        }

        public override void Update(float _fElapsedTime)
        {
            if (!mbHasLevelEndBeenReached)
            {
                foreach (Player lPlayer in mGameInstance.Players.Values)
                {
                    if (lPlayer.Vehicle.IsAlive && mGameInstance.IsPointInAABB(lPlayer.Vehicle.Position, mAABB))
                    {
                        mbHasLevelEndBeenReached = true;

                        mLevelEndSFX.Play();

                        mGameInstance.GameMode.NotifyLevelEndReached(lPlayer);

                        // Only the first matching player in the Players iteration order is
                        // reported.
                        break; // Player found
                    }
                }
            }
        }
    }
}
