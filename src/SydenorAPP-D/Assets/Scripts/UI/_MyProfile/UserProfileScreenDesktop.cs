/*
 * Sets up the desktop user-profile screen and the focus graph that lets a keyboard or controller
 * move between its controls. Initialize adds a UINavigation component. UpdateNavigation clears it,
 * re-adds the title close button, the info inputs, the pickers, the jersey dropdown and, unless
 * hidden, the edit-profile button, then links each entry to four neighbours. The graph is built on
 * Start and rebuilt whenever jersey selection or jersey items change, because the dropdown's
 * visibility can change.
 */
using System.Collections.Generic;
using Sydenor.Backend.AR;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.UI.Factories.ButtonFactory;

namespace Sydenor.UI.UserProfile
{
    public class UserProfileScreenDesktop : UserProfileScreenBase
    {
        protected UINavigation Navigation;

        /// <summary>
        /// Navigation is first built here, after the base start-up, and is rebuilt only through the
        /// jersey overrides below.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // UpdateNavigation dereferences Navigation, so it must not run before Initialize has
            // created this component.
            Navigation = AddComponent<UINavigation>();
            Navigation.PositionZ = -2000.0f;
        }

        protected override UserInfoViewBase CreateUserInfoView()
        {
            // This desktop screen uses the mobile user-info view; only the model and title views
            // are desktop variants.
            return UIView.Create<UserInfoViewMobile>(transform);
        }

        protected override UserProfileModelViewBase CreateModelView()
        {
            return UIView.Create<UserProfileModelViewDesktop>(transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIView.Create<TitleViewDesktop>(transform);
        }

        public override void DisplayCharseySelection(ARJerseyData selectedJersey, List<ARJerseyData> avaiableJerseys)
        {
            base.DisplayCharseySelection(selectedJersey, avaiableJerseys);
            // The jersey dropdown may have been shown or hidden, so the neighbour links are
            // recomputed.
            UpdateNavigation();
        }

        public override void SetJerseyItems(string[] items, int selectedIndex = 0)
        {
            base.SetJerseyItems(items, selectedIndex);
            UpdateNavigation();
        }

        /// <summary>
        /// Clearing first means repeated calls replace the graph instead of adding duplicate
        /// entries for the same controls.
        /// </summary>
        protected void UpdateNavigation()
        {
            Navigation.Clear();
            
            var closeButton            = Navigation.Add(Title.CloseButton.ButtonComponent);

            var bikeWeightInput        = Navigation.Add(UserInfo.BikeWeightInput.InputFieldComponent);
            var weightInput            = Navigation.Add(UserInfo.WeightInput.InputFieldComponent);
            var heightInput            = Navigation.Add(UserInfo.HeightInput.InputFieldComponent);
            var ftpInput               = Navigation.Add(UserInfo.FtpInput.InputFieldComponent);

            var genderToggle           = Navigation.Add(GenderPicker.Item.ButtonComponent);
            var skinToggle             = Navigation.Add(SkinColorPicker.Item.ButtonComponent);
            var jerseyToggle           = Navigation.Add(ColorPicker.Item.ButtonComponent);
            var charseyDropdown        = Navigation.Add(JerseyDropdown.ButtonComponent);

            // A hidden edit button is never added and stays null; the links below fall back to
            // other controls in its place.
            var editProfileButton      = EditProfileButton.Hidden ? null : Navigation.Add(EditProfileButton.ButtonComponent);
            
            genderToggle.Set(weightInput, closeButton, weightInput, skinToggle);
            bikeWeightInput.Set(genderToggle, closeButton, genderToggle, weightInput);
            weightInput.Set(genderToggle, bikeWeightInput, genderToggle, heightInput);
            heightInput.Set(genderToggle, weightInput, genderToggle, ftpInput);
            // With the edit button hidden, both of its slots go to genderToggle, so focus wraps
            // back to the pickers instead of pointing at nothing.
            ftpInput.Set(editProfileButton ?? genderToggle, heightInput, genderToggle, editProfileButton ?? genderToggle);

            if (editProfileButton != null)
            {
                editProfileButton.Set(genderToggle, ftpInput, ftpInput, closeButton);
            }

            skinToggle.Set(heightInput, genderToggle, heightInput, jerseyToggle);

            // When the dropdown is inactive, jerseyToggle links straight to closeButton, so focus
            // never lands on a hidden control. The dropdown is still added but has no links.
            if (JerseyDropdown.gameObject.activeInHierarchy)
            {
                jerseyToggle.Set(ftpInput, skinToggle, ftpInput, charseyDropdown);
                charseyDropdown.Set(ftpInput, jerseyToggle, ftpInput, closeButton);
            }
            else
            {
                jerseyToggle.Set(ftpInput, skinToggle, ftpInput, closeButton);
            }

            closeButton.Set(bikeWeightInput, editProfileButton ?? ftpInput, genderToggle, genderToggle);

            // UpdateTopology runs only after every link is set, with the close button as the
            // starting focus.
            Navigation.Default = closeButton;
            Navigation.UpdateTopology();
        }
    }
}
