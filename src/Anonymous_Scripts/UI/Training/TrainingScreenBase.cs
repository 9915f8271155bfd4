/*
 * Builds and runs the in-ride training screen. Awake attaches a TrainingScreenController.
 * Initialize then creates the child views, hands each view's controller to it, and routes button
 * clicks back to it. Public Show, Hide and Set methods open dialogs inside one shared dialog
 * container and push live values into them. Each dialog button calls back into the controller,
 * mostly to resume, finish, cool down or close. Every Update polls that container to refresh the
 * dialog flags and the pause button's state, then lets the subclass adjust view visibility. The
 * warm-up and cool-down dialog references are kept so that their Set methods only write to a
 * dialog that is open.
 */
namespace Sydenor.UI.Training
{
    using System.Collections;
    using System.Collections.Generic;

    using Sydenor.Backend.Route.Detail;
    using Sydenor.Backend.Training;
    using Sydenor.UI.Common.CurrentValues;
    using Sydenor.UI.Common.Screens;
    using Sydenor.UI.Factories;
    using Sydenor.UI.Training.AltitudeChart;
    using Sydenor.UI.Training.Dialog;
    using Sydenor.UI.Training.Dialog.Results;
    using Sydenor.UI.Training.NearbyRiders;
    using Sydenor.UI.Training.Splits;
    using Sydenor.UI.Training.Statistics;
    using Sydenor.Utils;

    using PeldaRia.UI;
    using PeldaRia.UI.FlashMessage;
    using PeldaRia.Utils.Formatters;

    using UnityEngine;

    /// <summary>
    /// Subclasses supply the statistics and nearby-riders views, which Initialize creates. They
    /// also implement UpdateViewsVisibility, which runs at the end of every Update.
    /// </summary>
    public abstract class TrainingScreenBase : BaseScreen
    {
        /// <summary>
        /// Resources paths for the round button icons; SetRaceMode swaps the pause icon for the
        /// stop icon.
        /// </summary>
        private const string MenuButtonIconPath = "Images/Icons/b-icon-menu";
        private const string PauseButtonIconPath = "Images/Icons/icon-pause";
        private const string StopButtonIconPath = "Images/Icons/icon-stop";

        private StatisticsViewBase statistics;
        private NearbyRidersViewBase nearbyRidersView;
        private TrainingTimeView trainingTimeView;
        private SplitResultsView splitResultsView;

        /// <summary>
        /// Protected so subclasses can reach the views, buttons and the open warm-up or cool-down
        /// dialog.
        /// </summary>
        protected CurrentValuesView currentValuesView;
        protected DialogsView dialogsView;
        protected UIButton menuButton;
        protected UIButton pauseButton;
        /// <summary>
        /// Set by ShowWarmUpDialog and cleared by HideWarmUpDialog; the SetWarmUp methods do
        /// nothing while it is null.
        /// </summary>
        protected WarmUpDialog warmUpDialog;
        protected CoolDownDialog coolDownDialog;

        private UILabel countDownLabel;

        public TrainingAltitudeChartView AltitudeChart { get; private set; }
        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }
        public TrainingScreenController Controller { get; private set; }

        /// <summary>
        /// This and the three flags below are recomputed only in Update, so they show dialog state
        /// as of the last frame, not dialogs opened since.
        /// </summary>
        public bool EndRideConfirmationDialogDisplayed { get; private set; }

        public bool TrainingPausedDialogDisplayed { get; private set; }

        public bool WarmupDialogDisplayed { get; private set; }

        public bool CooldownDialogDisplayed { get; private set; }

        public override float ScreenScale => UserSettings.UIScale;

        protected abstract NearbyRidersViewBase CreateNearbyRidersView();

        protected abstract StatisticsViewBase CreateStatisticsView();

        protected abstract void UpdateViewsVisibility();

        protected override void Awake()
        {
            base.Awake();
            // Initialize assigns sub-controllers to this instance, so the controller has to exist
            // before Initialize runs.
            this.Controller = this.AddComponent<TrainingScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.KeepActive = true;

            this.statistics = this.CreateStatisticsView();
            this.Controller.StatisticsController = this.statistics.Controller;
            // The statistics view is created hidden.
            this.statistics.Active = false;

            this.menuButton = ButtonFactory.CreateBlack(this.transform, text: null, icon: Resources.Load<Sprite>(MenuButtonIconPath), size: ButtonSize.Plain, style: ButtonStyle.Round);
            // Icons are shown at half their native sprite size; SetRaceMode reapplies this after
            // changing the sprite.
            this.menuButton.Image.Size = this.menuButton.Image.NativeSize / 2;
            this.menuButton.OnClick.AddListener(this.Controller.ShowMenu);

            this.pauseButton = ButtonFactory.CreateBlack(this.transform, text: null, icon: Resources.Load<Sprite>(PauseButtonIconPath), size: ButtonSize.Plain, style: ButtonStyle.Round);
            this.pauseButton.Image.Size = this.pauseButton.Image.NativeSize / 2;
            this.pauseButton.OnClick.AddListener(this.PauseButtonClicked);

            this.AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(this.transform);
            // The "as" cast leaves the controller's chart reference null if the chart's controller
            // is some other type.
            this.Controller.AltitudeChartController = this.AltitudeChart.Controller as TrainingAltitudeChartController;

            this.DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(this.transform);
            this.Controller.DetailAltitudeChartController = this.DetailAltitudeChart.Controller as DetailAltitudeChartController;

            this.trainingTimeView = UIRect.Create<TrainingTimeView>(this.transform);

            this.currentValuesView = UIRect.Create<CurrentValuesView>(this.transform);
            this.Controller.CurrentValuesViewController = this.currentValuesView.Controller;
            this.currentValuesView.ConnectTrainerAction = this.Controller.ShowDeviceScreen;

            this.nearbyRidersView = this.CreateNearbyRidersView();
            this.Controller.NearbyRidersController = this.nearbyRidersView.Controller;

            // Every dialog below is created as a child of this container. Update and OnEscape
            // detect open dialogs through it.
            this.dialogsView = UIRect.Create<DialogsView>(this.transform);
            this.dialogsView.RaycastTarget = false;

            this.countDownLabel = UIRect.Create<UILabel>(this.transform, "countDownLabel");
            // Large bold text for the countdown digits and "GO"; hidden until ShowCountDown.
            this.countDownLabel.FontSize = 300;
            this.countDownLabel.FontStyle = FontStyle.Bold;
            this.countDownLabel.Color = Color.white;
            this.countDownLabel.Active = false;

            this.AddComponent<MouseCursorScript>();
        }

        /// <summary>
        /// Runs as a coroutine after the countdown hits zero. The scale starts at 0 and drops by
        /// deltaTime/20 each frame until it passes -0.05, so "GO" shrinks from 1.0 to about 0.95
        /// over roughly one second before the label is hidden.
        /// </summary>
        private IEnumerator ShowStartText()
        {
            this.countDownLabel.Text = "GO";
            float scale = 0F;
            while (scale > -0.05F)
            {
                scale -= Time.deltaTime / 20;
                this.LayoutCountDown(scale);
                yield return null;
            }

            this.countDownLabel.Active = false;
        }

        /// <summary>
        /// The ratio is an offset from normal size: 0.15 gives a uniform scale of 1.15. The label
        /// is then re-centred on the screen.
        /// </summary>
        private void LayoutCountDown(float ratio)
        {
            this.countDownLabel.gameObject.transform.localScale = Vector3.one * (1 + ratio);
            this.countDownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        /// <summary>
        /// Shows the integer part plus one. For timeToStart 2.3 the label reads "3", and the scale
        /// offset is the fraction halved, 0.3 / 2 = 0.15. As time counts down, each digit shrinks
        /// from about 1.5x toward 1x.
        /// </summary>
        public void ShowCountDown(float timeToStart)
        {
            this.countDownLabel.Active = true;

            this.countDownLabel.Text = string.Format("{0}", (int)timeToStart + 1);
            float scale = ((timeToStart - (int)timeToStart) / 2);
            this.LayoutCountDown(scale);

            // Only an exact 0 starts "GO". StartCoroutine runs the coroutine up to its first yield
            // at once, so "GO" replaces the "1" set above in the same call.
            if (timeToStart == 0F)
            {
                this.StartCoroutine(this.ShowStartText());
            }
        }

        /// <summary>
        /// One-way switch: passing false returns early and does not restore the pause icon.
        /// </summary>
        public void SetRaceMode(bool raceMode)
        {
            if (!raceMode)
            {
                return;
            }

            // In race mode the same button shows the stop icon; its click handler is unchanged.
            this.pauseButton.Image.Sprite = Resources.Load<Sprite>(StopButtonIconPath);
            this.pauseButton.Image.Size = this.pauseButton.Image.NativeSize / 2;
        }

        private void PauseButtonClicked()
        {
            this.Controller.PauseOrResume();
        }

        protected override void Update()
        {
            base.Update();

            // An open end-race confirmation also counts as paused.
            this.TrainingPausedDialogDisplayed = this.dialogsView.IsDialogDisplayed<TrainingPausedDialog>() || this.dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();
            this.EndRideConfirmationDialogDisplayed = this.dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>();
            this.CooldownDialogDisplayed = this.dialogsView.IsDialogDisplayed<CoolDownDialog>();
            this.WarmupDialogDisplayed = this.dialogsView.IsDialogDisplayed<WarmUpDialog>();
            // The pause button is disabled while a cool-down or either end confirmation dialog is
            // open. During warm-up it is disabled unless the controller is in race mode.
            this.pauseButton.Interactable = (!this.dialogsView.IsDialogDisplayed<WarmUpDialog>() || this.Controller.RaceMode) && !this.dialogsView.IsDialogDisplayed<CoolDownDialog>() && !this.dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>() && !this.dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();

            this.UpdateViewsVisibility();
        }

        public bool IsAnyDialogDisplayed => this.dialogsView.IsAnyDialogDisplayed;

        /// <summary>
        /// Children are anchored around the screen edges. The split results view is laid out only
        /// once ShowSplitsView has created it.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.currentValuesView.Layout(0f, 0f, 0f, 0f, 10, 10, 0, 0);
            this.trainingTimeView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);

            this.menuButton.Layout(1f, 0f, 1f, 0f, 0, 10, 10, 0);
            // The right offset is taken from the menu button's Left, so the menu button is laid
            // out first and the pause button sits beside it.
            this.pauseButton.Layout(1f, 0f, 1f, 0f, 0, 10, this.Width - this.menuButton.Left + 10, 0);

            this.DetailAltitudeChart.Position = new Vector2(10, 100);
            this.nearbyRidersView.Layout(0, 0, 0, 0, 10, 193, 0, 0);

            this.AltitudeChart.Width = this.Width;
            this.AltitudeChart.Layout(0, 1, 0, 1);

            // The countdown label and the dialog container are sized to the whole screen.
            this.countDownLabel.Size = this.Size;

            if (this.statistics != null)
            {
                this.statistics.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            }

            if (this.splitResultsView != null)
            {
                this.splitResultsView.Layout(0f, 1f, 0f, 1f, 10, 0, 0, 10);
            }

            this.dialogsView.Size = this.Size;
        }

        /// <summary>
        /// Creates the split results view only on the first call; later calls return early. It
        /// hands the view's controller over and requests a new layout so the view gets placed.
        /// </summary>
        public void ShowSplitsView()
        {
            if (this.splitResultsView != null)
            {
                return;
            }

            this.splitResultsView = UIRect.Create<SplitResultsView>(this.transform);

            this.Controller.SplitsController = this.splitResultsView.Controller;

            // Without this flag the new view keeps no position until the next layout pass.
            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Modal dialog for starting the ride. The secondary button checks WarmUpEnabled again at
        /// click time and does nothing if warm-up is off.
        /// </summary>
        public void ShowStartTrainingDialog()
        {
            var dialog = UIRect.Create<StartTrainingDialog>(this.dialogsView.transform);
            dialog.Modal = true;
            dialog.SetWarmUpEnabled(this.Controller.WarmUpEnabled);
            dialog.SetRaceMode(this.Controller.RaceMode);
            dialog.MainButtonClickAction = () => this.Controller.StartTraining();
            dialog.RightButtonClickAction = () => { if (this.Controller.WarmUpEnabled) this.Controller.StartWarmUp(); };
        }

        public void ShowTrainingPausedDialog()
        {
            // Hides any open end-training confirmation first, so it is not left beneath the paused
            // dialog.
            var confirmationDialog = this.dialogsView.GetDialog<EndTrainingConfirmationDialog>();
            if (confirmationDialog != null)
            {
                confirmationDialog.Hide();
            }

            var dialog = UIRect.Create<TrainingPausedDialog>(this.dialogsView.transform);

            dialog.MainButtonClickAction = () => this.Controller.ResumeTraining();
            // Ends the ride, then goes into cool-down if enabled, otherwise closes. The
            // end-confirmation and finished dialogs share this same sequence.
            dialog.RightButtonClickAction = delegate
            {
                this.Controller.FinishTraining();
                if (this.Controller.CoolDownEnabled)
                {
                    this.Controller.StartCoolDown();
                }
                else
                {
                    this.Controller.Close();
                }
            };
        }

        /// <summary>
        /// Escape handler for the online-race warm-up: ends warm-up and closes the screen instead
        /// of starting training.
        /// </summary>
        private void CancelWarmupAction()
        {
            this.Controller.FinishWarmUp();
            this.Controller.Close();
        }

        /// <summary>
        /// In an online race the main button and footer text are hidden, so the warm-up can only be
        /// left through escape. Otherwise the main button ends warm-up and starts training.
        /// </summary>
        public void ShowWarmUpDialog(bool onlineRace)
        {
            this.warmUpDialog = UIRect.Create<WarmUpDialog>(this.dialogsView.transform);
            if (onlineRace)
            {
                this.warmUpDialog.MainButton.Active = false;
                this.warmUpDialog.FooterInfoTextLabel.Active = false;

                this.warmUpDialog.EscapeAction = this.CancelWarmupAction;
            }
            else
            {
                this.warmUpDialog.MainButtonClickAction = delegate
                {
                    this.Controller.FinishWarmUp();
                    this.Controller.StartTraining();
                };
            }

            // The resistance buttons work in both modes.
            this.warmUpDialog.OnMinusButtonClick = () => this.Controller.DecreaseWarmUpResistance();
            this.warmUpDialog.OnPlusButtonClick = () => this.Controller.IncreaseWarmUpResistance();
        }

        public void HideDialog<T>() where T : BaseDialog
        {
            this.dialogsView.HideDialog<T>();
        }

        /// <summary>
        /// Clears the reference so that later SetWarmUp calls are ignored; a second call returns
        /// early.
        /// </summary>
        public void HideWarmUpDialog()
        {
            if (this.warmUpDialog == null)
            {
                return;
            }

            this.warmUpDialog.Hide();
            this.warmUpDialog = null;
        }

        /// <summary>
        /// Opens the menu only when this screen is on top and the dialog container has no children.
        /// With any child present, escape is left to the dialogs.
        /// </summary>
        public override void OnEscape()
        {
            if (!this.IsOnTop)
            {
                return;
            }

            if (this.dialogsView.transform.childCount != 0)
            {
                return;
            }

            this.Controller.ShowMenu();
        }

        /// <summary>
        /// Its main button ends cool-down and closes the screen. The plus and minus buttons adjust
        /// cool-down resistance through the controller.
        /// </summary>
        public void ShowCooldownDialog()
        {
            this.coolDownDialog = UIRect.Create<CoolDownDialog>(this.dialogsView.transform);
            this.coolDownDialog.MainButtonClickAction = delegate
            {
                this.Controller.FinishCoolDown();
                this.Controller.Close();
            };

            this.coolDownDialog.OnMinusButtonClick = () => this.Controller.DecreaseCoolDownResistance();
            this.coolDownDialog.OnPlusButtonClick = () => this.Controller.IncreaseCoolDownResistance();
        }

        /// <summary>
        /// Like HideWarmUpDialog: hides the dialog and clears the reference so SetCoolDown calls
        /// stop updating it.
        /// </summary>
        public void HideCoolDownDialog()
        {
            if (this.coolDownDialog == null)
            {
                return;
            }

            this.coolDownDialog.Hide();
            this.coolDownDialog = null;
        }

        /// <summary>
        /// Main button restarts the ride through RideAgain. The secondary button follows the
        /// finish, cool-down or close sequence.
        /// </summary>
        public void ShowTrainingFinishedDialog()
        {
            var dialog = UIRect.Create<TrainingFinishedDialog>(this.dialogsView.transform);

            dialog.MainButtonClickAction = () => this.Controller.RideAgain();
            dialog.RightButtonClickAction = delegate
            {
                this.Controller.FinishTraining();
                if (this.Controller.CoolDownEnabled)
                {
                    this.Controller.StartCoolDown();
                }
                else
                {
                    this.Controller.Close();
                }
            };
        }

        /// <summary>
        /// Null or empty split results show nothing. An already open results dialog is reused and
        /// its results replaced, so repeated calls do not stack dialogs.
        /// </summary>
        public void ShowResultsDialog(List<UserSplitResultData> splitResults, UserSplitResultData userResult)
        {
            if (splitResults == null || splitResults.Count == 0)
            {
                return;
            }

            var dialog = this.dialogsView.GetDialog<ResultsDialog>();
            if (dialog == null)
            {
                dialog = UIRect.Create<ResultsDialog>(this.dialogsView.transform);
            }

            dialog.Controller.SetResults(splitResults, userResult);

        }

        /// <summary>
        /// The race flag picks the dialog type. Update treats the race variant as a paused state
        /// and the training variant as an end confirmation; both disable the pause button.
        /// </summary>
        public virtual void ShowEndTrainingConfirmationDialog(bool race)
        {
            TwoButtonDialog d;
            if (race)
            {
                d = UIRect.Create<EndRaceConfirmationDialog>(this.dialogsView.transform);
            }
            else
            {
                d = UIRect.Create<EndTrainingConfirmationDialog>(this.dialogsView.transform);
            }

            d.MainButtonClickAction = () => this.Controller.ResumeTraining();
            d.RightButtonClickAction = delegate
            {
                this.Controller.FinishTraining();
                if (this.Controller.CoolDownEnabled)
                {
                    this.Controller.StartCoolDown();
                }
                else
                {
                    this.Controller.Close();
                }
            };
        }

        /// <summary>
        /// Single-button dialog whose only action closes the screen.
        /// </summary>
        public virtual void ShowEndTrainingDialog()
        {
            var dialog = UIRect.Create<EndTrainingDialog>(this.dialogsView.transform);

            dialog.MainButtonClickAction = () => this.Controller.Close();
        }

        /// <summary>
        /// Shows the same fixed info message at the bottom for any lap passed in.
        /// </summary>
        public void ShowLap(Lap lap)
        {
            FlashMessageFactory.Create("Lap created!", FlashMessageType.Info, FlashMessageLocation.Bottom, 6.0f).Show();
        }

        public void SetTrainingTime(double time)
        {
            this.trainingTimeView.SetTrainingTime(time);
        }

        /// <summary>
        /// Ignored when no warm-up dialog is open; the time is formatted before it is passed on.
        /// </summary>
        public void SetWarmUpTime(double time)
        {
            if (this.warmUpDialog != null)
            {
                string formattedTime = TimeFormatter.Format(time, TimeFormat.Style1);
                this.warmUpDialog.SetTrainingTime(formattedTime);
            }
        }

        public void SetWarmUpResistance(double resistance)
        {
            if (this.warmUpDialog != null)
            {
                // NaN is shown as "N/A". Otherwise only the first of the formatted power parts is
                // displayed.
                string valueToDisplay = !double.IsNaN(resistance) ? Units.FormatPowerParts(resistance)[0] : "N/A";
                this.warmUpDialog.SetPower(valueToDisplay);
            }
        }

        public void SetWarmUpHeartRate(double heartRate)
        {
            if (this.warmUpDialog != null)
            {
                // Same NaN rule as resistance, applied to the heart-rate parts.
                string valueToDisplay = !double.IsNaN(heartRate) ? Units.FormatHeartRateParts(heartRate)[0] : "N/A";
                this.warmUpDialog.SetHeartRate(valueToDisplay);
            }
        }

        /// <summary>
        /// Cool-down counterpart of SetWarmUpTime; ignored while no cool-down dialog is open.
        /// </summary>
        public void SetCoolDownTime(double time)
        {
            if (this.coolDownDialog != null)
            {
                string formattedTime = TimeFormatter.Format(time, TimeFormat.Style1);
                this.coolDownDialog.SetTrainingTime(formattedTime);
            }
        }

        public void SetCoolDownResistance(double resistance)
        {
            if (this.coolDownDialog != null)
            {
                // NaN resistance shows "N/A"; otherwise the first formatted power part is
                // displayed.
                string valueToDisplay = !double.IsNaN(resistance) ? Units.FormatPowerParts(resistance)[0] : "N/A";
                this.coolDownDialog.SetPower(valueToDisplay);
            }
        }

        public void SetCoolDownHeartRate(double heartRate)
        {
            if (this.coolDownDialog != null)
            {
                // NaN heart rate shows "N/A"; otherwise the first formatted heart-rate part is
                // displayed.
                string valueToDisplay = !double.IsNaN(heartRate) ? Units.FormatHeartRateParts(heartRate)[0] : "N/A";
                this.coolDownDialog.SetHeartRate(valueToDisplay);
            }
        }
    }
}
