/*
 * Builds the mobile user-profile screen by choosing the mobile info, model and title views. After
 * base initialisation it shrinks the career widgets. In LayoutChildren, after the base layout, it
 * places every profile widget with fixed offsets.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserProfileScreenMobile : UserProfileScreenBase
    {
        protected override UserInfoViewBase CreateUserInfoView()
        {
            return UIView.Create<UserInfoViewMobile>(transform);
        }

        protected override UserProfileModelViewBase CreateModelView()
        {
            return UIView.Create<UserProfileModelViewMobile>(transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIView.Create<TitleViewMobile>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The logo is scaled to 60% of its base size, while the progress bar and label get
            // absolute values.
            CareerLevelLogo.Size *= 0.6f;
            CareerProgress.Size           =  new Vector2(250, 11);
            CareerLevelLabel.FontSize     =  20;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // y is a shared vertical shift that moves the info view, model, logo and panel down
            // together.
            var y = 30;
            UserInfo.Height = 309;
            // The info view starts 30 units below the title's height.
            UserInfo.Layout(0.5f, 0, 1, 0, 0, Title.GetHeight() + y, 35, 0);
            UserCompletedChallenges.Size = new Vector2(447, 90);
            UserCompletedChallenges.Layout(0.5f, 0, 1, 0, 0, UserInfo.Bottom + 20, 48, 0);
            ModelView.Layout(0.5f, 0, 0.5f, 0, 35, y, 0, 0);
            CareerLevelLogo.Layout(0.5f, 0, 0.5f, 0, 35, 195 + y, 0, 0);
            AllBadgesButton.Right = UserCompletedChallenges.Right - 10;
            // The badges button is anchored to the challenges view, 10 in from its right edge.
            AllBadgesButton.Top   = UserCompletedChallenges.Bottom + 40 - y;

            ColorLabel.Layout(0.5f, 0, 0, 0,    806 , 490.5f, 0, 0);
            ColorPicker.Layout(0.5f, 0, 0, 0,   652 , 478   , 0, 0);

            // The panel origin is (440, 195). Labels sit 154 to the right of their pickers, and
            // each picker row is 69 further down; e.g. the gender label lands at (594, 207.5).
            var panelPosition = new Vector2(440, 165 + y);

            GenderLabel.Layout(0.5f, 0, 0, 0, panelPosition.x + 154f,  panelPosition.y + 12.5f, 0, 0);
            GenderPicker.Layout(0.5f, 0, 0, 0, panelPosition.x,        panelPosition.y, 0, 0);

            SkinColorLabel.Layout(0.5f, 0, 0, 0, panelPosition.x + 154f,  panelPosition.y + 81.5f, 0, 0);
            SkinColorPicker.Layout(0.5f, 0, 0, 0, panelPosition.x,        panelPosition.y + 69f, 0, 0);

            ColorLabel.Layout(0.5f, 0, 0, 0,    panelPosition.x + 154f,  panelPosition.y + 150.5f, 0, 0);
            ColorPicker.Layout(0.5f, 0, 0, 0,   panelPosition.x,         panelPosition.y + 138f, 0, 0);

            JerseyDropdown.Layout(0.5f, 0, 0, 0,     panelPosition.x - 50, panelPosition.y + 210, 0, 0);

            // The career progress bar and level label sit above the panel origin, at 80 and 65
            // units up.
            CareerProgress.Layout(0.5f, 0, 0, 0,        panelPosition.x,        panelPosition.y - 80, 0, 0);
            CareerLevelLabel.Layout(0.5f, 0, 0, 0,      panelPosition.x,        panelPosition.y - 65, 0, 0);

            EditProfileButton.Layout(0.5f, 0, 0, 0, panelPosition.x + 208,        panelPosition.y + 278 , 0, 0);
        }
    }
}
