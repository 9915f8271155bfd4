/*
 * Device debug overlay with buttons that step a target power by 10 W and a target slope by 1
 * percent. Labels show the target power, the measured power and the target slope, and a lower
 * label lists the controllable priorities. Each button calls the DebugScreenController added in
 * Awake, and that controller writes the label text back every frame through the Set methods.
 * Initialize creates the children and then the keyboard or gamepad navigation graph, and
 * LayoutChildren places both rows around the vertical middle of the screen.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

using UIImage = UnityEngine.UI.Image;
using Sydenor.UI.Common.Navigation;
using Button = PeldaRia.UI.UIButton;

namespace Sydenor.UI.Device
{
    public class DebugScreen : OverlayScreen
    {
        /// <summary>
        /// Height of the title bar in UI units.
        /// </summary>
        private const int TitleHeight = 99;
        
        private DevicesTitleView titleView;
        
        private Button powerPlusButton;

        private Button powerMinusButton;
        
        private UILabel targetPowerLabel;
        
        private UILabel currentPowerLabel;
        
        private Button slopePlusButton;

        private Button slopeMinusButton;
        
        private UILabel targetSlopeLabel;

        private UILabel prioritiesLabel;

        private UINavigation navigation;

        /// <summary>
        /// Added in Awake; the button listeners read this property only when they are clicked.
        /// </summary>
        public DebugScreenController Controller { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<DebugScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CloseOnEscape = true;
            
            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle("Device Debug");
            titleView.CloseButtonAction = Close;
            titleView.Height = TitleHeight;
            
            // Each click changes the target by exactly 10 W and switches the controller to power
            // mode.
            powerMinusButton = ButtonFactory.CreateGreen(transform, "-10 W", null, ButtonSize.Plain, ButtonStyle.Plain);
            powerMinusButton.name = "powerMinusButton";
            powerMinusButton.Size = new Vector2(200, 100);
            powerMinusButton.Label.FontSize = 36;
            powerMinusButton.OnClick.AddListener(() => { Controller.AddPower(-10); });

            powerPlusButton = ButtonFactory.CreateOrange(transform, "+10 W", null, ButtonSize.Plain, ButtonStyle.Plain);
            powerPlusButton.name = "powerPlusButton";
            powerPlusButton.Size = new Vector2(200, 100);
            powerPlusButton.Label.FontSize = 36;
            powerPlusButton.OnClick.AddListener(() => { Controller.AddPower(10); });

            // Shows the power measured by the device, while targetPowerLabel shows the requested
            // power.
            currentPowerLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            currentPowerLabel.name = "currentPowerLabel";
            currentPowerLabel.Alignment = TextAnchor.MiddleCenter;
            currentPowerLabel.Size = new Vector2(150, 50);
            
            targetPowerLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            targetPowerLabel.name = "targetPowerLabel";
            targetPowerLabel.Alignment = TextAnchor.MiddleCenter;
            targetPowerLabel.Size = new Vector2(150, 50);

            slopeMinusButton = ButtonFactory.CreateGreen(transform, "-1%", null, ButtonSize.Plain, ButtonStyle.Plain);
            slopeMinusButton.name = "slopeMinusButton";
            slopeMinusButton.Size = new Vector2(200, 100);
            slopeMinusButton.Label.FontSize = 36;
            // 0.01 is a fraction, so one click changes the slope by 1 percent.
            slopeMinusButton.OnClick.AddListener(() => { Controller.AddSlope(-0.01); });

            slopePlusButton = ButtonFactory.CreateOrange(transform, "+1%", null, ButtonSize.Plain, ButtonStyle.Plain);
            slopePlusButton.name = "slopePlusButton";
            slopePlusButton.Size = new Vector2(200, 100);
            slopePlusButton.Label.FontSize = 36;
            slopePlusButton.OnClick.AddListener(() => { Controller.AddSlope(0.01); });

            targetSlopeLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            targetSlopeLabel.name = "targetSlopeLabel";
            targetSlopeLabel.Alignment = TextAnchor.MiddleCenter;
            targetSlopeLabel.Size = new Vector2(100, 100);

            // Its size follows its text through TrimSize in SetPriorities.
            prioritiesLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            prioritiesLabel.name = "prioritiesLabel";
            prioritiesLabel.Alignment = TextAnchor.MiddleLeft;

            // Runs last because the graph refers to buttons created above.
            InitializeNavigation();
        }

        /// <summary>
        /// The target power label ends at the horizontal centre and the current power label starts
        /// there. For a height of 800 the power row's bottom sits at 350 and the slope row's top at
        /// 450, leaving a 100 unit gap between the rows.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            
            targetPowerLabel.Right = Width * 0.5f;
            targetPowerLabel.Bottom = Height * 0.5f - 50;

            currentPowerLabel.Left = targetPowerLabel.Right;
            currentPowerLabel.CenterY = targetPowerLabel.CenterY;
            
            // The minus and plus buttons sit outside the two power labels.
            powerMinusButton.Right = targetPowerLabel.Left;
            powerMinusButton.CenterY = targetPowerLabel.CenterY;
            
            powerPlusButton.Left = currentPowerLabel.Right;
            powerPlusButton.CenterY = currentPowerLabel.CenterY;
            
            targetSlopeLabel.CenterX = Width * 0.5f;
            targetSlopeLabel.Top = Height * 0.5f + 50;
            
            // The slope buttons share their outer edges with the power buttons, so the two rows
            // line up.
            slopeMinusButton.Right = powerMinusButton.Right;
            slopeMinusButton.CenterY = targetSlopeLabel.CenterY;
            
            slopePlusButton.Left = powerPlusButton.Left;
            slopePlusButton.CenterY = targetSlopeLabel.CenterY;
            
            prioritiesLabel.CenterX = Width * 0.5f;
            // Kept 20 units above the bottom edge.
            prioritiesLabel.Bottom = Height - 20;
        }
        
        public void SetCurrentPower(string power)
        {
            currentPowerLabel.Text = power;
        }
        
        public void SetTargetPower(string power)
        {
            targetPowerLabel.Text = power;
        }

        /// <summary>
        /// Takes slope text already formatted by the controller.
        /// </summary>
        public void SetTargetSlope(string power)
        {
            targetSlopeLabel.Text = power;
        }

        /// <summary>
        /// The text can change the label's size, so the label is trimmed and the layout is run
        /// again to centre it.
        /// </summary>
        public void SetPriorities(string priorities)
        {
            prioritiesLabel.Text = priorities;
            prioritiesLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Links the five buttons for directional movement. Down from close goes to the plus-power
        /// button.
        /// </summary>
        private void InitializeNavigation()
        {
            navigation = this.AddComponent<UINavigation>();

            var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);
            var powerMinus = navigation.Add(powerMinusButton.ButtonComponent);
            var powerPlus = navigation.Add(powerPlusButton.ButtonComponent);
            var slopeMinus = navigation.Add(slopeMinusButton.ButtonComponent);
            var slopePlus = navigation.Add(slopePlusButton.ButtonComponent);

            closeButton.Set(down: powerPlus);
            powerMinus.Set(up: closeButton, right: powerPlus, down: slopeMinus);
            powerPlus.Set(left: powerMinus, up: closeButton, down: slopePlus);
            // Up from the slope buttons goes to the power button straight above; no link leads
            // down from them.
            slopeMinus.Set(right: slopePlus, up: powerMinus);
            slopePlus.Set(left: slopeMinus, up: powerPlus);
            
            // The close button is selected first.
            navigation.Default = closeButton;
            // Applies the links after all of them are set.
            navigation.UpdateTopology();
        }
    }
}
