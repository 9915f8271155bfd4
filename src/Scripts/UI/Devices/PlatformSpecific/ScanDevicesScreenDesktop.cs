/*
 * Desktop scan screen that moves keyboard or controller focus through a UINavigation graph.
 * UpdateNavigation clears and rebuilds the graph when the scanned list changes value or child
 * count, on Start, and when connecting progress toggles, so each rebuild matches the buttons shown
 * at that moment. While a connection is in progress only the cancel button is navigable, and
 * Escape cancels the connection instead of leaving. Moving focus onto a scanned item scrolls the
 * list to it.
 */
using Sydenor.UI.Common.Navigation;
using UnityEngine.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenDesktop : ScanDevicesScreenBase
    {
        UINavigation navigation;
        /// <summary>
        /// Last seen child count of the list content; Update rebuilds navigation whenever the live
        /// count differs from it.
        /// </summary>
        int itemCount;
        
        protected override void Initialize()
        {
            base.Initialize();

            ScannedDevicesListView.OnValueChanged.AddListener((e) => { UpdateNavigation(); });
            
            navigation = gameObject.AddComponent<UINavigation>();
            // OnNavigationUpdate runs through this hook and scrolls the list to a selected scanned
            // item.
            navigation.BeforeContainerMove = OnNavigationUpdate;
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();
            if(itemCount != ScannedDevicesListView.Content.transform.childCount)
            {
                UpdateNavigation();
                itemCount = ScannedDevicesListView.Content.transform.childCount;
            }
        }
        
        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return PeldaRia.UI.UIRect.Create<SelectedDeviceViewDesktop>(transform);
        }

        public override void ShowConnectingProgress(bool connecting)
        {
            base.ShowConnectingProgress(connecting);
            
            if (connecting)
            {
                // Puts focus on the cancel button, which is also the only node the rebuild below
                // keeps while connecting.
                connectingIndicator.cancelButton.ButtonComponent.Select();
            }
            
            UpdateNavigation();
        }
        
        public override void OnEscape()
        {
            // While connecting, Escape only cancels the connection and the screen stays open.
            if (connectingIndicator.Active)
            {
                Controller.CancelConnectingToDevice();
                return;
            }
            
            base.OnEscape();
        }
        
        public override void UpdateNavigation()
        {
            //remove everything
            navigation.Clear();

            //connecting indicator on top
            if (connectingIndicator.Active)
            {
                // The cancel button becomes the sole node and the default, and the rest of the
                // screen stays out of the graph until connecting ends.
                var cancelConnectionButton = navigation.Add(connectingIndicator.cancelButton.ButtonComponent);
                navigation.Default = cancelConnectionButton;
                navigation.UpdateTopology();
                return;
            }

            //buttons at the top or bottom
            var displayAllNode = SelectedDeviceView.displayAllButton.Hidden ? null :
                                  navigation.Add(SelectedDeviceView.displayAllButton.ButtonComponent);
            
            var closeScreenNode = navigation.Add(TitleView.CloseButton.ButtonComponent);

            var calibrationNode = SelectedDeviceView.CalibrationButton.Active ? 
                                  navigation.Add(SelectedDeviceView.CalibrationButton.ButtonComponent) : null;
            var disconnectNode  = SelectedDeviceView.DisconnectButton.Active ? 
                                  navigation.Add(SelectedDeviceView.DisconnectButton.ButtonComponent) : null;
            var debugNode       = SelectedDeviceView.debugButton.Active ?
                                  navigation.Add(SelectedDeviceView.debugButton.ButtonComponent) : null;

            //closest neighbour nodes for the following scan devices, -> depending on whether disconnect button is there or not
            var neighbourNode = calibrationNode ? calibrationNode : disconnectNode ? disconnectNode : displayAllNode ? displayAllNode : null;

            //simple layout
            //build nodes custom onscreen positions
            var scanItemNodes = new System.Collections.Generic.List<UINavigation.Node>();
            for (int i = 0; i < ScannedDevicesListView.VisibleItems.Length; i++)
                scanItemNodes.Add(navigation.Add(ScannedDevicesListView.VisibleItems[i].SelectableComponent));
            
            // Each scanned item is linked to the previous and next items, with null at either end,
            // and to the neighbour node. Example: three items with no device buttons shown give
            // item 0 no previous link, item 2 no next link, and all three a link to the close
            // button.
            for (int i = 0; i < scanItemNodes.Count; i++)
            {
                UINavigation.Node n = scanItemNodes[i];
                n.Set(null,
                    i > 0 ? scanItemNodes[i - 1] : null,
                    neighbourNode ?? closeScreenNode,
                    i < ScannedDevicesListView.VisibleItems.Length - 1 ? scanItemNodes[i + 1] : null
                );
            }

            var firstScannedNode = scanItemNodes.Count > 0 ? scanItemNodes[0] : null;
            
            var neighbourDevice = neighbourNode ?? firstScannedNode;
            
            //connected devices
            closeScreenNode.Set(neighbourDevice, null, null, neighbourDevice);
            if (calibrationNode != null)
                calibrationNode.Set(firstScannedNode, closeScreenNode, closeScreenNode, disconnectNode);
            if (disconnectNode != null)
                disconnectNode.Set(firstScannedNode, calibrationNode ?? closeScreenNode, closeScreenNode, debugNode);
            if (displayAllNode != null)
                displayAllNode.Set(firstScannedNode, calibrationNode ?? closeScreenNode, closeScreenNode, debugNode);
            if (debugNode != null)
                debugNode.Set(firstScannedNode, disconnectNode ?? closeScreenNode, closeScreenNode, null);
            
            // Focus starts on the close button because it is the one node this branch adds on
            // every rebuild.
            navigation.Default = closeScreenNode;
            navigation.UpdateTopology();
        }
        
        private void OnNavigationUpdate()
        {
            // Scrolls only when the selected item can be located inside the list content, passing
            // 0.5 as the scroll position argument.
            if (navigation.Selected.Rect is ScannedDeviceItemView scannedDevice && scannedDevice.TryGetPositionInParent(ScannedDevicesListView.Content, out _))
            {
                ScannedDevicesListView.ScrollToPath(ScannedDevicesListView.GetPath(scannedDevice), 0.5f);
            }
        }
    }
}
