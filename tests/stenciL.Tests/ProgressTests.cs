/*
 * Drives the full game through a GameDriver to check three kinds of player progress: an
 * achievement earned in a match, lifetime stats shown in the Hall of Fame, and settings and
 * progress written and read back by BravoNorSaveHandler. Each test moves through menus by key
 * presses and waits for the expected game state before it checks anything. Private fields are read
 * by name through GameDriver.Private. Saved data is always checked through a fresh
 * BravoNorSaveHandler, so the values must come from the save and not from the handler that wrote
 * them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using stenciL.GameStates;
using stenciL.i18n;
using Xunit;

namespace stenciL.Tests
{
    // Achievements, Hall of Fame and the progress saved by BravoNorSaveHandler
    public class ProgressTests
    {
        /// <summary>
        /// Appends the pad number to the localized guest name, so GuestName(1) is that name
        /// followed by "1". Gamertags built this way are the keys of the lifetime stats dictionary.
        /// </summary>
        static string GuestName(int _iPad)
        {
            return Strings.GuestPlayerName + _iPad;
        }

        [Fact]
        public void AchievementEarnedInPlayPopsUpIsSavedAndListedOnTheAchievementsScreen()
        {
            // Not a trial, so the main menu offers the Achievements entry reached further down.
            using (GameDriver driver = new GameDriver(_bTrial: false))
            {
                stenciL game = driver.Game;
                // Play, Single Arena, Smashball, first level, its rules, pad one joins and is ready, Start
                driver.ToArenaInGame(0, 0);

                // a Smashball match played alone earns BoyAndBall: a popup with its name and description
                List<AchievementPopup> popups = GameDriver.Private<List<AchievementPopup>>(game, "mlAchievementPopups");
                // Exactly one popup is queued, so no other achievement was earned on the way into
                // the match.
                Assert.Single(popups);
                // The popup keeps the description split into pieces, and joining them with single
                // spaces must give back the full string.
                Assert.Equal(AchievementStrings.BoyAndBallName, GameDriver.Private<string>(popups[0], "mstrAchievementName"));
                Assert.Equal(AchievementStrings.BoyAndBallDescription, string.Join(" ", GameDriver.Private<List<string>>(popups[0], "mlstrAchievementDescription")));

                // pause, Exit: the match stats screen saves the progress, read back by a new save handler
                driver.Press(Keys.Space, 10);
                // Two Downs and then Space pick the third entry of the pause menu, Exit.
                driver.Press(Keys.Down);
                driver.Press(Keys.Down);
                driver.Press(Keys.Space);
                driver.WaitFor(game.ArenaStats);
                // A fresh handler has only what LoadGameData reads from the save, so these checks
                // prove the match stats screen wrote it.
                BravoNorSaveHandler saved = new BravoNorSaveHandler(game);
                saved.LoadGameData();
                Assert.True(saved.UnlockedAchievements[(int)Achievements.Achievement.BoyAndBall]);
                // Counts the true entries, so BoyAndBall must be the only unlocked achievement.
                Assert.Equal(1, System.Linq.Enumerable.Count(saved.UnlockedAchievements, _b => _b));

                // A leaves the stats for the level select, B twice back to the main menu, then Achievements
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaSelect);
                driver.Press(Keys.Escape);
                driver.WaitFor(game.GameModeSelect);
                driver.Press(Keys.Escape);
                driver.WaitFor(game.MainMenu);
                // Four Downs from the top reach the fifth entry, Achievements.
                for (int i = 0; i < 4; i++)
                    driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.Achievements);

                // the list: one category per group, BoyAndBall unlocked in Smashball's
                List<AchievementCategoryInfo> categories = GameDriver.Private<List<AchievementCategoryInfo>>(game.Achievements, "mlAchievementCategories");
                // The screen builds one category for each entry of AchievementList, in the same
                // order, so index 0 is Smashball's group.
                Assert.Equal(Achievements.AchievementList.Count, categories.Count);
                AchievementCategoryInfo smashball = categories[0];
                Assert.Equal("Smashball", smashball.CategoryName);
                // Progress reads as unlocked over total, so one unlocked in a group of n gives "1
                // / n".
                Assert.Equal("1 / " + Achievements.AchievementList[0].Value.Count, smashball.CategoryProgress);
                // The category's entries follow the order of its group in AchievementList, so
                // IndexOf finds BoyAndBall's place on the screen.
                AchievementInfo boyAndBall = smashball.Achievements[Achievements.AchievementList[0].Value.IndexOf(Achievements.Achievement.BoyAndBall)];
                Assert.Equal(AchievementStrings.BoyAndBallName, boyAndBall.AchievementName);
                Assert.True(boyAndBall.Unlocked);
                // The next group shows nothing unlocked, so the unlock is counted only in its own
                // category.
                Assert.Equal("0 / " + Achievements.AchievementList[1].Value.Count, categories[1].CategoryProgress);

                // B leaves it
                driver.Frames(5);
                driver.Press(Keys.Escape);
                driver.WaitFor(game.MainMenu);
            }
        }

        [Fact]
        public void HallOfFameShowsTheLifetimeStatsPerPlayerAndStartLeavesIt()
        {
            using (GameDriver driver = new GameDriver(_bTrial: false))
            {
                stenciL game = driver.Game;
                driver.ToMainMenu();
                // The stats are keyed by pad one's guest gamertag, so they appear in the first
                // panel below.
                GamerStatsData lifetime = new GamerStatsData(GuestName(1));
                lifetime.Victories = 3;
                lifetime.Deaths = 7;
                lifetime.Kills = 12;
                // Written straight into the game's lifetime dictionary before the screen opens, so
                // the screen builds its panels from these values.
                game.GamerStats.GamerStatsData[lifetime.Gamertag] = lifetime;

                // Hall of Fame is the fourth entry of the full game's main menu
                for (int i = 0; i < 3; i++)
                    driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                driver.WaitFor(game.ArenaStats);
                // Opened from the main menu, the stats screen shows lifetime stats rather than the
                // last match.
                Assert.False(game.ArenaStats.DisplayLastMatchStats);

                // pad one's panel: its lifetime stats, general then per mode; no stats for a guest who never played
                List<List<KeyValuePair<string, string>>>[] panels = GameDriver.Private<List<List<KeyValuePair<string, string>>>[]>(game.ArenaStats, "maPlayerStatPanels");
                Assert.Contains(new KeyValuePair<string, string>(Strings.StatVictories, "3"), panels[0][0]);
                Assert.Contains(new KeyValuePair<string, string>(Strings.StatDeaths, "7"), panels[0][0]);
                // Pad one's panel holds four groups: the general one checked above, then one per
                // mode.
                Assert.Equal(4, panels[0].Count);
                // Pad two has no entry in the stats dictionary, so its panel stays null instead of
                // showing zeros.
                Assert.Null(panels[1]);

                // Start by the player in charge returns to the main menu
                driver.Frames(5);
                // Space acts as Start here and comes from pad one, the player in charge.
                driver.Press(Keys.Space);
                driver.WaitFor(game.MainMenu);
            }
        }

        [Fact]
        public void SettingsAndProgressWithMergedMatchStatsReadBackAfterASave()
        {
            // The default driver runs in trial mode, and saving and loading still work there.
            using (GameDriver driver = new GameDriver())
            {
                stenciL game = driver.Game;
                BravoNorSaveHandler handler = game.SaveDataHandler;
                handler.SFXVolume = 30;
                handler.MusicVolume = 80;
                handler.Vibration = false;
                handler.Language = 1;
                handler.ScreenSize = 90;
                handler.LastUnlockedLevel = 4;
                // Only level 2 gets stats, so level 3 keeps the values of a level never played,
                // checked after the load.
                handler.LevelStats[2].Attempts = 3;
                handler.LevelStats[2].StarsPickedUpCount = 5;
                handler.LevelStats[2].Time = 42.5f;
                handler.UnlockAchievement(Achievements.Achievement.Rugby);

                // two matches merged into the lifetime stats: counts add up, streaks keep the best
                GamerStatsData first = new GamerStatsData(GuestName(1));
                first.Victories = 1;
                first.Kills = 4;
                first.LongestKillStreak = 3;
                first.PlayedColors[2] = 1;
                first.BestFriend[GuestName(2)] = 1;
                GamerStatsData second = new GamerStatsData(GuestName(1));
                second.Deaths = 2;
                second.Kills = 1;
                second.LongestKillStreak = 2;
                second.Goals = 2;
                second.PlayedColors[2] = 1;
                second.BestFriend[GuestName(2)] = 1;
                second.BestEnemy[GuestName(3)] = 1;
                GamerStatsData lifetime = new GamerStatsData(GuestName(1));
                lifetime.AddStats(first);
                lifetime.AddStats(second);
                game.GamerStats.GamerStatsData[lifetime.Gamertag] = lifetime;

                // Settings and game data are written by separate calls and read back by the
                // matching loads.
                handler.SaveGameSettings();
                handler.SaveGameData();

                // A new GamerStats empties the lifetime dictionary, so what is found under
                // GuestName(1) later can only come from LoadGameData.
                game.GamerStats = new GamerStats();
                BravoNorSaveHandler read = new BravoNorSaveHandler(game);
                read.LoadGameSettings();
                read.LoadGameData();

                // Object arrays compare element by element with boxed Equals, so the types must
                // match: Language reads back as a byte and Time as a float.
                Assert.Equal(new object[] { 30, 80, false, (byte)1, 90 }, new object[] { read.SFXVolume, read.MusicVolume, read.Vibration, read.Language, read.ScreenSize });
                Assert.Equal(4, read.LastUnlockedLevel);
                Assert.Equal(new object[] { 3, 5, 42.5f }, new object[] { read.LevelStats[2].Attempts, read.LevelStats[2].StarsPickedUpCount, read.LevelStats[2].Time });
                // An untouched level reads back with int.MaxValue attempts and an infinite time.
                Assert.Equal(new object[] { int.MaxValue, float.PositiveInfinity }, new object[] { read.LevelStats[3].Attempts, read.LevelStats[3].Time });
                Assert.Equal(handler.UnlockedAchievements, read.UnlockedAchievements);
                Assert.True(read.UnlockedAchievements[(int)Achievements.Achievement.Rugby]);

                GamerStatsData back = game.GamerStats.GamerStatsData[GuestName(1)];
                // Counts add up and the streak keeps the larger value: kills 4 + 1 = 5, longest
                // streak max(3, 2) = 3, and colour 2 played 1 + 1 = 2.
                Assert.Equal(new object[] { 1, 2, 5, 3, 2, 2 }, new object[] { back.Victories, back.Deaths, back.Kills, back.LongestKillStreak, back.Goals, back.PlayedColors[2] });
                // BestFriend counts add per gamertag: one from each match makes two, while
                // BestEnemy came from the second match only.
                Assert.Equal(2, back.BestFriend[GuestName(2)]);
                Assert.Equal(1, back.BestEnemy[GuestName(3)]);
            }
        }
    }
}
