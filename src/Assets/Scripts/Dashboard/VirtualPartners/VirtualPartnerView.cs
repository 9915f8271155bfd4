/*
 * One row of a virtual-partner list. The avatar, name and career level sit on the left, then a
 * column with lap time and device, then one with power and speed. Each Set method fills one part,
 * and most trim it to its text. LayoutChildren places the parts at fixed offsets from the row's
 * vertical middle. The power slot is shared by SetFtp and SetPower, which swap both its icon and
 * its text.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnerView : UIListViewItem
    {
        public const int ViewHeight = 80;
        
        private AvatarView avatar;
        private UILabel nameLabel;
        private UILabel careerLevelLabel;
        private UIImageLabel timeLabel;
        private UIImageLabel deviceLabel;
        private UIImageLabel powerLabel;
        private UIImageLabel speedLabel;

        protected override void Initialize()
        {
            base.Initialize();

            avatar = CreateAvatar();
            nameLabel = CreateNameLabel();
            careerLevelLabel = CreateCareerLevelLabel();
            timeLabel = CreateTimeLabel();
            deviceLabel = CreateDeviceLabel();
            powerLabel = CreatePowerLabel();
            speedLabel = CreateSpeedLabel();
            
            AddComponent<MouseOverPointer>();
        }

        public void SetCareerLevel(string careerLevel)
        {
            careerLevelLabel.Text = careerLevel;
            // Trim resizes the label to the new text; the career level has no fixed box of its
            // own.
            careerLevelLabel.TrimSize();
        }

        public void SetAvatar(string avatarUrl)
        {
            avatar.Url = avatarUrl;
        }

        public void SetName(string name)
        {
            // No trim: the name keeps its fixed 125 by 22 box.
            nameLabel.Text = name;
        }

        public void SetTime(double time)
        {
            timeLabel.Label.Text = TimeFormatter.Format(time);
            timeLabel.Label.TrimSize();
        }

        public void SetFtp(double ftp)
        {
            // Puts the FTP icon and formatted power in the shared slot and trims the whole image
            // label. SetPower trims only the text. Whichever of the two was called last decides
            // what is shown.
            powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-ftp-hr");
            powerLabel.Label.Text = Units.FormatPower(ftp);
            powerLabel.TrimSize();
        }

        public void SetPower(double power)
        {
            powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-power");
            // Two decimals, so 3.456 becomes "3.46 W/Kg".
            powerLabel.Label.Text = power.ToString("0.00") + " W/Kg";
            powerLabel.Label.TrimSize();
        }

        public void SetSpeed(double speed, UnitSystem unitSystem)
        {
            speedLabel.Label.Text = Units.FormatSpeed(speed, unitSystem);
            speedLabel.Label.TrimSize();
        }

        public void SetDeviceName(string deviceName)
        {
            // Sets the image label's own text. Its text part keeps the fixed 100 by 40 box from
            // CreateDeviceLabel.
            deviceLabel.Text = deviceName;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Every part anchors to the left edge at mid-height. In each column, the two parts
            // differ only in which offset slot carries 17 or 30, which places one on each side of
            // the row's middle.
            avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            
            // Text starts 10 units past the avatar, which is itself 10 from the left, so 52 when
            // the avatar is 32 wide.
            nameLabel.Layout(0, 0.5f, 0, 0.5f, 10 + avatar.Width + 10f, 0, 0, 17);
            careerLevelLabel.Layout(0, 0.5f, 0, 0.5f, 10 + avatar.Width + 10f, 17, 0, 0);

            // The second column starts at 190 and the third at 330, whatever the length of the
            // texts.
            timeLabel.Layout(0, 0.5f, 0, 0.5f, 190f, 0f, 0f, 30f);
            deviceLabel.Layout(0, 0.5f, 0, 0.5f, 190f, 30f, 0f, 0f);

            powerLabel.Layout(0, 0.5f, 0, 0.5f, 330f, 0f, 0f, 30f);
            speedLabel.Layout(0, 0.5f, 0, 0.5f, 330f, 30f, 0f, 0f);
        }

        private AvatarView CreateAvatar()
        {
            var view = UIRect.Create<AvatarView>(transform);
            // Sized here, before LayoutChildren reads the avatar's width.
            view.Sizes(32f);
            
            return view;
        }

        private UILabel CreateNameLabel()
        {
            var label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.TextComponent.alignment = TextAnchor.MiddleLeft;
            // Wraps across and truncates downward inside the fixed box, so lines that don't fit
            // the 22-unit height are cut instead of growing the label.
            label.TextComponent.verticalOverflow = VerticalWrapMode.Truncate;
            label.TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.Size = new Vector2(125, 22);
            return label;
        }

        private UILabel CreateCareerLevelLabel()
        {
            var label = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            return label;
        }

        private UIImageLabel CreateTimeLabel()
        {
            var view = UIRect.Create<UIImageLabel>(transform);
            view.HorizontalAlignment = HorizontalAlignment.Left;
            // Time, power and speed share this font, white colour, size 14 and a 16 by 16 icon.
            // The device label uses another font and a fixed text box.
            view.Label.Font = Fonts.DriveMonoExtraBold;
            view.Label.Color = Colors.White;
            view.Label.FontSize = 14;
            view.Image.Size = new Vector2(16,16);
            view.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-lap");
            return view;
        }

        private UIImageLabel CreateDeviceLabel()
        {
            var view = UIRect.Create<UIImageLabel>(transform);
            view.HorizontalAlignment = HorizontalAlignment.Left;
            view.Label.Font = Fonts.WorkSansBold;
            view.Label.FontSize = 14;
            view.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            view.Label.Size = new Vector2(100, 40);
            view.Label.Color = Colors.White;
            view.Image.Size = new Vector2(16,16);
            view.Image.Sprite = Resources.Load<Sprite>("Images/Icons/sensor-controllable");
            
            return view;
        }

        private UIImageLabel CreatePowerLabel()
        {
            var view = UIRect.Create<UIImageLabel>(transform);
            view.HorizontalAlignment = HorizontalAlignment.Left;
            view.Label.Font = Fonts.DriveMonoExtraBold;
            view.Label.Color = Colors.White;
            view.Label.FontSize = 14;
            // No icon at creation; SetFtp or SetPower supplies one.
            view.Image.Size = new Vector2(16,16);
            return view;
        }

        private UIImageLabel CreateSpeedLabel()
        {
            var view = UIRect.Create<UIImageLabel>(transform);
            view.HorizontalAlignment = HorizontalAlignment.Left;
            view.Label.Font = Fonts.DriveMonoExtraBold;
            view.Label.Color = Colors.White;
            view.Label.FontSize = 14;
            view.Image.Size = new Vector2(16,16);
            view.Image.Sprite = Resources.Load<Sprite>("Images/Icons/sensor-speed");
            return view;
        }
    }
}
