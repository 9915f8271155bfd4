/*
 * Renders one row of the online race list: name, author, start time, rider count, route length, a
 * lock for password races, a green bar for races the user is registered for, and a route profile
 * image. Initialize builds the children once. Set copies one race's data into them and requests a
 * relayout. LayoutChildren places them within the fixed 64-unit row height.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using UnityEngine.UI;
using LabelFactory = Sydenor.UI.Factories.LabelFactory;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRaceListItemView : UIListViewItem
    {
        private const string clockIconPath = "Images/Icons/icon-clock";
        private const string riderIconPath = "Images/Icons/icon-cyclist";
        private const string lengthIconPath = "Images/Icons/icon-dist";
        private const string lockIconPath = "Images/Icons/icon-lock";
        /// <summary>
        /// Row height, also used for the indicator bar and to derive the profile image height.
        /// </summary>
        public const float ViewHeight = 64.0f;

        private UILabel raceNameLabel;
        private UILabel raceAuthorLabel;
        private UIImageLabel raceStartLabel;
        private UIImageLabel ridersLabel;
        private UIImageLabel raceLengthLabel;
        private UIImage registeredIndicator;
        private UIImage passwordIcon;

        /// <summary>
        /// Loaded from the URL passed to Set and tinted with ProfileColor.
        /// </summary>
        private UICachedImageView profileImage;

        public int Id
        {
            get; private set;
        }

        protected override void Initialize()
        {
            base.Initialize();

            profileImage = UIRect.Create<UICachedImageView>(transform);
            profileImage.BackgroundColor = Colors.Clear;
            profileImage.PreserveAspect = false;
            profileImage.Tinted = true;
            registeredIndicator = UIRect.Create<UIImage>(transform);
            registeredIndicator.Size = new Vector2(8, ViewHeight);
            registeredIndicator.Color = Colors.Green;

            raceNameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            raceNameLabel.Alignment = TextAnchor.MiddleLeft;
            raceNameLabel.Size = new Vector2(300, 16);
            raceNameLabel.Color = Colors.White;

            raceAuthorLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
            raceAuthorLabel.Size = new Vector2(110, 14);
            raceAuthorLabel.Color = Colors.White;

            raceStartLabel = ImageLabelFactory.Create(transform, UnityEngine.Resources.Load<Sprite>(clockIconPath), null, 14, Fonts.DriveMonoExtraBold);
            raceStartLabel.Image.Size = raceStartLabel.Image.NativeSize / 2;
            raceStartLabel.HorizontalAlignment = HorizontalAlignment.Center;

            ridersLabel = ImageLabelFactory.Create(transform, UnityEngine.Resources.Load<Sprite>(riderIconPath), null, 16, Fonts.DriveMonoExtraBold);
            ridersLabel.Image.Size = new Vector2(16, 16);
            ridersLabel.HorizontalAlignment = HorizontalAlignment.Right;

            raceLengthLabel = ImageLabelFactory.Create(transform, UnityEngine.Resources.Load<Sprite>(lengthIconPath), null, 14, Fonts.DriveMonoExtraBold);
            raceLengthLabel.Image.Size = raceLengthLabel.Image.NativeSize / 2;
            raceLengthLabel.HorizontalAlignment = HorizontalAlignment.Right;

            passwordIcon = UIRect.Create<UIImage>(transform);
            passwordIcon.Sprite = UnityEngine.Resources.Load<Sprite>(lockIconPath);
            passwordIcon.Size = new Vector2(16, 16);
        }

        public void Set(int raceId, string raceName, string authorName, bool registered, string routeProfileUrl, bool passwordRequired, double routeLength, int ridersCount, DateTime startTimeUtc, UnitSystem unitSystem)
        {
            Id = raceId;
            // ProfileColor is read here, so a changed colour only shows after the next Set.
            profileImage.Color = ProfileColor;
            raceNameLabel.Text = raceName;
            raceAuthorLabel.Text = authorName;

            registeredIndicator.Hidden = !registered;

            profileImage.Url = routeProfileUrl;

            // Each image label is trimmed to its new text so the right-aligned labels sit against
            // the right edge and the lock icon can be placed against the riders label.
            raceLengthLabel.Text = routeLength.FormatDistance(unitSystem);
            raceLengthLabel.TrimSize();
            ridersLabel.Text = ridersCount.ToString();
            ridersLabel.TrimSize();
            // The start time is shown in the device's local time, in the current culture's default
            // format.
            raceStartLabel.Text = startTimeUtc.ToLocalTime().ToString();
            raceStartLabel.TrimSize();

            passwordIcon.Hidden = !passwordRequired;

            // Widths changed above, so positions must be recomputed.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The profile spans the full width at two-thirds of the row height, 64 * 20 / 30 ≈
            // 42.7, anchored to the bottom edge, where the start time also sits.
            profileImage.Size = new Vector2(Width, ViewHeight * 20 / 30.0f);
            profileImage.Layout(0.5f, 1, 0.5f, 1);
            registeredIndicator.Layout(0, 0, 0, 0);
            raceNameLabel.Layout(0, 0, 0, 0, 18, 14);
            raceAuthorLabel.Layout(0, 0, 0, 0, 18, 40);
            raceStartLabel.Layout(0.5f, 1, 0.5f, 1, bottomInset: 11);
            ridersLabel.Layout(1, 0, 1, 0, topInset: 11, rightInset: 18);
            // The lock is centred on the riders label and placed 10 to its left, so ridersLabel
            // must be laid out before these two lines.
            passwordIcon.Center = ridersLabel.Center;
            passwordIcon.Right = ridersLabel.Left - 10;
            raceLengthLabel.Layout(1, 0, 1, 0, topInset: 37, rightInset: 18);
        }

        /// <summary>
        /// Tint for the profile image, applied at each Set; defaults to Gray33.
        /// </summary>
        public Color ProfileColor { get; set; } = Colors.Gray33;
    }
}
