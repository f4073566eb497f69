/////////////////////////////////////////////////////////////////////
//                PodiumMode.cs
// -----------------------------
// GameMode used for the tournament podium.
/////////////////////////////////////////////////////////////////////

using System;

using Microsoft.Xna.Framework;

using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameObjects;

namespace stenciL.InGame.GameModes
{
    /// <summary>
    /// GameMode used for the tournament podium: one team per player, scored by the matches
    /// won in the tournament; the best players spawn on the winning team spawn points, the others
    /// on the losing team ones. Ends by itself after a short show.
    /// </summary>
    public class PodiumMode : GameMode
    {
        #region Statics

        /// <summary>
        /// Seconds of game time before IsCompleted turns true.
        /// </summary>
        private const float sfShowDuration = 5f;

        #endregion
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the PodiumMode class.
        /// </summary>
        /// <param name="_gameInstance">The GameInstance to which this instance belongs (player i in team i).</param>
        public PodiumMode(GameInstance _gameInstance) : base(_gameInstance, null, null)
        {
            Teams = new Team[stenciL.MaxTeams];
            // Every slot gets a team, even without a player, so team i stands for player i and
            // absent players still count in GetBestTeam and IsGameDrawn.
            for (int i = 0; i < Teams.Length; ++i)
            {
                int iVictories = 0;
                // Without tournament data all teams start at 0, a draw, so no winner is announced.
                if (mGameInstance.Game.TournamentPlayerVictories != null)
                {
                    iVictories = mGameInstance.Game.TournamentPlayerVictories[i];
                }
                Teams[i] = new Team(i, iVictories);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nothing is announced on a tie for most victories.
        /// </summary>
        public override void NotifyGameStarted()
        {
            if (!IsGameDrawn())
            {
                Team bestTeam = GetBestTeam();
                // The best team may belong to an absent player; then nothing is shown.
                if (mGameInstance.Players.ContainsKey(bestTeam.TeamIndex))
                {
                    Player winner = mGameInstance.Players[bestTeam.TeamIndex];
                    mGameInstance.DisplayAnimatedText(String.Format(Strings.PlayerWins, winner.PlayerName), winner.SkinColor);
                }
            }
        }

        /// <summary>
        /// Updates this GameMode.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            HandleSpawnPoints(_fElapsedTime);
        }

        /// <summary>
        /// Draws the HUD (nothing in this mode).
        /// </summary>
        public override void DrawHUD()
        {
        }

        /// <summary>
        /// Returns if the show is over.
        /// </summary>
        public override bool IsCompleted()
        {
            return mGameInstance.TotalElapsedTime >= sfShowDuration;
        }

        #endregion
    }
}
