/*
 * Base route dashboard view. It builds the training-mode toggle bar, the virtual partners view and
 * the start button, and passes user actions to its controller's DashboardController. The
 * controller is added in Awake, before Initialize, so the dashboard screens can wire it right
 * after creation. The setter methods forward data into child views. RouteDetailView and
 * ChallengesView are only read here, never assigned.
 */
namespace Sydenor.UI.Dashboard
{
    using Backend.User;
    using Sydenor.UI.Factories;
    using Sydenor.UI.Dashboard.Challenge;
    using Sydenor.UI.Dashboard.RouteDetail;
    using Sydenor.UI.Dashboard.VirtualPartners;
    using PeldaRia.UI;
    using PeldaRia.UI.ToggleBar;
    using UnityEngine;
    using UnityEngine.Events;

    public class RouteDashboardViewBase : UIView, IDashboardContentView
    {
        /// <summary>
        /// The toggle bar is created with "training" at index 0 and "time trial" at index 1, so
        /// index 1 means race mode.
        /// </summary>
        private const int RaceModeIndex = 1;

        #region Properties

        public RouteDetailViewDesktop RouteDetailView { get; protected set; }

        public VirtualPartnersView VirtualPartnersView { get; protected set; }

        public ChallengesViewBase ChallengesView { get; protected set; }

        public UIToggleBar TrainingModeToggleBar { get; protected set; }

        public UIButton StartButton { get; protected set; }

        public RouteDashboardViewController Controller { get; private set; }

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            // Created in Awake so the screens' two-way controller wiring, done right after
            // UIRect.Create, finds it already present.
            this.Controller = this.AddComponent<RouteDashboardViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.RaycastTarget = false;

            this.TrainingModeToggleBar = ToggleBarFactory.Create(this.transform, I18n.Dashboard.Get("trainingTypeTraining"), I18n.Dashboard.Get("trainingTypeTimeTrial"));
            this.TrainingModeToggleBar.name = "TrainingModeToggleBar";

            this.TrainingModeToggleBar.OnValueChanged.AddListener(this.OnTrainingModeToggleBarValueChanged);

            this.VirtualPartnersView = UIRect.Create<VirtualPartnersView>(this.transform);
            this.VirtualPartnersView.Size = new Vector2(447, 207);

            this.StartButton = ButtonFactory.CreateGreen(this.transform, I18n.Dashboard.Get("startButton"), null, ButtonSize.Large);
            this.StartButton.name = "StartButton";

            this.StartButton.OnClick.AddListener(this.OnStartButtonClicked);

            // The start button gets focus as soon as the view is built.
            this.StartButton.ButtonComponent.Select();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.StartButton.Size = new Vector2(225, 90);
            this.StartButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }

        public void SetRouteDetailWaitingIndicator(bool waiting)
        {
            this.RouteDetailView.SetWaitingIndicator(waiting);
        }

        public void SetVirtualPartnersCount(int vpCount, int lrCount)
        {
            this.VirtualPartnersView.SetRidersCounts(vpCount, lrCount);
        }

        public void SetUserData(UserData userData)
        {
            this.VirtualPartnersView.SetGender(userData.Gender);
        }

        /// <summary>
        /// Disables the start button while StartTraining is awaited, so further clicks cannot start
        /// training again before it completes.
        /// </summary>
        public async void OnStartButtonClicked()
        {
            this.StartButton.Interactable = false;
            await this.Controller.DashboardController.StartTraining();
            this.StartButton.Interactable = true;
        }

        private void OnTrainingModeToggleBarValueChanged(int selectedIndex)
        {
            // Maps the selected toggle index to a flag: selecting "time trial" (1) sets RaceMode
            // to true, and selecting "training" (0) sets it to false.
            this.Controller.DashboardController.RaceMode = (selectedIndex == RaceModeIndex);
        }

        public UIButton GetMainActionButton()
        {
            return this.StartButton;
        }
        #endregion
    }

}
