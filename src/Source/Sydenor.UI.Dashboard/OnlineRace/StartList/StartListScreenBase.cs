/*
 * Two-column start-list screen shared by the desktop and mobile variants. The left column stacks a
 * filter bar over the racer list. The right column holds the rider model, a career-level logo and
 * a detail card. Awake adds the StartListScreenController, and Initialize builds the children and
 * wires the filter actions and the list's own controller into it. Selecting a list row redraws the
 * right column for that racer. Subclasses supply the title and model views and may change the
 * bottom margin.
 */
using Sydenor.Backend.OnlineRace;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public abstract class StartListScreenBase : ScreenWithBackground
    {
        protected TitleViewBase TitleView;
        protected RacersListView RacersListView;
        protected UIRect RightColumnRect;
        private StartListUserDetailView userDetailView;

        protected abstract TitleViewBase CreateTitleView();
        protected abstract UserProfileModelViewBase CreateModelView();

        public RacersFilterView RacersFilterView { get; private set; }
        public UserProfileModelViewBase ModelView { get; private set; }
        public UICachedRawImageView CareerLevelLogoImage { get; private set; }

        public StartListScreenController Controller { get; private set; }

        /// <summary>
        /// Space left under the racer list; LayoutChildren subtracts it from the list height.
        /// </summary>
        protected virtual int BottomMargin => 88;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<StartListScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            TitleView = CreateTitleView();
            TitleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
            TitleView.CloseButtonAction = Close;

            RacersListView = UIRect.Create<RacersListView>(transform);
            RacersListView.Size = new Vector2(447, 536);
            RacersListView.CornerRadius = new Vector4(0, 0, 16, 16);
            RacersListView.MaskChildren = true;
            RacersListView.BackgroundColor = Colors.White25;
            RacersListView.OnItemSelected.AddListener(OnracerListItemSelected);
            RacersListView.Z = -2000;
            // Lets the screen controller push sorted and filtered racers into the list.
            Controller.RacersListViewController = RacersListView.Controller;

            RacersFilterView = UIRect.Create<RacersFilterView>(transform);
            RacersFilterView.Size = new Vector2(447, 44);
            RacersFilterView.CornerRadius = new Vector4(16, 16, 0, 0);
            RacersFilterView.OrderAction = Controller.SetOrder;
            RacersFilterView.OrderTypeAction = Controller.SetOrderType;
            RacersFilterView.SearchAction = (userName) => Controller.Search(userName);

            RightColumnRect = UIRect.Create<UIRect>(transform, "RightColumnRect");

            CareerLevelLogoImage = UIRect.Create<UICachedRawImageView>(RightColumnRect.transform, "CareerLevelLogoImage");
            CareerLevelLogoImage.Size = new Vector2(445, 50);
            // Hidden until the first racer is shown in the right column.
            CareerLevelLogoImage.Active = false;

            ModelView = CreateModelView();
            ModelView.RaycastTarget = false;

            userDetailView = UIRect.Create<StartListUserDetailView>(RightColumnRect.transform, "userDetailView");
            userDetailView.Size = new Vector2(447, 116);
            userDetailView.Z = -2000;
        }

        private void OnracerListItemSelected(int section, int row)
        {
            // Only the row is used, as an index into the controller's Data list.
            var data = RacersListView.Controller.Data[row];
            UpdateRightColumn(data);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleView.Width = Width;

            // The columns sit around the horizontal centre with a 10-unit gap on each side: the
            // left column ends at Width/2 - 10 and the right one starts at Width/2 + 10.
            RacersFilterView.Right = Width * 0.5f - 10f;
            RacersFilterView.Top = TitleView.Height;

            // The list takes the remaining height. For example, Height 800 with an 80-high title
            // and the 44-high filter bar gives 800 - 80 - 44 - 88 = 588 on desktop.
            RacersListView.Height = Height - TitleView.Height - RacersFilterView.Height - BottomMargin;
            RacersListView.Right = Width * 0.5f - 10f;
            RacersListView.Top = RacersFilterView.Bottom;

            // The right column matches the left one, with the list's width and the
            // filter-plus-list height.
            RightColumnRect.Size = new Vector2(RacersListView.Width, RacersFilterView.Height + RacersListView.Height);
            RightColumnRect.Left = Width * 0.5f + 10;
            RightColumnRect.Top = TitleView.Height;

            CareerLevelLogoImage.Width = RightColumnRect.Width;
            CareerLevelLogoImage.Top = 200;

            ModelView.Size = new Vector2(RacersListView.Width, RacersListView.Height + RacersFilterView.Height);
            ModelView.Position = new Vector2(60, 50);

            userDetailView.Layout(0, 1, 0, 1, 0, 0, 0, 0);
        }

        private void UpdateRightColumn(OnlineRaceRiderData racer)
        {
            // Jersey and skin colours arrive as hex strings and are converted before being passed
            // to the model.
            var jerseyColor = Sydenor.Utils.ColorUtils.FromHex(racer.JerseyColor);
            var skinColor = Sydenor.Utils.ColorUtils.FromHex(racer.SkinColor);

            // The first racer initialises the model with every appearance value at once and
            // reveals the logo. Later racers update gender, jersey, jersey colour and skin colour
            // one by one.
            if (!ModelView.Initialized)
            {
                ModelView.Initialize(racer.Gender, skinColor, jerseyColor, racer.JerseyId);
                CareerLevelLogoImage.Active = true;
            }
            else
            {
                ModelView.SetGender(racer.Gender);
                ModelView.SetJersey(racer.JerseyId);
                ModelView.SetJerseyColor(jerseyColor);
                ModelView.SetSkinColor(skinColor);
            }
            
            CareerLevelLogoImage.Url = racer.CareerlevelLogoHorizontal;

            userDetailView.SetUserData(racer);
        }
    }
}
