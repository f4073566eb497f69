/*
 * Holds the game's saved settings, per-level statistics and unlocked achievements, and serializes
 * them in binary through the NuclearWinter.SaveData base class. WriteData emits a fixed field
 * order: seven settings, the last unlocked level, ten level records, then a byte count followed by
 * one boolean per achievement. The constructor registers three readers keyed by header value, and
 * all three consume that same layout. Each reader first calls ResetData, so level records and the
 * achievement array are rebuilt before stored values overwrite them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;

namespace stenciL
{
    public class SaveData : NuclearWinter.SaveData
    {
        /// <summary>
        /// Constant 1.0f; no field backs it and it is not serialized.
        /// </summary>
        public float ScreenSizeFactor
        {
            get
            {
                return 1.0f;
            }
        }
        public int SFXVolume = 50;
        public int MusicVolume = 50;
        public bool Vibration = true;
        public bool VSync = true;
        public bool DynamicLights = true;
        public int ScreenMode = int.MaxValue;
        public bool FullScreen = true;
        public int LastUnlockedLevel;

        /// <summary>
        /// The array is created with ten slots here, and ResetData fills each slot with a new
        /// record.
        /// </summary>
        public GamerStatsData[] LevelStats = new GamerStatsData[10];
        public bool[] UnlockedAchievements;

        public SaveData()
            : base(0x4F65DE10)
        {
            FileName = "SaveGame.bin";

            ResetData();

            // Readers are keyed by a uint header value; the value passed to the base constructor
            // equals the key for ReadData120.
            ReadDataActions = new Dictionary<uint, Action<BinaryReader>>
            {
                {0xFFB537CE, ReadData110},
                {0xADF19ED4, ReadData111},
                {0x4F65DE10, ReadData120}
            };
        }

        /// <summary>
        /// Resets level records and achievements only; volumes, display flags and LastUnlockedLevel
        /// keep their current values.
        /// </summary>
        void ResetData()
        {
            for(int i = 0; i < LevelStats.Length; ++i)
            {
                LevelStats[i] = new GamerStatsData("");
            }
            // Sized from the current count of Achievement enum values, so it can differ from the
            // count stored in an older file.
            UnlockedAchievements = new bool[Utils.GetValues<Achievements.Achievement>().Count];
        }
       

        /// <summary>
        /// Unlocks the achievement and returns true if that achievement is new
        /// </summary>
        public bool UnlockAchievement(Achievements.Achievement _achievement)
        {
            // The enum value is used directly as the array index; the first call for an
            // achievement returns true and later calls return false.
            int index = (int)_achievement;
            bool result = !UnlockedAchievements[index];
            UnlockedAchievements[index] = true;
            return result;
        }

        /// <summary>
        /// Any change to this order must be mirrored in every reader, since the readers consume
        /// fields positionally. Settings take 16 bytes (four Int32s and four one-byte booleans),
        /// followed by 4 bytes for LastUnlockedLevel.
        /// </summary>
        protected override void WriteData(BinaryWriter _output)
        {
            _output.Write(SFXVolume);
            _output.Write(MusicVolume);
            _output.Write(Vibration);
            _output.Write(ScreenMode);
            _output.Write(FullScreen);
            _output.Write(DynamicLights);
            _output.Write(VSync);

            _output.Write(LastUnlockedLevel);
            // Each level record is five Int32s, a boolean and a Single: 20 + 1 + 4 = 25 bytes, so
            // ten records take 250 bytes.
            for(int i = 0; i < 10; ++i)
            {
                _output.Write(LevelStats[i].Attempts);
                _output.Write(LevelStats[i].DestroyedEnemiesCount);
                _output.Write(LevelStats[i].TotalEnemies);
                _output.Write(LevelStats[i].StarsPickedUpCount);
                _output.Write(LevelStats[i].TotalStarPickUps);
                _output.Write(LevelStats[i].HasCheated);
                _output.Write(LevelStats[i].Time);
            }

            // The count is written as a single byte ahead of the flags so readers know how many
            // booleans follow.
            _output.Write((byte)UnlockedAchievements.Length);
            for(int i = 0; i < UnlockedAchievements.Length; ++i)
            {
                _output.Write(UnlockedAchievements[i]);
            }
        }

        /// <summary>
        /// Reads the layout written by WriteData in the same order; a stream that ends early makes
        /// the BinaryReader throw partway through, leaving some fields updated.
        /// </summary>
        public void ReadData110(BinaryReader _input)
        {
            ResetData();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();
            ScreenMode = _input.ReadInt32();
            FullScreen = _input.ReadBoolean();
            DynamicLights = _input.ReadBoolean();
            VSync = _input.ReadBoolean();

            LastUnlockedLevel = _input.ReadInt32();

            int levelcount = 10;
            for(int i = 0; i < levelcount; ++i)
            {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            int length = _input.ReadByte();
            // Reads min(stored, current) flags: with 12 stored and 10 current, two stored booleans
            // stay unread; with 5 stored and 10 current, entries 5 to 9 stay false from ResetData.
            for(int i = 0; i < Math.Min(length, UnlockedAchievements.Length); ++i)
            {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }

        }

        /// <summary>
        /// Reads the same layout and order as ReadData110.
        /// </summary>
        public void ReadData111(BinaryReader _input)
        {
            ResetData();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();
            ScreenMode = _input.ReadInt32();
            FullScreen = _input.ReadBoolean();
            DynamicLights = _input.ReadBoolean();
            VSync = _input.ReadBoolean();

            LastUnlockedLevel = _input.ReadInt32();

            int levelcount = 10;
            for (int i = 0; i < levelcount; ++i)
            {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            int length = _input.ReadByte();
            for (int i = 0; i < Math.Min(length, UnlockedAchievements.Length); ++i)
            {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }
        }

        /// <summary>
        /// Reads the same layout and order as ReadData110; its header key matches the value given
        /// to the base constructor.
        /// </summary>
        public void ReadData120(BinaryReader _input)
        {
            ResetData();

            SFXVolume = _input.ReadInt32();
            MusicVolume = _input.ReadInt32();
            Vibration = _input.ReadBoolean();
            ScreenMode = _input.ReadInt32();
            FullScreen = _input.ReadBoolean();
            DynamicLights = _input.ReadBoolean();
            VSync = _input.ReadBoolean();

            LastUnlockedLevel = _input.ReadInt32();

            int levelcount = 10;
            for (int i = 0; i < levelcount; ++i)
            {
                LevelStats[i].Attempts = _input.ReadInt32();
                LevelStats[i].DestroyedEnemiesCount = _input.ReadInt32();
                LevelStats[i].TotalEnemies = _input.ReadInt32();
                LevelStats[i].StarsPickedUpCount = _input.ReadInt32();
                LevelStats[i].TotalStarPickUps = _input.ReadInt32();
                LevelStats[i].HasCheated = _input.ReadBoolean();
                LevelStats[i].Time = _input.ReadSingle();
            }

            int length = _input.ReadByte();
            for (int i = 0; i < Math.Min(length, UnlockedAchievements.Length); ++i)
            {
                UnlockedAchievements[i] = _input.ReadBoolean();
            }
        }
    }
}
