// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: settings and game data saved as binary files in a per-user data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace NuclearWinter
{
    public abstract class SaveHandler
    {
        protected NuclearGame Game;

        public string FileName;

        protected Dictionary<uint, Action<BinaryReader>> ReadSettingsActions;
        protected Dictionary<uint, Action<BinaryReader>> ReadDataActions;

        uint muiSettingsMagicNumber;
        uint muiDataMagicNumber;
        string mstrContainerName;

        public SaveHandler(NuclearGame _game, uint _uiSettingsMagicNumber, string _strContainerName, uint _uiDataMagicNumber)
        {
            Game = _game;
            muiSettingsMagicNumber = _uiSettingsMagicNumber;
            mstrContainerName = _strContainerName;
            muiDataMagicNumber = _uiDataMagicNumber;
        }

        protected abstract void WriteSettings(BinaryWriter _output);
        protected abstract void WriteData(BinaryWriter _output);
        protected abstract void ResetSettings();
        protected abstract void ResetData();

        public void SaveGameSettings()
        {
            Save(GetFilePath("Settings"), muiSettingsMagicNumber, WriteSettings);
        }

        public void LoadGameSettings()
        {
            Load(GetFilePath("Settings"), ReadSettingsActions, ResetSettings);
        }

        public void SaveGameData()
        {
            Save(GetFilePath("Data"), muiDataMagicNumber, WriteData);
        }

        public void LoadGameData()
        {
            Load(GetFilePath("Data"), ReadDataActions, ResetData);
        }

        // <LocalApplicationData>/<container>/Settings/<FileName> and <LocalApplicationData>/<container>/Data/<FileName>
        string GetFilePath(string _strKind)
        {
            string strUserData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            return Path.Combine(strUserData, mstrContainerName, _strKind, FileName);
        }

        static void Save(string _strPath, uint _uiMagicNumber, Action<BinaryWriter> _write)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_strPath));
                using (BinaryWriter output = new BinaryWriter(File.Create(_strPath)))
                {
                    output.Write(_uiMagicNumber);
                    _write(output);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        static void Load(string _strPath, Dictionary<uint, Action<BinaryReader>> _readActions, Action _reset)
        {
            _reset();

            if (!File.Exists(_strPath))
                return;

            try
            {
                using (BinaryReader input = new BinaryReader(File.OpenRead(_strPath)))
                {
                    Action<BinaryReader> read;
                    if (_readActions != null && _readActions.TryGetValue(input.ReadUInt32(), out read))
                    {
                        read(input);
                    }
                }
            }
            catch (Exception)
            {
                // unreadable file: back to the defaults
                _reset();
            }
        }
    }
}
