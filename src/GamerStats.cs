/*
 * Keeps lifetime statistics per player name and moves them between memory and a flat binary
 * format. LegacyLoadFromStore opens the stats file in the application's isolated store and hands a
 * BinaryReader to Read, which rebuilds the dictionary. Write emits the same fields in the same
 * order, so a change to one must be mirrored in the other. CommitMatchStats folds a finished
 * match, held in MatchGamerStats and keyed by integer player id, into this name-keyed table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using stenciL.InGame;

namespace stenciL
{
    public class GamerStats
    {
		// Saving fields
		public static string GamerStatsFileName = "GamerStats.bin";
		/// <summary>
		/// Written first by Write and checked first by Read; a stream that does not start with it
		/// loads nothing.
		/// </summary>
		public static uint MagicNumber = 0xBF4A332E;
		// The data we actually need at runtime
        public Dictionary<string, GamerStatsData> GamerStatsData;

		// Class constructor
        public GamerStats()
        {
            GamerStatsData = new Dictionary<string, GamerStatsData>();
        }
		
		/// <summary>
		/// Loads the gamer stats from isolated storage
		/// </summary>
		public void LegacyLoadFromStore()
		{
			// Reset before loading, so a missing or unopenable file leaves an empty table rather
			// than the previous one.
			GamerStatsData = new Dictionary<string, GamerStatsData>();

			System.IO.IsolatedStorage.IsolatedStorageFile Storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();

            if (Storage.FileExists(GamerStatsFileName))
            {
                IsolatedStorageFileStream stream = null;
                // An IsolatedStorageException while opening is swallowed; stream stays null and
                // the load is skipped.
                try
                {
                    stream = Storage.OpenFile(GamerStatsFileName, FileMode.Open);
                }
                catch (IsolatedStorageException)
                {
                }

                if (stream != null)
                {
                    // Any exception inside Read, such as from a truncated file, is caught and the
                    // stream is closed on both paths; users read before the failure stay in the
                    // dictionary.
                    try
                    {
                        BinaryReader reader = new BinaryReader(stream);
                        Read(reader);
                        stream.Close();
                    }
                    catch
                    {
                        stream.Close();
                    }
                }
            }
		}
        
        #region File I/O
        /// <summary>
        /// Layout: a uint magic number and an int user count, then per user a length-prefixed name,
        /// victories, deaths, the colour and team arrays with no count, counted best-friend
        /// name/value pairs, counted best-enemy pairs, and seventeen ints in the fixed order below.
        /// </summary>
        public void Read(BinaryReader _input)
        {
            UInt32 iMagic = _input.ReadUInt32();
            if (iMagic != MagicNumber)
            {
                // Not the right file
                return;
            }

            int iNumUsers = _input.ReadInt32();
            for (int i = 0; i < iNumUsers; i++)
            {
                string Gamertag = _input.ReadString();

                GamerStatsData GSD = new GamerStatsData(Gamertag);
                // The entry is stored before its fields are read and is keyed by the name from the
                // stream; a repeated name replaces the earlier entry.
                GamerStatsData[Gamertag] = GSD;


                GSD.Victories = _input.ReadInt32();
                GSD.Deaths = _input.ReadInt32();

                // The stream holds no length for these arrays, so the number of ints read comes
                // from the lengths the GamerStatsData constructor gives them and must equal the
                // lengths used when writing.
                for (int c = 0; c < GSD.PlayedColors.Length; c++)
                    GSD.PlayedColors[c] = _input.ReadInt32();
                for (int t = 0; t < GSD.PlayedTeams.Length; t++)
                    GSD.PlayedTeams[t] = _input.ReadInt32();

                int iNumBestFriends = _input.ReadInt32();
                for (int bf = 0; bf < iNumBestFriends; bf++)
                {
                    string Name = _input.ReadString();
                    int iValue = _input.ReadInt32();

                    GSD.BestFriend[Name] = iValue;
                }

                int iNumBestEnemies = _input.ReadInt32();
                for (int be = 0; be < iNumBestEnemies; be++)
                {
                    string Name = _input.ReadString();
                    int iValue = _input.ReadInt32();

                    GSD.BestEnemy[Name] = iValue;
                }

                GSD.Kills = _input.ReadInt32();
                GSD.DoubleKills = _input.ReadInt32();
                GSD.Genocides = _input.ReadInt32();
                GSD.LongestKillStreak = _input.ReadInt32();
                GSD.KillAssists = _input.ReadInt32();
                GSD.KillsDenied = _input.ReadInt32();
                GSD.SurvivalInstincts = _input.ReadInt32();
                GSD.Executions = _input.ReadInt32();
                GSD.FriendlyFires = _input.ReadInt32();
                GSD.SuicideAttacks = _input.ReadInt32();
                GSD.UselessDeaths = _input.ReadInt32();
                GSD.Goals = _input.ReadInt32();
                GSD.GoalAssists = _input.ReadInt32();
                GSD.AutoGoals = _input.ReadInt32();
                GSD.GoalStreak = _input.ReadInt32();
                GSD.LongestDomination = _input.ReadInt32();
                GSD.SpotStreak = _input.ReadInt32();
            }
        }

        public void Write(BinaryWriter _output)
        {
            _output.Write(MagicNumber);

            _output.Write(GamerStatsData.Count);
            foreach (GamerStatsData GSD in GamerStatsData.Values)
            {
                // The name written is the entry's own Gamertag, not its dictionary key; Read turns
                // it back into the key.
                _output.Write(GSD.Gamertag);
                _output.Write(GSD.Victories);
                _output.Write(GSD.Deaths);

                for (int i = 0; i < GSD.PlayedColors.Length; i++)
                    _output.Write(GSD.PlayedColors[i]);
                for (int i = 0; i < GSD.PlayedTeams.Length; i++)
                    _output.Write(GSD.PlayedTeams[i]);

                // Each count precedes its pairs so Read knows how many name/int pairs follow.
                _output.Write(GSD.BestFriend.Count);
                foreach (KeyValuePair<string, int> pair in GSD.BestFriend)
                {
                    _output.Write(pair.Key);
                    _output.Write(pair.Value);
                }
                _output.Write(GSD.BestEnemy.Count);
                foreach (KeyValuePair<string, int> pair in GSD.BestEnemy)
                {
                    _output.Write(pair.Key);
                    _output.Write(pair.Value);
                }

                _output.Write(GSD.Kills);
                _output.Write(GSD.DoubleKills);
                _output.Write(GSD.Genocides);
                _output.Write(GSD.LongestKillStreak);
                _output.Write(GSD.KillAssists);
                _output.Write(GSD.KillsDenied);
                _output.Write(GSD.SurvivalInstincts);
                _output.Write(GSD.Executions);
                _output.Write(GSD.FriendlyFires);
                _output.Write(GSD.SuicideAttacks);
                _output.Write(GSD.UselessDeaths);
                _output.Write(GSD.Goals);
                _output.Write(GSD.GoalAssists);
                _output.Write(GSD.AutoGoals);
                _output.Write(GSD.GoalStreak);
                _output.Write(GSD.LongestDomination);
                _output.Write(GSD.SpotStreak);
            }
        }
		#endregion File I/O

		#region - Commit Match Stats
		/// <summary>
		/// Each match entry's integer key looks up the player in _aPlayers, and a key missing there
		/// throws KeyNotFoundException. A lifetime entry is created under that player's name on
		/// first sight, then AddStats accumulates the match figures into it, so two players sharing
		/// a name share one entry.
		/// </summary>
		public void CommitMatchStats(MatchGamerStats _matchStats, Dictionary<int, InGame.Player> _aPlayers)
		{
			foreach(KeyValuePair<int,GamerStatsData> kvp in _matchStats.MatchGamerStatsData)
			{
				GamerStatsData matchGSD = _matchStats.MatchGamerStatsData[kvp.Key];
				if(GamerStatsData.ContainsKey( _aPlayers[kvp.Key].PlayerName ) == false) {
					GamerStatsData[_aPlayers[kvp.Key].PlayerName] = new GamerStatsData( _aPlayers[kvp.Key].PlayerName );
				}
				GamerStatsData[_aPlayers[kvp.Key].PlayerName].AddStats(matchGSD);
			}
		}
		#endregion Commit Match Stats
    }

	/// <summary>
	/// Per-match stats keyed by the same integer player ids as the players dictionary passed to
	/// CommitMatchStats.
	/// </summary>
	public class MatchGamerStats
	{
        public Dictionary<int, GamerStatsData> MatchGamerStatsData;

		public MatchGamerStats()
		{
			this.MatchGamerStatsData = new Dictionary<int, GamerStatsData>();
		}
	}
}
