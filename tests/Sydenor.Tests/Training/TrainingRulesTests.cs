/*
 * Checks the rules a ride rests on: which training samples count as valid, and how SplitsChecker
 * reports each split once and tracks its current index. It also checks how SplitsHelper ranks a
 * time slower than every given result, and that the finish line stops the rider at the route's
 * length. Only the last test needs a TrainingFixture, for the bike and the services a
 * RouteTraining takes.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Training.Splits;
using Xunit;

namespace Sydenor.Tests.Training
{
    /// <summary>The rules a ride rests on: which samples count, when a split is passed and its rank, the finish line.</summary>
    [Collection("IoC")]
    public class TrainingRulesTests
    {
        [Fact]
        public void SamplesCountOnlyWithinTheirBoundsAndWhileFresh()
        {
            // All samples are judged at 100 s: heart rate from 4.9 s earlier still counts, while
            // one exactly 5 s old does not.
            var now = TimeSpan.FromSeconds(100);
            Assert.True(new TrainingSample(SydenorAttribute.Power, 250, now).IsValid(now));
            Assert.True(new TrainingSample(SydenorAttribute.HeartRate, 140, now - TimeSpan.FromSeconds(4.9)).IsValid(now));
            Assert.False(new TrainingSample(SydenorAttribute.HeartRate, 140, now - TimeSpan.FromSeconds(5)).IsValid(now));
            // Power of 7000 and cadence of -1 fall outside the bounds, and NaN speed is refused,
            // yet a negative altitude is accepted.
            Assert.False(new TrainingSample(SydenorAttribute.Power, 7000, now).IsValid(now));
            Assert.False(new TrainingSample(SydenorAttribute.Cadence, -1, now).IsValid(now));
            Assert.False(new TrainingSample(SydenorAttribute.Speed, double.NaN, now).IsValid(now));
            Assert.True(new TrainingSample(SydenorAttribute.Altitude, -50, now).IsValid(now));
            // IsValid is called on a null reference and yields false instead of throwing, so it is
            // an extension method that treats null as invalid.
            Assert.False(((TrainingSample)null).IsValid(Clock.Now));
        }

        [Fact]
        public void ASplitIsPassedOnceWhenTheRiderCrossesIt()
        {
            var splits = new List<RouteDetailSplitData>
            {
                new RouteDetailSplitData { Distance = 400, Name = "Split 1" },
                new RouteDetailSplitData { Distance = 1000, Name = "Finish" },
            };
            var checker = new SplitsChecker(splits, null, 0);
            var passed = new List<int>();
            checker.SplitPassedAction = passed.Add;

            // At 399 the first split at 400 is not yet reached, and the current index stays 0.
            checker.Update(399);
            Assert.Empty(passed);
            Assert.Equal(0, checker.CurrectSplitIndex);
            checker.Update(400);
            checker.Update(450);
            Assert.Equal(new[] { 0 }, passed);
            // Right after the pass the current index is -1, and by 600 it is 1. Passing 450 did
            // not report split 0 a second time.
            Assert.Equal(-1, checker.CurrectSplitIndex);
            checker.Update(600);
            Assert.Equal(1, checker.CurrectSplitIndex);
            // At 1003, past the finish at 1000, split 1 is reported; with no results supplied, the
            // finish results stay null.
            checker.Update(1003);
            Assert.Equal(new[] { 0, 1 }, passed);
            Assert.Null(checker.FinishSplitResults);
        }

        [Fact]
        public void ASplitTimeSlowerThanAWindowOfResultsRanksAfterItsLastPosition()
        {
            var results = new List<UserSplitResultData>();
            for (int position = 40; position <= 42; position++)
                results.Add(new UserSplitResultData { Position = position, Time = TimeSpan.FromSeconds(position) });

            // Positions 40 to 42 have times of 40 to 42 s. A time of 50 s is slower than all of
            // them, so it ranks one after the last position, at 43.
            Assert.Equal(43, SplitsHelper.GetSplitRank(50, results));
        }

        [Fact]
        public void TheFinishLineStopsTheRiderAtTheRoutesEnd()
        {
            using var fixture = new TrainingFixture();
            var ride = new RouteTraining(TrainingFixture.Route(), TrainingFixture.User(7, "anna"), true);
            var crossed = 0;
            ride.MainRider.FinishLineCrossed += () => crossed++;
            ride.Start();
            // The rider is placed 1 before the end so the next updates carry them over the line.
            ride.MainRider.RouteDistance = ride.Route.Length - 1;

            Assert.True(TrainingFixture.RunUntil(() => ride.MainRider.IsAtFinish, 5, ride.Update));
            // A further half second of updates checks that the crossing is counted once and that
            // the distance stays at the route length.
            TrainingFixture.RunUntil(() => false, 0.5, ride.Update);

            Assert.Equal(1, crossed);
            Assert.Equal(ride.Route.Length, ride.MainRider.RouteDistance);
            Assert.NotEqual(DateTime.MinValue, ride.MainRider.FinishTimeUtc);
        }
    }
}
