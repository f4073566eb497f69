/////////////////////////////////////////////////////////////////////
//                CreditsMode.cs
// -----------------------------
// GameMode used for the credits.
/////////////////////////////////////////////////////////////////////

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpriteSheetRuntime;

using stenciL.InGame;
using stenciL.InGame.GameObjects;
using VectorLevel.Entities;

using NuclearWinter;

namespace stenciL.InGame.GameModes
{
    /// <summary>
    /// GameMode used for the credits.
    /// </summary>
    public class CreditsMode : GameMode
    {
        #region Statics

        #endregion
        #region Variables

        bool mbHasReachedLevelEnd;

        #endregion
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CreditsMode class.
        /// </summary>
        /// <param name="_gameInstance">The GameInstance to which this instance belongs.</param>
        public CreditsMode(GameInstance _gameInstance) : base(_gameInstance, null, null)
        {
            // Only teams that have at least one player get an entry; the rest stay null. Scores
            // start at 0 because the credits keep no score.
            Teams = new Team[stenciL.MaxTeams];
            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player != null && Teams[player.PlayerTeam] == null)
                {
                    Teams[player.PlayerTeam] = new Team(player.PlayerTeam, 0);
                }
            }

            // Lifts the camera by a sixth of the screen height, e.g. 120 pixels in a
            // 720-pixel-high mode, so the view looks further down than the target.
            mGameInstance.Camera.TargetOffset = new Vector2(0.0f, -Resolution.InternalMode.Height / 6.0f);
            mGameInstance.Camera.MaxZoom = 0.8f;
            if (mGameInstance.CrusherBar != null)
            {
                // With a crusher bar present, Update sets the scroll itself every frame instead of
                // letting the camera track.
                mGameInstance.Camera.IsHandledExternally = true;
            }

            mbHasReachedLevelEnd = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates this GameMode.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            if (mGameInstance.CrusherBar != null)
            {
                // Scroll is the view's top-left corner, so subtracting half the screen size keeps
                // the crusher bar in the centre.
                mGameInstance.Camera.Scroll = mGameInstance.CrusherBar.Position - new Vector2((float)Resolution.InternalMode.Width, (float)Resolution.InternalMode.Height) / 2.0f;

                // Check for end
                if (mGameInstance.Camera.Scroll.Y >= (float)mGameInstance.LevelRenderer.MapHeight - Resolution.InternalMode.Height / 2.0f)
                {
                    // Since the bar sits half a screen below the scroll, this fires once the bar
                    // reaches MapHeight, e.g. scroll 3640 for a 4000 map at 720 height.
                    mbHasReachedLevelEnd = true;
                }
            }

            // Update spawnpoints availability
            foreach (SpawnPoint spawnPoint in mGameInstance.SpawnPoints)
            {
                // This step can only clear availability, never set it.
                spawnPoint.IsAvailable = spawnPoint.IsAvailable && 
                    mGameInstance.IsOnScreen(spawnPoint.Position, -150.0f);
            }

            // Runs after the filtering so spawning only sees points still near the screen.
            HandleSpawnPoints(_fElapsedTime);
        }

         public override void NotifyLevelEndReached(Player _player)
        {
            // Either the scroll check or a player reaching the end completes the credits; the flag
            // is never cleared.
            mbHasReachedLevelEnd = true;
        }

        /// <summary>
        /// Draws the HUD (nothing in this mode).
        /// </summary>
        public override void DrawHUD()
        {
        }

        /// <summary>
        /// Returns if this instance is completed.
        /// </summary>
        /// <returns></returns>
        public override bool IsCompleted()
        {
            return mbHasReachedLevelEnd;
        }

        /// <summary>
        /// Returns if this instance is over.
        /// </summary>
        /// <returns></returns>
        public override bool IsOver()
        {
            // The credits only finish by completion, never by being over.
            return false;
        }


        #endregion
    }

}
