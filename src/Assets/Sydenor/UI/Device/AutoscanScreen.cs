/*
 * Overlay screen shown during an automatic device scan: a title with a close button and a waiting
 * indicator. The indicator's text follows the scan stage passed to SetProgress. Closing through
 * the title button or through escape invokes CloseAction. Keyboard navigation has the close button
 * as its single and default node. The controller component is added in Awake.
 */
using Sydenor.Backend.Device.Autoscan;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
	public class AutoscanScreen : OverlayScreen
	{
		const int TitleHeight = 99;

		DevicesTitleView titleView;
		UIWaitingIndicatorView connectingIndicator;
		UINavigation navigation;
		
		AutoscanScreenController Controller { get; set; }

		public System.Action CloseAction { get; set; }
		
		protected override void Awake()
		{
			base.Awake();
			Controller = this.AddComponent<AutoscanScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;

			titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
			titleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
			// The close button invokes CloseAction first, then closes the screen. The escape path
			// instead runs the base OnEscape and then CloseAction.
			titleView.CloseButtonAction = () =>
			{
				CloseAction?.Invoke();
				Close();
			};
			titleView.Height = TitleHeight;
			
			connectingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
			connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"));
			
			InitializeNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			titleView.Width = Width;
			
			// The indicator is retargeted and shown again on every layout pass, with OnEscape as
			// its callback.
			connectingIndicator.SetTarget(this);
			connectingIndicator.Show(OnEscape);
		}
		
		public override void OnEscape()
		{
			base.OnEscape();
			CloseAction?.Invoke();
		}

		public void SetProgress(AutoscanProgress progress)
		{
			// None and Scan share the searching label that Initialize also sets. Any enum value
			// not listed throws ArgumentOutOfRangeException, so a new stage needs a case here.
			switch (progress)
			{
				case AutoscanProgress.None:
				case AutoscanProgress.Scan:
					connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"));
					break;
				
				case AutoscanProgress.ConnectPower:
					connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingPowerLabel"));
					break;
				
				case AutoscanProgress.ConnectOther:
					connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingOtherLabel"));
					break;
				
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}
		
		void InitializeNavigation()
		{
			navigation = this.AddComponent<UINavigation>();
			
			// Only the close button is registered, so UpdateTopology has a single node and it is
			// also the default.
			var titleNode = navigation.Add(titleView.CloseButton.ButtonComponent);
			
			navigation.Default = titleNode;
			navigation.UpdateTopology();
		}
	}
}
