/*
 * Compact profile panel for mobile. It shrinks the avatar and tightens the row spacing through the
 * overridden values. After the base layout it moves the header widgets and shifts each input 160
 * units left, then recomputes the height, because the avatar's top has changed since the base
 * computed it.
 */
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserInfoViewMobile : UserInfoViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            Avatar.Sizes(70, 3);
        }

        protected override float InputFieldsTop { get; } = 90;
        protected override float InputFieldsVerticalSpace { get; } = 8;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UsernameLabel.Left -= 10;
            UsernameLabel.Top = -10;
            EmailLabel.Left -= 10;
            EmailLabel.Top = 27;
            Avatar.Top = -10;

            float left = 160;
            BikeWeightInput.Left -= left;
            WeightInput.Left -= left;
            HeightInput.Left -= left;
            FtpInput.Left -= left;

            UpdateHeight();
        }
    }
}
