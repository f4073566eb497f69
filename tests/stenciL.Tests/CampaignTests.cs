/*
 * Campaign tests play the game through GameDriver, using key presses in place of pad one. Each
 * test goes from the main menu to the campaign level select and often into a level, then checks
 * the record RaceMode leaves and what the save handler keeps. ToLevelSelect sets the unlocked
 * level before the menus open. JumpTheHazardsToTheEnd replays the level once per life until it is
 * finished. Finish fakes a finished level by setting the in-game screen's fields and switching
 * straight to the level select, which merges the record. Each test owns a disposed GameDriver with
 * its own save folder, so a freshly loaded BravoNorSaveHandler shows what was written.
 */
using Microsoft.Xna.Framework.Input;
using stenciL.InGame;
using stenciL.InGame.GameModes;
using Xunit;

namespace stenciL.Tests
{
    public class CampaignTests
    {
        // the GameInstance a screen plays in (read only: the screens keep it private)
        static GameInstance InstanceOf(object _state)
        {
            // The field is found by name through reflection. If the screen renames it, GetField
            // returns null and this throws instead of failing an assert.
            return GameDriver.Private<GameInstance>(_state, "mGameInstance");
        }

        static Player PlayerOne(stenciL _game)
        {
            // Index 0 is the first player, the one the keyboard drives as pad one.
            return InstanceOf(_game.CampaignInGame).Players[0];
        }

        // Play > Campaign, after the progress of earlier play (levels unlocked)
        static void ToLevelSelect(GameDriver _driver, int _iLastUnlockedLevel = 0)
        {
            _driver.ToMainMenu();
            // Set before the level select opens, and it then starts on this index (3 gives
            // LevelIndex 3).
            _driver.Game.SaveDataHandler.LastUnlockedLevel = _iLastUnlockedLevel;
            // Enter opens Play, and ten frames let it show. Two Downs from its first entry, Single
            // Arena, reach Campaign.
            _driver.Press(Keys.Enter, 10);
            _driver.Press(Keys.Down);
            _driver.Press(Keys.Down);
            _driver.Press(Keys.Enter);
            _driver.WaitFor(_driver.Game.CampaignLevelSelect);
        }

        // from the checkpoint: full speed, jump held over the 300 px before each hazard (the vehicle jumps as soon as
        // its wheels touch), on to the level end; again after each death
        static int JumpTheHazardsToTheEnd(GameDriver _driver, params float[] _afJumpAt)
        {
            stenciL game = _driver.Game;
            // Each pass is one life, with at most six lives. The returned count is the deaths
            // within this call only.
            for (int iDeaths = 0; iDeaths < 6; iDeaths++)
            {
                // After a death the screen switches back to itself, so wait for the switch to end
                // and the vehicle to live again at the checkpoint.
                Assert.True(_driver.Until(() => !game.GameStateMgr.IsSwitching && PlayerOne(game).Vehicle.IsAlive, 300));
                foreach (float fJumpAt in _afJumpAt)
                {
                    // Hazards behind the respawn point are skipped. On level 10 a respawn past x =
                    // 2300 starts with the jump at 3650.
                    if (PlayerOne(game).Vehicle.Position.X > fJumpAt)
                        continue;
                    _driver.Hold(Keys.Right);
                    // Drive up to the jump point, or stop early on a death or the level end.
                    _driver.Until(() => PlayerOne(game).Vehicle.Position.X > fJumpAt || game.GameStateMgr.IsSwitching, 600);
                    _driver.Hold(Keys.Right, Keys.Enter);
                    _driver.Until(() => PlayerOne(game).Vehicle.Position.X > fJumpAt + 300f || game.GameStateMgr.IsSwitching, 600);
                }
                _driver.Hold(Keys.Right);
                // After the last hazard, drive right until the screen switches, either for a death
                // or for the end.
                Assert.True(_driver.Until(() => game.GameStateMgr.IsSwitching, 600), "neither the level end nor a death");
                // Release every key so nothing held carries into the next screen.
                _driver.Hold();
                // Only a death leads back to CampaignInGame. Any other next state, such as the
                // level select or the credits, means the level was finished.
                if (game.GameStateMgr.NextState != game.CampaignInGame)
                    return iDeaths;
            }
            Assert.Fail("the hazards were never jumped");
            return -1;
        }

        [Fact]
        public void Level1PlayedThroughACheckPointAndADeathIsRecordedSavedAndUnlocksLevel2()
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                ToLevelSelect(driver);
                Assert.Equal(0, game.CampaignLevelSelect.LevelIndex);
                Assert.Equal(0, game.SaveDataHandler.LastUnlockedLevel);
                // No stats are listed before the level has been played.
                Assert.Empty(RaceMode.CreateStatsList(game.SaveDataHandler.LevelStats[0]));

                driver.Press(Keys.Enter);
                driver.WaitFor(game.CampaignInGame);
                Assert.IsType<RaceMode>(InstanceOf(game.CampaignInGame).GameMode);

                // past the star and the checkpoint, into the four mines
                driver.Hold(Keys.Right);
                // Right alone, with no jump, crosses the star and the checkpoint and dies on the
                // mines. Attempts counts deaths, so it reads 1 here.
                Assert.True(driver.Until(() => game.CampaignInGame.LevelGamerStats.Attempts == 1, 300), "no death on the mines");
                driver.Hold();
                Assert.True(driver.Until(() => !game.GameStateMgr.IsSwitching && PlayerOne(game).Vehicle.IsAlive, 300));
                Assert.Equal("cp1", game.CampaignInGame.LastCheckPointName);
                Assert.Equal("cp1", InstanceOf(game.CampaignInGame).ActiveCheckPoint.Marker.Name);
                // The respawn lies before the jump point of 1000 passed below, so that jump is not
                // skipped.
                Assert.InRange(PlayerOne(game).Vehicle.Position.X, 750f, 1050f);
                Assert.Equal(1, game.CampaignInGame.LevelGamerStats.StarsPickedUpCount);

                int iMoreDeaths = JumpTheHazardsToTheEnd(driver, 1000f);
                driver.WaitFor(game.CampaignLevelSelect);

                GamerStatsData record = game.SaveDataHandler.LevelStats[0];
                // One death on the mines plus those while jumping. If the first jump works, that
                // is 1 + 0 = 1.
                Assert.Equal(1 + iMoreDeaths, record.Attempts);
                Assert.Equal(1, record.StarsPickedUpCount);
                Assert.Equal(1, record.TotalStarPickUps);
                Assert.InRange(record.Time, 1f, 120f);
                Assert.NotEmpty(RaceMode.CreateStatsList(record));
                // Finishing level index 0 unlocks index 1.
                Assert.Equal(1, game.SaveDataHandler.LastUnlockedLevel);

                // A fresh handler reads the driver's save folder, so these checks see what was
                // written rather than what is held in memory.
                BravoNorSaveHandler saved = new BravoNorSaveHandler(game);
                saved.LoadGameData();
                Assert.Equal(1, saved.LastUnlockedLevel);
                Assert.Equal(record.Attempts, saved.LevelStats[0].Attempts);
                Assert.Equal(1, saved.LevelStats[0].StarsPickedUpCount);
                Assert.Equal(record.Time, saved.LevelStats[0].Time);
            }
        }

        [Fact]
        public void SkinChosenOnTheLevelSelectAndInPlayerSetupIsUsedInPlay()
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                ToLevelSelect(driver);
                // On the level select, LB steps player one's skin away from 0.
                driver.Press(Keys.Q);                // LB
                int iSkin = game.PlayerSkinIndices[0];
                Assert.NotEqual(0, iSkin);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.CampaignInGame);
                Assert.Equal(iSkin, PlayerOne(game).SkinIndex);

                // pause, Exit, back to the main menu
                driver.Press(Keys.Space);
                driver.Press(Keys.Down);
                driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.CampaignLevelSelect);
                // Pad one keeps control on the way back, so the main menu needs no new A press.
                driver.Press(Keys.Escape);
                driver.WaitFor(game.MainMenu);

                // Play > Single Arena, first mode, first level, its rules, player setup
                driver.Press(Keys.Enter, 10);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.GameModeSelect);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaSelect);
                // First level, then the rules accepted with their defaults.
                driver.Press(Keys.Enter);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.PlayerSetup);
                driver.Press(Keys.Enter);            // join a team
                driver.Press(Keys.E);                // RB
                // RB steps one skin forward, wrapping past the last name back to 0.
                Assert.Equal((iSkin + 1) % Player.PlayerSkinNames.Length, game.PlayerSkinIndices[0]);
                driver.Press(Keys.Enter);            // ready
                // Start begins the match once the player is ready.
                driver.Press(Keys.Space);
                driver.WaitFor(game.ArenaInGame);
                Assert.Equal((iSkin + 1) % Player.PlayerSkinNames.Length, InstanceOf(game.ArenaInGame).Players[0].SkinIndex);
            }
        }

        [Fact]
        public void InTheTrialLevel4DoesNotStartAndLevel3Does()
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                ToLevelSelect(driver, 3);
                Assert.Equal(3, game.CampaignLevelSelect.LevelIndex);

                // In the trial, thirty frames after Enter on index 3 (level 4), no switch has
                // begun.
                driver.Press(Keys.Enter, 30);
                Assert.Same(game.CampaignLevelSelect, game.GameStateMgr.CurrentState);
                Assert.False(game.GameStateMgr.IsSwitching);

                // Index 2 is level 3, which the trial lets start.
                driver.Press(Keys.Left);
                Assert.Equal(2, game.CampaignLevelSelect.LevelIndex);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.CampaignInGame);
            }
        }

        // GameStateCampaignLevelSelect merges the record RaceMode leaves into the saved one when a level is finished
        [Fact]
        public void FinishingLevel10ShowsTheCreditsThenTheLevelSelect()
        {
            // The trial is lifted so that level 10 can be played.
            using (GameDriver driver = new GameDriver(_bTrial: false))
            {
                stenciL game = driver.Game;
                ToLevelSelect(driver, 9);
                Assert.Equal(9, game.CampaignLevelSelect.LevelIndex);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.CampaignInGame);

                // Three jump points for level 10's hazards. Its death count is not checked.
                JumpTheHazardsToTheEnd(driver, 2300f, 3650f, 5000f);
                driver.WaitFor(game.Credits);
                // Start skips the credits, which lead on to the level select.
                Assert.Same(game.CampaignLevelSelect, game.Credits.NextGameState);
                driver.Press(Keys.Space);
                driver.WaitFor(game.CampaignLevelSelect);
                // Level 10's record sits at index 9.
                Assert.NotEmpty(RaceMode.CreateStatsList(game.SaveDataHandler.LevelStats[9]));
            }
        }

        [Fact]
        public void FinishedLevelRecordMergesIntoTheSavedRecord()
        {
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                ToLevelSelect(driver);
                // Set after the level select is open, to check that finishing level 1 does not
                // lower it.
                game.SaveDataHandler.LastUnlockedLevel = 5;
                // This is the handler's own object, which the merge updates in place, so the
                // asserts below read it directly.
                GamerStatsData saved = game.SaveDataHandler.LevelStats[1];
                saved.Attempts = 2; saved.Time = 30f; saved.StarsPickedUpCount = 0; saved.TotalStarPickUps = 2;

                // worse attempts, better time, more stars: the best of each is kept, no level is locked again
                Finish(driver, 1, new GamerStatsData("") { Attempts = 5, Time = 20f, StarsPickedUpCount = 2, TotalStarPickUps = 2 });
                Assert.Equal(2, saved.Attempts);
                Assert.Equal(20f, saved.Time);
                Assert.Equal(2, saved.StarsPickedUpCount);
                Assert.Equal(5, game.SaveDataHandler.LastUnlockedLevel);

                // a cheated run counts no stars
                GamerStatsData cheated = new GamerStatsData("") { Attempts = 0, Time = 10f, StarsPickedUpCount = 2, TotalStarPickUps = 2, HasCheated = true };
                // The merge sets the incoming cheated record's stars to 0 and then takes its
                // better attempts (0) and time (10 s).
                Finish(driver, 1, cheated);
                Assert.Equal(0, cheated.StarsPickedUpCount);
                Assert.Equal(0, saved.Attempts);
                Assert.Equal(10f, saved.Time);
                Assert.True(saved.HasCheated);

                // a clean run replaces a cheated record, even when worse
                Finish(driver, 1, new GamerStatsData("") { Attempts = 3, Time = 50f, StarsPickedUpCount = 1, TotalStarPickUps = 2 });
                Assert.Equal(3, saved.Attempts);
                Assert.Equal(50f, saved.Time);
                Assert.Equal(1, saved.StarsPickedUpCount);
                Assert.False(saved.HasCheated);

                BravoNorSaveHandler readBack = new BravoNorSaveHandler(game);
                readBack.LoadGameData();
                Assert.Equal(3, readBack.LevelStats[1].Attempts);
                Assert.Equal(50f, readBack.LevelStats[1].Time);
            }
        }

        // the level select as it starts after a finished level (no input leads there but playing the level to its end)
        static void Finish(GameDriver _driver, int _iLevelIndex, GamerStatsData _record)
        {
            stenciL game = _driver.Game;
            // Chooses which saved record the merge goes into.
            game.CampaignLevelSelect.LevelIndex = _iLevelIndex;
            // The flag makes the level select merge the record. The level select clears it, as
            // checked below, so each call merges once.
            game.CampaignInGame.HasFinishedLevel = true;
            game.CampaignInGame.LevelGamerStats = _record;
            // Switches straight to the level select without playing the level.
            game.GameStateMgr.SwitchState(game.CampaignLevelSelect);
            _driver.WaitFor(game.CampaignLevelSelect);
            Assert.False(game.CampaignInGame.HasFinishedLevel);
        }
    }
}
