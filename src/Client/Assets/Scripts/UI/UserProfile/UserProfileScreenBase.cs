/*
 * Builds the profile screen's controls and passes their changes both to the rider preview and to a
 * UserProfileScreenController added to the same GameObject. The controller fills the screen
 * through the public Set and Init methods, and receives picker, dropdown and field edits through
 * callbacks. Subclasses supply the info, model and title views. Most controls are moved to local z
 * -2000, and Update does the same for the jersey list whenever it opens.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.AR;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Picker.Colour;
using Sydenor.UI.Common.Picker.Gender;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.UserProfile {

    /// <summary>
    /// Subclasses must implement the three Create methods, which Initialize calls to build the
    /// platform-specific views.
    /// </summary>
    public abstract class UserProfileScreenBase : ScreenWithBackground {
        public UserInfoViewBase UserInfo { get; private set; }
        public UserCompletedChallengesView UserCompletedChallenges { get; private set; }
        public UIButton AllBadgesButton { get; private set; }
        public CareerProgressView CareerProgress { get; private set; }
        public UILabel CareerLevelLabel { get; private set; }
        public UICachedRawImageView CareerLevelLogo { get; private set; }

        protected TitleViewBase Title;
        protected UIButton EditProfileButton;

        public UserProfileModelViewBase ModelView { get; private set; }
        protected UILabel ColorLabel;
        protected UIColorPicker ColorPicker;
        protected UILabel SkinColorLabel;
        protected UIColorPicker SkinColorPicker;
        protected UILabel GenderLabel;
        protected UIGenderPicker GenderPicker;
        protected UIDropdown JerseyDropdown;


        /// <summary>
        /// Parallel to the dropdown entries built by DisplayCharseySelection, so that a dropdown
        /// index maps directly to a jersey.
        /// </summary>
        protected List<ARJerseyData> JerseyDropDownItems = new List<ARJerseyData>();

        private UserProfileScreenController controller;

        protected override void Awake() {
            base.Awake();
            // The controller has to exist before Initialize subscribes its methods to button
            // clicks and picker changes. Its own Awake finds this screen through GetComponent.
            controller = this.AddComponent<UserProfileScreenController>();
        }

        protected abstract UserInfoViewBase CreateUserInfoView();
        protected abstract UserProfileModelViewBase CreateModelView();
        protected abstract TitleViewBase CreateTitleView();

        protected override void Initialize() {
            base.Initialize();
            CloseOnEscape = true;
            CareerLevelLogo = Create<UICachedRawImageView>(transform);
            CareerLevelLogo.Size = new Vector2(445f, 50f);

            Title = CreateTitleView();
            Title.SetTitle(I18n.Other.Get("userProfileTitle"));
            Title.CloseButtonAction = Close;
            // Gives the close button initial focus, which lets controller or keyboard navigation
            // start from it.
            Title.CloseButton.ButtonComponent.Select();
            UserInfo = CreateUserInfoView();
            UserCompletedChallenges = Create<UserCompletedChallengesView>(transform);
            EditProfileButton =
                ButtonFactory.CreateBlue(transform, I18n.Other.Get("btnEditProfile"), null, ButtonSize.Plain, ButtonStyle.Plain);
            // The button only opens a URL through the controller, and the Apple TV subclass hides
            // it.
            EditProfileButton.OnClick.AddListener(controller.EditProfile);

            AllBadgesButton =
                ButtonFactory.CreateDarkGray(transform, I18n.Other.Get("btnAllBadges"), null, ButtonSize.Plain, ButtonStyle.Plain);
            AllBadgesButton.OnClick.AddListener(controller.ShowAllBadges);

            ModelView = CreateModelView();
            ModelView.Size = new Vector2(250, 520);
            ColorLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            ColorLabel.Size = new Vector2(195, 25);
            ColorLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            ColorLabel.Text = I18n.Other.Get("labelColor");

            ColorPicker = Create<UIColorPicker>(transform);
            // A jersey colour choice updates three things at once: the 3D model, the avatar
            // background in the info view, and the controller's pending colour. The pending colour
            // is saved on close.
            ColorPicker.ItemChangedAction = color => {
                SetModelJerseyColor(color);
                UserInfo.UpdateAvatarBackground(color);
                controller.SetUserColor(color);
            };

            GenderLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            GenderLabel.Size = new Vector2(195, 25);
            GenderLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            GenderPicker = Create<UIGenderPicker>(transform);
            GenderLabel.Text = I18n.Other.Get("labelGender");
            GenderPicker.ItemChangedAction = (genderData) => OnGenderChanged(genderData.Gender);

            SkinColorLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            SkinColorLabel.Text = I18n.Other.Get("labelSkin");
            SkinColorLabel.Size = new Vector2(195, 25);
            SkinColorLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            SkinColorPicker = Create<UIColorPicker>(transform);
            // Skin colour goes to the model and the controller, and the info view is left
            // unchanged.
            SkinColorPicker.ItemChangedAction = color => {
                ModelView.SetSkinColor(color);
                controller.SetSkinColor(color);
            };

            JerseyDropdown = DropdownFactory.Create(transform, ButtonSize.Plain);
            // These entries are placeholders until SetJerseyItems or DisplayCharseySelection
            // replaces them. The dropdown also stays inactive until then.
            JerseyDropdown.AddItems("Universal jersey", "Sydenor jersey", "Career jersey");

            JerseyDropdown.BackgroundColor = Colors.Clear;
            JerseyDropdown.Size = new Vector2(200, 25);
            JerseyDropdown.gameObject.SetActive(false);
            CareerProgress = Create<CareerProgressView>(transform);
            CareerProgress.Size = new Vector2(314, 12);
            CareerLevelLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            CareerLevelLabel.Size = new Vector2(314, 34);
            CareerLevelLabel.TextComponent.alignment = TextAnchor.MiddleLeft;

            // Only z is rewritten, so all of these controls share the depth -2000 while their x
            // and y stay as set by layout.
            UpdateLocalZ(GenderPicker, -2000);
            UpdateLocalZ(GenderLabel, -2000);

            UpdateLocalZ(SkinColorPicker, -2000);
            UpdateLocalZ(SkinColorLabel, -2000);

            UpdateLocalZ(ColorPicker, -2000);
            UpdateLocalZ(ColorLabel, -2000);

            UpdateLocalZ(EditProfileButton, -2000);

            UpdateLocalZ(JerseyDropdown, -2000);
            UpdateLocalZ(CareerLevelLabel, -2000);
            UpdateLocalZ(CareerProgress, -2000);
            UpdateLocalZ(Title, -2000);
            UpdateLocalZ(UserInfo, -2000);
            UpdateLocalZ(UserCompletedChallenges, -2000);
            UpdateLocalZ(EditProfileButton, -2000);
        }


        private void OnGenderChanged(UserGender gender) {
            SetModelGender(gender);
            controller.SetGender(gender);
        }

        /// <summary>
        /// These pass straight through to the model view. The controller uses them to redraw the
        /// model from stored user data.
        /// </summary>
        public void SetModelGender(UserGender gender) => ModelView.SetGender(gender);
        public void SetModelSkinColor(Color color) => ModelView.SetSkinColor(color);
        public void SetModelJersey(int jerseyId) => ModelView.SetJersey(jerseyId);
        public void SetModelJerseyColor(Color color) => ModelView.SetJerseyColor(color);

        /// <summary>
        /// The career colour is parsed once from hex and used for both the progress bar and the
        /// level name. The progress bar gets the total level count and the current order.
        /// </summary>
        public void SetCareerLevel(UserCareerData career) {
            Color tagColor = ColorUtils.FromHex(career.CurrentLevelColor);
            CareerProgress.Set(career.LevelsCount, career.Order, tagColor);
            CareerLevelLabel.Text = career.Name;
            CareerLevelLabel.Color = tagColor;
            CareerLevelLogo.Url = career.LogoHorizontalUrl;
        }

        public void SetUserInfo(UserData user, double bikeWeight) {
            var color = ColorUtils.FromHex(user.JerseyColor);
            // Premium is true only when the subscription type is Premium. Bike weight is narrowed
            // from double to float for the view.
            UserInfo.Set(user.Username, user.Subscription.Type == UserSubscriptionType.Premium, user.Email, user.AvatarUrl,
                color, user.Career.LogoVerticalUrl, user.Weight, user.Height, user.Ftp, user.UnitSystem, (float)bikeWeight);
            // Each edited field in the info view is passed to the matching controller setter,
            // which stores it as a pending change.
            UserInfo.WeightChangedAction = controller.SetWeight;
            UserInfo.HeightChangedAction = controller.SetHeight;
            UserInfo.FtpChangedAction = controller.SetFtp;
            UserInfo.BikeWeightChangedAction = controller.SetBikeWeight;
        }

        /// <summary>
        /// selectedIndex must be a valid index into items, because it is read before the list is
        /// built. The picker gets the selected entry plus view data for every gender in order.
        /// </summary>
        public void SetGenderItems(UserGender[] items, int selectedIndex = 0) {
            UserGender selectedGender = items[selectedIndex];
            var availablePickerItems = new List<GenderViewData>();
            foreach (UserGender gender in items) {
                availablePickerItems.Add(GenderViewData.GetGenderViewData(gender));
            }
            GenderPicker.Set(GenderViewData.GetGenderViewData(selectedGender), availablePickerItems.ToArray());
        }

        /// <summary>
        /// As with gender, selectedIndex must index into items, and the picker receives both the
        /// chosen colour and the full palette.
        /// </summary>
        public void SetSkinColorItems(Color[] items, int selectedIndex = 0) {
            SkinColorPicker.Set(items[selectedIndex], items);
        }

        public void SetUserColorItems(Color[] items, int selectedIndex = 0) {
            ColorPicker.Set(items[selectedIndex], items);
        }

        /// <summary>
        /// Removing before adding keeps OnJerseyChanged registered once, even when this is called
        /// repeatedly. The controller passes the index of the user's jersey in its filtered list.
        /// </summary>
        public virtual void SetJerseyItems(string[] items, int selectedIndex = 0) {
            JerseyDropdown.SetItems(items);
            JerseyDropdown.SelectedIndex = selectedIndex;
            JerseyDropdown.Active = true;
            JerseyDropdown.OnValueChanged.RemoveListener(OnJerseyChanged);
            JerseyDropdown.OnValueChanged.AddListener(OnJerseyChanged);
        }

        /// <summary>
        /// The index refers to the controller's filtered jersey list, which matches the item order
        /// passed to SetJerseyItems. The model gets the jersey id and the controller gets the
        /// index.
        /// </summary>
        private void OnJerseyChanged(int index) {
            ARJerseyData selectedJersey = controller.GetJersey(index);
            SetModelJersey(selectedJersey.Id);
            controller.SetJersey(index);
        }

        public void InitModel(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId) {
            ModelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
        }

        /// <summary>
        /// With 4 or fewer completed challenges the all-badges button is hidden, and it is never
        /// shown again here. For example, 5 challenges keep it visible, and all 5 badges are added.
        /// </summary>
        public void SetChallengeBadges(List<ChallengeData> challenges) {
            if (challenges.Count <= 4) {
                AllBadgesButton.Active = false;
            }

            foreach (ChallengeData challenge in challenges) {
                UserCompletedChallenges.AddChallengeBadge(challenge.LogoUrl);
            }
        }

        protected override void Update() {
            base.Update();
            // The dropdown's item list can appear at its own depth when opened, so each frame it
            // is moved to -2000 to match the other controls, but only while it is active and not
            // already there.
            if (JerseyDropdown.ItemsView.Active && JerseyDropdown.ItemsView.transform.localPosition.z != -2000) {
                UpdateLocalZ(JerseyDropdown.ItemsView, -2000);
            }
        }

        /// <summary>
        /// Offers Male and Female as the choices and marks the given gender as selected.
        /// </summary>
        public void SetGender(UserGender gender) {
            GenderPicker.Set(GenderViewData.GetGenderViewData(gender),
                GenderViewData.GetGenderViewData(UserGender.Male),
                GenderViewData.GetGenderViewData(UserGender.Female)
                );
        }

        private void UpdateLocalZ(UIRect rect, float newZ) {
            rect.transform.localPosition = new Vector3(rect.transform.localPosition.x, rect.transform.localPosition.y, newZ);
        }

        /// <summary>
        /// Rebuilds the dropdown from the given jerseys and clears every listener, including
        /// OnJerseyChanged if it was added earlier. JerseyDropDownItems is refilled in the same
        /// order so indexes line up. The selection changes only when selectedJersey is not null,
        /// and IndexOf yields -1 if that jersey is not in the list.
        /// </summary>
        public virtual void DisplayCharseySelection(ARJerseyData selectedJersey, List<ARJerseyData> avaiableJerseys) {
            JerseyDropdown.ClearItems();
            JerseyDropDownItems.Clear();
            JerseyDropdown.OnValueChanged.RemoveAllListeners();
            foreach (ARJerseyData jersey in avaiableJerseys) {
                JerseyDropdown.AddItem(jersey.Name + " jersey");
            }

            if (selectedJersey != null) {
                JerseyDropdown.SelectedIndex = avaiableJerseys.IndexOf(selectedJersey);
            }

            JerseyDropDownItems.AddRange(avaiableJerseys);
            JerseyDropdown.OnValueChanged.AddListener(OnJerseyDorpDownValueChange);
            JerseyDropdown.gameObject.SetActive(true);

        }

        private void OnJerseyDorpDownValueChange(int index) {
            // The index is taken from the dropdown, which was filled from JerseyDropDownItems in
            // the same order.
            ARJerseyData selectedJersey = JerseyDropDownItems[index];
            ModelView.SetJersey(selectedJersey.Id);
            controller.SetJersey(selectedJersey.Id);
        }
        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The title spans the full screen width. The views below are positioned from its
            // height.
            Title.Width = Width;
            Title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);



            UserInfo.Size = new Vector2(447, 394);
            // The info view sits directly under the title. The challenges view sits 40 units under
            // the info view, so for a title 100 high the challenges start at 100 + 394 + 40 = 534.
            UserInfo.Layout(0.5f, 0f, 1, 0f, 0, Title.Height, 20, 0);

            UserCompletedChallenges.Size = new Vector2(447, 90);
            UserCompletedChallenges.Layout(0.5f, 0f, 1, 0f, 0, Title.Height + UserInfo.Height + 40, 20, 0);
            // Both buttons sit 40 units under the challenges, with the edit button left-aligned
            // and the all-badges button right-aligned to it.
            EditProfileButton.Left = UserCompletedChallenges.Left;
            EditProfileButton.Top = UserCompletedChallenges.Bottom + 40;

            AllBadgesButton.Right = UserCompletedChallenges.Right;
            AllBadgesButton.Top = UserCompletedChallenges.Bottom + 40;

            // The label and picker rows are fixed offsets. Each label is 12.5 units off its picker
            // (490.5 against 478), and the rows are 69 apart (490.5, 421.5, 352.5).
            ColorLabel.Layout(0.5f, 0f, 0.0f, 0f, 806, 490.5f, 0f, 0f);
            ColorPicker.Layout(0.5f, 0f, 0.0f, 0f, 652, 478, 0f, 0f);

            SkinColorLabel.Layout(0.5f, 0f, 0.0f, 0f, 806, 421.5f, 0f, 0f);
            SkinColorPicker.Layout(0.5f, 0f, 0.0f, 0f, 652, 409, 0f, 0f);

            JerseyDropdown.Layout(0.5f, 0f, 0.0f, 0f, 600, 550, 0f, 0f);

            GenderLabel.Layout(0.5f, 0f, 0.0f, 0f, 806, 352.5f, 0f, 0f);
            GenderPicker.Layout(0.5f, 0f, 0.0f, 0f, 652, 340, 0f, 0f);

            CareerProgress.Layout(0.5f, 0f, 0, 0f, 172, 695, 0, 0);
            CareerLevelLabel.Layout(0.5f, 0f, 0, 0f, 172, 654, 0, 0);
            ModelView.Layout(0.5f, 0f, 0f, 0, 116, 125, 0f, 0f);
            CareerLevelLogo.Layout(0.5f, 0f, 0, 0, 22f, 195, 0, 0);

        }
    }
}
