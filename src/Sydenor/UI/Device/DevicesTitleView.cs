/*
 * Builds the devices screen's title bar with a Bluetooth icon and a demo-mode label on its left
 * side, and attaches a controller that keeps them current. The controller gets the BikeManager
 * from the Caliburn.Micro IoC container in Awake and finds the view in Start. On every Update it
 * pushes the adapter states and the simulator flag into the view, so the icon tint and the label's
 * visibility follow the backend frame by frame.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DevicesTitleView : TitleViewBase
    {
        private const string IconsPathFormat = "Images/Icons/{0}";

        private UIImage bleImage;
        private UILabel usingSimulatorsLabel;
        
        protected override void Awake()
        {
            base.Awake();

            AddComponent<DevicesTitleViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            LeftSideLayout.spacing = 25;

            bleImage = Create<UIImage>(transform, (nameof(bleImage)));
            bleImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "bluetooth"));
            // The icon is drawn at half its sprite's native size.
            bleImage.Size = bleImage.NativeSize * 0.5f;

            AddLeftSideContent(bleImage);

            usingSimulatorsLabel = LabelFactory.Create(transform, "Demo mode ON", 16, FontTypeFace.Proportional);
            usingSimulatorsLabel.Color = Colors.White;
            AddLeftSideContent(usingSimulatorsLabel);
        }

        public void SetAntState(DeviceAdapterState value)
        {
            
        }

        public void SetBleState(DeviceAdapterState value)
        {
            // On gives a full white icon, while Off and Unavailable give a dimmed one. Any other
            // state throws ArgumentOutOfRangeException, which leaves the controller's Update.
            switch (value)
            {
                case DeviceAdapterState.On:
                    bleImage.Color = Colors.White;
                    break;
                case DeviceAdapterState.Off:
                case DeviceAdapterState.Unavailable:
                    bleImage.Color = Colors.White25;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        public void ShowUsingSimulators(bool value)
        {
            // The label is created visible and is hidden whenever the controller reports that
            // simulators are not in use.
            usingSimulatorsLabel.Hidden = !value;
        }
    }

    public class DevicesTitleViewController : ViewController
    {
        private Sydenor.Backend.DeviceSet.BikeManager bikeManager;

        private DevicesTitleView view;

        protected override void Awake()
        {
            base.Awake();

            bikeManager = Caliburn.Micro.IoC.Get<Sydenor.Backend.DeviceSet.BikeManager>();
        }

        protected override void Start()
        {
            base.Start();

            // Unity runs Start before the first Update, so view is set before Update reads it.
            view = GetComponent<DevicesTitleView>();
        }

        protected void Update()
        {
            view.SetAntState(bikeManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
            view.SetBleState(bikeManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.ShowUsingSimulators(bikeManager.UseSimulator);
        }
    }
}
