using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Activity;
using Sydenor.UI.Activity;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>The views of the activity detail screen (zones, values, route rating, upload state) in the engine stand-in.</summary>
    [Collection("Engine")]
    public class ActivityDetailViewsTests
    {
        private static string[] Texts(Component view) =>
            view.GetComponentsInChildren<UILabel>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToArray();

        private static T Create<T>() where T : UIRect
        {
            var view = UIRect.Create<T>();
            PlayerLoop.RunFrame();
            return view;
        }

        [Fact]
        public void ZonesShowAPageOfColumnsForPower_AndOneForHeartRateWithButtonsBetweenThem()
        {
            var powerOnly = Create<ActivityZonesViewDesktop>();
            powerOnly.AddZoneValues(new List<double> { 60, 1800, 30 }, new List<double> { 3.2, 95.2, 1.6 });

            Assert.Equal(1, powerOnly.GetComponentInChildren<UIPageView>().PageCount);
            Assert.True(powerOnly.PrevButton.Hidden && powerOnly.NextButton.Hidden);
            Assert.Equal(new[] { "3.2%", "0:01:00", "Z1", "95.2%", "0:30:00", "Z2", "1.6%", "0:00:30", "Z3", "Power zones" }, Texts(powerOnly));

            var both = Create<ActivityZonesViewDesktop>();
            both.AddZoneValues(new List<double> { 60, 30 }, new List<double> { 66.7, 33.3 }, new List<double> { 90 }, new List<double> { 100 });
            var pages = both.GetComponentInChildren<UIPageView>();

            Assert.Equal(2, pages.PageCount);
            Assert.False(both.NextButton.Hidden);
            Assert.Equal(new[] { "100.0%", "0:01:30", "Z1", "Heart rate zones" }, Texts(pages.GetPage(1)));
            both.NextButton.OnClick.Invoke();
            Assert.Equal(1, pages.CurrentPage);
            both.PrevButton.OnClick.Invoke();
            Assert.Equal(0, pages.CurrentPage);
        }

        [Fact]
        public void TheUploadStateOffersToUploadAgainAfterAnError_AndTheTrainingDiaryAfterSuccess()
        {
            var state = Create<ActivityImportStateViewDesktop>();
            int reuploads = 0, diaryOf = 0;

            state.Set(ActivityImportState.Importing, 0, id => diaryOf = id, () => reuploads++);
            Assert.True(state.ActionButton.Hidden);
            Assert.Contains("Uploading…", Texts(state));

            state.Set(ActivityImportState.Error, 0, id => diaryOf = id, () => reuploads++);
            Assert.Contains("Upload failed", Texts(state));
            Assert.Equal("Upload again", state.ActionButton.Text);
            state.ActionButton.OnClick.Invoke();

            state.Set(ActivityImportState.Success, 9001, id => diaryOf = id, () => reuploads++);
            Assert.Contains("Uploaded", Texts(state));
            Assert.Equal("Training diary", state.ActionButton.Text);
            state.ActionButton.OnClick.Invoke();

            Assert.Equal((1, 9001), (reuploads, diaryOf));
        }

        [Fact]
        public void TheActivityValuesAreFormatted_AndAMissingMeasurementShowsADash()
        {
            var info = Create<ActivityInfoViewDesktop>();
            var start = new DateTime(2026, 5, 20, 8, 30, 0);

            info.Set(start, 3, 61.25, 0.8123, double.NaN, 88.4, 212.6, 8.5, UnitSystem.Metric, 3725, 3600, 25340, double.NaN, 412, 812000);

            Assert.Equal(new[]
            {
                start.ToShortDateString(), start.ToShortTimeString(), "3", "Difficulty", "61.3", "TSS", "0.81", "IF", "Your metrics",
                "-", "BPM", "88", "RPM", "213", "W", "30.6", "KM/H", "Total", "1:02:05", "Moving", "1:00:00",
                "25.34 km", "-", "412 m", "812 kJ"
            }, Texts(info));
        }

        [Fact]
        public void ARatingIsSentOnceForEachNewValue_WithTheWaitingIndicatorUntilTheRouteIsRefreshed()
        {
            var rating = Create<ActivityRatingViewDesktop>();
            var sent = new List<int>();
            rating.Set(sent.Add);
            var waiting = rating.GetComponentsInChildren<UIWaitingIndicatorView>(true).Single();
            var fourthStar = rating.GetFirstButton().transform.parent.GetChild(3).GetComponent<UnityEngine.UI.Button>();

            fourthStar.onClick.Invoke();
            Assert.False(waiting.Hidden);
            rating.SetWaitingIndicator(false);
            fourthStar.onClick.Invoke();
            rating.GetFirstButton().onClick.Invoke();

            Assert.Equal(new[] { 4, 1 }, sent);
        }
    }
}
