using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.InGame.GameObjects;
using Xunit;

namespace stenciL.Tests
{
    // Levels as GameInstance loads and plays them: created, set up and started the way the in-game states do it,
    // for pad one alone (as the campaign does), stepped with the game's pad input.
    public class LevelRuntimeTests
    {
        // The level's markers become its spawn points, spots, ball spawners, checkpoints and stars, its Level paths
        // solid blocks, and SetupGameMode picks the mode from what the level holds.
        [Theory]
        [InlineData("Spot/01", typeof(SpotArenaMode), 4, 3, 0, 0, 0)]
        [InlineData("Smashball/01", typeof(SmashballMode), 6, 0, 1, 0, 0)]
        [InlineData("Campaign/01", typeof(RaceMode), 0, 0, 0, 2, 1)]
        [InlineData("Deathmatch/01", typeof(DeathmatchMode), 4, 0, 0, 0, 0)]
        public void LevelYieldsWhatItsMarkersNameAndPicksItsMode(string _strLevel, Type _modeType, int _iSpawnPoints, int _iSpots,
            int _iBallSpawners, int _iCheckPoints, int _iStars)
        {
            // Each case gets a new game in its own temp save folder.
            using (GameDriver driver = new GameDriver())
            {
                GameInstance instance = SetUpLevel(driver, _strLevel);
                try
                {

                    Assert.IsType(_modeType, instance.GameMode);
                    Assert.Equal(_iSpawnPoints, instance.SpawnPoints.Count);
                    Assert.Equal(_iSpots, instance.Spots.Count);
                    Assert.Equal(_iBallSpawners, instance.BallSpawners.Count);
                    Assert.Equal(_iCheckPoints, instance.CheckPoints.Count);
                    Assert.Equal(_iStars, instance.TotalStarPickUps);
                    // A checkpoint is active after set-up exactly when the level has checkpoints.
                    Assert.Equal(_iCheckPoints > 0, instance.ActiveCheckPoint != null);

                    // the floor path of the Level layer is a solid block: a ray cast down the map stops on its top (y = 900)
                    float fHitY = float.NaN;
                    // Returning 0 ends the cast at the first fixture reported. If nothing is hit,
                    // fHitY stays NaN and the assert fails.
                    instance.Physics.RayCast((_fixture, _vPoint, _vNormal, _fFraction) =>
                    {
                        // Physics units times PhysicsRatio give pixels; the ray's pixel ends, x =
                        // 1000 from y = 100 to 1070, are divided by it.
                        fHitY = _vPoint.Y * GameInstance.PhysicsRatio;
                        return 0f;
                    }, new Vector2(1000f, 100f) / GameInstance.PhysicsRatio, new Vector2(1000f, 1070f) / GameInstance.PhysicsRatio);
                    Assert.Equal(900f, fHitY, 0.5f);
                }
                finally
                {
                    // Stops the instance even when an assert fails, before the driver disposes the
                    // game.
                    instance.Stop();
                }
            }
        }

        // The vehicle spawned by the arena mode falls on the floor, stays on it, and drives right while Right is held.
        [Fact]
        public void VehicleDroppedOnTheFloorComesToRestAndDrivesRight()
        {
            using (GameDriver driver = new GameDriver())
            {
                GameInstance instance = StartLevel(driver, "Deathmatch/01");
                try
                {
                    Vehicle vehicle = instance.Players[0].Vehicle;
                    // One second at 60 steps a second.
                    Assert.True(Step(driver, instance, () => vehicle.IsSpawned, 60), "vehicle not spawned");

                    // Two seconds to land and settle, then half a second more, in which it must
                    // move less than 1 px.
                    Step(driver, instance, null, 120);
                    float fRestY = vehicle.Position.Y;
                    Step(driver, instance, null, 30);
                    Assert.InRange(fRestY, 875f, 885f); // the wheels' centres, 20 px above the floor at y = 900
                    Assert.InRange(vehicle.Position.Y, fRestY - 1f, fRestY + 1f);

                    float fStartX = vehicle.Position.X;
                    driver.Hold(Keys.Right);
                    Step(driver, instance, null, 20);
                    // Twenty steps is a third of a second, so this asks for more than 300 px a
                    // second.
                    Assert.True(vehicle.Position.X > fStartX + 100f, "moved from " + fStartX + " to " + vehicle.Position.X);
                    // Still on the floor, within 5 px of the rest band.
                    Assert.InRange(vehicle.Position.Y, 870f, 890f);
                    Assert.True(vehicle.IsAlive);
                }
                finally
                {
                    instance.Stop();
                }
            }
        }

        // Driving right from the start checkpoint into the level's hazard kills the vehicle there:
        // the row of four mines (30 damage each) on Campaign/01, the spikes on Campaign/05.
        [Theory]
        [InlineData("Campaign/01", 1260f, 1440f)]
        [InlineData("Campaign/05", 1500f, 1630f)]
        public void DrivingIntoAHazardKillsTheVehicle(string _strLevel, float _fHazardLeft, float _fHazardRight)
        {
            using (GameDriver driver = new GameDriver())
            {
                GameInstance instance = StartLevel(driver, _strLevel);
                try
                {
                    Vehicle vehicle = instance.Players[0].Vehicle;
                    Assert.True(Step(driver, instance, () => vehicle.IsSpawned, 60), "vehicle not spawned");
                    Step(driver, instance, null, 60);

                    driver.Hold(Keys.Right);
                    // Stops on death or 300 px past the hazard, at most 900 steps (15 s). The
                    // position check below allows 60 px either side of the hazard.
                    Step(driver, instance, () => !vehicle.IsAlive || vehicle.Position.X > _fHazardRight + 300f, 900);

                    Assert.False(vehicle.IsAlive, "alive at x = " + vehicle.Position.X + ", health " + vehicle.Health);
                    Assert.InRange(vehicle.Position.X, _fHazardLeft - 60f, _fHazardRight + 60f);
                    Assert.Equal(ExplodeReason.Damaged, vehicle.VehicleLastExplodeReason);
                    // The single death is counted in the match stats.
                    Assert.Equal(1, instance.MatchGamerStats.MatchGamerStatsData[0].Deaths);
                }
                finally
                {
                    instance.Stop();
                }
            }
        }

        // A spot and the crusher bar act on a vehicle whose wheel touches them, not on one
        // whose wheel is only within their bounding box (the wheel's centre 17 px out from the spot's corner, 23 px above the bar);
        // a Spot level with a single spot activates it again once it is picked up.
        [Fact]
        public void SensorsActOnTheVehiclesTheyTouchAndALoneSpotComesBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                GameInstance instance = SetUpLevel(driver, "Spot/01");
                Vehicle vehicle = instance.Players[0].Vehicle;
                // Keeps only the first of Spot/01's three spots.
                instance.Spots.RemoveRange(1, 2);
                instance.GameMode.Update(1f / 60f); // activates the only spot
                Spot spot = instance.ActiveSpot;
                Vector2 vCorner = spot.Light.Position - new Vector2(25f); // the spot is a 50 px square
                foreach (float fOffset in new[] { 17f, 10f })
                {
                    // The offset is taken on both axes, so the wheel's centre is fOffset × √2 from
                    // the corner: 17 gives 24.0 px (no touch), 10 gives 14.1 px (touch).
                    vehicle.Spawn(vCorner - new Vector2(26f + fOffset, fOffset)); // the right wheel is 26 px right of the vehicle
                    // One physics step first, so the contacts exist when the spot reads them.
                    instance.Physics.Step(1f / 180f, 2, 1);
                    spot.Update(1f / 60f);
                    // Order matters: the 17 px pass must leave the spot active, and only the 10 px
                    // pass picks it up.
                    Assert.Equal(fOffset * 1.414f > 20f, spot.IsActive); // the wheel's radius is 20 px
                    vehicle.Unspawn();
                }
                // The one pickup scores 100 for team 0.
                Assert.Equal(100, instance.GameMode.Teams[0].Score);

                // Runs on a worker thread with a 5 s limit, so a mode that loops looking for
                // another spot fails here instead of stalling the run.
                Assert.True(System.Threading.Tasks.Task.Run(() => instance.GameMode.Update(1f / 60f)).Wait(5000), "the mode hangs");
                Assert.Same(spot, instance.ActiveSpot);
                Assert.True(spot.IsActive);
                // Stopped before the next level is set up on the same game.
                instance.Stop();

                instance = SetUpLevel(driver, "CreditsPlayground");
                vehicle = instance.Players[0].Vehicle;
                vehicle.Start(); // as GameInstance.Start does, without the physics thread
                Vector2 vFrontBar = instance.CrusherBar.Position + new Vector2(0f, 675f); // the bottom bar, at 1.25 half screens
                foreach (float fGap in new[] { 23f, 19f })
                {
                    // Start leaves the vehicle unspawned, and so does each Unspawn.
                    Assert.False(vehicle.IsAlive);
                    // With the wheel 26 px right of the vehicle, its centre sits fGap px straight
                    // above the bar: 23 is clear of the 20 px radius, 19 overlaps it.
                    vehicle.Spawn(vFrontBar - new Vector2(26f, fGap));
                    instance.Physics.Step(1f / 180f, 2, 1);
                    instance.CrusherBar.Update(1f / 60f);
                    Assert.Equal(fGap < 20f, !vehicle.IsAlive);
                    vehicle.Unspawn();
                }
                instance.Stop();
            }
        }

        // The vehicle's shock wave pushes the ball at the ball's centre and does not spin it.
        [Fact]
        public void ShockWavePushesTheBallWithoutSpinningIt()
        {
            using (GameDriver driver = new GameDriver())
            {
                GameInstance instance = SetUpLevel(driver, "Smashball/01");
                Vehicle vehicle = instance.Players[0].Vehicle;
                vehicle.Start();
                Ball ball = instance.BallSpawners[0].Ball;
                ball.Spawn(Vector2.Zero); // in the air at its spawner
                ball.Update(0f);
                Vector2 vStart = ball.Position;
                float fStartAngle = ball.Light.Angle;
                // 120 px left at the ball's height, so the push is horizontal and through the
                // ball's centre.
                vehicle.Spawn(vStart - new Vector2(120f, 0f));
                instance.Physics.Step(1f / 180f, 2, 1);
                vehicle.EmitShockWave(1f, 0f);
                instance.Physics.Step(1f / 180f, 2, 1);
                ball.Update(1f / 180f);
                Assert.True(ball.Position.X > vStart.X, "not pushed right: " + vStart + " -> " + ball.Position);
                // Compared to 4 decimal places.
                Assert.Equal(fStartAngle, ball.Light.Angle, 4);
                instance.Stop();
            }
        }

        // as GameStateCampaignInGame: one player, pad one, the mode from the level
        private static GameInstance SetUpLevel(GameDriver _driver, string _strLevel)
        {
            GameInstance instance = new GameInstance(_driver.Game, _strLevel, new Dictionary<int, int> { { 0, 0 } }, false);
            // No physics thread is started here; the tests step the physics themselves.
            instance.SetupGameMode(null, null);
            return instance;
        }

        // set up as above, then Start
        private static GameInstance StartLevel(GameDriver _driver, string _strLevel)
        {
            GameInstance instance = SetUpLevel(_driver, _strLevel);
            instance.Start();
            return instance;
        }

        // one 60 Hz step: pad input read, then the instance updated (the in-game states' order); until the condition or the count
        private static bool Step(GameDriver _driver, GameInstance _instance, Func<bool> _condition, int _iFrames)
        {
            // The same GameTime is used for every step, so each step advances 1/60 s and the total
            // time stays zero.
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1d / 60d));
            for (int i = 0; i < _iFrames; i++)
            {
                // Checked before each step; a condition already true runs no step.
                if (_condition != null && _condition())
                {
                    return true;
                }
                _driver.Game.GamePadMgr.Update(time);
                _instance.Update(time);
            }
            return _condition != null && _condition();
        }
    }
}
