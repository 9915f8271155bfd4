/*
 * Shows the selected online race's details in a masked, rounded panel, through a shared base with
 * desktop and mobile variants that differ in insets, stack height and whether an author line
 * appears. The base builds a vertical stack with the race name and start time. The rider count,
 * start-list button and lock icon are placed outside that stack. Set fills in the texts, and each
 * variant's LayoutChildren positions the pieces. The start-list button reports the selected race's
 * id through ShowStartList.
 */
using Sydenor.Backend.OnlineRace;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRaceDetailViewBase : UIView
    {
        private const string clockIconPath = "Images/Icons/icon-clock";
        private const string riderIconPath = "Images/Icons/icon-cyclist";
        private const string lockIconPath = "Images/Icons/icon-lock";

        protected UIRect raceInfo;
        protected UIImageLabel raceRidersLabel;

        protected UIImage passwordIcon;

        public Action<int?> ShowStartList { get; set; }
        public OnlineRacesDashboardViewController DashboardController { get; set; }
        public UIButton StartListButton { get; private set; }

        private VerticalLayoutGroup layout;
        private UILabel raceNameLabel;
        private UIImageLabel startTimeLabel;

        protected override void Initialize()
        {
            base.Initialize();

            MaskChildren = true;
            SetCornerRadius(16);
            BackgroundColor = Colors.Black80;

            raceInfo = UIRect.Create<UIRect>(transform);
            raceInfo.Size = new Vector2(255, 85);
            layout = raceInfo.AddComponent<VerticalLayoutGroup>();
            // Children keep the heights they set themselves instead of being resized by the group.
            layout.childControlHeight = false;

            raceNameLabel = LabelFactory.Create(raceInfo.transform, 25, FontTypeFace.Proportional);
            // The name shrinks from 25 down to 14 to fit, and is cut off at the bottom rather than
            // overflowing.
            raceNameLabel.TextComponent.resizeTextForBestFit = true;
            raceNameLabel.TextComponent.resizeTextMinSize = 14;
            raceNameLabel.TextComponent.resizeTextMaxSize = 25;
            raceNameLabel.Color = Colors.White;
            raceNameLabel.Alignment = TextAnchor.MiddleLeft;
            raceNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            layout.spacing = 10;

            startTimeLabel = ImageLabelFactory.Create(raceInfo.transform, UnityEngine.Resources.Load<Sprite>(clockIconPath), null, 19);
            startTimeLabel.Label.Color = Colors.White;
            startTimeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            startTimeLabel.Image.Size = new Vector2(20, 20);
            startTimeLabel.Label.Width = 371;
            startTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;

            raceRidersLabel = ImageLabelFactory.Create(transform, UnityEngine.Resources.Load<Sprite>(riderIconPath), null, 19);
            raceRidersLabel.name = "raceRidersLabel";
            raceRidersLabel.Label.Color = Colors.White;
            raceRidersLabel.Label.Alignment = TextAnchor.MiddleLeft;
            raceRidersLabel.Image.Size = new Vector2(20, 20);
            raceRidersLabel.Label.Width = 100;
            raceRidersLabel.HorizontalAlignment = HorizontalAlignment.Left;

            StartListButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("startListButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            StartListButton.name = "StartListButton";
            StartListButton.OnClick.AddListener(() =>
            {
                // The null-conditionals pass null to ShowStartList when there is no controller or
                // no selected race, and nothing happens if no handler is set.
                ShowStartList?.Invoke(DashboardController?.SelectedRace?.Id);
            });

            passwordIcon = UIRect.Create<UIImage>(transform);
            passwordIcon.Sprite = UnityEngine.Resources.Load<Sprite>(lockIconPath);
            passwordIcon.Size = new Vector2(22, 22);
        }

        /// <summary>
        /// authorName is not used here; the desktop variant shows it. The start time is converted
        /// to the device's local time and printed in the current culture's default format.
        /// </summary>
        public virtual void Set(string raceName, string authorName, DateTime startTimeUtc, int riders, bool passwordRequired)
        {
            raceNameLabel.Text = raceName;
            startTimeLabel.Label.Text = startTimeUtc.ToLocalTime().ToString();
            raceRidersLabel.Label.Text = riders.ToString();
            // The lock icon is shown only for races that need a password.
            passwordIcon.Hidden = !passwordRequired;
        }
    }

    public class OnlineRaceDetailViewDesktop : OnlineRaceDetailViewBase
    {
        private UILabel raceAuthorLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Created after the base stack's children, so the author line appears below the start
            // time in the vertical layout.
            raceAuthorLabel = LabelFactory.Create(raceInfo.transform, 16, FontTypeFace.Proportional);
            raceAuthorLabel.Color = Colors.LightGray;
            raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public override void Set(string raceName, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired)
        {
            base.Set(raceName, authorName, startTimeUtc, rider, passwordRequired);
            // The localized string is used as a format pattern, with the author name as its first
            // argument.
            raceAuthorLabel.Text = string.Format(I18n.Dashboard.Get("raceAuthorLabel"), authorName);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceInfo.Layout(leftInset: 23, topInset: 40);
            // Width is set after positioning so the block keeps a 23 inset on both sides; a
            // 400-wide panel gives 354.
            raceInfo.Width = Width - 23 * 2;
            StartListButton.Layout(1, 1, 1, 1, rightInset: 25, bottomInset: 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 23, bottomInset: 18);
            passwordIcon.Layout(1, 0, 1, 0, topInset: 20, rightInset: 25);
        }
    }

    public class OnlineRaceDetailViewMobile : OnlineRaceDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            // The mobile stack is shorter, 60 instead of 85.
            raceInfo.Height = 60;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceInfo.Layout(leftInset: 20, topInset: 16);
            // Same pattern as the desktop layout with a 20 inset on each side; a 300-wide panel
            // gives 260.
            raceInfo.Width = Width - 20 * 2;
            StartListButton.Layout(1, 1, 1, 1, rightInset: 20, bottomInset: 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 20, bottomInset: 18);
            passwordIcon.Layout(1, 0, 1, 0, topInset: 20, rightInset: 25);
        }
    }
}
