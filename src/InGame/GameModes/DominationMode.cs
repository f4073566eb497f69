/////////////////////////////////////////////////////////////////////
//                DominationMode.cs
// -----------------------------
// GameMode where the teams score by holding the DominationSwitches.
/////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;

using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameObjects;

using NuclearWinter;
using StringLeakTest;

namespace stenciL.InGame.GameModes
{
    /// <summary>
    /// GameMode where each DominationSwitch held by a team gives it one point per second.
    /// </summary>
    public class DominationMode : GameMode
    {
        #region Statics

        /// <summary>
        /// MaxTeam sizes both Teams and mafTeamHoldTime, which are indexed by player.PlayerTeam, so
        /// every player team index must be below 4.
        /// </summary>
        public const int MinTeam = 2;
        public const int MaxTeam = 4;

        /// <summary>
        /// Seconds of holding that make one point. Update turns held time into points with a loop,
        /// so a 2.5 s frame gives 2 points and carries 0.5 s into the next frame.
        /// </summary>
        private const float sfPointDuration = 1f;

        public static RulesDef CreateModeRulesDef()
        {
            RulesDef rulesDef = new RulesDef();

            // Rules keep an index into these values, and the constructor maps it back through
            // Values, so a stored index of 1 gives a ScoreLimit of 100.
            RuleInfo ruleInfo = new RuleInfo("ScoreLimit", 1);
            ruleInfo.AddValue(50, "50");
            ruleInfo.AddValue(100, "100");
            ruleInfo.AddValue(200, "200");
            ruleInfo.AddValue(300, "300");
            ruleInfo.AddValue(500, "500");
            rulesDef.Add(ruleInfo);

            rulesDef.Add(TimeLimitRuleInfo);
            rulesDef.Add(RespawnTimeRuleInfo);

            return rulesDef;
        }

        #endregion
        #region Variables

        public int ScoreLimit;

        // Time held by each team, not yet turned into points
        private float[] mafTeamHoldTime;

        // Per switch: team holding it and for how long (for the LongestDomination stat)
        private int[] maiSwitchTeams;
        private float[] mafSwitchHoldTime;

        /// <summary>
        /// Keeps the winner sound and text to a single play, even if Update reaches the completed
        /// check again.
        /// </summary>
        private bool mbHasAnnouncedWinner;
        /// <summary>
        /// Reused on every HUD draw so that a string is not built each frame. Its capacity is
        /// capped at 10 characters, and a non-negative int score has at most 10 digits.
        /// </summary>
        private StringBuilder mstrbTeamScore;

        #endregion
        #region Initialization

        public DominationMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
            : base(_gameInstance, _rules, _rulesDef)
        {
            // The defaults are filled in only for this constructor. The base constructor has
            // already received the original null values.
            if (_rulesDef == null)
            {
                _rulesDef = CreateModeRulesDef();
            }

            if (_rules == null)
            {
                _rules = new Rules(_rulesDef);
            }

            // Only the ScoreLimit key is read here. Any other key is skipped.
            foreach (RuleInfo ruleInfo in _rulesDef)
            {
                switch (ruleInfo.Key)
                {
                    case "ScoreLimit":
                        ScoreLimit = ruleInfo.Values[_rules["ScoreLimit"]];
                        break;
                }
            }

            // A team slot exists only if some player is on that team. The other slots stay null,
            // and every loop over Teams skips them.
            Teams = new Team[MaxTeam];
            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player != null && Teams[player.PlayerTeam] == null)
                {
                    Teams[player.PlayerTeam] = new Team(player.PlayerTeam, 0);
                }
            }

            mafTeamHoldTime = new float[MaxTeam];
            maiSwitchTeams = new int[mGameInstance.DominationSwitches.Count];
            mafSwitchHoldTime = new float[mGameInstance.DominationSwitches.Count];
            // -1 stands for "no holder", so the first ActiveTeam read always counts as a change.
            for (int i = 0; i < maiSwitchTeams.Length; ++i)
            {
                maiSwitchTeams[i] = -1;
            }

            mbHasAnnouncedWinner = false;
            mstrbTeamScore = new StringBuilder(10, 10);
        }

        #endregion

        #region Methods

        public override void Update(float _fElapsedTime)
        {
            // Spawn points are handled before the early return, so respawns keep working before
            // the start and after completion.
            HandleSpawnPoints(_fElapsedTime);

            if (!mGameInstance.HasGameStarted || IsCompleted())
                return;

            for (int i = 0; i < mGameInstance.DominationSwitches.Count; ++i)
            {
                int iTeam = mGameInstance.DominationSwitches[i].ActiveTeam;

                // A change of holder resets that switch's timer. This makes LongestDomination
                // measure continuous holding only.
                if (iTeam != maiSwitchTeams[i])
                {
                    maiSwitchTeams[i] = iTeam;
                    mafSwitchHoldTime[i] = 0f;
                }

                // A neutral switch, or one held by a team with no created slot, gives no time and
                // no points. Its timer was still reset above.
                if (iTeam < 0 || Teams[iTeam] == null)
                    continue;

                mafSwitchHoldTime[i] += _fElapsedTime;
                foreach (Player player in mGameInstance.Players.Values)
                {
                    if (player.PlayerTeam == iTeam)
                    {
                        GamerStatsData stats = mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex];
                        // Truncated to whole seconds: 3.7 s of holding records 3. Every player on
                        // the holding team is updated, each in their own match stats slot.
                        stats.LongestDomination = Math.Max(stats.LongestDomination, (int)mafSwitchHoldTime[i]);
                    }
                }

                // Hold time adds up per team across switches. A team holding two switches gains 2
                // points per second.
                mafTeamHoldTime[iTeam] += _fElapsedTime;
                while (mafTeamHoldTime[iTeam] >= sfPointDuration)
                {
                    mafTeamHoldTime[iTeam] -= sfPointDuration;
                    Teams[iTeam].Score++;
                }
            }

            // Checked after scoring, so the announcement happens in the same frame the limit is
            // crossed. After that, the early return above stops further scoring.
            if (IsCompleted() && !mbHasAnnouncedWinner)
            {
                mbHasAnnouncedWinner = true;
                mGameInstance.TeamScoreSFX.Play();
                mGameInstance.DisplayAnimatedText(String.Format(Strings.TeamWins, GetWinningTeam().TeamIndex + 1), Color.White);
            }
        }

        public override void DrawHUD()
        {
            // The first pass only measures. Each team takes 70 px for its symbol, plus its score
            // text width, plus a 10 px gap, and the total is used to center the row.
            float fTotalTeamScoreXOffset = 0f;
            foreach (Team team in Teams)
            {
                if (team != null)
                {
                    mstrbTeamScore.Length = 0;
                    mstrbTeamScore.Concat(team.Score);
                    fTotalTeamScoreXOffset += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
                }
            }

            float fTeamScoreX = Resolution.InternalMode.Width / 2f - fTotalTeamScoreXOffset / 2f;

            foreach (Team team in Teams)
            {
                if (team != null)
                {
                    mstrbTeamScore.Length = 0;
                    mstrbTeamScore.Concat(team.Score);

                    Vector2 vTeamScorePos = new Vector2(fTeamScoreX, Resolution.InternalMode.Height - 100f);

                    mGameInstance.Game.SpriteBatch.Draw(mGameInstance.TeamSymbolTexs[team.TeamIndex], vTeamScorePos, Color.White);

                    List<Player> playersOnSameTeam = mGameInstance.Players.Values.Where(_player => _player.PlayerTeam == team.TeamIndex).ToList();
                    int iPlayerOnTeamIndex = 0;
                    foreach (Player player in playersOnSameTeam)
                    {
                        // Player k of n is placed at (k+1)/(n+1) of the symbol width: two players
                        // sit at 1/3 and 2/3. Half the dot width is subtracted so each dot is
                        // centered on that point.
                        mGameInstance.Game.SpriteBatch.Draw(mGameInstance.PlayerDotTex,
                            vTeamScorePos + new Vector2((1f + iPlayerOnTeamIndex) / (1f + playersOnSameTeam.Count) * mGameInstance.TeamSymbolTexs[0].Width - mGameInstance.PlayerDotTex.Width / 2f, mGameInstance.TeamSymbolTexs[0].Height),
                            player.SkinColor);
                        iPlayerOnTeamIndex++;
                    }

                    mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, mstrbTeamScore, vTeamScorePos + new Vector2(70, 0));

                    fTeamScoreX += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
                }
            }

            DrawTimeLimit();
        }

        public override bool IsCompleted()
        {
            if (IsTimeOver())
            {
                return true;
            }

            // With a single player, only the time limit can end the match.
            if (mGameInstance.Players.Count == 1)
            {
                return false;
            }

            // The match is complete as soon as any existing team reaches ScoreLimit.
            return Teams.Count(team => team != null && team.Score >= ScoreLimit) > 0;
        }

        #endregion
    }
}
