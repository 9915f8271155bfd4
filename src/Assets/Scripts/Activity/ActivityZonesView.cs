/*
 * Shows power and heart-rate zone charts as pages of a rounded page view, with two arrow buttons
 * over it. AddZoneValues creates a chart for each supplied data set through the subclass factory
 * and hides the arrows unless there are at least two pages. Both arrows call NextPage, which
 * toggles between the first page and the one after it.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.UI.Activity.Zones;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityZonesViewBase : UIView
    {
        const string prevButtonIcon = "Images/Icons/arrow-left";
        const string nextButtonIcon = "Images/Icons/arrow-right";

        const int width = 447;

        UIPageView pageView;
        ZonesChartViewBase powerZones;
        ZonesChartViewBase heartRateZones;

        protected abstract int ViewHeight { get; }
        /// <summary>
        /// Factory for each chart page; the desktop and mobile subclasses return their own chart
        /// type.
        /// </summary>
        protected abstract ZonesChartViewBase CreateZonesChartView();

        public UIButton PrevButton { get; private set; }
        public UIButton NextButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, ViewHeight);

            pageView = UIRect.Create<UIPageView>(transform);
            pageView.SetCornerRadius(16f);
            pageView.BackgroundColor = Colors.DarkGray;
            pageView.MaskChildren = true;

            PrevButton = UIRect.Create<UIButton>(pageView.transform);
            PrevButton.AddComponent<MouseOverPointer>();
            PrevButton.Size = new Vector2(24f, 48f);
            PrevButton.CornerRadius = Vector4.one * 10f;
            PrevButton.BackgroundColor = Colors.Clear;
            PrevButton.Image.Size = PrevButton.Size;
            PrevButton.Image.Sprite = Resources.Load<Sprite>(prevButtonIcon);
            PrevButton.Image.Color = Colors.White25;
            // The previous arrow also calls NextPage, so with two pages either arrow switches to
            // the other page.
            PrevButton.OnClick.AddListener(NextPage);

            NextButton = UIRect.Create<UIButton>(pageView.transform);
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(24f, 48f);
            NextButton.CornerRadius = Vector4.one * 10f;
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = PrevButton.Size;
            NextButton.Image.Sprite = Resources.Load<Sprite>(nextButtonIcon);
            NextButton.Image.Color = Colors.White25;
            NextButton.OnClick.AddListener(NextPage);
        }

        /// <summary>
        /// From page 0 it shows the next page, and from any other page the previous one. With three
        /// or more pages, these buttons reach only the first two.
        /// </summary>
        public void NextPage()
        {
            if (pageView.CurrentPage == 0)
            {
                pageView.ShowNextPage();
            }
            else
            {
                pageView.ShowPreviousPage();
            }
        }

        /// <summary>
        /// The power page is added only when powerZonesTime is non-null, and the heart-rate page
        /// only when hrZonesTime is non-null. The percent lists go with them to SetZones unchecked.
        /// Each call adds further pages.
        /// </summary>
        public void AddZoneValues(List<double> powerZonesTime,
            List<double> powerZonesPercent,
            List<double> hrZonesTime = null,
            List<double> hrZonesPercent = null)
        {
            if (powerZonesTime != null)
            {
                powerZones = CreateZonesChartView();
                powerZones.SetZones(SydenorAttribute.Power, powerZonesTime, powerZonesPercent);
                pageView.AddPage(powerZones);
            }

            if (hrZonesTime != null)
            {
                heartRateZones = CreateZonesChartView();
                heartRateZones.SetZones(SydenorAttribute.HeartRate, hrZonesTime, hrZonesPercent);
                pageView.AddPage(heartRateZones);
            }

            // With only power data, PageCount is 1 and both arrows are hidden.
            PrevButton.Hidden = NextButton.Hidden = pageView.PageCount < 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The page view fills this card, and the arrows are inset 16 pixels from its two side
            // edges.
            pageView.Size = Size;
            PrevButton.Layout(0, 0.5f, 0, 0.5f, 16, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 16, 0);
        }
    }
}
