/*
 * Marks a trigger area in a level: the first time a live player's vehicle is inside the bounding
 * box of the path's first subpath, the achievement named by the marker text is unlocked.
 */
using System;

using VectorLevel.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects {
    class AchievementUnlocker : GameObject {

        private Achievements.Achievement mAchievement;

        private bool mbIsOn;

        private AABB mAABB;

        public AchievementUnlocker(GameInstance _gameInstance, Marker _marker, VectorLevel.Entities.Path _path, Text _text)
            : base(_gameInstance, _marker, _path)
        {
            // Enum.Parse needs the first text span to match an Achievement member name, or it
            // throws.
            mAchievement = (Achievements.Achievement)Enum.Parse(typeof(Achievements.Achievement), _text.TextSpans[0].Value);
            mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);
            mbIsOn = false;
        }

        public override void Update(float _fElapsedTime) {
            // mbIsOn is never reset, so the unlock is tried only once per object.
            if (!mbIsOn) {
                foreach (Player player in mGameInstance.Players.Values) {
                    if (player.Vehicle.IsAlive && mGameInstance.IsPointInAABB(player.Vehicle.Position, mAABB)) {

                        mbIsOn = true;
                        mGameInstance.Game.UnlockAchievement(mAchievement);

                        break;
                    }
                }
            }
            
        }
    }
}
