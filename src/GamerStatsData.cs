using System;
using System.Collections.Generic;
using stenciL.i18n;
using stenciL.InGame;

namespace stenciL
{
    /// <summary>
    /// Stats of one gamer: for one match (MatchGamerStats), for one campaign level (save data LevelStats)
    /// or for the whole career (GamerStats, filled by AddStats).
    /// </summary>
    public class GamerStatsData
    {
        public string Gamertag;

        // General
        public int Victories;
        public int Deaths;
        public int[] PlayedColors;          // indexed like Player.PlayerSkinNames
        public int[] PlayedTeams;           // indexed by team
        public Dictionary<string, int> BestFriend;  // team mate name -> matches played together
        public Dictionary<string, int> BestEnemy;   // opponent name -> matches played against
        /// <summary>
        /// These are not counted. AddStats replaces them with the latest match that has one.
        /// </summary>
        public string Nemesis;
        public string Victim;

        // Deathmatch
        public int Kills;
        public int DoubleKills;
        public int Genocides;
        public int LongestKillStreak;
        public int KillAssists;
        public int KillsDenied;
        public int SurvivalInstincts;
        public int Executions;
        public int FriendlyFires;
        public int SuicideAttacks;
        public int UselessDeaths;

        // Smashball
        public int Goals;
        public int GoalAssists;
        public int AutoGoals;
        public int GoalStreak;

        // Domination
        public int LongestDomination;

        // Spot
        public int SpotStreak;

        // Campaign
        public int Attempts;
        public int DestroyedEnemiesCount;
        public int TotalEnemies;
        public int StarsPickedUpCount;
        public int TotalStarPickUps;
        public bool HasCheated;
        public float Time;
        public int SavedPointsPickedUpCount;
        public int SavedDestroyedEnemiesCount;

        public GamerStatsData(string _strGamertag)
        {
            Gamertag = _strGamertag;

            PlayedColors = new int[Player.PlayerSkinNames.Length];
            PlayedTeams = new int[stenciL.MaxTeams];
            BestFriend = new Dictionary<string, int>();
            BestEnemy = new Dictionary<string, int>();

            Nemesis = Strings.StatNone;
            Victim = Strings.StatNone;

            // A level not played yet: the campaign keeps the best run with Math.Min
            Attempts = Int32.MaxValue;
            Time = Single.PositiveInfinity;
        }

        /// <summary>
        /// Merges the stats of one match into these (career) stats.
        /// </summary>
        public void AddStats(GamerStatsData _data)
        {
            Victories += _data.Victories;
            Deaths += _data.Deaths;

            // The loops stop at the shorter array, so stats built with different lengths do not
            // throw.
            for (int i = 0; i < PlayedColors.Length && i < _data.PlayedColors.Length; i++)
                PlayedColors[i] += _data.PlayedColors[i];
            for (int i = 0; i < PlayedTeams.Length && i < _data.PlayedTeams.Length; i++)
                PlayedTeams[i] += _data.PlayedTeams[i];

            AddCounts(BestFriend, _data.BestFriend);
            AddCounts(BestEnemy, _data.BestEnemy);

            // a match with no nemesis or victim keeps the career's
            if (_data.Nemesis != Strings.StatNone)
                Nemesis = _data.Nemesis;
            if (_data.Victim != Strings.StatNone)
                Victim = _data.Victim;

            Kills += _data.Kills;
            DoubleKills += _data.DoubleKills;
            Genocides += _data.Genocides;
            LongestKillStreak = Math.Max(LongestKillStreak, _data.LongestKillStreak);
            KillAssists += _data.KillAssists;
            KillsDenied += _data.KillsDenied;
            SurvivalInstincts += _data.SurvivalInstincts;
            Executions += _data.Executions;
            FriendlyFires += _data.FriendlyFires;
            SuicideAttacks += _data.SuicideAttacks;
            UselessDeaths += _data.UselessDeaths;

            Goals += _data.Goals;
            GoalAssists += _data.GoalAssists;
            AutoGoals += _data.AutoGoals;
            GoalStreak = Math.Max(GoalStreak, _data.GoalStreak);

            LongestDomination = Math.Max(LongestDomination, _data.LongestDomination);

            SpotStreak = Math.Max(SpotStreak, _data.SpotStreak);
        }

        private static void AddCounts(Dictionary<string, int> _total, Dictionary<string, int> _match)
        {
            foreach (KeyValuePair<string, int> pair in _match)
            {
                int iValue;
                // A missing name leaves iValue at 0, so a new name starts at the match count.
                _total.TryGetValue(pair.Key, out iValue);
                _total[pair.Key] = iValue + pair.Value;
            }
        }

        /// <summary>
        /// General rows of the stats panel shown after a match.
        /// </summary>
        public List<KeyValuePair<string, string>> CreateMatchGeneralStatsList()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // Any victory in this match data counts as a win.
            list.Add(new KeyValuePair<string, string>(Strings.StatMatchResult, Victories > 0 ? Strings.StatMatchWinner : Strings.StatMatchLoser));
            list.Add(new KeyValuePair<string, string>(Strings.StatDeaths, Deaths.ToString()));

            return list;
        }

        /// <summary>
        /// General rows of the Hall of Fame panel (career stats).
        /// </summary>
        public List<KeyValuePair<string, string>> CreateHallOfFameStatsList()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>(Strings.StatVictories, Victories.ToString()));
            list.Add(new KeyValuePair<string, string>(Strings.StatDeaths, Deaths.ToString()));

            int iColor = IndexOfMax(PlayedColors);
            // No color with a count above zero shows the "none" string.
            list.Add(new KeyValuePair<string, string>(Strings.StatPlayedColor, iColor < 0 ? Strings.StatNoneFeminine : ColorName(iColor)));

            int iTeam = IndexOfMax(PlayedTeams);
            // Teams are shown 1-based, so index 0 is formatted as team 1.
            list.Add(new KeyValuePair<string, string>(Strings.StatPlayedTeam, iTeam < 0 ? Strings.StatNoneFeminine : string.Format(Strings.TeamName, iTeam + 1)));

            list.Add(new KeyValuePair<string, string>(Strings.StatBestFriend, KeyOfMax(BestFriend) ?? Strings.StatNone));
            list.Add(new KeyValuePair<string, string>(Strings.StatBestEnemy, KeyOfMax(BestEnemy) ?? Strings.StatNone));

            return list;
        }

        // Index of the biggest count, -1 when all are zero
        private static int IndexOfMax(int[] _aiCounts)
        {
            int iBest = -1;
            for (int i = 0; i < _aiCounts.Length; i++)
            {
                // Zero counts are skipped. On a tie the lowest index wins, because the comparison
                // is strict.
                if (_aiCounts[i] > 0 && (iBest < 0 || _aiCounts[i] > _aiCounts[iBest]))
                    iBest = i;
            }
            return iBest;
        }

        // Name with the biggest count, null when there is none
        private static string KeyOfMax(Dictionary<string, int> _counts)
        {
            string strBest = null;
            int iBest = 0;
            foreach (KeyValuePair<string, int> pair in _counts)
            {
                // Counts of zero or less are never chosen. On a tie the first pair in enumeration
                // order wins.
                if (pair.Value > iBest)
                {
                    strBest = pair.Key;
                    iBest = pair.Value;
                }
            }
            return strBest;
        }

        // Skin colour name; the Strings resources translate the ones they have (Blue, Green, Red, Yellow)
        private static string ColorName(int _iSkinIndex)
        {
            string strName = Player.PlayerSkinNames[_iSkinIndex];
            // Falls back to the untranslated skin name.
            return Strings.ResourceManager.GetString(strName, Strings.Culture) ?? strName;
        }
    }
}
