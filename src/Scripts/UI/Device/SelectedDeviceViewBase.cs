/*
 * Builds the detail panel for one selected device on top of BaseDeviceView. It adds a battery
 * badge, four value and unit columns, crank-length and calibration rows, an empty state with a
 * filter hint and a display-all button, debug controls, and a hardware info subview. Awake
 * attaches a SelectedDeviceViewController, Initialize creates every child and wires button clicks
 * to that controller, and LayoutChildren stacks the optional rows from top to bottom. Visibility
 * follows the showEmpty, ShowCrank, ShowCalibration and debug flags: ShowEmpty hides and shows
 * children at once, while the property setters mark the layout dirty so the next pass repositions
 * them. Hardware details are passed straight to InfoView.
 */
namespace Sydenor.UI.Device {
    using System;
    using AiUnity.Common.Log;
    using PeldaRia.UI;
    using UI;
    using UI.Common;
    using UI.Factories;
    using UnityEngine;
    using ButtonStyle = UI.Factories.ButtonStyle;

    public class SelectedDeviceViewBase : BaseDeviceView {
        /// <summary>
        /// Reads the app config on each access. Debug controls are shown only while this is true.
        /// </summary>
        private static bool Debug => Backend.Settings.AppConfig.DebugDeviceAdapter;

        /// <summary>
        /// These margins are virtual so subclasses can change spacing, and LayoutChildren reads
        /// them on every pass. BottomMargin also sets the 44 by 44 size of the battery value text.
        /// </summary>
        protected virtual int TopMargin { get; } = 38;
        protected virtual int VerticalSpace { get; } = 25;
        protected virtual int BottomMargin { get; } = 44;
        protected virtual int SideMargin { get; } = 25;
        
        public Action DisconnectButtonAction { get; set; }
        public SelectedDeviceViewController Controller { get; set; }
        
        protected HWInfoView InfoView;
        
        // battery value
        private UIImageLabel batteryValueLabel;
        private UILabel batteryLabel;
        
        public UIButton DisconnectButton;
        
        // crank
        private UILabel crankLabel;
        private UIInputField crankInputField;
        private UIButton crankButton;
        private UIWaitingIndicatorView crankIndicator;
        /// <summary>
        /// This flag and the calibration and debug flags below are backed by the Show properties in
        /// the Bindings region.
        /// </summary>
        private bool showCrank = false;
        
        // calibration
        private UILabel calibrationLabel;
        public UIButton CalibrationButton;
        private bool showCalibration = false;

        protected readonly Vector2 ButtonSize = new Vector2(148f, 44f);

        private const Int32 LabelHeight = 30;
        private static readonly Vector2 valueLabelSize = new Vector2(80f, 30f);
        private const Int32 ValueLabelWidth = 80;
        /// <summary>
        /// Sets the length of both label arrays and the number of columns. SetValueUnits rejects
        /// indexes outside 0 to 3.
        /// </summary>
        public const Int32 ValuesCount = 4;
        
        private UILabel[] valueLabels = new UILabel[ValuesCount];
        private UILabel[] unitLabels = new UILabel[ValuesCount];
        
        // Empty view (no device selected)
        private UILabel emptyLabel;
        private UILabel filterLabel;
        /// <summary>
        /// Set by OnDisplayAllClick. No code in this class clears it, so once set the filter hint
        /// and the display-all button stay hidden.
        /// </summary>
        private bool displayAllClicked;
        public UIButton displayAllButton;

        private Boolean showEmpty = false;
        
        // DEBUG
        public UIButton debugButton;
        
        private UILabel debugSupportsGearingLabel;
        private Boolean showDebugSupportsGearing = false;
        private Boolean showDebugButton = false;

        #region Initialization

        protected override void Awake() {
            base.Awake();

            // Controller is assigned here. The debug button's listener in Initialize binds
            // Controller.NavigateToDebugScreen as a method group when Initialize runs, so
            // Controller must be non-null by then. The crank and calibration lambdas read
            // Controller only when clicked.
            Controller = gameObject.AddComponent<SelectedDeviceViewController>();
            
        }
        
        protected override void Initialize() {
            base.Initialize();
            
            SetCornerRadius(16f);
            BackgroundColor = Colors.Yellow;
            
            // name & type & connection status

            NameLabel.Height = 30f;
            NameLabel.FontSize = 25;
            // The name shrinks from size 25 down to 16 to fit its width. It wraps across lines,
            // and lines that still don't fit are cut off.
            NameLabel.TextComponent.resizeTextForBestFit = true;
            NameLabel.TextComponent.resizeTextMaxSize = 25;
            NameLabel.TextComponent.resizeTextMinSize = 16;
            NameLabel.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;
            NameLabel.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;

            TypeLabel.Height = 30f;
            TypeLabel.Alignment = TextAnchor.UpperLeft;

            ConnectionStatusLabel.Height = 30f;

            // battery value
            batteryLabel = Factories.LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            batteryLabel.name = "batteryLabel";
            batteryLabel.Color = Colors.Black;
            batteryLabel.Alignment = TextAnchor.MiddleLeft;
            batteryLabel.Text = I18n.Settings.Get("deviceDetailBatteryLabel");

            batteryValueLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            // The battery badge copies the signal badge's size and gets the largest corner radius,
            // which rounds it fully. LayoutChildren also aligns it with the signal badge's top.
            batteryValueLabel.Size = SignalImageView.Size;
            batteryValueLabel.name = "batteryValueLabel";
            batteryValueLabel.BackgroundColor = Colors.Black;
            batteryValueLabel.SetCornerRadius(Single.MaxValue);
            batteryValueLabel.Label.Color = Colors.White;
            batteryValueLabel.Label.Size = new Vector2(BottomMargin, BottomMargin);
            batteryValueLabel.Label.Alignment = TextAnchor.MiddleCenter;

            // values

            for (Int32 i = 0; i < ValuesCount; ++i) {
                valueLabels[i] = Factories.LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
                valueLabels[i].name = $"{nameof(valueLabels)}{i}";
                valueLabels[i].Color = Colors.Black;
                valueLabels[i].Alignment = TextAnchor.MiddleRight;
                valueLabels[i].Size = valueLabelSize;

                unitLabels[i] = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
                unitLabels[i].name = $"{nameof(unitLabels)}{i}";
                unitLabels[i].Color = Colors.Black;
                unitLabels[i].Alignment = TextAnchor.MiddleRight;
                unitLabels[i].Size = valueLabelSize;
            }

            // crank
            crankLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            crankLabel.name = "crankLabel";
            crankLabel.Color = Colors.Black;
            crankLabel.Alignment = TextAnchor.MiddleLeft;
            crankLabel.Text = I18n.Settings.Get("deviceCrankLengthLabel");

            crankInputField = Factories.InputFieldFactory.Create(transform, InputFieldSize.Plain);
            crankInputField.name = "crankInputField";

            crankButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCrankConfirmButton"));
            crankButton.name = "crankButton";
            crankButton.Size = ButtonSize;
            // The raw input text is handed to the controller. Any parsing or validation is left to
            // the controller.
            crankButton.OnClick.AddListener(() => {
                Controller.SetCrankLength(crankInputField.Text);
            });

            // A single waiting indicator serves both crank requests. SetRequestCrankRunning and
            // SetSetCrankRunning move it to their own target.
            crankIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            
            // calibration
            calibrationLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            calibrationLabel.name = "calibrationLabel";
            calibrationLabel.Alignment = TextAnchor.MiddleLeft;
            calibrationLabel.Color = Colors.Black;
            calibrationLabel.Text = I18n.Settings.Get("deviceCalibrationLabel");

            CalibrationButton =
                ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCalibrationButton"));
            CalibrationButton.name = "CalibrationButton";
            CalibrationButton.Size = ButtonSize;
            CalibrationButton.OnClick.AddListener(() => {
                Controller.NavigateToCalibrationScreen();
            });

            // DEBUG
            debugSupportsGearingLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            debugSupportsGearingLabel.name = "debugSupportsGearingLabel";
            debugSupportsGearingLabel.Alignment = TextAnchor.MiddleLeft;
            debugSupportsGearingLabel.Color = Colors.Black;

            DisconnectButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceDetailDisconnectButton"));
            DisconnectButton.name = "DisconnectButton";
            DisconnectButton.Size = ButtonSize;
            DisconnectButton.OnClick.AddListener(OnDisconnectButtonClicked);

            emptyLabel = Factories.LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            emptyLabel.name = "emptyLabel";
            emptyLabel.Color = Colors.Black;
            emptyLabel.Alignment = TextAnchor.MiddleCenter;
            emptyLabel.Text = I18n.Settings.Get("deviceDetailNotSelectedLabel");
            emptyLabel.Hidden = true;

            filterLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            filterLabel.name = "filterLabel";
            filterLabel.Color = Colors.Black;
            filterLabel.Alignment = TextAnchor.MiddleCenter;
            filterLabel.Hidden = true;

            displayAllButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceScanDisplayAll"));
            displayAllButton.name = "displayAllButton";
            displayAllButton.Size = ButtonSize;
            displayAllButton.Hidden = true;
            displayAllButton.OnClick.AddListener(OnDisplayAllClick);

            debugButton = ButtonFactory.CreateBlack(transform, "Test trainer");
            debugButton.name = "debugButton";
            debugButton.Size = ButtonSize;
            debugButton.OnClick.AddListener(Controller.NavigateToDebugScreen);
            
            InfoView = UIRect.Create<HWInfoView>(transform, "HWInfoView");
            // Excluded from raycasts so the info view does not take pointer events.
            InfoView.RaycastTarget = false;
        }

        #endregion

        #region Arrangement

        protected override void LayoutChildren() {
            base.LayoutChildren();

            IconImage.Left = SideMargin;
            IconImage.Top = TopMargin + 5;

            // Name and type start right of the icon and stretch to the right margin.
            NameLabel.Left = 168f;
            NameLabel.Width = Width - SideMargin - 168f;
            NameLabel.Top = TopMargin;

            TypeLabel.Left = 170f;
            TypeLabel.Width = Width - SideMargin - 170f;
            TypeLabel.Top = NameLabel.Bottom;

            SignalImageView.Left = SideMargin;

            // The status label's width runs up to the battery badge's left edge.
            ConnectionStatusLabel.TrimSize();
            ConnectionStatusLabel.Left = SignalImageView.Right + 15f;
            ConnectionStatusLabel.Top = TypeLabel.Bottom + VerticalSpace;
            ConnectionStatusLabel.Width =
                batteryValueLabel.Left - ConnectionStatusLabel.Left;

            // The signal badge is centered on the status label only after that label is placed.
            // The battery badge then copies the badge's top, so these steps must stay in this
            // order.
            SignalImageView.CenterY = ConnectionStatusLabel.CenterY;

            batteryLabel.TrimSize();
            batteryLabel.Right = Width - SideMargin;
            batteryLabel.Top = ConnectionStatusLabel.Top;

            batteryValueLabel.Right = batteryLabel.Left - 15f;
            batteryValueLabel.Top = SignalImageView.Top;

            // Spreads four 80-wide columns across the inner width. For example, with Width 505:
            // (505 - 50 - 320) / 3 = 45, so Lefts are 25, 150, 275 and 400, and the last column
            // ends at 480, which is 505 minus the side margin.
            var space = (Width - 2 * SideMargin - ValuesCount * ValueLabelWidth) /
                        (ValuesCount - 1); // spaceBetweenValueLabels

            for (int i = 0; i < ValuesCount; ++i) {
                valueLabels[i].Left = SideMargin + i * (space + ValueLabelWidth);
                valueLabels[i].Top = SignalImageView.Bottom + VerticalSpace;

                unitLabels[i].Left = valueLabels[i].Left;
                unitLabels[i].CenterY = valueLabels[i].Bottom + 10f;
            }

            var top = valueLabels[0].Bottom;
            // The first optional row is centered 75 below the value labels, and each row shown
            // below adds another 75.
            top += 2*VerticalSpace + 25;

            // These stay hidden in the empty state even when ShowCrank is true, although their
            // positions are still computed.
            crankLabel.Hidden = showEmpty || !ShowCrank;
            crankInputField.Hidden = showEmpty || !ShowCrank;
            crankButton.Hidden = showEmpty || !ShowCrank;
            if (ShowCrank) {
                // The crank row puts the label at the left, an input field 81 wide at the center
                // and the confirm button at the right edge.
                const Int32 FIXED_WIDTH = 181 - 100;
                
                crankLabel.Size = new Vector2(150f, 50f);
                crankLabel.Left = SideMargin;
                crankLabel.CenterY = top;

                crankInputField.Size = new Vector2(FIXED_WIDTH, ButtonSize.y);
                crankInputField.CenterX = Width * 0.5f;
                crankInputField.CenterY = top;

                crankButton.Right = Width - SideMargin;
                crankButton.CenterY = top;

                top += VerticalSpace + 50;
            }

            // The calibration row follows the same pattern, starting at whatever top the crank row
            // left.
            calibrationLabel.Hidden = showEmpty || !ShowCalibration;
            CalibrationButton.Hidden = showEmpty || !ShowCalibration;
            if (ShowCalibration) {
                calibrationLabel.Size = new Vector2(225f, 50f);
                calibrationLabel.Left = SideMargin;
                calibrationLabel.CenterY = top;

                CalibrationButton.Right = Width - SideMargin;
                CalibrationButton.CenterY = top;

                top += VerticalSpace + 50;
            }

            // DEBUG
            debugSupportsGearingLabel.Hidden = showEmpty || !this.ShowDebugSupportsGearing;
            // The gearing label is placed at the current top but does not advance it, so nothing
            // below depends on its space.
            if (this.ShowDebugSupportsGearing) {
                debugSupportsGearingLabel.Size = new Vector2(225f, 50f);
                debugSupportsGearingLabel.Left = SideMargin;
                debugSupportsGearingLabel.CenterY = top;
            }

            // The disconnect button is centered at the bottom margin, and InfoView is stacked
            // above it.
            DisconnectButton.CenterX = Width * 0.5f;
            DisconnectButton.Bottom = Height - BottomMargin;

            // InfoView is positioned only while it is parented to this view; otherwise its
            // geometry is left untouched.
            if (InfoView.Parent == transform) {
                InfoView.Size = new Vector2(Width - 2 * SideMargin, 125f);
                InfoView.Left = SideMargin;
                InfoView.Bottom = DisconnectButton.Top - 1.5f * VerticalSpace;
            }

            // The empty-state items sit at fixed fractions of the height. For example, with Height
            // 600 the empty label is 300 - 88 = 212 tall and centered at 198. The filter label is
            // 200 - 88 = 112 tall and centered at 396. The display-all button is centered at 480.
            emptyLabel.Width = Width - 2 * SideMargin;
            emptyLabel.Height = Height / 2 - 2 * BottomMargin;
            emptyLabel.CenterX = Width * 0.5f;
            emptyLabel.CenterY = Height * 0.33f;

            filterLabel.Width = emptyLabel.Width;
            filterLabel.Height = Height / 3 - 2 * BottomMargin;
            filterLabel.CenterX = Width * 0.5f;
            filterLabel.CenterY = Height * 0.66f;

            displayAllButton.CenterX = filterLabel.CenterX;
            displayAllButton.CenterY = Height * 0.8f;

            // The debug button is pinned to the bottom-right corner.
            debugButton.Right = Width;
            debugButton.Bottom = Height;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// After the base reset, blanks every value and unit, hides the battery through
        /// SetBattery(null) and clears InfoView.
        /// </summary>
        public override void Clear() {
            base.Clear();

            for (Int32 i = 0; i < ValuesCount; ++i) {
                SetValueUnits(i, null, null);
            }

            SetBattery(null);
            
            InfoView.Clear();
        }

        public void ShowEmpty(bool showEmpty = true) {
            // Returns when the state is unchanged. Because showEmpty starts false, a first call of
            // ShowEmpty(false) changes nothing.
            if (this.showEmpty == showEmpty) {
                return;
            }
            this.showEmpty = showEmpty;

            NameLabel.Hidden = showEmpty;
            TypeLabel.Hidden = showEmpty;
            // The signal badge also stays hidden while no signal strength is known.
            SignalImageView.Hidden = showEmpty || this.SignalStrength == null;
            ConnectionStatusLabel.Hidden = showEmpty;
            batteryValueLabel.Hidden = showEmpty;
            batteryLabel.Hidden = showEmpty;
            DisconnectButton.Hidden = showEmpty;

            var hide = showEmpty || !ShowCrank;
            crankLabel.Hidden = hide;
            crankInputField.Hidden = hide;
            crankButton.Hidden = hide;

            hide = showEmpty || !ShowCalibration;
            calibrationLabel.Hidden = hide;
            CalibrationButton.Hidden = hide;

            foreach (var l in valueLabels) {
                l.Hidden = showEmpty;
            }

            foreach (var l in unitLabels) {
                l.Hidden = showEmpty;
            }

            emptyLabel.Hidden = !showEmpty;
            // The filter hint and display-all button appear only in the empty state, and only
            // until display-all has been clicked.
            filterLabel.Hidden = !showEmpty || displayAllClicked;
            displayAllButton.Hidden = !showEmpty || displayAllClicked;
            this.IconImage.Hidden = false; // always keep visible

            // DEBUG
            hide = !Debug || showEmpty || !this.showDebugSupportsGearing;
            debugSupportsGearingLabel.Hidden = hide;

            hide = !Debug || showEmpty || !this.showDebugButton;
            debugButton.Hidden = hide;
            
            InfoView.ShowEmpty(showEmpty);
        }

        public override void SetSourceType(DeviceSourceType value) {
            base.SetSourceType(value);
            // The filter hint is built from a localized format string filled with the type's
            // display name.
            filterLabel.Text = String.Format(I18n.Settings.Get("deviceScanFilterDescription"), value.DisplayName());
        }

        public void SetValueUnits(Int32 index, String[] valueUnit) {
            // A null array clears both labels. A non-null array must have at least two elements,
            // value first and then units.
            SetValueUnits(index, valueUnit?[0], valueUnit?[1]);
        }

        public void SetValueUnits(Int32 index, String value, String units) {
            // Out-of-range indexes are logged and ignored rather than thrown.
            if (index < 0 || index >= ValuesCount) {
                log.Error($"Index {index} out of bounds, should be <0;{ValuesCount}), ignoring");
                return;
            }

            valueLabels[index].Text = value ?? "";
            // Units are shown in upper case, so "rpm" becomes "RPM". Null becomes an empty string.
            unitLabels[index].Text = units?.ToUpper() ?? "";
        }

        public void SetBattery(String value) {
            // Null hides both the battery caption and the badge, which is how Clear hides the
            // battery. Any other value shows both.
            if (value == null) {
                batteryLabel.Hidden = true;
                batteryValueLabel.Hidden = true;
                return;
            }

            batteryLabel.Hidden = false;
            batteryValueLabel.Hidden = false;

            batteryValueLabel.Text = value;
        }

        public void SetCrankLength(double value) {
            crankInputField.Text = "";
        }

        public void SetRequestCrankRunning(bool running) {
            // The shared indicator is moved to the input field on every call, so the most recent
            // Set...Running call decides where it appears.
            crankIndicator.SetTarget(crankInputField);
            if (running) {
                crankIndicator.Show();
            }
            else {
                crankIndicator.Hide();
            }
        }

        public void SetSetCrankRunning(bool running) {
            crankIndicator.SetTarget(crankButton);
            if (running) {
                crankIndicator.Show();
            }
            else {
                crankIndicator.Hide();
            }
        }

        public void SetDebugSupportsGearing(bool supports, Double? gear = null) {
            // With a gear the label shows two decimals, so 1.5 gives "Current gear: 1.50". When
            // supports is false, any gear value is ignored.
            if (supports && gear != null) {
                debugSupportsGearingLabel.Text = $"Current gear: {gear.Value:0.00}";
            }
            else if (supports) {
                debugSupportsGearingLabel.Text = "Supports gearing";
            }
            else {
                debugSupportsGearingLabel.Text = "Does not support gearing";
            }
        }

        /// <summary>
        /// Applies visibility at once without a layout pass, using the same three conditions as
        /// ShowEmpty.
        /// </summary>
        public void ShowDebugButton(bool show) {
            this.showDebugButton = show;

            var hide = !Debug || showEmpty || !this.showDebugButton;
            debugButton.Hidden = hide;
        }

        private void OnDisplayAllClick() {
            // The flag is set before the controller is called, so both controls stay hidden from
            // then on.
            displayAllClicked = true;
            filterLabel.Hidden = true;
            displayAllButton.Hidden = true;
            Controller.DisplayAllSensors();
        }

        #endregion

        #region Event handlers

        public void OnDisconnectButtonClicked() {
            // The controller removes the device first, and the optional callback runs afterwards.
            Controller.RemoveDevice();
            DisconnectButtonAction?.Invoke();
        }

        #endregion

        #region Delegate events

        /// <summary>
        /// Raised by the ShowCrank and ShowCalibration setters. Subclasses assign the handler.
        /// </summary>
        protected Action CrankOrCalibrationVisibilityChanged;

        #endregion

        #region Bindings

        public Boolean ShowCrank {
            get => showCrank;
            set {
                // Fires on every assignment, even an unchanged one, and before the new value is
                // stored. A layout pass is requested only when the value changes.
                CrankOrCalibrationVisibilityChanged?.Invoke();
                
                if (value == showCrank) {
                    return;
                }
                
                showCrank = value;
                NeedsLayoutChildren = true;
            }
        }

        public Boolean ShowCalibration {
            get => showCalibration;
            // Unlike ShowCrank, there is no equality check: every assignment requests a layout,
            // and the event fires after the new value is stored.
            set {
                showCalibration = value;
                NeedsLayoutChildren = true;  
                
                CrankOrCalibrationVisibilityChanged?.Invoke();
            }
        }

        public Boolean ShowDebugSupportsGearing {
            get => showDebugSupportsGearing;
            set {
                // Like ShowCrank, a layout pass is requested only when the value actually changes.
                if (value == showDebugSupportsGearing) {
                    return;
                }

                showDebugSupportsGearing = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// This method and the other hardware setters below forward to InfoView without keeping any
        /// copy here.
        /// </summary>
        public void SetManufacturer(String value) {
            InfoView.SetManufacturer(value);
        }

        public void SetFwRevision(String value) {
            InfoView.SetFwRevision(value);
        }

        public void SetSwRevision(String value) {
            InfoView.SetSwRevision(value);
        }

        public void SetHwRevision(String value) {
            InfoView.SetHwRevision(value);
        }
        
        public void SetSerial(String value) {
            InfoView.SetSerial(value);
        }

        public void SetModel(String value) {
            InfoView.SetModel(value);
        }

        public void SetLocation(String value) {
            InfoView.SetLocation(value);
        }

        #endregion
    }
}
