/*
 * Starts a game with the default driver and checks the intro comes first, pad one takes control at
 * the main menu, and the default game runs in trial mode.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace stenciL.Tests
{
    public class StartTests
    {
        [Fact]
        public void IntroLeadsToTheMainMenuWherePadOneTakesControl()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.Same(driver.Game.Intro, driver.Game.GameStateMgr.CurrentState);
                driver.ToMainMenu();
                Assert.Equal(Microsoft.Xna.Framework.PlayerIndex.One, driver.Game.PlayerInCharge);
                Assert.True(driver.Game.IsTrialMode);
            }
        }
    }
}
