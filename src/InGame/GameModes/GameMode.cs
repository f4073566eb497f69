/*
 * Base class for game modes: it holds the shared respawn-time and time-limit rule tables, reads a
 * match's chosen rule values into per-mode settings, and handles respawning. HandleSpawnPoints and
 * HandleCheckPoints both blow up vehicles that leave the map bounds and gather connected, enabled,
 * unspawned players sorted by when they unspawned. Once the game has started, the first method
 * places players on random matching spawn points after RespawnTime, and the second places one
 * player at the active checkpoint. Subclasses supply Update, IsCompleted, DrawHUD and any event
 * hooks they need. DrawTimeLimit, IsTimeOver and IsGameDrawn combine the time limit with team
 * scores from GetBestTeam.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using StringLeakTest;
using stenciL.i18n;
using stenciL.InGame.GameObjects;

namespace stenciL.InGame.GameModes
{
	public abstract class GameMode
	{
		/// <summary>
		/// Margin past the left and right map edges and below zero on Y; past MapHeight only 50
		/// units are allowed.
		/// </summary>
		private const float sfMaxMapDistance = 1000f;

		/// <summary>
		/// Static and shared by every mode; CreateSharedRuleInfo replaces both instances each time
		/// it runs.
		/// </summary>
		public static RuleInfo RespawnTimeRuleInfo;
		public static RuleInfo TimeLimitRuleInfo;

		static GameMode()
		{
			CreateSharedRuleInfo(false);
		}

		/// <summary>
		/// Respawn values are in milliseconds and become seconds in the constructor; time-limit
		/// values are in seconds. Only TimeLimit's second constructor argument changes with the
		/// trial flag: 1 in trial mode, otherwise 0.
		/// </summary>
		public static void CreateSharedRuleInfo(bool _bIsTrialMode)
		{
			RespawnTimeRuleInfo = new RuleInfo("RespawnTime", 1);

			RespawnTimeRuleInfo.AddValue(0, "RespawnTimeNone");
			RespawnTimeRuleInfo.AddValue(500, "RespawnTime500ms");
			RespawnTimeRuleInfo.AddValue(1000, "RespawnTimeOneSecond");
			RespawnTimeRuleInfo.AddValue(1500, "RespawnTime1500ms");
			RespawnTimeRuleInfo.AddValue(2000, "RespawnTimeTwoSeconds");
			RespawnTimeRuleInfo.AddValue(3000, "RespawnTimeThreeSeconds");

			TimeLimitRuleInfo = new RuleInfo("TimeLimit", _bIsTrialMode ? 1 : 0);

			TimeLimitRuleInfo.AddValue(0, "TimeLimitInfinite");
			TimeLimitRuleInfo.AddValue(60, "TimeLimit1mn");
			TimeLimitRuleInfo.AddValue(120, "TimeLimit2mn");
			TimeLimitRuleInfo.AddValue(180, "TimeLimit3mn");
			TimeLimitRuleInfo.AddValue(300, "TimeLimit5mn");
			TimeLimitRuleInfo.AddValue(600, "TimeLimit10mn");
		}

		public Team[] Teams;

		public bool CollectibleRespawn = true;
		public bool HasFriendlyShockwave;
		public bool HasSmashDamage;
		public float RespawnTime;
		public float TimeLimit;
		public bool GravitronMode;
		public bool HasCheats;
		public bool FreezeOnComplete = true;

		protected GameInstance mGameInstance;
		protected Texture2D mTimerTex;
		protected SoundEffect mTimerSFX;
		private bool mbHasDisplayedTimeUp;
		private StringBuilder mstrbTimeLimit;
		protected Random mRandom;

		/// <summary>
		/// _rules maps each rule key to an index into that rule's Values. For example, if the
		/// RespawnTime index selects 1500, RespawnTime becomes 1.5 seconds. When _rules is null,
		/// RespawnTime and TimeLimit stay 0 and GravitronMode stays false.
		/// </summary>
		public GameMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
		{
			mGameInstance = _gameInstance;

			HasFriendlyShockwave = true;
			HasSmashDamage = true;
			GravitronMode = false;
			mRandom = new Random();

			mTimerTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/HUD/Timer");
			mTimerSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Timer");

			if (_rules != null)
			{
				foreach (RuleInfo ri in _rulesDef)
				{
					int iValue = ri.Values[_rules[ri.Key]];
					switch (ri.Key)
					{
						case "RespawnTime":
							RespawnTime = ri.Values[_rules["RespawnTime"]] / 1000f;
							break;
						case "TimeLimit":
							TimeLimit = ri.Values[_rules["TimeLimit"]];
							break;
						case "GravitronMode":
							GravitronMode = ri.Values[_rules["GravitronMode"]] == 1;
							break;
					}
				}
			}

			// Gravitron mode gives every vehicle the smash-damage pickup from the start, so
			// Players must already be filled in when the mode is built.
			if (GravitronMode)
			{
				foreach (Player player in mGameInstance.Players.Values)
				{
					player.Vehicle.SmashDamagePickedUp = true;
					player.Vehicle.UpdatePlayerSkinTexs();
				}
			}

			mbHasDisplayedTimeUp = false;
			// Capacity and max capacity are both 10; the "MM:SS" text built in DrawTimeLimit uses
			// 5 characters.
			mstrbTimeLimit = new StringBuilder(10, 10);
		}

		public void HandleSpawnPoints(float _fElapsedTime)
		{
			List<Player> respawnOrder = new List<Player>();

			foreach (Player player in mGameInstance.Players.Values)
			{
				int iControllerIndex = (int)player.PlayerIndex;
				Vehicle vehicle = player.Vehicle;

				// Out-of-bounds vehicles explode here whether or not they are alive;
				// HandleCheckPoints checks IsAlive first.
				if ((vehicle.Position.Y > mGameInstance.LevelRenderer.MapHeight + 50f) ||
					(vehicle.Position.Y < -sfMaxMapDistance) ||
					(vehicle.Position.X > mGameInstance.LevelRenderer.MapWidth + sfMaxMapDistance) ||
					(vehicle.Position.X < -sfMaxMapDistance))
				{
					vehicle.Explode(ExplodeReason.FallOut);
				}

				bool bIsConnected = mGameInstance.Game.GamePadMgr.GamePadStates[iControllerIndex].IsConnected;

				if (
					(!vehicle.IsSpawned) &&
					(!player.IsDisabled) &&
					(bIsConnected))
				{
					respawnOrder.Add(player);
				}
			}

			// Ascending UnspawnTime, so the players who unspawned earliest get first pick of spawn
			// points.
			respawnOrder.Sort(
				delegate(Player p1, Player p2)
				{
					return p1.Vehicle.UnspawnTime.CompareTo(p2.Vehicle.UnspawnTime);
				}
			);

			// The bounds check and candidate list run even before the game starts; only the
			// spawning below waits for HasGameStarted.
			if (!mGameInstance.HasGameStarted) return;

			List<SpawnPoint> availableSpawnPoints = new List<SpawnPoint>();
			foreach (SpawnPoint sp in mGameInstance.SpawnPoints)
				if (sp.IsAvailable)
					availableSpawnPoints.Add(sp);

			// When Teams is null, no winning team exists and both index and score stay -1.
			Team winningTeam = GetWinningTeam();
			int iWinningTeamIndex = -1;
			int iWinningTeamScore = -1;
			if (winningTeam != null)
			{
				iWinningTeamIndex = GetWinningTeam().TeamIndex;
				iWinningTeamScore = Teams[iWinningTeamIndex].Score;
			}

			// Each candidate draws a random available point and removes it even when it goes
			// unused, so any point is tried by at most one player per call.
			foreach (Player player in respawnOrder)
			{
				if (availableSpawnPoints.Count == 0)
					break;

				SpawnPoint spawnPoint = availableSpawnPoints[mRandom.Next(availableSpawnPoints.Count)];
				availableSpawnPoints.Remove(spawnPoint);
				// Example: a vehicle unspawned at 10.0 s with RespawnTime 1.5 can spawn only once
				// TotalElapsedTime is above 11.5.
				if (player.Vehicle.UnspawnTime < mGameInstance.TotalElapsedTime - RespawnTime)
				{
					// WinningTeam points accept every team tied at the best score; LosingTeam
					// points accept teams below it.
					if (
						(spawnPoint.SpawnPointType == SpawnPointType.Any) ||
						(spawnPoint.SpawnPointType == SpawnPointType.Team1 && player.PlayerTeam == 0) ||
						(spawnPoint.SpawnPointType == SpawnPointType.Team2 && player.PlayerTeam == 1) ||
						(spawnPoint.SpawnPointType == SpawnPointType.WinningTeam && Teams[player.PlayerTeam].Score == iWinningTeamScore) ||
						(spawnPoint.SpawnPointType == SpawnPointType.LosingTeam && Teams[player.PlayerTeam].Score < iWinningTeamScore)
					)
					{
						player.Vehicle.Spawn(spawnPoint.Position);
						spawnPoint.HasSpawned = true;
					}
				}
			}
		}

		/// <summary>
		/// Everyone respawns at the single active checkpoint, and at most one player is spawned per
		/// call: the one who has waited longest.
		/// </summary>
		public void HandleCheckPoints()
		{
			List<int> respawnOrder = new List<int>();

			foreach (Player player in mGameInstance.Players.Values)
			{
				int iControllerIndex = (int)player.PlayerIndex;

				if (player.Vehicle.IsAlive)
				{
					if ((player.Vehicle.Position.Y > mGameInstance.LevelRenderer.MapHeight + 50f) ||
						(player.Vehicle.Position.Y < -sfMaxMapDistance) ||
						(player.Vehicle.Position.X > mGameInstance.LevelRenderer.MapWidth + sfMaxMapDistance) ||
						(player.Vehicle.Position.X < -sfMaxMapDistance))
					{
						player.Vehicle.Explode(ExplodeReason.FallOut);
					}
				}

				bool bIsConnected = mGameInstance.Game.GamePadMgr.GamePadStates[iControllerIndex].IsConnected;

				if (
					(!player.Vehicle.IsSpawned) &&
					(!player.IsDisabled) &&
					(bIsConnected))
				{
					// The controller index is stored and later used as the key into Players, so
					// this depends on Players being keyed by that same integer.
					respawnOrder.Add(iControllerIndex);
				}
			}

			respawnOrder.Sort(
				delegate(int p1, int p2)
				{
					return mGameInstance.Players[p1].Vehicle.UnspawnTime.CompareTo(mGameInstance.Players[p2].Vehicle.UnspawnTime);
				}
			);

			if (!mGameInstance.HasGameStarted) return;

			int iSpawnedPlayersCount = mGameInstance.Players.Values.Count(player => player.Vehicle.IsSpawned);

			bool bSpawnIsClear = true;
			// An off-screen checkpoint blocks respawn only while someone is spawned; if nobody is
			// spawned, it is used anyway.
			if ((!mGameInstance.IsOnScreen(mGameInstance.ActiveCheckPoint.Position)) && (iSpawnedPlayersCount > 0))
				bSpawnIsClear = false;
			if (!mGameInstance.ActiveCheckPoint.IsAvailable)
				bSpawnIsClear = false;

			if (bSpawnIsClear)
				if (respawnOrder.Count > 0)
					mGameInstance.Players[respawnOrder[0]].Vehicle.Spawn(mGameInstance.ActiveCheckPoint.Position);
		}

		public abstract void Update(float _fElapsedTime);

		public virtual void NotifyGameStarted() { }

		public virtual void NotifyLevelEndReached(Player _player) { }

		public virtual void NotifyStarPickedUp(Player _player, string _strStarName) { }

		public virtual void NotifyEnemyDestroyed(Player _player, string _strEnemyName) { }

		public virtual void NotifyKilledVehicle(Player _killer, Player _killed) { }

		public virtual void NotifyVehicleExploded(Player _player, ExplodeReason _reason) { }

		public virtual void NotifyCheckPointReached(Player _player) { }

		public virtual void NotifyEndPointReached() { }

		public virtual void NotifyPointPickedUp(Player _player) { }

		public virtual void NotifySpotPickedUp(Player _player) { }

		public virtual void NotifySmashDamagePickedUp(Player _player) { }

		/// <summary>
		/// Overrides should call this base version so the per-player cheat flag in match stats is
		/// still set.
		/// </summary>
		public virtual void NotifyUseCheat(Player _player)
		{
			mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)_player.PlayerIndex].HasCheated = true;
		}

		protected void DrawTimeLimit()
		{
			// A TimeLimit of 0 means infinite, so no timer is drawn.
			if (TimeLimit == 0f)
				return;

			// Remaining time is floored to whole seconds. Example: TimeLimit 120 and 65.3 s
			// elapsed give floor(54.7) = 54, shown as "00:54". Negative values clamp to zero.
			TimeSpan actualTimeLimit = TimeSpan.FromSeconds(Math.Floor(TimeLimit - mGameInstance.TotalElapsedTime));
			if (actualTimeLimit.TotalMilliseconds < 0)
				actualTimeLimit = TimeSpan.Zero;

			// The one builder is cleared and refilled each frame rather than creating a new
			// string.
			mstrbTimeLimit.Length = 0;
			if (actualTimeLimit.Minutes < 10)
				mstrbTimeLimit.Append("0");
			mstrbTimeLimit.Concat(actualTimeLimit.Minutes);
			mstrbTimeLimit.Append(":");
			if (actualTimeLimit.Seconds < 10)
				mstrbTimeLimit.Append("0");
			mstrbTimeLimit.Concat(actualTimeLimit.Seconds);

			// In the last ten seconds a red countdown digit is shown whenever no animated text is
			// already playing, and it is 0.5 s long with a tick sound. At zero, "time up" or "next
			// score wins" (on a draw) is shown only once per mode instance.
			if (
				(actualTimeLimit.Minutes == 0) &&
				(actualTimeLimit.Seconds >= 0) &&
				(actualTimeLimit.Seconds < 10) &&
				(!mGameInstance.IsDisplayingAnimatedText) &&
				(!IsCompleted()))
			{
				if (actualTimeLimit.Seconds == 0)
				{
					if (!mbHasDisplayedTimeUp)
					{
						mGameInstance.DisplayAnimatedText(IsGameDrawn() ? Strings.NextScoreWins : Strings.TimeUp, Color.Red, 1.5f);
						mbHasDisplayedTimeUp = true;
					}
				}
				else
				{
					mGameInstance.DisplayAnimatedText(actualTimeLimit.Seconds.ToString(), Color.Red, 0.5f);
					mTimerSFX.Play();
				}
			}

			Vector2 vecSize = mGameInstance.Game.BigFont.MeasureString(mstrbTimeLimit);
			// Text and icon positions are offsets from the bottom-right corner of the internal
			// resolution.
			mGameInstance.Game.DrawBlurredText(
				mGameInstance.Game.BigFont,
				mstrbTimeLimit,
				new Vector2(NuclearWinter.Resolution.InternalMode.Width - 260f, NuclearWinter.Resolution.InternalMode.Height - 100f),
				Color.White);

			mGameInstance.Game.SpriteBatch.Draw(mTimerTex, new Rectangle((int)(NuclearWinter.Resolution.InternalMode.Width - mTimerTex.Width - 95f), (int)(NuclearWinter.Resolution.InternalMode.Height - 110f), mTimerTex.Width, mTimerTex.Height), Color.White);
		}

		/// <summary>
		/// A drawn game is never over by time, so play continues past the limit until one team
		/// leads.
		/// </summary>
		public bool IsTimeOver()
		{
			return
				(TimeLimit > 0f) &&
				(mGameInstance.TotalElapsedTime >= TimeLimit) &&
				(!IsGameDrawn());
		}

		public abstract bool IsCompleted();

		public virtual bool IsOver() { return false; }

		/// <summary>
		/// Ties go to the earliest team in the array because the comparison is strict. Returns null
		/// if every entry is null. Teams must not be null here.
		/// </summary>
		public virtual Team GetBestTeam()
		{
			int iBestScore = int.MinValue;
			Team bestTeam = null;

			for (int i = 0; i < Teams.Length; i++)
				if (Teams[i] != null)
					if (Teams[i].Score > iBestScore)
					{
						iBestScore = Teams[i].Score;
						bestTeam = Teams[i];
					}

			return bestTeam;
		}

		/// <summary>
		/// A draw means more than one non-null team shares the best score; with Teams null it is
		/// never a draw.
		/// </summary>
		public bool IsGameDrawn()
		{
			if (Teams != null)
			{
				int iBestScore = GetBestTeam().Score;
				int iBestTeamCount = 0;

				for (int i = 0; i < Teams.Length; i++)
					if (Teams[i] != null)
						if (Teams[i].Score == iBestScore)
							iBestTeamCount++;

				return iBestTeamCount > 1;
			}

			return false;
		}

		/// <summary>
		/// On a tie this still returns the first best team; callers that care check IsGameDrawn.
		/// </summary>
		public virtual Team GetWinningTeam()
		{
			if (Teams != null)
				return GetBestTeam();

			return null;
		}

		public abstract void DrawHUD();
	}
}
