/*
 * These tests drive a free ride and a route ride on the simulated trainer.
 * TrainingFixture.RunUntil takes a condition, a limit and, optionally, the ride's Update, and its
 * result tells whether the condition was met in time. Each test gets its own fixture. Its
 * Activities record captures what a finished ride saves and sends, so the tests can check the end
 * of a ride without a real store or server.
 */
using System;
using System.Linq;
using PeldaRia.Video;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training;
using Xunit;

namespace Sydenor.Tests.Training
{
    /// <summary>Free and route rides on the simulated trainer: time and distance, pause and resume, the activity at the end.</summary>
    [Collection("IoC")]
    public class TrainingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets a fresh
        /// fixture, and Dispose releases it.
        /// </summary>
        private readonly TrainingFixture fixture = new TrainingFixture();

        public void Dispose() => fixture.Dispose();

        [Fact]
        public void FreeRideOnTheSimulatorAdvancesTimeAndDistance()
        {
            var ride = new FreeRideTraining(TrainingFixture.User(7, "anna"));
            // A ride that has not started cannot be paused, so Pause reports false.
            Assert.False(ride.Pause());
            Assert.True(ride.Start());

            // Update is called until three seconds of ride time have passed, within the limit of
            // 6.
            Assert.True(TrainingFixture.RunUntil(() => ride.Time >= 3, 6, ride.Update));

            // 150 W on a flat road: speeding up by at most 1 m/s each second
            Assert.InRange(ride.MainRider.Speed, 2, 3.1);
            // Speed climbs by at most 1 m/s each second, to about 3 m/s, so about three seconds
            // cover roughly 3 to 6 m.
            Assert.InRange(ride.MainRider.Distance, 3, 6);
            Assert.InRange(ride.MainRider.GetCurrentValue(SydenorAttribute.Power), 120, 180);
            // At least two power samples are expected in the buffer after three seconds of riding.
            Assert.True(ride.MainRider.SamplesBuffers[SydenorAttribute.Power].Count >= 2);
        }

        [Fact]
        public void PauseStopsTheRideAndResumeKeepsThePause()
        {
            var ride = new FreeRideTraining(TrainingFixture.User(7, "anna"));
            ride.Start();
            TrainingFixture.RunUntil(() => ride.Time >= 1, 3, ride.Update);

            Assert.True(ride.Pause());
            Assert.True(ride.IsPaused);
            ride.Update(); // the rider catches up with the moment of the pause
            var time = ride.Time;
            var distance = ride.MainRider.Distance;
            // The condition never holds, so this just keeps calling Update for the whole limit
            // while the ride stays paused.
            TrainingFixture.RunUntil(() => false, 1, ride.Update);
            Assert.Equal(time, ride.Time);
            Assert.Equal(distance, ride.MainRider.Distance);
            // TotalTime keeps counting through the pause while Time stands still, so the roughly
            // one-second wait shows as the gap between them.
            Assert.True(ride.TotalTime > ride.Time + 0.9);

            Assert.True(ride.Resume());
            // Once the ride is running again there is nothing to resume, so the second call fails.
            Assert.False(ride.Resume());
            // The one recorded pause starts at the ride time frozen above. Its duration covers the
            // one-second wait plus overhead.
            var pause = Assert.Single(ride.Pauses);
            Assert.Equal(time, pause.StartTime, 3);
            Assert.InRange(pause.Duration, 0.9, 2);
            TrainingFixture.RunUntil(() => ride.Time >= time + 0.5, 3, ride.Update);
            Assert.True(ride.MainRider.Distance > distance);
        }

        [Fact]
        public void ARideShorterThanTheMinimumIsNotSaved()
        {
            var ride = new FreeRideTraining(TrainingFixture.User(7, "anna"));
            ride.Start();
            TrainingFixture.RunUntil(() => ride.Time >= 1, 3, ride.Update);

            // Finish succeeds once, and a second call on a finished ride reports false.
            Assert.True(ride.Finish());
            Assert.True(ride.IsFinished);
            Assert.False(ride.Finish());
            // About one second is below ActivityMinDuration, so the finished ride leaves nothing
            // in Saved.
            Assert.Empty(fixture.Activities.Saved);
        }

        [Fact]
        public void TheEndOfARideSavesItsActivityAndSendsIt()
        {
            // The activity type and RouteName are what build the activity name "Warm Up - Test
            // climb" checked below.
            var ride = new FreeRideTraining(TrainingFixture.User(7, "anna"), ActivityType.Warmup) { RouteName = "Test climb" };
            ride.Start();
            TrainingFixture.RunUntil(() => ride.Time >= 2, 4, ride.Update);
            ride.Pause();
            ride.Resume();
            // The ride is run to half a second past ActivityMinDuration, so it is long enough to
            // be saved.
            TrainingFixture.RunUntil(() => ride.Time >= BaseTraining<Sydenor.Backend.Training.Riders.FreeRideRider>.ActivityMinDuration + 0.5, 40, ride.Update);

            Assert.True(ride.Finish());
            // Sending happens after Finish returns, so the test waits up to 5 for Sent to fill,
            // with no ride Update to call.
            Assert.True(TrainingFixture.RunUntil(() => fixture.Activities.Sent.Count > 0, 5));

            var activity = fixture.Activities.Sent.Single();
            Assert.Contains(activity, fixture.Activities.Saved);
            Assert.Equal("Warm Up - Test climb", activity.Name);
            Assert.Equal(7, activity.UserId);
            Assert.Equal(ride.MainRider.Distance, activity.Distance);
            Assert.True(activity.Distance > 100);
            Assert.Single(activity.Pauses);
            // The power series of a ride just past the minimum should hold 30 to 32 points, and
            // its last point should be near the simulator's 150 W.
            Assert.InRange(activity.Timeseries[SydenorAttribute.Power].Count, 30, 32);
            Assert.InRange(activity.Timeseries[SydenorAttribute.Power].Last(), 120, 180);
        }

        [Fact]
        public void RouteRideClimbsTheRouteWithTheVideoFollowing()
        {
            var route = TrainingFixture.Route();
            var ride = new RouteTraining(route, TrainingFixture.User(7, "anna"), false) { RealityLevel = 1 };
            // The two points map 1000 m of route to 200 s of video, which is 5 m per second. At 30
            // frames a second that gives 6 frames per metre, so the rider at 4 m is at frame 24.
            var sync = new VideoPointsSync(new[] { new VideoPoint { Distance = 0, Time = 0 }, new VideoPoint { Distance = 1000, Time = 200 } }, 30);
            ride.Start();

            Assert.True(TrainingFixture.RunUntil(() => ride.Time >= 3, 6, ride.Update));

            var rider = ride.MainRider;
            Assert.InRange(rider.RouteDistance, 2, 6);
            // The ride starts at the route's beginning, so the rider's own distance and its route
            // distance agree.
            Assert.Equal(rider.Distance, rider.RouteDistance, 6);
            Assert.True(rider.Climb > 0);
            // The fixture's route rises at a steady 2% from 1000 m. At 4 m the expected altitude
            // is 1000 + 0.02 × 4 = 1000.08.
            Assert.Equal(0.02, ride.Route.GetSlope(rider.RouteDistance), 3);
            Assert.Equal(1000 + 0.02 * rider.RouteDistance, rider.GetCurrentValue(SydenorAttribute.Altitude), 1);
            // the video's frame where the rider is: 5 m of route a second of video at 30 frames a second
            Assert.Equal(rider.RouteDistance / 5 * 30, sync.GetVideoFrameAtDistance((float)rider.RouteDistance), 1);
        }
    }
}
