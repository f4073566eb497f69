using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using stenciL.InGame.GameModes;
using Xunit;

namespace stenciL.Tests
{
    // Single arena matches, played from the main menu with pad one only.
    public class ArenaTests
    {
        // Frames are slow under Xvfb and the game catches up with several updates a frame, so play goes by real time.
        // Keys are given by frame: drive right, and every 6 frames charge the shock wave (X) for 3 frames, then release it.
        static bool Play(GameDriver _driver, Func<bool> _done, double _fMaxSeconds, bool _bShockWaves = true)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; !_done() && watch.Elapsed.TotalSeconds < _fMaxSeconds; i++)
            {
                _driver.Hold(_bShockWaves && i % 6 >= 3 ? new[] { Keys.Right, Keys.X } : new[] { Keys.Right });
                _driver.Frames(1);
            }
            _driver.Hold();
            return _done();
        }

        static GamerStatsData SavedLifetimeStats(stenciL _game)
        {
            _game.GamerStats = new GamerStats();
            new BravoNorSaveHandler(_game).LoadGameData();
            return _game.GamerStats.GamerStatsData.Values.Single();
        }

        [Fact]
        public void SmashballMatchFromTheMainMenuEndsOnAShockWaveGoalAndSavesTheLifetimeStats()
        {
            using (GameDriver driver = new GameDriver(_bTrial: false))
            {
                stenciL game = driver.Game;
                driver.ToArenaInGame(0, 0, Keys.Left, Keys.Left, Keys.Left); // score limit 10 -> 1
                Assert.Equal("Smashball/01", game.ArenaInGame.LevelName);
                SmashballMode mode = Assert.IsType<SmashballMode>(game.ArenaInGame.GameMode);

                // the ball, pushed by the shock wave, leaves the map on the right: team 1 (pad one) scores and wins
                Assert.True(Play(driver, () => game.GameStateMgr.CurrentState != game.ArenaInGame, 40), "the match did not end");
                driver.WaitFor(game.ArenaStats);
                Assert.True(game.ArenaStats.DisplayLastMatchStats);
                Assert.Equal(new[] { 1, 0 }, mode.Teams.Select(_team => _team.Score));
                Assert.Equal(0, mode.GetWinningTeam().TeamIndex);
                GamerStatsData matchStats = game.ArenaInGame.MatchGamerStats.MatchGamerStatsData[0];
                Assert.Equal(1, matchStats.Goals);
                Assert.Equal(1, matchStats.Victories);

                GamerStatsData saved = SavedLifetimeStats(game);
                Assert.Equal(1, saved.Goals);
                Assert.Equal(1, saved.Victories);

                // A leaves the winner screen for the level choice
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaSelect);
            }
        }

        // One pad is one team: Deathmatch and Spot end only by time (IsCompleted is false for one player).
        // In the trial the rules stay at their defaults: a 1 minute time limit.
        [Theory]
        [InlineData(1, "Deathmatch/02", typeof(DeathmatchMode))]
        [InlineData(2, "Spot/02", typeof(SpotArenaMode))]
        public void EachModesLevelLoadsAndItsMatchEnds(int _iModeIndex, string _strLevel, Type _modeType)
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                driver.ToArenaInGame(_iModeIndex, 1);
                Assert.Equal(_strLevel, game.ArenaInGame.LevelName);
                Assert.IsType(_modeType, game.ArenaInGame.GameMode);
                Assert.Equal(60f, game.ArenaInGame.GameMode.TimeLimit);

                Assert.True(Play(driver, () => game.GameStateMgr.CurrentState != game.ArenaInGame, 80), "the match did not end");
                driver.WaitFor(game.ArenaStats);
                Assert.True(game.ArenaStats.DisplayLastMatchStats);
                Assert.Equal(0, game.ArenaInGame.GameMode.GetWinningTeam().TeamIndex);
                Assert.Equal(1, game.ArenaInGame.MatchGamerStats.MatchGamerStatsData[0].Victories);
                Assert.Equal(1, SavedLifetimeStats(game).Victories);
            }
        }

        [Fact]
        public void PauseResumesChangesSavedOptionsAndExitsToTheStats()
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                driver.ToArenaInGame(0, 0);
                GamerStatsData matchStats = game.ArenaInGame.MatchGamerStats.MatchGamerStatsData[0];
                Play(driver, () => false, 4, false); // countdown

                // Start pauses: driving right for 5 s does not take the vehicle off the map
                driver.Press(Keys.Space, 6);
                Play(driver, () => false, 5, false);
                Assert.Equal(0, matchStats.Deaths);

                // Options (A), sound effects +10, vibration off, B saves and goes back
                driver.Press(Keys.Down, 6);
                driver.Press(Keys.Enter, 10);
                driver.Press(Keys.Right, 6);
                driver.Press(Keys.Down, 6);
                driver.Press(Keys.Down, 6);
                driver.Press(Keys.Left, 6);
                Assert.Equal(60, game.SaveDataHandler.SFXVolume);
                Assert.Equal(0.6f, SoundEffect.MasterVolume, 3);
                Assert.False(game.SaveDataHandler.Vibration);
                driver.Press(Keys.Escape, 10);
                BravoNorSaveHandler saved = new BravoNorSaveHandler(game);
                saved.LoadGameSettings();
                Assert.Equal(60, saved.SFXVolume);
                Assert.False(saved.Vibration);

                // A on Resume: driving right now takes the vehicle off the map
                driver.Press(Keys.Enter, 10);
                Assert.True(Play(driver, () => matchStats.Deaths > 0, 10, false), "play did not resume");

                // A on Exit: the stats of the abandoned match are shown, committed and saved
                driver.Press(Keys.Space, 6);
                driver.Press(Keys.Down, 6);
                driver.Press(Keys.Down, 6);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaStats);
                Assert.True(game.ArenaStats.DisplayLastMatchStats);
                Assert.True(SavedLifetimeStats(game).Deaths > 0);
            }
        }
    }
}
