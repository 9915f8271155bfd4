using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.Backend.Activity;
using Sydenor.UI.Activity;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>The views of the activity detail screen (zones, values, upload state) in the engine stand-in.</summary>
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
    }
}
