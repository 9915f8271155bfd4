/*
 * Builds the shared dashboard screen and leaves the route and race content to subclasses. Awake
 * attaches a DashboardScreenController, and Initialize reads it when it creates the child views
 * (background, altitude chart, menu button, training-type toggle, current values, user view,
 * content container, start indicator) and hooks their events to controller methods. The toggle
 * index picks ShowRouteDashboard or ShowRaceDashboard, and Start opens the route dashboard first.
 * Every frame, Update fades the background toward a target alpha. SetUserData feeds the user view
 * and the subscription button. OnEscape sends Escape to a dialog, to a pending start, or to the
 * menu.
 */
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using Sydenor.UI.Common;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.OnlineRace;
using Sydenor.UI.Dashboard.User;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
    public abstract class DashboardScreenBase : BaseScreen
    {
        private AltitudeChartView altitudeChart;
        protected UserView userView;
        protected CurrentValuesView currentValues;
        protected UIWaitingIndicatorView startIndicator;
        protected DashboardScreenController Controller { get; set; }
        public UIRawImage BackgroundImage { get; private set; }
        /// <summary>
        /// Update recomputes this every frame, so any value set from outside lasts at most one
        /// frame.
        /// </summary>
        public float TargetBackgroundAlpha { get; set; }
        public UIRect Content { get; private set; }
        public UIButton SubscriptionButton { get; private set; }
        public UIToggleBar TrainingTypeToggleBar { get; private set; }
        protected UIButton menuButton;
        public Transform CurrentView { get; protected set; }

        public abstract void ShowRouteDashboard();
        public abstract void ShowRaceDashboard();
        
        protected override void Awake()
        {
            base.Awake();

            // The controller sits on the same GameObject, and the listeners wired in Initialize
            // call into it.
            this.Controller = this.AddComponent<DashboardScreenController>();
        }

        protected override void Start()
        {
            base.Start();

            // This matches the toggle's initial SelectedIndex of 0, which Initialize sets before
            // it attaches the ChangeTrainingType listener.
            ShowRouteDashboard();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.BackgroundImage = UIRect.Create<UIRawImage>(this.transform);
            // Update fades the alpha of this texture in and out. It does not swap the texture.
            this.BackgroundImage.Texture = Resources.Load<Texture>("Images/Backgrounds/background_login");

            this.altitudeChart = UIRect.Create<AltitudeChartView>(this.transform);
            // The dashboard controller gets direct access to the chart's own controller.
            this.Controller.AltitudeChartController = this.altitudeChart.Controller;

            
            this.menuButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>("Images/Icons/b-icon-menu"), ButtonSize.Plain, ButtonStyle.Round);
            // The icon is drawn at half its native pixel size.
            this.menuButton.Image.Size = this.menuButton.Image.NativeSize / 2;
            this.menuButton.name = "menuButton";

            this.menuButton.OnClick.AddListener(this.Controller.ShowMenu);

            this.TrainingTypeToggleBar = ToggleBarFactory.Create(transform, new string[] { I18n.Dashboard.Get("trainingTypeRoute"), I18n.Dashboard.Get("trainingTypeRace") });
            TrainingTypeToggleBar.name = "TrainingTypeToggleBar";
            // Index 0 (route) is selected first. The label order above fixes 0 as route and 1 as
            // race.
            TrainingTypeToggleBar.SelectedIndex = 0;
            TrainingTypeToggleBar.Inset = 40;
            TrainingTypeToggleBar.Width = 266;

            this.currentValues = UIRect.Create<CurrentValuesView>(this.transform);
            this.currentValues.ConnectTrainerAction = Controller.ShowDevicesScreen;

            this.userView = UIRect.Create<UserView>(this.transform);
            userView.Size = new Vector2(368, 96);
            this.userView.SettingsButtonClicked += Controller.ShowUserSettings;

            TrainingTypeToggleBar.OnValueChanged.AddListener(ChangeTrainingType);
            // Adding a Unity Button makes the whole user view clickable. Both this click and the
            // view's own settings event open user settings.
            this.userView.AddComponent<Button>().onClick.AddListener(Controller.ShowUserSettings);
            this.Content = UIRect.Create<UIRect>(this.transform);

            this.startIndicator = UIRect.Create<UIWaitingIndicatorView>(this.transform);
            this.startIndicator.Z = -500;
            this.startIndicator.SetTarget(this);
        }

        private void ChangeTrainingType(int trainingType)
        {
            // Index 0 shows the route dashboard and index 1 the race dashboard. Any other index
            // leaves the current content as it is.
            switch (trainingType)
            {
                case 0:
                    ShowRouteDashboard();
                    break;
                case 1:
                    ShowRaceDashboard();
                    break;
                default:
                    break;
            }
        }

        public void SetUserData(UserData userData)
        {
            this.userView.SetUserData(userData);
            // userData must not be null, because its Subscription is read directly.
            SetSubscription(userData.Subscription);
        }

        public virtual void SetSubscription(Backend.User.Subscription.UserSubscriptionData subscription)
        {
            // When the config turns subscription checks off, the button is never created or
            // removed.
            if (!Backend.Settings.AppConfig.CheckSubscription)
            {
                return;
            }
            
            if(Backend.User.Subscription.UserSubscriptionHelper.HasSubscription(subscription))
            {
                // A user with a subscription loses any existing button.
                if (this.SubscriptionButton != null)
                {
                    Destroy(SubscriptionButton.gameObject);
                }
            }
            else
            {
                // The button is created once and reused on later calls. After that, only its text
                // and width change.
                if (SubscriptionButton == null)
                {
                    this.SubscriptionButton = ButtonFactory.CreateYellow(this.transform, null, null);
                    this.SubscriptionButton.name = "SubscriptionButton";
                    this.SubscriptionButton.OnClick.AddListener(Controller.ShowSubscriptionWebPage);
                }

                if (Backend.User.Subscription.UserSubscriptionHelper.HasTrial(subscription))
                {
                    this.SubscriptionButton.Text = "Trial";
                }
                else
                {
                    this.SubscriptionButton.Text = I18n.Dashboard.Get("upgradeButton");
                }

                this.SubscriptionButton.SetPreferredWidth();

                // This asks for a relayout, so LayoutChildren places the new or resized button.
                this.NeedsLayoutChildren = true;
            }
        }

        protected override void Update()
        {
            base.Update();

            // The target is 0 only when the route tab is selected and the controller's map has
            // finished loading. The race tab, a missing map or a map still loading all give 1.
            this.TargetBackgroundAlpha = this.TrainingTypeToggleBar.SelectedIndex == 0 ? (this.Controller.Map == null ? 1.0f : (this.Controller.Map.MapLoaded ? 0 : 1.0f)) : 1.0f;
            if (this.BackgroundImage.Color.a != this.TargetBackgroundAlpha)
            {
                Color c = this.BackgroundImage.Color;
                // The alpha moves 0.05 per frame, so a full fade takes about 20 frames. Because
                // the target is always 0 or 1, clamping lets the exact != check end. For example,
                // 0.02 steps to -0.03 and is clamped to 0.
                c.a += this.TargetBackgroundAlpha > this.BackgroundImage.Color.a ? 0.05f : -0.05f;
                if (c.a < 0)
                {
                    c.a = 0;
                }
                if (c.a > 1)
                {
                    c.a = 1;
                }
                this.BackgroundImage.Color = c;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The background is sized to fill the screen, then centred.
            UIUtils.SetImageSizeToFill(this.BackgroundImage, this.Width, this.Height);

            this.BackgroundImage.Center = this.Size / 2;

            this.altitudeChart.Width = this.Width;
            this.altitudeChart.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            // The menu button is scaled and laid out before the subscription button, because that
            // button's position reads menuButton.Left.
            this.menuButton.SetScale(Controller.GetUIScale());
            this.menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);

            this.TrainingTypeToggleBar.Layout(1, 1, 1, 1, 0, 0, 11, 35);

            if(this.SubscriptionButton != null)
            {
                // The value passed is Width - menuButton.Left + 10. For example, 1920 - 1850 + 10
                // = 80, which ties the button to the menu button's left edge.
                this.SubscriptionButton.Layout(1, 0, 1, 0, 0, 10, this.Width - this.menuButton.Left + 10, 0);
            }
            this.userView.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            this.currentValues.Layout(0, 0, 0, 0, 10, 10, 0, 0);
        }

        public override void OnEscape()
        {
            // Escape is ignored while another screen is on top of this one.
            if (!this.IsOnTop)
            {
                return;
            }

            OnlineRacesDashboardViewBase onlineRacesDashboardView = this.transform.GetComponentInChildren<OnlineRacesDashboardViewBase>();
            // The priority is an open online-race dialog first, then a start in progress, then the
            // menu. Whenever any dialog is shown, Escape goes to the password dialog.
            if (onlineRacesDashboardView != null && onlineRacesDashboardView.DialogsView.IsAnyDialogDisplayed)
            {
                OnlineRacePasswordDialog dialog = onlineRacesDashboardView.DialogsView.GetDialog<OnlineRacePasswordDialog>();
                dialog.OnEscape();
            }
            else if (!startIndicator.Hidden)
            {
                // A visible start indicator means a training start is pending, so Escape cancels
                // it.
                Controller.CancelStartTraining();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        public void SetProgressLabel(string progressLabel)
        {
            this.startIndicator.SetLabel(progressLabel);
        }

        public virtual void ShowStartProgress(bool starting)
        {
            // The true argument also searches inactive children. This finds the current content
            // view's main button even when it is hidden.
            UIButton mainActionButton = this.Content.GetComponentInChildren<IDashboardContentView>(true).GetMainActionButton();

            if (starting)
            {
                // While starting, the main action is disabled so it cannot be pressed again.
                // Selection then moves to the cancel button.
                this.startIndicator.Show(Controller.CancelStartTraining);
                mainActionButton.Interactable = false;
                this.startIndicator.cancelButton.ButtonComponent.Select();
            }
            else
            {
                this.startIndicator.Hide();
                mainActionButton.Interactable = true;
            }
        }       
    }
}
