/*
 * Adds a hidden info button to the mobile selected-device view. Clicking it passes InfoView to
 * ShowInfoAction. When crank or calibration options show, the button appears, InfoView goes to the
 * parent scan screen and the disconnect button moves right of centre. Otherwise InfoView returns
 * here and the disconnect button is centred.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewMobile : SelectedDeviceViewBase
    {
        protected override int TopMargin { get; } = 30;
        protected override int BottomMargin { get; } = 30;
        protected override int VerticalSpace { get; } = 15;

        public Action<HWInfoView> ShowInfoAction;

        private UIButton showInfoButton;

        protected override void Initialize()
        {
            base.Initialize();

            this.showInfoButton = ButtonFactory.CreateBlack25(this.transform, I18n.Settings.Get("deviceInfoButton"));
            this.showInfoButton.name = "showInfoButton";
            this.showInfoButton.Size = this.ButtonSize;
            // The lambda reads InfoView at click time, not when the listener is added.
            this.showInfoButton.OnClick.AddListener(() => this.ShowInfoAction?.Invoke(this.InfoView));

            this.showInfoButton.Size = this.ButtonSize;
            this.showInfoButton.Hidden = true;

            this.CrankOrCalibrationVisibilityChanged = () =>
            {
                if (this.ShowCrank || this.ShowCalibration)
                {
                    this.showInfoButton.Hidden = false;
                    // This expects a ScanDevicesScreenMobile ancestor. Without one,
                    // GetComponentInParent returns null and this line throws.
                    this.GetComponentInParent<ScanDevicesScreenMobile>().InfoView = InfoView;

                    this.DisconnectButton.Left = this.Width * 0.5f + this.SideMargin;

                    return;
                }

                // InfoView is reparented back under this view when neither crank nor calibration
                // is shown.
                this.InfoView.transform.SetParent(this.transform);
                this.showInfoButton.Hidden = true;

                this.DisconnectButton.CenterX = this.Width * 0.5f;
            };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.showInfoButton.Top = this.DisconnectButton.Top;
            // Mirrors the disconnect button's Left of centre plus SideMargin. With Width 400 and
            // margin 20, the info button ends at 180 and the disconnect button starts at 220.
            this.showInfoButton.Right = this.Width * 0.5f - this.SideMargin;
        }
    }
}
