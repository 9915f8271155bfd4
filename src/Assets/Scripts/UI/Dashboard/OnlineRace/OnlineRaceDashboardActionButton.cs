/*
 * Drives the online race dashboard's action button, switching each frame between three overlaid
 * layouts: register/unregister with a countdown, start with a radial countdown, and in-progress
 * with elapsed race time. Initialize builds all three once under the button, and LayoutChildren
 * sizes each to the full button. Update picks the active layout from the seconds between the
 * selected race's start and the controller's server time, and from whether the logged-in user is
 * registered. DashboardController must be assigned before the first Update, because Update reads
 * it every frame without a null check.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using UnityEngine;
using Image = UnityEngine.UI.Image;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRaceDashboardActionButton : UIButton
    {
        private const string countdownIcon = "Images/Icons/icon-sanduhr";
        private const string countdownBackground = "Images/Backgrounds/race_countdown_background";
        private const string clockIcon = "Images/Icons/icon-clock";

        /// <summary>
        /// Three overlaid containers of the same size; on each frame a race is selected, Update
        /// activates one and deactivates the other two.
        /// </summary>
        private UIRect registerLayout;
        private UIRect startLayout;
        private UIRect inProgressLayout;

        private UILabel registerLabel;
        private UIImageLabel countdownLabel;

        private UILabel startLabel;
        private UILabel startCountdownLabel;
        private UIImage startCountdownBackground;

        private UIImageLabel raceTimeLabel;
        private UILabel inProgressStartLabel;

        public OnlineRacesDashboardViewController DashboardController { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            // Using the full height as the corner radius rounds both ends of the button.
            SetCornerRadius(Height);

            registerLayout = Create<UIRect>(transform);
            registerLabel = LabelFactory.Create(registerLayout.transform, 25, Fonts.WorkSansBlack);
            registerLabel.Size = new Vector2(225, 33);

            // Countdown with an icon, shown under the register label, with the icon drawn at half
            // the sprite's native size.
            countdownLabel = ImageLabelFactory.Create(registerLayout.transform, UnityEngine.Resources.Load<Sprite>(countdownIcon), null, 16, Fonts.DriveMonoExtraBold);
            countdownLabel.Image.Size = countdownLabel.Image.NativeSize / 2;
            countdownLabel.Space = 2;
            countdownLabel.Size = new Vector2(225, 20);

            startLayout = Create<UIRect>(transform);
            startLabel = LabelFactory.Create(startLayout.transform, 36, Fonts.WorkSansBlack);
            startLabel.Text = I18n.Dashboard.Get("startButton");
            startLabel.Alignment = TextAnchor.MiddleLeft;
            startLabel.Size = new Vector2(128, 45);
            startCountdownBackground = Create<UIImage>(startLayout.transform);
            startCountdownBackground.Sprite = UnityEngine.Resources.Load<Sprite>(countdownBackground);
            startCountdownBackground.Size = startCountdownBackground.NativeSize / 2;
            // A radial fill that starts at the top and runs counter-clockwise; Update sets
            // FillAmount so the ring reflects the remaining seconds out of 90.
            startCountdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            startCountdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            startCountdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            startCountdownBackground.ImageComponent.fillClockwise = false;
            // Made a child of the ring's image so LayoutChildren can centre the number inside the
            // ring.
            startCountdownLabel = LabelFactory.Create(startCountdownBackground.transform, 36, Fonts.DriveMonoExtraBold);

            inProgressLayout = Create<UIRect>(transform);
            inProgressStartLabel = LabelFactory.Create(inProgressLayout.transform, 36, Fonts.WorkSansBlack);
            inProgressStartLabel.Text = I18n.Dashboard.Get("startButton");
            inProgressStartLabel.Size = new Vector2(225, 33);

            raceTimeLabel = ImageLabelFactory.Create(inProgressLayout.transform, UnityEngine.Resources.Load<Sprite>(clockIcon), null, 16, Fonts.DriveMonoExtraBold);
            raceTimeLabel.Image.Size = raceTimeLabel.Image.NativeSize / 2;
            raceTimeLabel.Space = 2;
            raceTimeLabel.Size = new Vector2(225, 20);
        }

        protected override void Update()
        {
            base.Update();

            if (DashboardController.SelectedRace == null)
                return;

            var selectedRace = DashboardController.SelectedRace;
            var serverTimeUtc = DashboardController.ServerTimeUtc;

            // Seconds until start by the server clock, not the device clock; a start 75 s ahead
            // gives 75, and the value turns negative once the race has begun.
            var timeToStart = selectedRace.StartTimeUtc.Subtract(serverTimeUtc).TotalSeconds;

            // Race has started
            if (timeToStart < 0)
            {
                inProgressLayout.Active = true;
                registerLayout.Active = false;
                startLayout.Active = false;

                BackgroundColor = Colors.Green;
                // Math.Abs turns the negative offset into elapsed time, so -125 s is formatted as
                // 125 s since the start.
                raceTimeLabel.Label.Text = TimeFormatter.Format(Math.Abs(timeToStart), TimeFormat.Style1);
                raceTimeLabel.TrimSize();
                raceTimeLabel.Layout(0.5f, 0, 0.5f, 0, topInset: 20);
                raceTimeLabel.Label.Top = 2;

                return;
            }
            else if (DashboardController.SelectedRace.IsUserRegistered(DashboardController.LoggedUserId))
            {
                // Registered users see the countdown shifted up by one second; the unregistered
                // branch below does not add it.
                timeToStart += 1;

                // The unregister view stays only while the race is still Planned and more than 60
                // s away; any other status, or 60 s or less, switches to the start view even if
                // more time remains.
                if (selectedRace.Status == Backend.OnlineRace.OnlineRaceStatus.Planned && timeToStart > 60)
                {
                    registerLayout.Active = true;
                    inProgressLayout.Active = false;
                    startLayout.Active = false;

                    BackgroundColor = Colors.Orange;
                    registerLabel.Text = I18n.Dashboard.Get("unregisterButton");
                    countdownLabel.Label.Text = TimeFormatter.Format(timeToStart, TimeFormat.Style14);
                    countdownLabel.TrimSize();
                    countdownLabel.Layout(0.5f, 0, 0.5f, 0, topInset: 20);
                    countdownLabel.Label.Top = 1;
                }
                else
                {
                    registerLayout.Active = false;
                    inProgressLayout.Active = false;
                    startLayout.Active = true;

                    BackgroundColor = Colors.Green;
                    // Fraction of a 90 s window: 45 s gives 0.5, and values above 90 give a
                    // fraction above 1.
                    startCountdownBackground.FillAmount = (float)timeToStart / 90;
                    // Under 90 s the seconds are shown, rounded by ToString("0"), so 45.6 becomes
                    // "46"; from 90 s up only whole minutes are shown with an apostrophe, so 150 s
                    // gives (int)150 / 60 = 2, shown as 2'.
                    if (timeToStart < 90)
                    {
                        startCountdownLabel.FontSize = 36;
                        startCountdownLabel.Text = timeToStart.ToString("0");
                    }
                    else
                    {
                        startCountdownLabel.FontSize = 25;
                        startCountdownLabel.Text = $"{(int)timeToStart / 60}'";
                    }
                }
            }
            else
            {
                // Same thresholds as the registered branch, but the button is blue, shows the
                // register text and adds no extra second.
                if (selectedRace.Status == Backend.OnlineRace.OnlineRaceStatus.Planned && timeToStart > 60)
                {
                    registerLayout.Active = true;
                    inProgressLayout.Active = false;
                    startLayout.Active = false;

                    BackgroundColor = Colors.Blue;
                    registerLabel.Text = I18n.Dashboard.Get("registerButton");
                    countdownLabel.Label.Text = TimeFormatter.Format(timeToStart, TimeFormat.Style14);
                    countdownLabel.TrimSize();
                    countdownLabel.Layout(0.5f, 0, 0.5f, 0, topInset: 20);
                    countdownLabel.Label.Top = 1;
                }
                else
                {
                    registerLayout.Active = false;
                    inProgressLayout.Active = false;
                    startLayout.Active = true;

                    BackgroundColor = Colors.Green;
                    startCountdownBackground.FillAmount = (float)timeToStart / 90;
                    if (timeToStart < 90)
                    {
                        startCountdownLabel.FontSize = 36;
                        startCountdownLabel.Text = timeToStart.ToString("0");
                    }
                    else
                    {
                        startCountdownLabel.FontSize = 25;
                        startCountdownLabel.Text = $"{(int)timeToStart / 60}'";
                    }
                }
            }
        }

        /// <summary>
        /// Each layout gets the full button size so they overlap exactly; which one is visible is
        /// decided only in Update.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            registerLayout.Size = Size;
            registerLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            registerLabel.Layout(0.5f, 1f, 0.5f, 1f, bottomInset: 20f);

            startLayout.Size = Size;
            // The ring sits 7 in from the left edge, centred vertically, and the Start label
            // begins at 97, to its right. The countdown label is resized to the ring so its text
            // centres inside it, so the ring must be laid out first.
            startCountdownBackground.Layout(0f, 0.5f, 0f, 0.5f, 7);
            startCountdownLabel.Size = startCountdownBackground.Size;
            startCountdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            startLabel.Layout(0f, 0.5f, 0f, 0.5f, 97);

            inProgressLayout.Size = Size;
            inProgressLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            inProgressStartLabel.Layout(0.5f, 1f, 0.5f, 1f, bottomInset: 20f);
        }
    }
}
