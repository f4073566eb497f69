using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NuclearWinter.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace stenciL.Tests
{
    // Starts the game as Program does, in a save folder of its own, and plays it with the keyboard standing in for pad one.
    public sealed class GameDriver : IDisposable
    {
        /// <summary>
        /// The game under test; made after the trial flag, the save folder and the keyboard reader
        /// are set.
        /// </summary>
        public readonly stenciL Game;
        public readonly string SaveFolder;
        /// <summary>
        /// Keys the keyboard reader reports each frame; an empty array means nothing is held.
        /// </summary>
        Keys[] maHeldKeys = new Keys[0];

        // _bTrial false: the test's own call lifts the trial, as XNA's Guide.SimulateTrialMode did, until Dispose
        public GameDriver(string _saveFolder = null, bool _bTrial = true)
        {
            // Dispose sets this back to true, so a driver made with _bTrial false lifts the trial
            // for its own game only.
            Guide.SimulateTrialMode = _bTrial;
            SaveFolder = _saveFolder ?? Directory.CreateTempSubdirectory("stenciL-tests").FullName;
            // Set before the game is made. Passing an existing folder lets a second driver read
            // what an earlier game saved there.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            // The lambda reads the field on every call, so a later Hold takes effect on the next
            // frame without registering the reader again.
            GamePadManager.KeyboardReader = () => new KeyboardState(maHeldKeys);
            Game = new stenciL();
            Game.RunOneFrame();
        }

        public void Frames(int _iCount)
        {
            for (int i = 0; i < _iCount; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Replaces the whole set rather than adding to it; Hold() with no keys releases
        /// everything.
        /// </summary>
        public void Hold(params Keys[] _keys)
        {
            maHeldKeys = _keys;
        }

        // one press and release of a key, as a player taps it: held for one frame, since held keys repeat on some screens
        public void Press(Keys _key, int _iFramesAfter = 2)
        {
            Hold(_key);
            Frames(1);
            Hold();
            Frames(_iFramesAfter);
        }

        // what a screen keeps in a private field that no public member carries (read only)
        public static T Private<T>(object _obj, string _strField)
        {
            // GetField returns null for an unknown or public field, which makes GetValue throw; a
            // wrong T fails the cast.
            return (T)_obj.GetType().GetField(_strField, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_obj);
        }

        /// <summary>
        /// The condition is checked before each frame, so one already true costs no frame. At most
        /// _iMaxFrames frames run, with a last check after them.
        /// </summary>
        public bool Until(Func<bool> _condition, int _iMaxFrames = 600)
        {
            for (int i = 0; i < _iMaxFrames; i++)
            {
                if (_condition())
                    return true;
                Game.RunOneFrame();
            }
            return _condition();
        }

        public void WaitFor(NuclearWinter.GameFlow.GameState _state, int _iMaxFrames = 600)
        {
            // Also waits for the switch to finish, so the next key reaches the new screen. The
            // message names the screen actually reached.
            Assert.True(Until(() => Game.GameStateMgr.CurrentState == _state && !Game.GameStateMgr.IsSwitching, _iMaxFrames),
                "screen not reached: " + _state.GetType().Name + ", on " + Game.GameStateMgr.CurrentState?.GetType().Name);
        }

        // intro, then the main menu, where pad one takes control with A
        public void ToMainMenu()
        {
            WaitFor(Game.MainMenu);
            Press(Keys.Enter);
            Assert.True(Until(() => Game.PlayerInCharge.HasValue, 60));
            Frames(10);
        }

        // Main menu -> Play -> Single Arena -> mode -> level -> rules -> player setup (pad one joins, gets ready, starts)
        public void ToArenaInGame(int _iModeIndex, int _iLevelIndex, params Keys[] _aRuleKeys)
        {
            ToMainMenu();
            Press(Keys.Enter, 10);
            Press(Keys.Enter);
            WaitFor(Game.GameModeSelect);
            for (int i = 0; i < _iModeIndex; i++)
                Press(Keys.Right);
            Press(Keys.Enter);
            WaitFor(Game.ArenaSelect);
            for (int i = 0; i < _iLevelIndex; i++)
                Press(Keys.Down);
            Press(Keys.Enter);
            foreach (Keys key in _aRuleKeys)
                Press(key);
            Press(Keys.Enter);
            WaitFor(Game.PlayerSetup);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Press(Keys.Space);
            WaitFor(Game.ArenaInGame);
        }

        public void Dispose()
        {
            // The real keyboard reader is put back before the game is disposed.
            GamePadManager.KeyboardReader = Keyboard.GetState;
            Game.Dispose();
            Guide.SimulateTrialMode = true;
        }
    }
}
