using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using stenciL.i18n;
using Xunit;

namespace stenciL.Tests
{
    // The main menu's own jobs: Options, Controls, Credits, Buy and Quit (trial menu: Play, Controls, Buy, Options, Hall of Fame,
    // Achievements, Credits, Quit).
    public class MenuTests
    {
        /// <summary>
        /// Zero-based positions in the trial main menu listed above; the full game's menu is
        /// ordered differently.
        /// </summary>
        const int BuyEntry = 2, OptionsEntry = 3, CreditsEntry = 6, QuitEntry = 7;

        // the cursor moves down to the entry, then A activates it
        static void Choose(GameDriver _driver, int _iEntry)
        {
            for (int i = 0; i < _iEntry; i++)
                _driver.Press(Keys.Down);
            // Thirty frames after the press, for the screen to change.
            _driver.Press(Keys.Enter, 30);
        }

        [Fact]
        public void OptionsApplyAtOnceAndQuittingKeepsThemForTheNextStart()
        {
            string strSaveFolder;
            Matrix spriteMatrix;
            using (GameDriver driver = new GameDriver())
            {
                strSaveFolder = driver.SaveFolder;
                bool bExiting = false;
                // typed as the game's own GameInstance handlers are, so that both can be combined on the event
                driver.Game.Exiting += new EventHandler<EventArgs>((_sender, _args) => bExiting = true);

                driver.ToMainMenu();
                // Captured before Options, so the 105 % check is relative to it.
                Matrix defaultSpriteMatrix = driver.Game.SpriteMatrix;
                Choose(driver, OptionsEntry);

                // SFX 50 -> 60, Music 50 -> 40, Vibration off, Language en -> fr, Screen size 100 -> 105 %
                driver.Press(Keys.Right);
                driver.Press(Keys.Down);
                driver.Press(Keys.Left);
                driver.Press(Keys.Down);
                driver.Press(Keys.Left);
                driver.Press(Keys.Down);
                driver.Press(Keys.Right, 10);
                driver.Press(Keys.Down);
                // Each press is one percent: 100 -> 105. SFX and Music move by 10 per press, 50 ->
                // 60 and 50 -> 40.
                for (int i = 0; i < 5; i++)
                    driver.Press(Keys.Right);

                // The volumes are applied at once as fractions: 60 -> 0.6, 40 -> 0.4.
                Assert.Equal(0.6f, SoundEffect.MasterVolume, 3);
                Assert.Equal(0.4f, MediaPlayer.Volume, 3);
                Assert.False(driver.Game.SaveDataHandler.Vibration);
                Assert.Equal("fr", Strings.Culture.Name);
                spriteMatrix = driver.Game.SpriteMatrix;
                // The sprite matrix scales with screen size: M11 is 1.05 times the default.
                Assert.Equal(defaultSpriteMatrix.M11 * 1.05f, spriteMatrix.M11, 4);

                // Y leaves Options, then Quit: the game asks to exit, and nothing is stepped after that
                driver.Press(Keys.Y, 30);
                // Counted from the first entry, where the cursor is after leaving Options.
                for (int i = 0; i < QuitEntry; i++)
                    driver.Press(Keys.Down);
                // Held, not pressed: Until stops on the first frame that sees bExiting, so no
                // frame runs on the exited game.
                driver.Hold(Keys.Enter);
                Assert.True(driver.Until(() => bExiting, 120), "Quit did not exit the game");
            }

            // Same save folder, so this game starts from what the first one saved.
            using (GameDriver driver = new GameDriver(strSaveFolder))
            {
                BravoNorSaveHandler settings = driver.Game.SaveDataHandler;
                // Language is stored as a byte; 1 here goes with culture fr below.
                Assert.Equal(new object[] { 60, 40, false, (byte)1, 105 },
                    new object[] { settings.SFXVolume, settings.MusicVolume, settings.Vibration, settings.Language, settings.ScreenSize });
                Assert.Equal(0.6f, SoundEffect.MasterVolume, 3);
                Assert.Equal(0.4f, MediaPlayer.Volume, 3);
                Assert.Equal("fr", Strings.Culture.Name);
                // The screen size is applied at load, giving the same matrix as before the quit.
                Assert.Equal(spriteMatrix, driver.Game.SpriteMatrix);
            }
        }

        // The main menu reads Down without auto-repeat, so a key held for a second moves the cursor by one entry.
        [Fact]
        public void HeldDownMovesTheCursorOnceOntoControlsWhereStartGoesBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                bool bExiting = false;
                driver.Game.Exiting += new EventHandler<EventArgs>((_sender, _args) => bExiting = true);
                driver.ToMainMenu();
                // One second of Down held; a repeating cursor would pass Controls.
                driver.Hold(Keys.Down);
                driver.Frames(60);
                driver.Hold();
                driver.Frames(2);
                // on Controls (entry 1), not further down; a cursor that ran down to Quit must not step the exited game
                driver.Hold(Keys.Enter);
                driver.Until(() => bExiting || driver.Game.GameStateMgr.CurrentState == driver.Game.Controls, 120);
                Assert.IsType<GameStates.GameStateControls>(driver.Game.GameStateMgr.CurrentState);
                driver.Hold();
                driver.WaitFor(driver.Game.Controls);

                driver.Press(Keys.Space);
                driver.WaitFor(driver.Game.MainMenu);
                // Leaving Controls keeps pad one in charge.
                Assert.Equal(PlayerIndex.One, driver.Game.PlayerInCharge);
            }
        }

        [Fact]
        public void BuyInTheTrialBuysNothingAndGoesBackToTheTitle()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMainMenu();
                Choose(driver, BuyEntry);

                // nobody is signed in: the sign-in message is dismissed at once, and the menu goes back to "Press Start"
                Assert.True(driver.Until(() => !driver.Game.PlayerInCharge.HasValue, 60));
                Assert.Same(driver.Game.MainMenu, driver.Game.GameStateMgr.CurrentState);
                Assert.True(driver.Game.IsTrialMode);
                Assert.True(Guide.IsTrialMode);

                // Pad one can take control again after the failed Buy.
                driver.ToMainMenu();
            }
        }

        // The credits level scrolls with its crusher bar (the camera follows it) and ends when the bar reaches the bottom.
        [Fact]
        public void CreditsAreSkippedWithStartOrEndByThemselves()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMainMenu();
                Choose(driver, CreditsEntry);
                driver.WaitFor(driver.Game.Credits);
                // One second without input: the credits must still be running.
                driver.Frames(60);
                Assert.Same(driver.Game.Credits, driver.Game.GameStateMgr.CurrentState);
                driver.Press(Keys.Space);
                driver.WaitFor(driver.Game.MainMenu);

                Choose(driver, CreditsEntry);
                driver.WaitFor(driver.Game.Credits);
                // the bar crosses the 3600-pixel level at 100 pixels a second: about 31 s
                driver.WaitFor(driver.Game.MainMenu, 4000);
                // Ending by themselves keeps pad one in charge too.
                Assert.Equal(PlayerIndex.One, driver.Game.PlayerInCharge);
            }
        }
    }
}
