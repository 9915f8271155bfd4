/*
 * Builds the layout shared by the online-race dashboards: a title pager and a list pager that stay
 * on the same page, a filter bar, three race lists, an action button, a host for dialogs and a
 * waiting indicator. Initialize wires the filter bar, the list selection and the action button to
 * the Controller that Awake adds. Subclasses must assign RaceDetailView and RouteDetailView,
 * because Update shows or hides both every frame depending on whether a race is selected. Page
 * changes go through ShowPreviousPage and ShowNextPage, which move both pagers together.
 */
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.PageView;
using Sydenor.Backend.Api;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dashboard;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public abstract class OnlineRacesDashboardViewBase : UIView, IDashboardContentView
    {
        #region Fields

        /// <summary>
        /// Only subclasses assign these. Update dereferences both every frame, so a subclass that
        /// leaves either one null fails there.
        /// </summary>
        public OnlineRaceDetailViewBase RaceDetailView { get; protected set; }
        public RouteDetailViewBase RouteDetailView { get; protected set; }

        public OnlineRaceDashboardActionButton ActionButton { get; private set; }
        public OnlineRacesFilterView FilterView { get; private set; }
        public OnlineRacesListView AllRacesList { get; private set; }
        public OnlineRacesListView MyRacesList { get; private set; }
        public OnlineRacesListView UpcomingRacesList { get; private set; }

        public OnlineRacesDashboardViewController Controller { get; private set; }
        public UIPageView ListsPageView { get; private set; }

        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        public UIPageView TitlesPageView { get; private set; }

        public UIButton CreateRaceButton { get; protected set; }

        public DialogsView DialogsView { get; private set; }

        /// <summary>
        /// Both paths are loaded with Resources.Load, so they are relative to a Resources folder.
        /// </summary>
        private const string previousButtonIcon = "Images/Icons/arrow-left";
        private const string nextButtonIcon = "Images/Icons/arrow-right";

        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// Lets subclasses remember the last selected race they saw. The desktop view compares it
        /// with Controller.SelectedRace to notice when the selection changes.
        /// </summary>
        protected OnlineRaceData selectedRace;

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // The controller is added to this same GameObject, where it finds this view through
            // GetComponent. Initialize then hands the controller's methods to the filter bar, the
            // lists and the action button.
            Controller = this.AddComponent<OnlineRacesDashboardViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The container itself takes no pointer hits; only its child controls do.
            RaycastTarget = false;

            TitlesPageView = UIRect.Create<UIPageView>(transform);
            TitlesPageView.VisiblePageCount = 1;
            TitlesPageView.CornerRadius = new Vector4(16, 16, 0, 0);
            TitlesPageView.BackgroundColor = Colors.Black;
            // Keeps the list pager on the same page as the title pager. For example, moving the
            // titles to index 2 shows the Upcoming list.
            TitlesPageView.OnValueChanged.AddListener(v =>
            {
                ListsPageView.ShowPage(TitlesPageView.CurrentPage);
            });
            TitlesPageView.Size = new Vector2(447, 42);

            PreviousButton = UIRect.Create<UIButton>(TitlesPageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();

            PreviousButton.BackgroundColor = Colors.Clear;

            PreviousButton.Image.Size = new Vector2(18, 35);
            // The hit area is 1.5 times the icon, so an 18x35 icon gives a 27x52.5 button.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(previousButtonIcon);
            PreviousButton.Image.Color = Colors.White25;
            PreviousButton.CornerRadius = Vector4.one * 10;

            NextButton = UIRect.Create<UIButton>(TitlesPageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(18, 35);

            NextButton.BackgroundColor = Colors.Clear;

            // The size is set in a different order than for PreviousButton, but the result is the
            // same: an 18x35 icon on a 27x52.5 button.
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(nextButtonIcon);
            NextButton.Image.Color = Colors.White25;
            NextButton.CornerRadius = Vector4.one * 10;

            FilterView = UIRect.Create<OnlineRacesFilterView>(transform);
            FilterView.Size = new Vector2(447, 40);
            // The controller reorders or searches all three lists whenever any of these callbacks
            // fires.
            FilterView.OrderAction = Controller.SetOrder;
            FilterView.OrderTypeAction = Controller.SetOrderType;
            FilterView.SearchAction = Controller.Search;

            ListsPageView = UIRect.Create<UIPageView>(transform);
            ListsPageView.Size = new Vector2(447, 392);

            // The order of these calls fixes the page order in both pagers: 0 is All, 1 is My and
            // 2 is Upcoming. CreateRaceList adds a title and a list together, so the indexes in
            // the two pagers match.
            AllRacesList = CreateRaceList("All races");
            MyRacesList = CreateRaceList("My races");
            UpcomingRacesList = CreateRaceList("Upcoming");

            PreviousButton.OnClick.AddListener(ShowPreviousPage);
            NextButton.OnClick.AddListener(ShowNextPage);

            ActionButton = UIRect.Create<OnlineRaceDashboardActionButton>(transform);
            ActionButton.DashboardController = Controller;
            ActionButton.Size = new Vector2(225, 90);
            // The controller decides whether a click registers, unregisters or starts the selected
            // race.
            ActionButton.OnClick.AddListener(Controller.ActionButtonClicked);

            DialogsView = UIRect.Create<DialogsView>(transform);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            // The indicator is bound to the list pager, so it is tied to the race lists while they
            // load.
            waitingIndicator.SetTarget(ListsPageView);
        }

        protected override void Update()
        {
            base.Update();

            // The arrows are hidden at the ends. With three pages, Next is active on pages 0 and
            // 1, and Previous on pages 1 and 2.
            NextButton.Active = TitlesPageView.CurrentPage < TitlesPageView.PageCount - 1;
            PreviousButton.Active = TitlesPageView.CurrentPage > 0;

            // The detail panels and the action button appear only while the controller has a
            // selected race.
            RouteDetailView.Active = Controller.SelectedRace != null;
            RaceDetailView.Active = RouteDetailView.Active;

            ActionButton.Active = RouteDetailView.Active;
        }

        /// <summary>
        /// Redraws all three lists, because the same race object can appear in more than one of
        /// them.
        /// </summary>
        public void ReloadData()
        {
            AllRacesList.ReloadData();
            MyRacesList.ReloadData();
            UpcomingRacesList.ReloadData();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PreviousButton.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);

            ActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);

            // The dialog host is resized to the dashboard's size on every layout.
            DialogsView.Size = Size;
        }

        /// <summary>
        /// Reuses a password dialog that is already shown instead of creating a second one. In both
        /// cases the dialog is made modal and returned, so the caller can set its submit action.
        /// </summary>
        public OnlineRacePasswordDialog ShowPasswordDialog()
        {
            OnlineRacePasswordDialog dialog;

            if (DialogsView.IsDialogDisplayed<OnlineRacePasswordDialog>())
            {
                dialog = DialogsView.GetDialog<OnlineRacePasswordDialog>();
            }
            else
            {
                dialog = UIRect.Create<OnlineRacePasswordDialog>(DialogsView.transform);
            }

            dialog.Modal = true;

            return dialog;
        }

        /// <summary>
        /// Adds one title page and one list page at the same index. Selection in the list is
        /// forwarded to the controller's SelectedOnlineRaceChanged.
        /// </summary>
        private OnlineRacesListView CreateRaceList(string listTitle)
        {
            var title = LabelFactory.Create(TitlesPageView.transform, 25, FontTypeFace.Proportional);
            title.Text = listTitle;
            title.TrimSize();
            TitlesPageView.AddPage(title);

            var list = UIRect.Create<OnlineRacesListView>(ListsPageView.transform);
            list.BackgroundColor = Colors.Black70;
            // The list rounds only its bottom corners, while the title pager above it rounds only
            // its top corners (16, 16, 0, 0).
            list.CornerRadius = new Vector4(0, 0, 16, 16);
            list.Size = new Vector2(447, 382);
            list.Controller.OnlineRaceSelectionChanged = Controller.SelectedOnlineRaceChanged;

            ListsPageView.AddPage(list);

            return list;
        }

        public void SetWaiting(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show(null);
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        protected void ShowPreviousPage()
        {
            ShowPreviousPage(false);
        }

        /// <summary>
        /// Both pagers receive the same roll flag so they end on the same page. The parameterless
        /// overloads pass false and serve as the click listeners for the arrow buttons.
        /// </summary>
        protected void ShowPreviousPage(bool roll)
        {
            TitlesPageView.ShowPreviousPage(roll);
            ListsPageView.ShowPreviousPage(roll);
        }

        protected void ShowNextPage()
        {
            ShowNextPage(false);
        }

        protected void ShowNextPage(bool roll)
        {
            TitlesPageView.ShowNextPage(roll);
            ListsPageView.ShowNextPage(roll);
        }

        /// <summary>
        /// Hands out the same ActionButton that Update shows only while a race is selected.
        /// </summary>
        public UIButton GetMainActionButton()
        {
            return ActionButton;
        }
    }
}
