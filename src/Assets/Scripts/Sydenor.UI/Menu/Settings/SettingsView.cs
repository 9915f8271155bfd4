/*
 * Builds the settings panel: a heading label above a two-column grid of label and control pairs
 * for power unit, auto pause, camera distance, graphics and video quality, warm up, cool down,
 * sounds, UI scale and reality level. User changes flow out through OnValueChanged listeners into
 * SettingsViewController. The Set methods let the controller push items and current values back
 * in. Subclasses only choose the grid cell size, and the screens read the public controls to build
 * focus navigation.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu.Settings {
    public abstract class SettingsViewBase : UIView {
        /// <summary>
        /// Created in Awake so it exists before Initialize subscribes listeners. The method-group
        /// listeners capture this instance at subscription time.
        /// </summary>
        public SettingsViewController Controller { get; private set; }

        protected override void Awake() {
            base.Awake();
            Controller = AddComponent<SettingsViewController>();
        }

        /// <summary>
        /// Grid container that holds every label and control pair below the heading.
        /// </summary>
        private UIRect routeSettings;
        private UIRect workoutSettings;
        private GridLayoutGroup routeSettingsLayout;
        private VerticalLayoutGroup layout;

        private UILabel routeSettingsLabel;

        private UILabel powerUnitLabel;
        public UIDropdown PowerUnitDropdown;

        private UILabel routeAutoPauseLabel;
        public UISwitch AutoPauseToggle;

        private UILabel riderCameraDistanceLabel;
        public UIDropdown RiderCameraDistanceDropdown;

        private UILabel graphicsQualityLabel;
        public UIDropdown GraphicsQualityDropdown;

        private UILabel videoQualityLabel;
        public UIDropdown VideoQualityDropdown;

        private UILabel enableWarmUpLabel;
        public UISwitch EnableWarmUpToggle;

        private UILabel enableCoolDownLabel;
        public UISwitch EnableCoolDownToggle;


        private UILabel enableSoundsLabel;
        public UISwitch EnableSoundsToggle;

        private UILabel uiScaleLabel;
        public UIDropdown UIScaleDropdown;

        private UILabel realityLevelLabel;
        public UIDropdown RealityLevelDropdown;

        protected abstract Vector2 GetGridCellSize();

        protected override void Initialize() {
            base.Initialize();

            // The vertical group stacks the heading over the grid. The fitter sizes this view to
            // their preferred size on both axes, which gives the height LayoutInNextFrame copies
            // into the scroll content.
            layout = AddComponent<VerticalLayoutGroup>();
            var fitter = AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The heading is a direct child of this view, not of the grid, so it sits above both
            // columns rather than taking a cell.
            routeSettingsLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, "Route Settings", 25, FontTypeFace.Proportional);
            routeSettingsLabel.Color = Colors.White;

            routeSettings = Create<UIRect>(transform, "routeSettings");
            routeSettingsLayout = routeSettings.AddComponent<GridLayoutGroup>();

            // Children of routeSettings fill the grid row by row in two columns, so each label
            // must be created right before its control. Adding one without the other shifts every
            // later pair.
            powerUnitLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Power Unit", 16, FontTypeFace.Proportional);
            powerUnitLabel.Color = Colors.White;

            PowerUnitDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform,
                                                                          ButtonSize.Plain);
            // The index is cast straight to the enum, so SetPowerUnitItems must supply items in
            // the enum's value order, with index 0 being the enum's zero value.
            PowerUnitDropdown.OnValueChanged.AddListener((i) => {
                Controller.UpdatePowerUnit((Sydenor.Backend.User.Settings.PowerUnit) i);
            });

            routeAutoPauseLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Auto Pause", 16, FontTypeFace.Proportional);
            routeAutoPauseLabel.Color = Colors.White;

            // Switches sit in a plain container because the grid resizes its direct children to
            // the cell size. The container takes the cell, the switch keeps its own size, and
            // LayoutChildren positions it.
            var autoPauseToggleContainer = Create<UIRect>(routeSettings.transform);

            AutoPauseToggle = Sydenor.UI.Factories.ToggleFactory.CreateSwitch(autoPauseToggleContainer.transform);
            AutoPauseToggle.name = "AutoPauseToggle";
            AutoPauseToggle.OnValueChanged.AddListener((isOn) => {
                Controller.UpdateAutoPause(isOn);
            });

            riderCameraDistanceLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Camera Distance", 16, FontTypeFace.Proportional);
            riderCameraDistanceLabel.Color = Colors.White;

            RiderCameraDistanceDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform,
                                                                          ButtonSize.Plain);
            // Same index-to-enum rule as the power unit: the item order must follow
            // RiderCameraDistance's values.
            RiderCameraDistanceDropdown.OnValueChanged.AddListener((i) => {
                Controller.UpdateRiderCameraDistance((Sydenor.Backend.User.Settings.RiderCameraDistance) i);
            });

            graphicsQualityLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Graphics Quality", 16, FontTypeFace.Proportional);
            graphicsQualityLabel.Color = Colors.White;

            GraphicsQualityDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform, ButtonSize.Plain);
            // Graphics and video quality pass the raw index to the controller, with no cast here.
            GraphicsQualityDropdown.OnValueChanged.AddListener(Controller.UpdateGraphicsQuality);

            videoQualityLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    I18n.Settings.Get("videoQuality"), 16, FontTypeFace.Proportional);
            videoQualityLabel.Color = Colors.White;
            VideoQualityDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform, ButtonSize.Plain);
            VideoQualityDropdown.OnValueChanged.AddListener(Controller.UpdateVideoQuality);

            enableWarmUpLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Enable Warm Up", 16, FontTypeFace.Proportional);
            enableWarmUpLabel.Color = Colors.White;

            var enableWarmUpToggleContainer = Create<UIRect>(routeSettings.transform);

            EnableWarmUpToggle = Sydenor.UI.Factories.ToggleFactory.CreateSwitch(enableWarmUpToggleContainer.transform);
            EnableWarmUpToggle.name = "EnableWarmUpToggle";
            EnableWarmUpToggle.OnValueChanged.AddListener(Controller.UpdateEnableWarmUp);

            enableCoolDownLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Enable Cool Down", 16, FontTypeFace.Proportional);
            enableCoolDownLabel.Color = Colors.White;

            var enableCoolDownToggleContainer = Create<UIRect>(routeSettings.transform);

            EnableCoolDownToggle = Sydenor.UI.Factories.ToggleFactory.CreateSwitch(enableCoolDownToggleContainer.transform);
            EnableCoolDownToggle.name = "EnableCoolDownToggle";
            EnableCoolDownToggle.OnValueChanged.AddListener(Controller.UpdateEnableCoolDown);

            enableSoundsLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Enable sounds", 16, FontTypeFace.Proportional);
            enableSoundsLabel.Color = Colors.White;

            var enableSoundsToggleContainer = Create<UIRect>(routeSettings.transform);

            EnableSoundsToggle = Sydenor.UI.Factories.ToggleFactory.CreateSwitch(enableSoundsToggleContainer.transform);
            EnableSoundsToggle.OnValueChanged.AddListener(Controller.UpdateEnableSounds);

            uiScaleLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "UI Scale", 16, FontTypeFace.Proportional);
            uiScaleLabel.Color = Colors.White;

            UIScaleDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform,
                                                                          ButtonSize.Plain);
            // Unlike the other dropdowns, UI scale is filled and selected here from the controller
            // rather than through a setter below. The items are set before the index so the index
            // selects a loaded entry.
            UIScaleDropdown.SetItems(Controller.UIScaleItems);
            UIScaleDropdown.SelectedIndex = Controller.UiScaleIndex;
            // The change goes through the UiScaleIndex property rather than an Update method.
            UIScaleDropdown.OnValueChanged.AddListener((index) => {
                Controller.UiScaleIndex = index;
            });

            realityLevelLabel = Sydenor.UI.Factories.LabelFactory.Create(routeSettings.transform,
                    "Reality Level", 16, FontTypeFace.Proportional);

            realityLevelLabel.Color = Colors.White;
            RealityLevelDropdown = Sydenor.UI.Factories.DropdownFactory.Create(routeSettings.transform,
                                                                          ButtonSize.Plain);
            RealityLevelDropdown.OnValueChanged.AddListener(Controller.UpdateRealityLevel);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Runs on every layout pass, so these values are reapplied each time rather than kept
            // from Initialize.
            layout.spacing = 40;
            layout.padding.top = 20;
            layout.padding.bottom = 20;

            SetGridLayoutParameters(routeSettingsLayout);

            // Positions each switch within its container cell; the grid sizes the containers
            // themselves.
            AutoPauseToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            EnableWarmUpToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            EnableCoolDownToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            EnableSoundsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }

        private void SetGridLayoutParameters(GridLayoutGroup layout) {
            layout.cellSize = GetGridCellSize();
            // Puts 5 between columns and 20 between rows. With the fixed count of 2, the ten pairs
            // give ten rows.
            layout.spacing = new Vector2(5f, 20f);
            layout.childAlignment = TextAnchor.UpperCenter;
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 2;
        }

        /// <summary>
        /// These setters let the controller fill the dropdowns and show stored values. SetItems
        /// should come before the matching SelectedIndex call so the index refers to loaded items.
        /// </summary>
        public void SetPowerUnitItems(string[] items) {
            PowerUnitDropdown.SetItems(items);
        }

        public void SetRouteAutopause(bool pause) {
            AutoPauseToggle.IsOn = pause;
        }

        public void SetPowerUnitSelectedItem(int index) {
            PowerUnitDropdown.SelectedIndex = index;
        }

        public void SetRiderCameraDistanceItems(string[] items) {
            RiderCameraDistanceDropdown.SetItems(items);
        }

        public void SetRiderCameraDistanceSelectedItem(int index) {
            RiderCameraDistanceDropdown.SelectedIndex = index;
        }

        public void SetGraphicsQualityItems(string[] items) {
            GraphicsQualityDropdown.SetItems(items);
        }

        public void SetGraphicsQualitySelectedItem(int index) {
            GraphicsQualityDropdown.SelectedIndex = index;
        }

        public void SetVideoQualityItems(string[] items) {
            VideoQualityDropdown.SetItems(items);
        }

        public void SetVideoQualitySelectedItem(int index) {
            VideoQualityDropdown.SelectedIndex = index;
        }

        public void SetRealityLevelItems(string[] items) {
            RealityLevelDropdown.SetItems(items);
        }

        public void SetRealityLevelSelectedItem(int index) {
            RealityLevelDropdown.SelectedIndex = index;
        }

        public void SetRealityLevelEnabled(bool enabled) {
            // Disabling grays the label and blocks clicks on the dropdown button, but the control
            // stays in the desktop navigation chain.
            realityLevelLabel.Color = enabled ? Colors.White : Color.gray;
            RealityLevelDropdown.ButtonComponent.interactable = enabled;
        }

        public void SetEnableWarmUp(bool enabled) {
            EnableWarmUpToggle.IsOn = enabled;
        }

        public void SetEnableCoolDown(bool enabled) {
            EnableCoolDownToggle.IsOn = enabled;
        }

        public void SetEnableSounds(bool enabled) {
            EnableSoundsToggle.IsOn = enabled;
        }
    }
}
