// Replacement for VectorLevel written from stenciL's calls: a level pack (title, name, list of levels) and its content reader for the JSON pack format.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Xna.Framework.Content;

namespace VectorLevel.LevelPack
{
    public enum LevelDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    public class LevelInfo
    {
        public string Filepath { get; private set; }
        public string Title { get; private set; }
        public LevelDifficulty LevelDifficulty { get; private set; }

        public LevelInfo(string _strFilepath, string _strTitle, LevelDifficulty _difficulty)
        {
            Filepath = _strFilepath;
            Title = _strTitle;
            LevelDifficulty = _difficulty;
        }
    }

    public class LevelPack
    {
        public string Title { get; private set; }
        public string LevelPackName { get; private set; }
        public List<LevelInfo> Levels { get; private set; }

        public LevelPack(string _strTitle, string _strLevelPackName, List<LevelInfo> _lLevels)
        {
            Title = _strTitle;
            LevelPackName = _strLevelPackName;
            Levels = _lLevels;
        }

        // {"title","name","levels":[{"file","title","difficulty"}]}
        public static LevelPack FromJson(string _strJson)
        {
            using (JsonDocument document = JsonDocument.Parse(_strJson))
            {
                JsonElement root = document.RootElement;
                List<LevelInfo> lLevels = new List<LevelInfo>();
                foreach (JsonElement level in root.GetProperty("levels").EnumerateArray())
                {
                    JsonElement difficulty;
                    LevelDifficulty eDifficulty = level.TryGetProperty("difficulty", out difficulty) ? (LevelDifficulty)Enum.Parse(typeof(LevelDifficulty), difficulty.GetString()) : LevelDifficulty.Easy;
                    lLevels.Add(new LevelInfo(level.GetProperty("file").GetString(), level.GetProperty("title").GetString(), eDifficulty));
                }
                return new LevelPack(root.GetProperty("title").GetString(), root.GetProperty("name").GetString(), lLevels);
            }
        }
    }
}

namespace VectorLevel
{
    public class LevelPackReader : ContentTypeReader<VectorLevel.LevelPack.LevelPack>
    {
        public LevelPackReader()
        {
        }

        protected override VectorLevel.LevelPack.LevelPack Read(ContentReader input, VectorLevel.LevelPack.LevelPack existingInstance)
        {
            string json = input.ReadString();
            return VectorLevel.LevelPack.LevelPack.FromJson(json);
        }
    }
}
