/*
 * Mobile scan screen that keeps no navigation graph and instead offers a hardware info dialog. The
 * selected device view's ShowInfoAction opens an HWInfoDialog holding the HWInfoView it passes in.
 * The dialog is created hidden, together with the selected device view, so InfoView and
 * ShowInfoDialog work only after CreateSelectedDeviceView has run.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenMobile : ScanDevicesScreenBase
    {
        private HWInfoDialog infoDialog;
        private HWInfoView infoView;
        public HWInfoView InfoView 
        {
            get => infoView;
            set
            {
                infoView = value;
                infoDialog.InfoView = infoView;
            }
        }
        
        public override void UpdateNavigation()
        {
            //do nothing
        }

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            var v = UIRect.Create<SelectedDeviceViewMobile>(transform);
            v.ShowInfoAction = ShowInfoDialog;
            
            infoDialog = UIRect.Create<HWInfoDialog>(transform);
            infoDialog.Hidden = true;
            
            return v;
        }
        
        public void ShowInfoDialog(HWInfoView infoView)
        {
            InfoView = infoView;
            infoDialog.Hidden = false;
        }
    }
}
