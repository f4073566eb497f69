using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using stenciL.InGame.GameModes;
using Xunit;

namespace stenciL.Tests
{
    // Tournaments: the trial check on the entry, rounds counted, the podium, the level choice per LevelSelectMode.
    public class TournamentTests
    {
        // main menu, Play, then its second entry: Tournament
        static void ChooseTournament(GameDriver _driver)
        {
            _driver.Press(Keys.Enter, 10);
            _driver.Press(Keys.Down);
            _driver.Press(Keys.Enter);
        }

        // tournament setup: rounds 3 (two steps left from 5), then the level select mode (0 Random, 1 WinnerChooses, 2 LoserChooses)
        static void SetupTournament(GameDriver _driver, int _iLevelSelectMode)
        {
            _driver.WaitFor(_driver.Game.TournamentSetup);
            _driver.Press(Keys.Left);
            _driver.Press(Keys.Left);
            _driver.Press(Keys.Down);
            for (int i = 0; i < _iLevelSelectMode; i++)
                _driver.Press(Keys.Right);
            _driver.Press(Keys.Enter);
        }

        // player setup: pad one joins a team, gets ready and starts; alone it can't win by score, so it pauses and
        // exits to the match stats (Start, Exit, Start), where A goes on
        static void PlayRound(GameDriver _driver)
        {
            stenciL game = _driver.Game;
            _driver.WaitFor(game.PlayerSetup);
            _driver.Press(Keys.Enter);
            _driver.Press(Keys.Enter);
            _driver.Press(Keys.Space);
            _driver.WaitFor(game.ArenaInGame);
            _driver.Press(Keys.Space, 5);
            _driver.Press(Keys.Down);
            _driver.Press(Keys.Down);
            _driver.Press(Keys.Space);
            _driver.WaitFor(game.ArenaStats);
            _driver.Press(Keys.Enter);
        }

        static GameDriver StartPaid()
        {
            // A non-trial driver lets the tournament entry open the setup directly instead of
            // offering the purchase.
            GameDriver driver = new GameDriver(_bTrial: false);
            driver.ToMainMenu();
            return driver;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TournamentEntryOffersThePurchaseInTheTrialAndOpensTheSetupOnceBought(bool _bTrial)
        {
            using (GameDriver driver = new GameDriver(_bTrial: _bTrial))
            {
                stenciL game = driver.Game;
                driver.ToMainMenu();
                ChooseTournament(driver);
                // Sixty frames let the entry's outcome settle before the state is checked.
                driver.Frames(60);
                if (_bTrial)
                {
                    // the stand-in's message box is dismissed: still unpaid, back to the title where nobody is in charge
                    Assert.Same(game.MainMenu, game.GameStateMgr.CurrentState);
                    // The menu must be settled, not mid-switch, or the remaining checks could see
                    // a half-finished transition.
                    Assert.False(game.GameStateMgr.IsSwitching);
                    Assert.Null(game.PlayerInCharge);
                    Assert.True(game.IsTrialMode);
                    Assert.False(game.IsInTournament);
                }
                else
                {
                    driver.WaitFor(game.TournamentSetup);
                }
            }
        }

        [Fact]
        public void RandomTournamentOfThreeRoundsCountsVictoriesShowsThePodiumAndReturnsToTheMainMenu()
        {
            using (GameDriver driver = StartPaid())
            {
                stenciL game = driver.Game;

                // a single arena visit first leaves Spot rules in the arena select (S21)
                driver.Press(Keys.Enter, 10);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.GameModeSelect);
                driver.Press(Keys.Right);
                driver.Press(Keys.Right);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaSelect);
                driver.Press(Keys.Escape);
                driver.WaitFor(game.GameModeSelect);
                driver.Press(Keys.Escape);
                driver.WaitFor(game.MainMenu);

                // the first random draw picks Deathmatch
                int iSeed = 0;
                // Takes the lowest seed whose first draw over the pack count returns index 1, the
                // Deathmatch pack that round one casts to.
                while (new Random(iSeed).Next(game.LevelPacks.Count) != 1)
                    iSeed++;
                // This must be set before the tournament starts, so the first random draw uses
                // this seed.
                game.Random = new Random(iSeed);

                ChooseTournament(driver);
                SetupTournament(driver, 0);
                for (int iRound = 0; iRound < 3; iRound++)
                {
                    driver.WaitFor(game.PlayerSetup);
                    Assert.Equal(iRound, game.TournamentRoundIndex);
                    // The level being played must come from the pack that the arena select holds
                    // for this round.
                    Assert.Contains(game.ArenaSelect.LevelPack.Levels, level => level.Filepath == game.ArenaInGame.LevelName);
                    PlayRound(driver);
                    if (iRound == 0)
                        Assert.Equal(10, ((DeathmatchMode)game.ArenaInGame.GameMode).ScoreLimit);
                }
                // Pad one plays every round alone, so it wins all three, and the other slots stay
                // at zero.
                Assert.Equal(new[] { 3, 0, 0, 0 }, game.TournamentPlayerVictories);

                // the podium shows by itself, then the main menu
                driver.WaitFor(game.TournamentPodium);
                // The limit of 900 leaves room for the podium to leave on its own, since no key is
                // pressed there.
                driver.WaitFor(game.MainMenu, 900);
                Assert.False(game.IsInTournament);
                Assert.Equal(PlayerIndex.One, game.PlayerInCharge);
            }
        }

        // WinnerChooses and LoserChooses: after a round, a player is put in charge and chooses the next mode and level.
        // With pad one alone on the winning team there is no loser: it keeps the choice (S14).
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ChoosingTournamentPutsAPlayerInChargeOfTheNextModeSelect(int _iLevelSelectMode)
        {
            using (GameDriver driver = StartPaid())
            {
                stenciL game = driver.Game;
                ChooseTournament(driver);
                SetupTournament(driver, _iLevelSelectMode);
                // The cast holds only while the enum order matches the number of Right presses in
                // SetupTournament.
                Assert.Equal((stenciL.LevelSelectMode)_iLevelSelectMode, game.TournamentLevelSelectMode);
                for (int iRound = 0; iRound < 2; iRound++)
                {
                    // Smashball, its first level, its rules as they are
                    driver.WaitFor(game.GameModeSelect);
                    Assert.Equal(PlayerIndex.One, game.PlayerInCharge);
                    Assert.Equal(iRound, game.TournamentRoundIndex);
                    driver.Press(Keys.Enter);
                    driver.WaitFor(game.ArenaSelect);
                    driver.Press(Keys.Enter);
                    driver.Press(Keys.Enter);
                    PlayRound(driver);
                }
                // Two rounds are played, and pad one wins both.
                Assert.Equal(new[] { 2, 0, 0, 0 }, game.TournamentPlayerVictories);
                // The tournament is not over after two rounds, so the next mode choice comes back
                // to pad one.
                driver.WaitFor(game.GameModeSelect);
                Assert.Equal(PlayerIndex.One, game.PlayerInCharge);
            }
        }
    }
}
