/*
 * Runs a two-team ball mode. Each frame it checks every spawned ball against the level edges,
 * awards goals, credits goals, assists, own goals and streaks in the match stats, and unlocks
 * achievements. Team 1 scores past the left edge and team 0 past the right. HandleGoals calls
 * UnlockSmashballGoalAchievement after raising the score but before updating the last scoring team
 * and streak, so the banner and streak checks see the state from before the goal. DrawHUD shows
 * both scores with team symbols and one dot per player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using static NuclearWinter.Resolution;

using stenciL.InGame.GameObjects;

using StringLeakTest;
using stenciL.i18n;

namespace stenciL.InGame.GameModes
{
    public class SmashballMode : GameMode
    {
        #region Static part

        /// <summary>
        /// Builds this mode's rule set: a score limit with six choices, plus the shared time-limit
        /// and respawn-time rules. The constructor falls back to it when no definition is passed.
        /// </summary>
        public static RulesDef CreateModeRulesDef()
        {
            RulesDef rulesDef = new RulesDef();

            RuleInfo ruleInfo = new RuleInfo("ScoreLimit", 3);
            ruleInfo.AddValue(1, "1");
            ruleInfo.AddValue(3, "3");
            ruleInfo.AddValue(5, "5");
            ruleInfo.AddValue(10, "10");
            ruleInfo.AddValue(20, "20");
            ruleInfo.AddValue(50, "50");

            rulesDef.Add(ruleInfo);

            rulesDef.Add(TimeLimitRuleInfo);
            rulesDef.Add(RespawnTimeRuleInfo);
            return rulesDef;
        }

        /// <summary>
        /// Label and value pairs, in display order, for the end-of-match stats view.
        /// </summary>
        public static List<KeyValuePair<String, String>> CreateStatsList(GamerStatsData _data)
        {
            List<KeyValuePair<String, String>> statsList = new List<KeyValuePair<String, String>>();

            statsList.Add(new KeyValuePair<string, string>(Strings.StatGoals, _data.Goals.ToString()));
            statsList.Add(new KeyValuePair<string, string>(Strings.StatGoalAssists, _data.GoalAssists.ToString()));
            statsList.Add(new KeyValuePair<string, string>(Strings.StatAutoGoals, _data.AutoGoals.ToString()));
            statsList.Add(new KeyValuePair<string, string>(Strings.StatGoalStreak, _data.GoalStreak.ToString()));

            return statsList;
        }

        #endregion

        public const int MinTeam = 2;
        public const int MaxTeam = 2;

        /// <summary>
        /// Read from the chosen ScoreLimit entry in the constructor; IsCompleted and the
        /// score-limit achievements compare team scores against it.
        /// </summary>
        private int miScoreLimit;

        private Color sLeftTeamColor = new Color(169, 232, 63);
        private Color sRightTeamColor = new Color(232, 186, 63);

        /// <summary>
        /// Starts at 0, so a first goal by team 0 is treated as following one of its own goals.
        /// </summary>
        private int miLastTeamToScore;
        /// <summary>
        /// Starts at negative infinity so the five-second Retribution test fails until a real goal
        /// has been timed, because the elapsed time minus negative infinity is positive infinity.
        /// </summary>
        private float mfLastScoreTime;
        /// <summary>
        /// Counts consecutive goals by miLastTeamToScore; it is 0 before the first goal.
        /// </summary>
        private int miTeamStreak;

        /// <summary>
        /// Reused by DrawHUD on every draw; its capacity and maximum capacity are both 10, so the
        /// builder cannot grow past 10 characters.
        /// </summary>
        private StringBuilder mstrbScoreInfo;

        /// <summary>
        /// One queue per player index, holding the times of that player's recent kills for the
        /// Rugby achievement.
        /// </summary>
        private Queue<float>[] maqfRugbyKills;

        public SmashballMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
            : base(_gameInstance, _rules, _rulesDef)
        {
            // The substitute definition and rules only serve the lookups below; the base
            // constructor has already received the arguments as passed.
            if (_rulesDef == null)
            {
                _rulesDef = CreateModeRulesDef();
            }

            if (_rules == null)
            {
                _rules = new Rules(_rulesDef);
            }

            foreach (RuleInfo ruleInfo in _rulesDef)
            {
                switch (ruleInfo.Key)
                {
                    case "ScoreLimit":
                        // The value stored in the rules indexes the rule's Values list, and the
                        // entry found there becomes the score limit.
                        miScoreLimit = ruleInfo.Values[_rules["ScoreLimit"]];
                        break;
                }
            }

            // Set only when mRandom.Next(1000) returns 0.
            HasSmashDamage = mRandom.Next(1000) == 0;

            // Initialize teams
            Teams = new Team[MaxTeam];

            Teams[0] = new Team(0, 0);
            Teams[1] = new Team(1, 0);

            miLastTeamToScore = 0;
            mfLastScoreTime = Single.NegativeInfinity;

            mstrbScoreInfo = new StringBuilder(10, 10);

            maqfRugbyKills = new Queue<float>[stenciL.MaxPlayers];
            for (int i = 0; i < stenciL.MaxPlayers; ++i) {
                maqfRugbyKills[i] = new Queue<float>();
            }

            // A match with a single player unlocks BoyAndBall as soon as the mode is built.
            if (mGameInstance.Players.Count == 1) {
                mGameInstance.Game.UnlockAchievement(Achievements.Achievement.BoyAndBall);
            }
        }

        public override void Update(float _fElapsedTime)
        {
            HandleSpawnPoints(_fElapsedTime);

            // Goals are processed only while the match is running. Checking the state again after
            // HandleGoals means the winner text appears only in the call whose goals changed it,
            // not on every later frame.
            if (!IsCompleted() && !IsOver())
            {
                HandleGoals(_fElapsedTime);

                if (IsCompleted() || IsOver())
                {
                    // TeamIndex is 0-based, so the text names team 1 or 2, and the colour follows
                    // the same left/right split as the HUD.
                    mGameInstance.DisplayAnimatedText(String.Format(Strings.TeamWins, GetWinningTeam().TeamIndex + 1), GetWinningTeam().TeamIndex == 0 ? sLeftTeamColor : sRightTeamColor);
                }
            }
        }

        public override void NotifyKilledVehicle(Player _killer, Player _killed) {
            int killerIndex = (int)_killer.PlayerIndex;
            // Each kill is queued before old entries are dropped, so the queue is never empty when
            // Peek runs: the new timestamp is never older than ten seconds.
            maqfRugbyKills[killerIndex].Enqueue(mGameInstance.TotalElapsedTime);

            while (maqfRugbyKills[killerIndex].Peek() < mGameInstance.TotalElapsedTime - 10f) {
                maqfRugbyKills[killerIndex].Dequeue();
            }

            // Five or more kills within the last ten seconds unlock Rugby; for example, kills at
            // 1, 3, 5, 8 and 10 s all remain in the queue at 10 s and reach the count.
            if (maqfRugbyKills[killerIndex].Count >= 5) {
                mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Rugby);
            }
        }

        private void HandleGoals(float _fElapsedTime)
        {
            foreach (BallSpawner ballSpawner in mGameInstance.BallSpawners)
            {
                // Unspawned balls are skipped, and a scoring ball is unspawned below, so each goal
                // counts once.
                if (ballSpawner.Ball.IsSpawned)
                {
                    // Team 1 scores
                    if (ballSpawner.Ball.Position.X < -100 || (ballSpawner.Ball.Position.Y > mGameInstance.LevelRenderer.MapHeight && ballSpawner.Ball.Position.X < 0))
                    {
                        // Left-side goal: the ball went more than 100 units past the left edge, or
                        // fell below the map while left of x = 0.
                        Teams[1].Score++;

                        // Called after the score rises but before miLastTeamToScore and
                        // miTeamStreak change, so it sees the final score and the streak as it
                        // stood before this goal.
                        UnlockSmashballGoalAchievement(1);

                        mGameInstance.TeamScoreSFX.Play();

                        // Only the last vehicle to push the ball counts as scorer, and only if it
                        // plays for the scoring team; otherwise the goal is charged to that player
                        // as an own goal.
                        if (ballSpawner.Ball.LastImpulseVehicle != null && ballSpawner.Ball.LastImpulseVehicle.Player.PlayerTeam == 1)
                        {
                            ballSpawner.Ball.LastImpulseVehicle.Player.DisplayInfo(Strings.PlayerMessageScored);

                            // The player's streak grows only if this team also scored the previous
                            // goal, and the match stat keeps the highest streak seen. If the other
                            // team scored last, that team's players lose their current streaks
                            // instead, and the scorer's streak is not raised here.
                            if (miLastTeamToScore == 1)
                            {
                                ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak++;

                                if (mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].GoalStreak < ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak)
                                {
                                    mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].GoalStreak = ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak;
                                }
                            }
                            else
                            {
                                foreach (Player player in mGameInstance.Players.Values)
                                {
                                    if (player.PlayerTeam == 0)
                                    {
                                        player.CurrentGoalStreak = 0;
                                    }
                                }
                            }
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].Goals++;

                            // An assist goes to the vehicle that touched the ball before the
                            // scorer, if it is a different vehicle on the same team.
                            if (ballSpawner.Ball.LastButOneImpulseVehicle != null && ballSpawner.Ball.LastButOneImpulseVehicle != ballSpawner.Ball.LastImpulseVehicle && ballSpawner.Ball.LastButOneImpulseVehicle.Player.PlayerTeam == 1)
                            {
                                mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastButOneImpulseVehicle.Player.PlayerIndex].GoalAssists++;
                            }
                        }
                        else if (ballSpawner.Ball.LastImpulseVehicle != null)
                        {
                            // A ball last pushed by the defending team counts as an own goal for
                            // that player; a ball nobody touched credits no one.
                            ballSpawner.Ball.LastImpulseVehicle.Player.DisplayInfo(Strings.PlayerMessageAutoGoal);
                            
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].AutoGoals++;
                        }

                        ballSpawner.Ball.Unspawn();

                        // A change of scoring side restarts the team streak at 1; for example,
                        // goals by team 1, 1, then 0 leave miTeamStreak at 1 for team 0.
                        if (miLastTeamToScore != 1)
                        {
                            miLastTeamToScore = 1;
                            miTeamStreak = 1;
                        }
                        else
                        {
                            miTeamStreak++;
                        }
                        // Recorded for the five-second Retribution window on the next goal.
                        mfLastScoreTime = mGameInstance.TotalElapsedTime;
                    }
                    // team 0 scores
                    else if (ballSpawner.Ball.Position.X > mGameInstance.LevelRenderer.MapWidth + 100 || (ballSpawner.Ball.Position.Y > mGameInstance.LevelRenderer.MapHeight && ballSpawner.Ball.Position.X > mGameInstance.LevelRenderer.MapWidth))
                    {
                        // Right-side goal, the mirror of the left one: more than 100 units past
                        // MapWidth, or below the map while right of MapWidth. Team 0 is credited,
                        // and the same bookkeeping follows with the team numbers swapped.
                        Teams[0].Score++;

                        UnlockSmashballGoalAchievement(0);

                        mGameInstance.TeamScoreSFX.Play();

                        if (ballSpawner.Ball.LastImpulseVehicle != null && ballSpawner.Ball.LastImpulseVehicle.Player.PlayerTeam == 0)
                        {
                            ballSpawner.Ball.LastImpulseVehicle.Player.DisplayInfo(Strings.PlayerMessageScored);

                            if (miLastTeamToScore == 0)
                            {
                                ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak++;

                                if (mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].GoalStreak < ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak)
                                {
                                    mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].GoalStreak = ballSpawner.Ball.LastImpulseVehicle.Player.CurrentGoalStreak;
                                }
                            }
                            else
                            {
                                foreach (Player player in mGameInstance.Players.Values)
                                {
                                    if (player.PlayerTeam == 1)
                                    {
                                        player.CurrentGoalStreak = 0;
                                    }
                                }
                            }
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].Goals++;

                            if (ballSpawner.Ball.LastButOneImpulseVehicle != null && ballSpawner.Ball.LastButOneImpulseVehicle != ballSpawner.Ball.LastImpulseVehicle && ballSpawner.Ball.LastButOneImpulseVehicle.Player.PlayerTeam == 0)
                            {
                                mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastButOneImpulseVehicle.Player.PlayerIndex].GoalAssists++;
                            }
                        }
                        else if (ballSpawner.Ball.LastImpulseVehicle != null)
                        {
                            ballSpawner.Ball.LastImpulseVehicle.Player.DisplayInfo(Strings.PlayerMessageAutoGoal);

                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)ballSpawner.Ball.LastImpulseVehicle.Player.PlayerIndex].AutoGoals++;
                        }

                        ballSpawner.Ball.Unspawn();

                        if (miLastTeamToScore != 0)
                        {
                            miLastTeamToScore = 0;
                            miTeamStreak = 1;
                        }
                        else
                        {
                            miTeamStreak++;
                        }
                        mfLastScoreTime = mGameInstance.TotalElapsedTime;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the scoring banner and unlocks goal achievements from the state left by the
        /// previous goal. The end-of-match checks use the new score, because Score has already been
        /// raised.
        /// </summary>
        public void UnlockSmashballGoalAchievement(int _iTeam)
        {
            String scoredMessage = String.Format(Strings.TeamScores, _iTeam +1);
            Color teamColor = _iTeam == 0 ? sLeftTeamColor : sRightTeamColor;

            int iOtherTeam = _iTeam == 1 ? 0 : 1;

            // These achievements are checked only on a goal after which the match counts as
            // completed, whether the limit was reached or the time limit has passed.
            if (IsCompleted())
            {
                // Negative once the elapsed time exceeds the limit: with TimeLimit 300, 295 s
                // leaves 5 and unlocks MakeItLast, while 335 s leaves -35 and unlocks
                // WeHadItAllAlong.
                float fTimeLeft = TimeLimit - mGameInstance.TotalElapsedTime;
                // Humiliation needs a shutout at the limit; NoIWin needs a one-goal margin, such
                // as 5 to 4 with a limit of 5.
                if (Teams[_iTeam].Score == miScoreLimit && Teams[iOtherTeam].Score == 0)
                {
                    mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Humiliation);
                }

                if (Teams[_iTeam].Score == miScoreLimit && Teams[iOtherTeam].Score == miScoreLimit - 1)
                {
                    mGameInstance.Game.UnlockAchievement(Achievements.Achievement.NoIWin);
                }

                if (TimeLimit > 0 && fTimeLeft > 0 && fTimeLeft < 10)
                {
                    mGameInstance.Game.UnlockAchievement(Achievements.Achievement.MakeItLast);
                }

                if (TimeLimit > 0 && fTimeLeft < -30)
                {
                    mGameInstance.Game.UnlockAchievement(Achievements.Achievement.WeHadItAllAlong);
                }
            }

            // miTeamStreak still counts the goals before this one, so 1 means this goal is the
            // second in a row and 2 means the third, which unlocks ThreeGoalsInARow.
            if (miLastTeamToScore == _iTeam)
            {
                if (miTeamStreak == 1)
                {
                    scoredMessage = Strings.TeamScoresTwoInARow;
                }
                else if (miTeamStreak == 2)
                {
                    mGameInstance.Game.UnlockAchievement(Achievements.Achievement.ThreeGoalsInARow);

                    scoredMessage = Strings.TeamScoresThreeInARow;
                }
                else if (miTeamStreak == 3)
                {
                    scoredMessage = Strings.TeamScoresFourInARow;
                }
                else if (miTeamStreak >= 4)
                {
                    scoredMessage = Strings.TeamScoresFiveOrMoreInARow;
                }
            }

            // Scoring back within 5 s of the other team's goal unlocks Retribution. Its message
            // replaces any streak message because it is set last, and the two cannot both apply,
            // since the last scorer is one team or the other.
            if (miLastTeamToScore == iOtherTeam && mGameInstance.TotalElapsedTime - mfLastScoreTime < 5)
            {
                // Retribution achievement
                mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Retribution);

                scoredMessage = Strings.TeamScoresRetribution;
            }

            mGameInstance.DisplayAnimatedText(scoredMessage, teamColor);
        }

        public override void NotifySmashDamagePickedUp(Player _player)
        {
            // Shown in the smash-damage skin colour when a player picks it up.
            mGameInstance.DisplayAnimatedText(Strings.WaitWhat, Player.SmashDamageSkinColor);
        }

        public override void DrawHUD()
        {
            // Setting Length to 0 empties the reused builder; this first text is only measured, to
            // centre the layout.
            mstrbScoreInfo.Length = 0;
            mstrbScoreInfo.Concat(Teams[0].Score);
            mstrbScoreInfo.Append(" | ");
            mstrbScoreInfo.Concat(Teams[1].Score);

            Vector2 vTotalSize = mGameInstance.Game.MenuFont.MeasureString(mstrbScoreInfo);

            // The total width is the text plus both team symbols, with a 20-unit gap after each.
            vTotalSize.X += mGameInstance.TeamSymbolTexs[0].Width + 20f + mGameInstance.TeamSymbolTexs[1].Width + 20f;

            // Centred horizontally and placed 100 units above the bottom of the internal
            // resolution.
            Vector2 vPos = new Vector2(InternalMode.Width / 2f - vTotalSize.X / 2, InternalMode.Height - 100);

            mGameInstance.Game.SpriteBatch.Draw(mGameInstance.TeamSymbolTexs[0], vPos, Color.White);
            List<Player> players0 = mGameInstance.Players.Values.Where((_player) => _player.PlayerTeam == 0).ToList();
            int iPlayerIndex = 0;
            foreach (Player player in players0)
            {
                // Dots are spread evenly under the symbol: dot i sits at (i + 1)/(n + 1) of its
                // width and is centred by half a dot width, so 2 players under a 60-wide symbol
                // land at 20 and 40.
                mGameInstance.Game.SpriteBatch.Draw(mGameInstance.PlayerDotTex, vPos + new Vector2((1 + iPlayerIndex) / (1f + players0.Count) * mGameInstance.TeamSymbolTexs[0].Width - mGameInstance.PlayerDotTex.Width / 2f, mGameInstance.TeamSymbolTexs[0].Height), player.SkinColor);
                iPlayerIndex++;
            }
            vPos.X += mGameInstance.TeamSymbolTexs[0].Width + 20f;

            mstrbScoreInfo.Length = 0;
            mstrbScoreInfo.Concat(Teams[0].Score);
            // Each score is drawn in its team colour, and the pen then advances by the measured
            // width, so the separator and the right score follow without overlap.
            mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, mstrbScoreInfo, vPos, sLeftTeamColor, sLeftTeamColor);
            vPos.X += mGameInstance.Game.MenuFont.MeasureString(mstrbScoreInfo).X;
            mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, "  |  ", vPos, Color.White);
            vPos.X += mGameInstance.Game.MenuFont.MeasureString("  |  ").X;
            mstrbScoreInfo.Length = 0;
            mstrbScoreInfo.Concat(Teams[1].Score);
            mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, mstrbScoreInfo, vPos, sRightTeamColor, sRightTeamColor);
            vPos.X += mGameInstance.Game.MenuFont.MeasureString(mstrbScoreInfo).X + 20f;
            mGameInstance.Game.SpriteBatch.Draw(mGameInstance.TeamSymbolTexs[1], vPos, Color.White);


            List<Player> players1 = mGameInstance.Players.Values.Where((_player) => _player.PlayerTeam == 1).ToList();
            iPlayerIndex = 0;
            foreach (Player player in players1)
            {
                // Right-team dots use the same spacing, measured from the right symbol's position.
                mGameInstance.Game.SpriteBatch.Draw(mGameInstance.PlayerDotTex, vPos + new Vector2((1 + iPlayerIndex) / (1f + players1.Count) * mGameInstance.TeamSymbolTexs[0].Width - mGameInstance.PlayerDotTex.Width / 2f, mGameInstance.TeamSymbolTexs[0].Height), player.SkinColor);
                iPlayerIndex++;
            }
            DrawTimeLimit();
        }

        public override Boolean IsCompleted()
        {
            // The match ends when time runs out or when any team is at or above the limit.
            return IsTimeOver() || Teams.Any((team) => team.Score >= miScoreLimit);
        }

    }
}
