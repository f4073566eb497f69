/*
 * Keeps the player's audio, language and display settings, per-level stats and achievement flags,
 * and reads and writes them with BinaryReader and BinaryWriter for the SaveHandler base.
 * WriteSettings and WriteData set the current layout. ReadSettings120 and ReadData120 read it back
 * field by field in the same order. ReadSettings110 and ReadSettings111 read older layouts that
 * hold settings and level data in one block. Every reader first calls the reset methods, so fields
 * missing from the stream keep their defaults.
 */
using System;
using System.Collections.Generic;

using NuclearWinter;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Globalization;

namespace stenciL
{
    public class BravoNorSaveHandler : SaveHandler
    {
        // Audio
        public int SFXVolume = 50;
        public int MusicVolume = 50;
        public bool Vibration = true;

        // Language settings
        public byte Language;
        /// <summary>
        /// Two-letter language codes; Language holds an index into this list, 0 for "en" and 1 for
        /// "fr".
        /// </summary>
        public List<String> SupportedLanguages { get; private set; }
        
        // Display settings
        public int ScreenSize = 100;
        /// <summary>
        /// Inverse of ScreenSize taken as a percentage: 100 gives 1 and 80 gives 1.25. A ScreenSize
        /// of 0 gives positive infinity, since this is float division.
        /// </summary>
        public float ScreenSizeFactor { get { return 100f / ScreenSize; } }

        // Level data
        public int LastUnlockedLevel;
        /// <summary>
        /// One entry per campaign level; ResetData fills the slots, and the constructor calls it.
        /// </summary>
        public GamerStatsData[] LevelStats = new GamerStatsData[stenciL.CampaignLevelCount];

        /// <summary>
        /// Indexed by the integer value of Achievements.Achievement; ResetData sizes it to the
        /// number of enum values.
        /// </summary>
        public bool[] UnlockedAchievements;

        /// <summary>
        /// The first tag passed to the base equals the key of ReadSettings120 and the last equals
        /// the key of ReadData120, which pairs the current writers with their readers; the other
        /// keys lead to the older settings readers.
        /// </summary>
        public BravoNorSaveHandler(NuclearGame _game)
            : base(_game, 1327882000, "BravoNorSaveData", 316561144)
        {
            FileName = "SaveGame.bin";

            // The list must exist before ResetSettings, which looks up the current culture in it.
            SupportedLanguages = new List<String>();
            SupportedLanguages.Add("en");
            SupportedLanguages.Add("fr");

            ResetSettings();
            ResetData();

            // Read settings
            ReadSettingsActions = new Dictionary<uint, Action<BinaryReader>> {
                { 4290066382, ReadSettings110 },
                { 2918293204, ReadSettings111 },
                { 1327882000, ReadSettings120},
            };

            // Read data
            ReadDataActions = new Dictionary<uint, Action<BinaryReader>> {
                { 316561144, ReadData120},
            };
        }

        /// <summary>
        /// Unlock the achievement and return true if it wasn't already unlocked.
        /// </summary>
        public bool UnlockAchievement(Achievements.Achievement _achievement) {
            // Returns true only on the first call for a given achievement; later calls leave the
            // flag set and return false. The cast relies on ResetData sizing the array from the
            // enum.
            int i = (int)_achievement;
            bool unlocked = !UnlockedAchievements[i];
            UnlockedAchievements[i] = true;
            return unlocked;
        }

        protected override void WriteSettings(BinaryWriter _output)
        {
            _output.Write(SFXVolume);
            _output.Write(MusicVolume);
            _output.Write(Vibration);

            // Language is a single byte, matching the ReadByte in ReadSettings120.
            _output.Write(Language);

            _output.Write(ScreenSize);
        }

        protected override void WriteData(BinaryWriter _output)
        {
            // Field order here must match ReadData120 exactly, since the stream has no field
            // markers: the level, then seven values per level, then the achievement list, then the
            // gamer stats.
            _output.Write(LastUnlockedLevel);

            for (int i = 0; i < stenciL.CampaignLevelCount; ++i) {
                _output.Write(LevelStats[i].Attempts);
                _output.Write(LevelStats[i].DestroyedEnemiesCount);
                _output.Write(LevelStats[i].TotalEnemies);
                _output.Write(LevelStats[i].StarsPickedUpCount);
                _output.Write(LevelStats[i].TotalStarPickUps);
                _output.Write(LevelStats[i].HasCheated);
                _output.Write(LevelStats[i].Time);
            }

            // The flag count is written as one byte, so a reader built with a different
            // achievement enum can tell how many flags follow.
            _output.Write((byte)UnlockedAchievements.Length);
            for (int i = 0; i < UnlockedAchievements.Length; ++i) {
                _output.Write(UnlockedAchievements[i]);
            }

            ((stenciL)Game).GamerStats.Write(_output);
        }

        protected override void ResetSettings()
        {
            // IndexOf returns -1 for a culture not in the list, and Math.Max turns that into 0,
            // the "en" entry; a French culture gives 1.
            Language = (byte)Math.Max(0, SupportedLanguages.IndexOf(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
        }

        protected override void ResetData()
        {
            for (int i = 0; i < LevelStats.Length; ++i)
            {
                // Each level gets a fresh stats object, so nothing from an earlier load remains.
                LevelStats[i] = new GamerStatsData("");
            }
            // Recreating the array also clears every flag.
            UnlockedAchievements = new bool[Utils.GetValues<Achievements.Achievement>().Count];
        }


        public void ReadSettings120(BinaryReader _input) {
            // The Language set by ResetSettings is overwritten by the byte read below.
            ResetSettings();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();

            Language = _input.ReadByte();

            ScreenSize = _input.ReadInt32();
        }

        public void ReadData120(BinaryReader _input) {
            ResetData();


            // Stored values above 9 are capped at 9; for example, 12 loads as 9.
            LastUnlockedLevel = Math.Min(9, _input.ReadInt32());

            for (int i = 0, c = stenciL.CampaignLevelCount; i < c; ++i) {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            // If the file holds fewer flags than the enum has values, the rest stay false from
            // ResetData. If it holds more, only the known ones are read and the surplus is skipped
            // next, so GamerStats.Read starts at the right byte. For example, 30 stored and 28
            // known reads 28 and skips 2.
            byte achievementsCount = _input.ReadByte();
            for (int i = 0; i < Math.Min(achievementsCount, UnlockedAchievements.Length); ++i) {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }
            _input.ReadBytes(Math.Max(0, achievementsCount - UnlockedAchievements.Length)); // flags of achievements this version lacks

            ((stenciL)Game).GamerStats.Read(_input);
        }


        /// <summary>
        /// Older layout with no language or screen size: both keep their defaults, and level data
        /// follows the three audio settings directly. Gamer stats come from LegacyLoadFromStore,
        /// not from the stream.
        /// </summary>
        public void ReadSettings110(BinaryReader _input) {
            ResetSettings();
            ResetData();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();

            LastUnlockedLevel = Math.Min(9, _input.ReadInt32());

            for (int i = 0, c = stenciL.CampaignLevelCount; i < c; ++i) {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            byte achievementsCount = _input.ReadByte();
            // Unlike ReadData120, surplus flags are not skipped; nothing else is read from the
            // stream afterwards.
            for (int i = 0; i < Math.Min(achievementsCount, UnlockedAchievements.Length); ++i) {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }

            ((stenciL)Game).GamerStats.LegacyLoadFromStore();
        }

        /// <summary>
        /// Same layout as ReadSettings110 except that ScreenSize follows the audio settings;
        /// Language still keeps its culture default.
        /// </summary>
        public void ReadSettings111(BinaryReader _input) {
            ResetSettings();
            ResetData();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();

            ScreenSize = _input.ReadInt32();

            LastUnlockedLevel = Math.Min(9, _input.ReadInt32());

            for (int i = 0, c = stenciL.CampaignLevelCount; i < c; ++i) {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            byte achievementsCount = _input.ReadByte();
            for (int i = 0; i < Math.Min(achievementsCount, UnlockedAchievements.Length); ++i) {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }

            ((stenciL)Game).GamerStats.LegacyLoadFromStore();
        }

    }
}
