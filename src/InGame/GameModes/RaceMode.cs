/////////////////////////////////////////////////////////////////////
//                RaceMode.cs
// -----------------------------
// GameMode used for the campaign levels.
/////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameObjects;

using NuclearWinter;

namespace stenciL.InGame.GameModes
{
    /// <summary>
    /// GameMode used for the campaign levels (levels with an ActiveCheckPoint).
    /// One attempt: the player spawns at the active checkpoint, the mode is over when
    /// he dies and completed when he reaches the LevelEnd.
    /// The level record is the player's MatchGamerStatsData (GameStateCampaignInGame.LevelGamerStats),
    /// kept by the game state from one attempt to the next.
    /// </summary>
    public class RaceMode : GameMode
    {
        #region Statics

        /// <summary>
        /// Creates the stat lines shown by the level select for a level record
        /// (an empty list when the level was never finished).
        /// </summary>
        public static List<KeyValuePair<string, string>> CreateStatsList(GamerStatsData _data)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            // A record that never got a finishing time (fresh or reset record) is a level never finished
            if (_data == null || Single.IsPositiveInfinity(_data.Time))
            {
                return list;
            }

            // Minutes and seconds, minutes not capped: 125.7 s gives 02:05.
            list.Add(new KeyValuePair<string, string>(Strings.StatTime, String.Format("{0:00}:{1:00}", (int)(_data.Time / 60), (int)(_data.Time % 60))));
            list.Add(new KeyValuePair<string, string>(Strings.StatAttempts, _data.Attempts.ToString()));
            list.Add(new KeyValuePair<string, string>(Strings.StatPointsPickedUp, _data.StarsPickedUpCount.ToString() + " / " + _data.TotalStarPickUps.ToString()));
            list.Add(new KeyValuePair<string, string>(Strings.StatDestroyedEnemies, _data.DestroyedEnemiesCount.ToString() + " / " + _data.TotalEnemies.ToString()));
            if (_data.HasCheated)
            {
                list.Add(new KeyValuePair<string, string>(Strings.StatCheater, ""));
            }

            return list;
        }

        #endregion
        #region Variables

        bool mbHasReachedLevelEnd;
        bool mbHasDied;

        int miPlayerIndex;

        // Stars / enemies taken since the last checkpoint (saved into the GameInstance lists at the next checkpoint)
        List<string> mlCollectedStarPickUps;
        List<string> mlDestroyedEnemies;

        #endregion
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the RaceMode class.
        /// </summary>
        /// <param name="_gameInstance">The GameInstance to which this instance belongs.</param>
        public RaceMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
            : base(_gameInstance, _rules, _rulesDef)
        {
            HasCheats = true;
            FreezeOnComplete = false;
            CollectibleRespawn = false;

            Teams = new Team[stenciL.MaxTeams];
            miPlayerIndex = -1;
            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player != null)
                {
                    // The first player enumerated becomes the tracked one; LevelStats needs at
                    // least one player, otherwise the index stays -1.
                    if (miPlayerIndex == -1)
                    {
                        miPlayerIndex = (int)player.PlayerIndex;
                    }
                    if (Teams[player.PlayerTeam] == null)
                    {
                        Teams[player.PlayerTeam] = new Team(player.PlayerTeam, 0);
                    }
                }
            }

            // With a crusher bar, Update drives the camera instead of the camera's own handling.
            if (mGameInstance.CrusherBar != null)
            {
                mGameInstance.Camera.IsHandledExternally = true;
            }

            mlCollectedStarPickUps = new List<string>();
            mlDestroyedEnemies = new List<string>();

            mbHasReachedLevelEnd = false;
            mbHasDied = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The level record of the (single) campaign player.
        /// </summary>
        private GamerStatsData LevelStats
        {
            get { return mGameInstance.MatchGamerStats.MatchGamerStatsData[miPlayerIndex]; }
        }

        /// <summary>
        /// Updates this GameMode.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            if (mGameInstance.CrusherBar != null)
            {
                // Centres the view on the bar: scroll = bar position minus half the internal
                // resolution.
                mGameInstance.Camera.Scroll = mGameInstance.CrusherBar.Position - new Vector2((float)Resolution.InternalMode.Width, (float)Resolution.InternalMode.Height) / 2.0f;
            }

            // After death nobody respawns; the mode stays over.
            if (!mbHasDied)
            {
                HandleCheckPoints();
            }
        }

        public override void NotifyVehicleExploded(Player _player, ExplodeReason _reason)
        {
            // Whichever of death or level end comes first wins; later events are ignored so the
            // stats stay frozen.
            if (mbHasDied || mbHasReachedLevelEnd)
                return;

            mbHasDied = true;
            // Attempts counts deaths only, on the exploding player's record.
            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)_player.PlayerIndex].Attempts++;

            mGameInstance.DisplayAnimatedText(Strings.TryAgain, Color.White, 1f);
        }

        public override void NotifyLevelEndReached(Player _player)
        {
            if (mbHasDied || mbHasReachedLevelEnd)
                return;

            mbHasReachedLevelEnd = true;
            // Elapsed game time at arrival, set once.
            LevelStats.Time = mGameInstance.TotalElapsedTime;
        }

        public override void NotifyStarPickedUp(Player _player, string _strStarName)
        {
            if (mbHasDied || mbHasReachedLevelEnd)
                return;

            LevelStats.StarsPickedUpCount++;
            // Names are held until the next checkpoint so they are saved with it.
            mlCollectedStarPickUps.Add(_strStarName);
        }

        public override void NotifyEnemyDestroyed(Player _player, string _strEnemyName)
        {
            if (mbHasDied || mbHasReachedLevelEnd)
                return;

            LevelStats.DestroyedEnemiesCount++;
            mlDestroyedEnemies.Add(_strEnemyName);
        }

        /// <summary>
        /// Snapshot of the progress: restored by GameStateCampaignInGame when the player dies after this checkpoint.
        /// </summary>
        public override void NotifyCheckPointReached(Player _player)
        {
            if (mbHasDied || mbHasReachedLevelEnd)
                return;

            // Counts are copied together with the lists below so both describe the same
            // checkpoint.
            LevelStats.SavedPointsPickedUpCount = LevelStats.StarsPickedUpCount;
            LevelStats.SavedDestroyedEnemiesCount = LevelStats.DestroyedEnemiesCount;

            mGameInstance.SavedCollectedStarPickUps.AddRange(mlCollectedStarPickUps);
            mGameInstance.SavedDestroyedEnemies.AddRange(mlDestroyedEnemies);
            // Cleared so the next checkpoint adds only new names and none is saved twice.
            mlCollectedStarPickUps.Clear();
            mlDestroyedEnemies.Clear();
        }

        /// <summary>
        /// Draws the HUD (nothing in this mode).
        /// </summary>
        public override void DrawHUD()
        {
        }

        /// <summary>
        /// Returns if the LevelEnd has been reached.
        /// </summary>
        public override bool IsCompleted()
        {
            return mbHasReachedLevelEnd;
        }

        /// <summary>
        /// Returns if the player has died (the game state restarts from the last checkpoint).
        /// </summary>
        public override bool IsOver()
        {
            return mbHasDied;
        }

        #endregion
    }
}
