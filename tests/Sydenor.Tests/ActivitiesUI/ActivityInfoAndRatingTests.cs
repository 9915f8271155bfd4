using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Activity;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>The activity detail's values and route rating views in the engine stand-in.</summary>
    [Collection("Engine")]
    public class ActivityInfoAndRatingTests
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
