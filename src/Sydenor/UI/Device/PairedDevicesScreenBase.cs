/*
 * Lays out the paired-devices screen: a title bar, power and speed cards stacked on the left with
 * an "or" label between them, and heart rate, cadence and controllable cards stacked on the right.
 * Subclasses supply the card type through CreateDeviceSourceView. Awake adds the controller.
 * Initialize creates the cards, registers each with the controller under its source type and sends
 * the change clicks to the controller's scan screen. Start then links the change buttons and the
 * close button in the UINavigation graph, leaving out the speed card, whose button is hidden here.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.PlatformSpecific;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public abstract class PairedDevicesScreenBase : ScreenWithBackground
    {
        private const string CommonPathFormat = "Images/Common/{0}";

        private PairedDevicesScreenController Controller { get; set; }
        /// <summary>
        /// Space kept below the lowest cards. Both panel-size formulas subtract it, and subclasses
        /// can override it.
        /// </summary>
        protected virtual int BottomInset { get; } = 45;

        protected DeviceSourceViewBase powerSourceView;
        protected DeviceSourceViewBase speedSourceView;
        protected DeviceSourceViewBase heartRateSourceView;
        protected DeviceSourceViewBase cadenceSourceView;
        protected DeviceSourceViewBase controllableSourceView;

        protected UIImage chevronUpImage;
        protected UIImage chevronDownImage;

        protected UILabel orLabel;

        protected UINavigation Navigation;

        protected UILabel soonLabel;

        public static UIScreen CreateScreen()
        {
            return UIScreen.CreateScreen<PairedDevicesScreenBase, PairedDevicesScreenDesktop, PairedDevicesScreenMobile
                , PairedDevicesScreenDesktop>();
        }

        public abstract DeviceSourceViewBase CreateDeviceSourceView();

        protected DevicesTitleView titleView;

        protected override void Awake()
        {
            base.Awake();

            // Initialize registers the cards with this controller and binds their buttons to it,
            // so it must be assigned before Initialize runs.
            Controller = AddComponent<PairedDevicesScreenController>();
        }

        protected override void Start()
        {
            base.Start();

            // Relies on Initialize having created the cards and the Navigation component that
            // UpdateNavigation reads.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle(I18n.Settings.Get("devicesScreenTitle"));
            titleView.CloseButtonAction = Close;
            // The close button takes the initial selection, while Navigation.Default below names
            // the power card's button.
            titleView.CloseButton.ButtonComponent.Select();

            powerSourceView = CreateDeviceSourceView();
            powerSourceView.name = nameof(powerSourceView);
            powerSourceView.SetSourceType(DeviceSourceType.Power);
            powerSourceView.ChangeDeviceAction = Controller.ShowScanScreen;
            Controller.AddView(DeviceSourceType.Power, powerSourceView);

            chevronUpImage = Create<UIImage>(transform, nameof(chevronUpImage));
            chevronUpImage.name = nameof(chevronUpImage);
            chevronUpImage.Sprite = Resources.Load<Sprite>(string.Format(CommonPathFormat, "chevron-up"));
            chevronUpImage.Size = chevronUpImage.NativeSize * 0.5f;

            chevronDownImage = Create<UIImage>(transform, nameof(chevronDownImage));
            chevronDownImage.Sprite = Resources.Load<Sprite>(string.Format(CommonPathFormat, "chevron-down"));
            chevronDownImage.Size = chevronDownImage.NativeSize * 0.5f;

            orLabel = LabelFactory.Create(transform, I18n.Settings.Get("devicesOrLabel"), 19, FontTypeFace.Proportional);
            orLabel.Color = Colors.White;
            orLabel.Width = LeftPanelSize.x;

            speedSourceView = CreateDeviceSourceView();
            speedSourceView.name = nameof(speedSourceView);
            speedSourceView.SetSourceType(DeviceSourceType.Speed);
            // The speed card gets no ChangeDeviceAction. The "Coming Soon" label created below is
            // parented to this card.
            speedSourceView.ChangeButton.Hidden = true;
            Controller.AddView(DeviceSourceType.Speed, speedSourceView);

            soonLabel = LabelFactory.Create(speedSourceView.transform, 36, Fonts.WorkSansBlack);
            soonLabel.Text = "Coming Soon";

            heartRateSourceView = CreateDeviceSourceView();
            heartRateSourceView.name = nameof(heartRateSourceView);
            heartRateSourceView.SetSourceType(DeviceSourceType.HeartRate);
            heartRateSourceView.ChangeDeviceAction = Controller.ShowScanScreen;
            Controller.AddView(DeviceSourceType.HeartRate, heartRateSourceView);

            cadenceSourceView = CreateDeviceSourceView();
            cadenceSourceView.name = nameof(cadenceSourceView);
            cadenceSourceView.SetSourceType(DeviceSourceType.Cadence);
            cadenceSourceView.ChangeDeviceAction = Controller.ShowScanScreen;
            Controller.AddView(DeviceSourceType.Cadence, cadenceSourceView);

            controllableSourceView = CreateDeviceSourceView();
            controllableSourceView.name = nameof(controllableSourceView);
            controllableSourceView.SetSourceType(DeviceSourceType.Controllable);
            controllableSourceView.ChangeDeviceAction = Controller.ShowScanScreen;
            Controller.AddView(DeviceSourceType.Controllable, controllableSourceView);

            Navigation = AddComponent<UINavigation>();
        }

        /// <summary>
        /// The 96 is the gap left between the power and speed cards, so both left cards and the gap
        /// fill the height between the title bar and the inset. For a Height of 800, a title 100
        /// tall and an inset of 45, each card is (800 - 100 - 45 - 96) / 2 = 279.5 tall.
        /// </summary>
        protected virtual Vector2 LeftPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 96.0f) * 0.5f);
        /// <summary>
        /// The 38 covers the two 19-unit gaps between the three right cards. With the same numbers
        /// each card is (800 - 100 - 45 - 38) / 3 ≈ 205.7 tall, and the last one ends at 755.
        /// </summary>
        protected virtual Vector2 RightPanelSize => new Vector2(447, (Height - titleView.Height - BottomInset - 38.0f) / 3);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            powerSourceView.Size = LeftPanelSize;
            speedSourceView.Size = LeftPanelSize;

            heartRateSourceView.Size = RightPanelSize;
            cadenceSourceView.Size = RightPanelSize;
            controllableSourceView.Size = RightPanelSize;

            // The left column ends 10 units left of the centre and the right column starts 10
            // units right of it, leaving a 20-unit gutter.
            powerSourceView.Right = Width * 0.5f - 10;
            powerSourceView.Top = titleView.Height;

            chevronUpImage.CenterX = powerSourceView.CenterX;
            // The chevrons and the "or" label sit inside the 96-unit gap below the power card, at
            // offsets 16, 48 and 69.
            chevronUpImage.Top = powerSourceView.Bottom + 16;

            orLabel.CenterX = powerSourceView.CenterX;
            orLabel.CenterY = powerSourceView.Bottom + 48;

            chevronDownImage.CenterX = powerSourceView.CenterX;
            chevronDownImage.Top = powerSourceView.Bottom + 69; 

            speedSourceView.Left = powerSourceView.Left;
            // With the numbers above, the power card spans 100 to 379.5 and the speed card spans
            // 475.5 to 755, leaving the 45-unit inset below it.
            speedSourceView.Top = powerSourceView.Bottom + 96;

            // soonLabel is a child of the speed card, so it is sized to that card rather than to
            // the screen.
            soonLabel.Size = speedSourceView.Size;
            soonLabel.Layout(.5f, .5f, .5f, .5f);

            heartRateSourceView.Left = Width * 0.5f + 10;
            heartRateSourceView.Top = titleView.Height;

            cadenceSourceView.Left = heartRateSourceView.Left;
            // Each right card starts 19 units below the one above it, matching the 38 reserved in
            // RightPanelSize.
            cadenceSourceView.Top = heartRateSourceView.Bottom + 19;

            controllableSourceView.Left = cadenceSourceView.Left;
            controllableSourceView.Top = cadenceSourceView.Bottom + 19;
        }

        protected void UpdateNavigation()
        {
            Navigation.Clear();

            // Every node comes from a card's ChangeButton, so the cards must already exist; the
            // speed card has no node.
            UINavigation.Node powerChangeNode = Navigation.Add(powerSourceView.ChangeButton.ButtonComponent);
            UINavigation.Node heartRateChangeNode = Navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
            UINavigation.Node cadenceChangeNode = Navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
            UINavigation.Node controllableChangeNode = Navigation.Add(controllableSourceView.ChangeButton.ButtonComponent);
            UINavigation.Node closeButtonNode = Navigation.Add(titleView.CloseButton.ButtonComponent);

            powerChangeNode.Set(closeButtonNode, closeButtonNode, heartRateChangeNode, cadenceChangeNode);
            heartRateChangeNode.Set(powerChangeNode, closeButtonNode, closeButtonNode, cadenceChangeNode);
            cadenceChangeNode.Set(powerChangeNode, heartRateChangeNode, closeButtonNode, controllableChangeNode);
            controllableChangeNode.Set(powerChangeNode, cadenceChangeNode, closeButtonNode, null);

            closeButtonNode.Set(heartRateChangeNode, null, powerChangeNode, heartRateChangeNode);

            // Focus in the navigation graph starts on the power card's change button.
            Navigation.Default = powerChangeNode;

            Navigation.UpdateTopology();
        }
    }
}
