/*
 * Desktop training screen. It creates the desktop nearby-riders and statistics views, adds round
 * lap and change-view buttons to the left of pause, and picks which charts stay visible by view
 * mode and UI scale. It also builds the directional navigation graph that moves focus between
 * buttons. Initialize creates the navigation component and hooks UpdateNavigation to the
 * dialog-count change, and Start builds the graph once, so the graph is rebuilt whenever dialogs
 * come or go. The graph links the top button row, the main rider pin on the altitude chart and
 * each dialog's buttons.
 */
namespace Sydenor.UI.Training
{
    using UnityEngine.SceneManagement;
    using PeldaRia.UI;
    using Factories;
    using Common.Navigation;
    using Dialog;
    using Dialog.Results;
    using NearbyRiders;
    using Statistics;

    public class TrainingScreenDesktop : TrainingScreenBase
    {
        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewDesktop>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewDesktop>(transform);
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        private const string LapButtonIconPath = "Images/Icons/icon-lap";
        private const string ChangeViewButtonIconPath = "Images/Icons/icon-eye";

        private UIButton lapButton;
        private UIButton changeViewButton;

        protected override void Initialize()
        {
            base.Initialize();
            lapButton = ButtonFactory.CreateBlack(transform, null, UnityEngine.Resources.Load<UnityEngine.Sprite>(LapButtonIconPath),
                ButtonSize.Plain, ButtonStyle.Round);
            // Icons are drawn at half their native size, so a 64-pixel sprite shows at 32.
            lapButton.Image.Size = lapButton.Image.NativeSize / 2;
            lapButton.OnClick.AddListener(Controller.Lap);
            
            changeViewButton = ButtonFactory.CreateBlack(transform, null, UnityEngine.Resources.Load<UnityEngine.Sprite>(ChangeViewButtonIconPath),
                ButtonSize.Plain, ButtonStyle.Round);
            changeViewButton.Image.Size = changeViewButton.Image.NativeSize / 2;
            changeViewButton.OnClick.AddListener(Controller.ChangeViewMode);

            navigation = this.AddComponent<UINavigation>();
            // Dialog buttons are nodes in the graph, so the graph is rebuilt each time the dialog
            // count changes.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void UpdateViewsVisibility()
        {
            // Outside statistics mode all three charts show. In statistics mode they stay only at
            // scales up to 1.1, and the panel goes compact from 1.3. At 1.2 the charts hide but
            // statistics stay full size; at 1.3 the charts hide and statistics are compact.
            if(Controller.ViewMode != TrainingViewMode.Statistics)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(true);
                Controller.NearbyRidersController.SetVisibility(true);
            }
            else
            {
                var uiScale = Controller.UIScale;
                if (uiScale <= 1.1f)
                {
                    Controller.AltitudeChartController.SetVisibility(true);
                    Controller.DetailAltitudeChartController.SetVisibility(true);
                    Controller.NearbyRidersController.SetVisibility(true);
                }
                else
                {
                    Controller.AltitudeChartController.SetVisibility(false);
                    Controller.DetailAltitudeChartController.SetVisibility(false);
                    Controller.NearbyRidersController.SetVisibility(false);
                }

                Controller.StatisticsController.SetSize(uiScale >= 1.3f);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Making the dialogs the last sibling draws them above the buttons and charts.
            dialogsView.SetAsLastSibling();
            // Each button's right offset is its neighbour's left edge plus 10, giving a row of
            // pause, lap and change view from right to left. Lap must be laid out first, because
            // change view reads lapButton.Left.
            lapButton.Layout(1f, 0f, 1f, 0f, 0f, 10f, Width - pauseButton.Left + 10, 0f);
            changeViewButton.Layout(1f, 0f, 1f, 0f, 0f, 10f, Width - lapButton.Left + 10, 0f);
        }

        private UINavigation navigation = null; 

        public void UpdateNavigation()
        {
            // The graph starts empty on each rebuild, so nodes for closed dialogs are dropped.
            navigation.Clear();

            var startDialog = dialogsView.GetDialog<StartTrainingDialog>();

            // From left to right, the top row runs current-values button, change view, pause, lap,
            // menu button. Each of them links down to the main rider pin when the pin exists.
            var menuButtonPosition = navigation.Add(currentValuesView.ButtonComponent);
            var testPosition = navigation.Add(menuButton.ButtonComponent);
            var lapButtonPosition = navigation.Add(lapButton.ButtonComponent);
            var pauseButtonPosition = navigation.Add(pauseButton.ButtonComponent);
            var changeViewButtonPosition = navigation.Add(changeViewButton.ButtonComponent);

            // main buttons, also up/down connections are taken here
            UINavigation.Node mainRiderPinPosition = null;
            // The pin joins the graph only when the chart has one and race mode is off. Otherwise
            // its node stays null, and the ?. calls and null checks below skip it.
            if(AltitudeChart.MainRiderPin != null && !Controller.RaceMode)
            {
                mainRiderPinPosition = navigation.Add(AltitudeChart.MainRiderPin.Button.ButtonComponent);
            }

            menuButtonPosition.Set(right: changeViewButtonPosition, down: mainRiderPinPosition);
            testPosition.Set(left: lapButtonPosition, down: mainRiderPinPosition);
            lapButtonPosition.Set(left: pauseButtonPosition, right: testPosition, down: mainRiderPinPosition);
            pauseButtonPosition.Set(left: changeViewButtonPosition, right: lapButtonPosition, down: mainRiderPinPosition);
            changeViewButtonPosition.Set(left: menuButtonPosition, right: pauseButtonPosition, down: mainRiderPinPosition);
            // Both up and down from the pin lead back to the menu button node.
            mainRiderPinPosition?.Set(up: testPosition, down: testPosition);

            // dialogs, also up/down connections are taken here
            for(var i = 0; i < dialogsView.transform.childCount; i++)
            {
                var dialog = dialogsView.GetDialog(i);
                // Results dialogs get no nodes at all.
                if(dialog is ResultsDialog) continue;

                var dialogMainButtonPosition = navigation.Add(dialog.MainButton?.ButtonComponent);
        
                // side effects
                if(mainRiderPinPosition != null)
                {
                    if(dialog is StartTrainingDialog)
                    {
                        // do nothing
                    }else
                    {
                        // Dialog buttons lead down to the pin, except on the start dialog.
                        dialogMainButtonPosition.Set(down: mainRiderPinPosition);
                    }
                }
                
                // On each pass, the top buttons other than the current-values one get their down
                // link set to this dialog's main button.
                testPosition.Set(down: dialogMainButtonPosition);
                lapButtonPosition.Set(down: dialogMainButtonPosition);
                pauseButtonPosition.Set(down: dialogMainButtonPosition);
                changeViewButtonPosition.Set(down: dialogMainButtonPosition);

                var dialogBelow = dialogsView.GetDialogBellow(i);
                var dialogBelowMainButtonPosition = (dialogBelow != null && dialogBelow.MainButton != null) ? navigation.Add(dialogBelow.MainButton?.ButtonComponent) : null;

                var dialogAbove = dialogsView.GetDialogAbove(i);
                var dialogAboveMainButtonPosition = (dialogAbove != null && dialogAbove.MainButton != null) ? navigation.Add(dialogAbove.MainButton?.ButtonComponent) : null;

                if(dialog is TwoButtonDialog twoButtonDialog)
                {
                    var twoButtonRightButtonPosition = (twoButtonDialog.RightButton != null) ? navigation.Add(twoButtonDialog.RightButton.ButtonComponent) : null;

                    // Up goes to the dialog above. Without one it goes to the menu button, unless
                    // a start dialog is open, in which case there is no up link.
                    dialogMainButtonPosition.Set(up: dialogAboveMainButtonPosition ?? (startDialog == null ? testPosition : null), right: twoButtonRightButtonPosition, down: dialogBelowMainButtonPosition);

                    if(twoButtonRightButtonPosition != null)
                    {
                        twoButtonRightButtonPosition.Set(left: dialogMainButtonPosition, up: dialogAboveMainButtonPosition ?? (startDialog == null ? testPosition : null), down: dialogBelowMainButtonPosition);

                        // side effects
                        if(mainRiderPinPosition != null)
                        {
                            if(dialog is StartTrainingDialog)
                            {
                                // do nothing
                            }else
                            {
                                twoButtonRightButtonPosition.Set(down: mainRiderPinPosition);
                            }
                        }
                    }
                }else if(dialog is TrainingDialog trainingDialog)
                {
                    var trainingDialogPlusButtonPosition = navigation.Add(trainingDialog.PlusButton.ButtonComponent);
                    var trainingDialogMinusButtonPosition = navigation.Add(trainingDialog.MinusButton.ButtonComponent);

                    // When the main button is inactive, Plus replaces it as this dialog's node,
                    // and the pin link at the end of the loop uses that node as well.
                    if(!dialog.MainButton.Active)
                    {
                        // Main button is not active (locked), Plus button takes its place
                        dialogMainButtonPosition = trainingDialogPlusButtonPosition;
                        (dialogAboveMainButtonPosition ?? testPosition).Set(down: dialogMainButtonPosition);

                        trainingDialogPlusButtonPosition.Set(left: trainingDialogMinusButtonPosition, up: dialogAboveMainButtonPosition ?? testPosition, right: dialogAboveMainButtonPosition ?? testPosition, down: dialogBelowMainButtonPosition);
                        trainingDialogMinusButtonPosition.Set(up: dialogMainButtonPosition, right: trainingDialogPlusButtonPosition, down: dialogBelowMainButtonPosition);
                    }else
                    {
                        // Each button is active, positions are as expected
                        dialogMainButtonPosition.Set(left: trainingDialogPlusButtonPosition, up: dialogAboveMainButtonPosition ?? testPosition, down: trainingDialogPlusButtonPosition);
                        trainingDialogPlusButtonPosition.Set(left: trainingDialogMinusButtonPosition, up: dialogMainButtonPosition, right: dialogMainButtonPosition, down: dialogBelowMainButtonPosition);
                        trainingDialogMinusButtonPosition.Set(up: dialogMainButtonPosition, right: trainingDialogPlusButtonPosition, down: dialogBelowMainButtonPosition);
                    }
                }

                // No dialog below means this is the lowest dialog, so the pin's up link points to
                // its node.
                if(dialogBelow == null)
                {
                    mainRiderPinPosition?.Set(up: dialogMainButtonPosition);
                }
            }

            // unfortunately, there is no way how to implement this feature in generic way, so Start must be handled separately
            navigation.Default = (startDialog == null ? testPosition : navigation.Add(startDialog.MainButton.ButtonComponent));

            // update connections
            navigation.UpdateTopology();
        }
    }
}
