/*
 * Team game mode in which one spot at a time is active, and each pickup of it scores 100 for the
 * picker's team. The ScoreLimit rule sets the winning score, and the match ends at the time limit
 * or when any team reaches that score; with a single player only the time limit ends it. Update
 * keeps a random spot active, and DrawHUD centers the team scores along the bottom of the screen.
 * NotifySpotPickedUp tracks player streaks against the last scoring team and unlocks achievements
 * when a pickup ends the match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using stenciL.InGame.GameObjects;
using static NuclearWinter.Resolution;
using XnaColor = Microsoft.Xna.Framework.Color;
using StringLeakTest;
using System.Linq;

namespace stenciL.InGame.GameModes
{
  public class SpotArenaMode : GameMode
  {
    public const int MinTeam = 2;
    public const int MaxTeam = 4;

    public int ScoreLimit;

    private int miLastTeamSpotPickup;
    private StringBuilder mstrbTeamScore;

    /// <summary>
    /// ScoreLimit offers five values from 500 to 10000, followed by the shared time-limit and
    /// respawn-time rules.
    /// </summary>
    public static RulesDef CreateModeRulesDef()
    {
      RulesDef rulesDef;

      rulesDef = new RulesDef();

      {
        RuleInfo ruleInfo;

        ruleInfo = new RuleInfo("ScoreLimit", 1);
        ruleInfo.AddValue(500, "500");
        ruleInfo.AddValue(1000, "1000");
        ruleInfo.AddValue(2000, "2000");
        ruleInfo.AddValue(5000, "5000");
        ruleInfo.AddValue(10000, "10000");
        rulesDef.Add(ruleInfo);

        rulesDef.Add(TimeLimitRuleInfo);
        rulesDef.Add(RespawnTimeRuleInfo);
      }

      return rulesDef;
    }

    public static List<KeyValuePair<string,string>> CreateStatsList(GamerStatsData _data)
    {
      List<KeyValuePair<string,string>> lData;

      lData = new List<KeyValuePair<string,string>>();
      lData.Add(new KeyValuePair<string, string>(i18n.Strings.StatSpotStreak, _data.SpotStreak.ToString()));
      return lData;
    }

    /// <summary>
    /// Indexed by team number; these colors tint the scoring announcement.
    /// </summary>
    private XnaColor[] saTeamColors =
    {
      new XnaColor(169, 232, 63),
      new XnaColor(232, 186, 63),
      new XnaColor(63, 232, 203),
      new XnaColor(187, 63, 232)
    };

    public SpotArenaMode(GameInstance _gameInstance, Rules _rules, RulesDef _rulesDef)
    : base(_gameInstance, _rules, _rulesDef)
    {
      // Null rules or a null definition fall back to defaults here for reading ScoreLimit.
      if (null == _rulesDef)
      {
        _rulesDef = CreateModeRulesDef();
      }

      if (null == _rules)
      {
        _rules = new Rules(_rulesDef);
      }

      foreach (RuleInfo ruleInfo in _rulesDef)
      {
        int iRuleValueIndex;

        // The rules give the chosen value index per key, e.g. index 2 sets ScoreLimit to 2000.
        iRuleValueIndex = _rules[ruleInfo.Key];
        switch(ruleInfo.Key)
        {
          case "ScoreLimit":
            ScoreLimit = ruleInfo.Values[iRuleValueIndex];
            break;
        }
      }

      // Slots are team numbers 0 to 3. Only teams with at least one player get a Team starting at
      // score 0; the rest stay null, so loops over Teams skip nulls.
      Teams = new Team[MaxTeam];
      foreach (Player player in mGameInstance.Players.Values)
      {
        if (null != player && null == Teams[player.PlayerTeam])
        {
          Teams[player.PlayerTeam] = new Team(player.PlayerTeam, 0);
        }
      }

      // -1 means no spot has been picked up yet. The builder is reused for score text and capped
      // at 10 characters.
      miLastTeamSpotPickup = -1;
      mstrbTeamScore = new StringBuilder(10, 10);
    }

    public override void Update(float _fElapsedTime)
    {
      if (mGameInstance.Spots.Count > 0)
      {
        Spot currentActiveSpot;

        currentActiveSpot = mGameInstance.ActiveSpot;
        // Re-rolls until the pick differs from the current spot, unless there is only one spot.
        // For example, with three spots and spot A spent, only B or C ends the loop; with one
        // spot, that spot is activated again.
        if (currentActiveSpot == null || !currentActiveSpot.IsActive)
        {
          Spot randomSpot;

          randomSpot = currentActiveSpot;
          while (randomSpot == null || (ReferenceEquals(randomSpot, mGameInstance.ActiveSpot) && mGameInstance.Spots.Count > 1))
          {
            randomSpot = mGameInstance.Spots[mRandom.Next(mGameInstance.Spots.Count)];
          }

          mGameInstance.ActiveSpot = randomSpot;
          mGameInstance.ActiveSpot.IsActive = true;
        }
      }

      HandleSpawnPoints(_fElapsedTime);
    }

    public override void DrawHUD()
    {
      float fTotalTeamScoreXOffset;

      fTotalTeamScoreXOffset = 0;
      // The first pass sums each team's block width (70 for the symbol, the score text width, then
      // a 10 gap), so the second pass can start half that total left of center.
      foreach (var team in Teams)
      {
        if (null != team)
        {
          mstrbTeamScore.Length = 0;
          mstrbTeamScore.Concat(team.Score);
          fTotalTeamScoreXOffset += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
        }
      }

      {
        float fXStart;

        fXStart = InternalMode.Width / 2f - fTotalTeamScoreXOffset / 2f;
        foreach (var team in Teams)
        {
          if (null != team)
          {
            Vector2 vTeamTopLeft;
            List<Player> playersOfTeam;
            int iPlayerCount;

            mstrbTeamScore.Length = 0;
            mstrbTeamScore.Concat(team.Score);

            vTeamTopLeft = new Vector2(fXStart, InternalMode.Height - 100f);

            mGameInstance.Game.SpriteBatch.Draw(mGameInstance.TeamSymbolTexs[team.TeamIndex], vTeamTopLeft, XnaColor.White);

            // Player dots are spaced evenly under the symbol: dot i sits at (i+1)/(n+1) of its
            // width, so two players land at one third and two thirds.
            playersOfTeam = mGameInstance.Players.Values.Where(
              _player => _player.PlayerTeam == team.TeamIndex).ToList();
            iPlayerCount = 0;
            foreach (Player player in playersOfTeam)
            {
              mGameInstance.Game.SpriteBatch.Draw(mGameInstance.PlayerDotTex,
                vTeamTopLeft +
                new Vector2(
                  (1f + iPlayerCount) / (1 + playersOfTeam.Count) * mGameInstance.TeamSymbolTexs[0].Width - mGameInstance.PlayerDotTex.Width / 2f,
                  mGameInstance.TeamSymbolTexs[0].Height),
                player.SkinColor);
              iPlayerCount++;
            }

            mGameInstance.Game.DrawBlurredText(mGameInstance.Game.MenuFont, mstrbTeamScore, vTeamTopLeft + new Vector2(70, 0));
            fXStart += 70 + mGameInstance.Game.MenuFont.MeasureString(mstrbTeamScore).X + 10;
          }
        }



        DrawTimeLimit();
      }
    }

    public override void NotifySpotPickedUp(Player _player)
    {
      //compensate inaccurate updates
      if (IsCompleted())
      {
        return;
      }


      Teams[_player.PlayerTeam].Score += 100;
      mGameInstance.TeamScoreSFX.Play();
      {
        string text;
        XnaColor teamColor;

        // Teams are announced with one-based numbers.
        text = string.Format(i18n.Strings.TeamScores, _player.PlayerTeam + 1);
        teamColor = saTeamColors[_player.PlayerTeam];

        mGameInstance.DisplayAnimatedText(text, teamColor);
      }
      // A pickup by the same team as the last one extends the picker's streak; reaching three
      // unlocks an achievement, and the best streak is kept in the match stats. A pickup by
      // another team resets the previous team's players' streaks without extending the picker's.
      // The first pickup of the match starts the picker's streak at one.
      if (miLastTeamSpotPickup != -1)
      {
        if (miLastTeamSpotPickup == _player.PlayerTeam)
        {
          _player.CurrentSpotStreak++;
          if (_player.CurrentSpotStreak == 3)
          {
            mGameInstance.Game.UnlockAchievement(Achievements.Achievement.Ravenous);
          }
          if (_player.CurrentSpotStreak > mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)_player.PlayerIndex].SpotStreak)
          {
            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)_player.PlayerIndex].SpotStreak = _player.CurrentSpotStreak;
          }
        }
        else
        {
          foreach (Player player in mGameInstance.Players.Values)
          {
            if (player.PlayerTeam == miLastTeamSpotPickup)
            {
              player.CurrentSpotStreak = 0;
            }
          }
        }
      }
      else
      {
        _player.CurrentSpotStreak++;
      }
      _player.PickedUpSpots++;

      {
        List<Team> teams;

        // If this pickup ended the match, a lead of more than 300 over the runner-up unlocks one
        // achievement; null teams sort last at -1. Another achievement unlocks if any player has
        // no pickups.
        if (IsCompleted())
        {
          teams = Teams.OrderByDescending(team => null == team ? -1 : team.Score).ToList();
          if (teams.Count > 1 && teams[0].Score > teams[1].Score + 300)
          {
            mGameInstance.Game.UnlockAchievement(Achievements.Achievement.SelfishEater);
          }

          foreach (Player player in mGameInstance.Players.Values)
          {
            if (player.PickedUpSpots == 0)
            {
              mGameInstance.Game.UnlockAchievement(Achievements.Achievement.NoPacman);
            }
          }
        }

        miLastTeamSpotPickup = _player.PlayerTeam;
      }
    }

    public override bool IsCompleted()
    {
      int iTeamWithScoreLimitCount;

      if (IsTimeOver())
      {
        return true;
      }

      // With one player the score never ends the match; only time does. Otherwise, for example, a
      // ScoreLimit of 500 ends it at a team's fifth pickup.
      if (mGameInstance.Players.Count == 1)
      {
        return false;
      }

      iTeamWithScoreLimitCount = Teams.Count(team => null != team && team.Score >= ScoreLimit);
      return iTeamWithScoreLimitCount > 0;
    }
  }
}
