/*
 * Team deathmatch rules. The mode builds its rule definition, reads the chosen score limit and
 * objective, creates one Team per team index in use, and scores teams from vehicle explosions.
 * Under LastManStanding each team starts with ScoreLimit lives and loses one per explosion, and
 * the match ends when at most one team has lives left. Under FragLimit teams start at zero and
 * gain a point when an enemy last pushed the exploded vehicle, and the match ends when a team
 * reaches ScoreLimit. Kill notifications feed per-player sliding windows of timestamps that unlock
 * multi-kill achievements. DrawHUD centres a row of team symbols, player dots and scores along the
 * bottom.
 */
namespace stenciL.InGame.GameModes
{
	#region Using Statements

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Microsoft.Xna.Framework;
	using static Achievements;
	using InGame.GameObjects;
	using i18n;

	using NuclearWinter;
	using StringLeakTest;
	using VectorUI;
	#endregion

	public class DeathmatchMode : GameMode
	{
		#region Constants
		public const int MinTeam = 2;
		/// <summary>
		/// Teams and the three kill-time queue arrays all have this many slots, so team indices and
		/// player indices must stay below it.
		/// </summary>
		public const int MaxTeam = 4;
		#endregion

		#region Properties
		public enum DeathmatchObjective
		{
			LastManStanding,
			FragLimit,
			KingOfTheHill
		}

		public DeathmatchObjective Objective;
		public int ScoreLimit;
		#endregion

		/// <summary>
		/// This buffer is reused every frame for score text instead of allocating strings; its
		/// maximum capacity is fixed at 10 characters.
		/// </summary>
		private StringBuilder mstrbTeamScore;

		/// <summary>
		/// There is one queue per player index, each holding TotalElapsedTime values of that
		/// player's kills, pruned to 3, 5 and 10 second windows.
		/// </summary>
		public Queue<float>[] maqfDoubleKills, maqfTripleKills, maqfBloodBathKills;

		#region Methods
		#region Rules management
		public static RulesDef CreateModeRulesDef()
		{
			RulesDef rulesDef = new RulesDef();

			RuleInfo scoreInfo = new RuleInfo("ScoreLimit", 3);

			scoreInfo.AddValue(1, "1");
			scoreInfo.AddValue(3, "3");
			scoreInfo.AddValue(5, "5");
			scoreInfo.AddValue(10, "10");
			scoreInfo.AddValue(15, "15");
			scoreInfo.AddValue(20, "20");
			scoreInfo.AddValue(50, "50");

			rulesDef.Add(scoreInfo);			
			// The shared time-limit and respawn rules are added after the score rule.
			rulesDef.Add(TimeLimitRuleInfo);
			rulesDef.Add(RespawnTimeRuleInfo);

			return rulesDef;
		}
		#endregion

		#region Stats
		public static List<KeyValuePair<string, string>> CreateStatsList(GamerStatsData _data)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			list.Add(new KeyValuePair<string, string>(Strings.StatKills, _data.Kills.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatDoubleKills, _data.DoubleKills.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatGenocides, _data.Genocides.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatLongestKillStreak, _data.LongestKillStreak.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatKillAssists, _data.KillAssists.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatKillsDenied, _data.KillsDenied.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatSurvivalInstincts, _data.SurvivalInstincts.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatExecutions, _data.Executions.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatFriendlyFires, _data.FriendlyFires.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatSuicideAttacks, _data.SuicideAttacks.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatUselessDeaths, _data.UselessDeaths.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatNemesis, _data.Nemesis.ToString()));
			list.Add(new KeyValuePair<string, string>(Strings.StatVictim, _data.Victim.ToString()));

			return list;


		}
		#endregion

		#region Constructor
public DeathmatchMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
			: base(_gameInstance, _rules, _rulesDef)
		{
			// These defaults only affect the reading below; the base constructor has already
			// received the original arguments.
			if (null == _rulesDef)
				_rulesDef = CreateModeRulesDef();

			if (null == _rules)
				_rules = new Rules(_rulesDef);

			// This default stays unless the definition holds an "Objective" key, which
			// CreateModeRulesDef does not add.
			Objective = DeathmatchObjective.LastManStanding;

			int iRuleValue;
			foreach (RuleInfo ruleInfo in _rulesDef)
			{
				// The rules entry for a key selects which of that RuleInfo's Values applies, and
				// the selected value becomes the setting.
				iRuleValue = ruleInfo.Values[_rules[ruleInfo.Key]];
				switch (ruleInfo.Key)
				{
					case "ScoreLimit":
						this.ScoreLimit = iRuleValue;
						break;

					case "Objective":
						this.Objective = (DeathmatchObjective)iRuleValue;
						break;

				}
			}

			// Only slots for team indices that some player uses get filled; the rest stay null, so
			// every loop over Teams skips nulls.
			Teams = new Team[MaxTeam];

			int iInitialScore = 0;
			// Any objective without a case here starts teams at 0.
			switch (Objective)
			{
				case DeathmatchObjective.LastManStanding:
					iInitialScore = ScoreLimit;
					break;
				case DeathmatchObjective.FragLimit:
					{
						iInitialScore = 0;
					}
					break;
			}
			

			// The first player seen on a team creates it and later teammates share it, so a team
			// score is shared. PlayerTeam must be below MaxTeam.
			foreach (Player player in mGameInstance.Players.Values)
			{
				if (null != player && null == Teams[player.PlayerTeam])
					Teams[player.PlayerTeam] = new Team(player.PlayerTeam, iInitialScore);
			}

			mstrbTeamScore = new StringBuilder(10, 10);


			maqfDoubleKills = new Queue<float>[MaxTeam];
			maqfTripleKills = new Queue<float>[MaxTeam];
			maqfBloodBathKills = new Queue<float>[MaxTeam];
			// These arrays are indexed by player index, not team index.
			for (int i = 0; i < MaxTeam; i++)
			{
				maqfDoubleKills[i] = new Queue<float>();
				maqfTripleKills[i] = new Queue<float>();
				maqfBloodBathKills[i] = new Queue<float>();
			}
		}
		#endregion

		#region State management
		public override void Update(float _fElapsedTime)
		{
			// Scoring is event-driven through the Notify methods; per-frame work is only spawn
			// point handling.
			HandleSpawnPoints(_fElapsedTime);
		}
		#endregion

		#region Events
		public override void NotifyKilledVehicle(Player _killer, Player _killed)
		{
			// Kills within the same team are ignored completely: they unlock no achievements and
			// add no queue entries.
			if (_killer.PlayerTeam != _killed.PlayerTeam)
			{

				// Revenge unlocks when the victim was the last to kill the killer and the killer
				// respawned within the last 3 seconds.
				if (_killed == _killer.Vehicle.LastKillerPlayer
					&& _killer.Vehicle.SpawnTime >= mGameInstance.TotalElapsedTime - 3)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Revenge);
				}

				if (_killer.CurrentKillStreak >= 9)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.CantStop);
				}

				if (true == _killed.Vehicle.SmashDamagePickedUp)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.BossKiller);
				}

				int index = (int)_killer.PlayerIndex;

				maqfDoubleKills[index].Enqueue(mGameInstance.TotalElapsedTime);

				// The queue cannot be empty here because a time was just added, so Peek is safe.
				// Example: kills at 10.0 and 12.5 with now at 12.5 keep 10.0 (not below 9.5),
				// giving a count of 2 and DoubleKill.
				while (maqfDoubleKills[index].Peek() < mGameInstance.TotalElapsedTime - 3)
				{
					maqfDoubleKills[index].Dequeue();
				}

				if (maqfDoubleKills[index].Count >= 2)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.DoubleKill);

					// After pruning, Peek is the oldest kill in the window; SuicideBomb also
					// unlocks if the killer's vehicle unspawned at or before it.
					if (_killer.Vehicle.UnspawnTime <= maqfDoubleKills[index].Peek())
					{
						mGameInstance.Game.UnlockAchievement(Achievements.Achievement.SuicideBomb);
					}
				}

				maqfTripleKills[index].Enqueue(mGameInstance.TotalElapsedTime);

				// This uses the same pattern with a 5 second window and 3 kills.
				while (maqfTripleKills[index].Peek() < mGameInstance.TotalElapsedTime - 5)
				{
					maqfTripleKills[index].Dequeue();
				}

				if (maqfTripleKills[index].Count >= 3)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.TripleKill);
				}

				maqfBloodBathKills[index].Enqueue(mGameInstance.TotalElapsedTime);

				// This uses a 10 second window and needs 5 kills.
				while (maqfBloodBathKills[index].Peek() < mGameInstance.TotalElapsedTime - 10)
				{
					maqfBloodBathKills[index].Dequeue();
				}

				if (maqfBloodBathKills[index].Count >= 5)
				{
					mGameInstance.Game.UnlockAchievement(Achievements.Achievement.BloodBath);
				}
			}
		}

		public override void NotifyVehicleExploded(Player _player, ExplodeReason _reason)
		{
			// Explosions after the match has ended change no score and do not repeat the win
			// message.
			if (this.IsCompleted() || this.IsOver())
				return;

			int index = (int)_player.PlayerIndex;

			// The Count check is needed because the exploding player may have no recorded kills.
			// Two of their kills within 3 seconds before their own explosion give SuicideBomb.
			while (maqfDoubleKills[index].Count > 0 && maqfDoubleKills[index].Peek() < mGameInstance.TotalElapsedTime - 3)
			{
				maqfDoubleKills[index].Dequeue();
			}

			if (maqfDoubleKills[index].Count >= 2)
			{
				mGameInstance.Game.UnlockAchievement(Achievements.Achievement.SuicideBomb);
			}

			switch (Objective)
			{
				case DeathmatchObjective.LastManStanding:
					Teams[_player.PlayerTeam].Score--;
					break;
				case DeathmatchObjective.FragLimit:
					// Only the team of the vehicle that last applied an impulse scores, and only
					// when it is an enemy; self-inflicted or teammate pushes score nothing.
					if (null != _player.Vehicle.LastImpulseVehicle && _player.Vehicle.LastImpulseVehicle.Player.PlayerTeam != _player.PlayerTeam)
						Teams[_player.Vehicle.LastImpulseVehicle.Player.PlayerTeam].Score++;
					break;
			}




			// The end is rechecked after the score change, so the win message appears on the
			// explosion that ends the match.
			if(this.IsCompleted() || this.IsOver())
			{
				// TeamIndex is zero-based, so 1 is added for display.
				mGameInstance.DisplayAnimatedText(string.Format(Strings.TeamWins, GetWinningTeam().TeamIndex + 1), Color.White);


				if(Objective == DeathmatchObjective.LastManStanding)
				{
					foreach (Team team in Teams)
					{
						// Each team that ends with at least 3 lives triggers an unlock call.
						if (null != team && team.Score >= 3)
						{
							mGameInstance.Game.UnlockAchievement(Achievement.Immortal);
						}
					}

				}
			}
		}
		#endregion

		#region Scoreboard
		public override void DrawHUD()
		{
			int iNbTeams = Teams.Count(team => null != team);

			// The first pass measures the row: each team takes 70 + score width + 10. Example:
			// score widths 20 and 30 give 100 + 110 = 210, so the row starts 105 left of centre.
			float fTotalTeamScoreXOffset = 0f;
			foreach (Team team in Teams)
			{
				if (null != team)
				{
					mstrbTeamScore.Length = 0;
					mstrbTeamScore.Concat(team.Score);

					fTotalTeamScoreXOffset += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
				}
			}

			float fTeamScoreX = Resolution.InternalMode.Width / 2f - fTotalTeamScoreXOffset / 2;

			Vector2 vecTeamScorePos;
			List<Player> playersOnSameTeam;

			foreach (Team team in Teams)
			{
				if (null != team)
				{
					mstrbTeamScore.Length = 0;
					mstrbTeamScore.Concat(team.Score);

					// The row sits 100 pixels above the bottom of the internal resolution.
					vecTeamScorePos = new Vector2(fTeamScoreX, Resolution.InternalMode.Height - 100);

					mGameInstance.Game.SpriteBatch.Draw(mGameInstance.TeamSymbolTexs[team.TeamIndex], vecTeamScorePos, Color.White);


					playersOnSameTeam = mGameInstance.Players.Values.Where(_player => _player.PlayerTeam == team.TeamIndex).ToList();
					int playerOnTeamIndex = 0;
					foreach (Player player in playersOnSameTeam)
					{
						// Dot k of n sits at (k+1)/(n+1) of the symbol width, centred below the
						// symbol; two dots on a 90-wide symbol are centred at 30 and 60. Sizes
						// come from the first team symbol.
						mGameInstance.Game.SpriteBatch.Draw(mGameInstance.PlayerDotTex,
							vecTeamScorePos + new Vector2(((1 + playerOnTeamIndex) / ((float)1 + playersOnSameTeam.Count)) * mGameInstance.TeamSymbolTexs[0].Width - mGameInstance.PlayerDotTex.Width / 2f, mGameInstance.TeamSymbolTexs[0].Height),
							player.SkinColor);

						playerOnTeamIndex++;
					}

					mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, mstrbTeamScore, vecTeamScorePos + new Vector2(70, 0));

					// The position advances by the same amount as the first pass, so the row stays
					// centred.
					fTeamScoreX += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
				}
			}

			DrawTimeLimit();
		}
		#endregion


		public override bool IsCompleted()
		{
			// Time running out ends the match whatever the objective.
			if (IsTimeOver())
			{
				return true;
			}

			// With a single player, only the time limit can end the match.
			if(mGameInstance.Players.Count == 1)
				return false;

			switch(Objective)
			{
				case DeathmatchObjective.LastManStanding:
					// Example: team scores 2, 0 and 0 leave one team alive, so the match is
					// complete.
					int iNbAlive = Teams.Count(team => null != team && team.Score > 0);

					return (iNbAlive <= 1);
				case DeathmatchObjective.FragLimit:
					// The match ends as soon as any team is at or above the limit.
					int iNbMaxed = Teams.Count(team => null != team && team.Score >= ScoreLimit);
					return (iNbMaxed > 0);

				default:
					return false;
			}
		}
		#endregion
	}
}
