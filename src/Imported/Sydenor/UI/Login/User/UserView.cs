/*
 * A clickable remembered-user tile showing an avatar with career details and the username
 * underneath, reporting clicks and remove requests with the user's id. ManageMode switches it
 * between selecting the user and showing the avatar's remove button.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    public class UserView : UIButton
    {
        public System.Action<int> Clicked;
        public System.Action<int> RemoveButtonClicked;

        public int UserId { get; private set; }
        public AvatarWithControls Avatar { get; private set; }

        public bool ManageMode
        {
            get => Avatar.ShowRemoveButton;

            set
            {
                // In manage mode the tile's own click and hover pointer are disabled, so only the
                // remove button responds; the getter reads the avatar's remove-button visibility.
                ButtonComponent.enabled = !value;
                mouseOverPointer.enabled = !value;
                Avatar.ShowRemoveButton = value;
            }
        }

        private string avatarUrl;

        private UILabel nameLabel;
        private MouseOverPointer mouseOverPointer;
        private const float Inset = 5;

        public void SetUserData(UserData data)
        {
            // Both callbacks read UserId when they fire, so it must be set before the tile can be
            // clicked.
            UserId = data.Id;

            SetAvatar(data.AvatarUrl);
            SetName(data.Username);
            SetCareer(data.Career);

            nameLabel.TrimSize();

            // JerseyColor is a hex string converted to the avatar's border colour.
            SetBorderColor(ColorUtils.FromHex(data.JerseyColor));
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;

            // The lambda reads UserId at click time rather than capturing it now, so it reports
            // whatever id SetUserData stored last.
            ButtonComponent.onClick.AddListener(() => Clicked?.Invoke(UserId));
            mouseOverPointer = this.AddComponent<MouseOverPointer>();

            Avatar = UIRect.Create<AvatarWithControls>(transform, "Avatar");
            Avatar.RemoveButtonClicked = () => RemoveButtonClicked?.Invoke(UserId);
            Avatar.BorderWidth = 4;

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            nameLabel.Alignment = TextAnchor.UpperCenter;
            nameLabel.Left = Inset;
        }

        protected override void Start()
        {
            base.Start();

            // The Avatar is not initialized immediately in the initialize method, because of that its name is
            // usually not set correctly there. This allows the log message to show proper GameObject in Loggly.
            Avatar.RemoveButton.name = name + "_removeButton";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The label spans the width minus 5 on each side and sits at the bottom at its
            // preferred text height.
            nameLabel.Width = Width - (2 * Inset);
            nameLabel.Height = nameLabel.TextComponent.preferredHeight;
            nameLabel.Top = Height - nameLabel.Height;

            // The avatar gets the remaining height less 15, for example Height 150 with a 20-high
            // label gives a diameter of 115.
            Avatar.Diameter = Height - nameLabel.Height - 15;
            Avatar.Layout(0.5f, 0, 0.5f, 0);
        }

        private void SetAvatar(string url)
        {
            this.Avatar.Url = url;
        }

        private void SetBorderColor(Color color)
        {
            Avatar.BaseBorderColor = color;
        }

        private void SetName(string name)
        {
            // A null name becomes empty, and layout is flagged because the label height depends on
            // the text.
            nameLabel.Text = name ?? string.Empty;
            NeedsLayoutChildren = true;
        }

        private void SetCareer(Backend.User.UserCareerData data)
        {
            // The career data is dereferenced, so a null value throws here.
            Avatar.CareerLogoUrl = data.LogoVerticalUrl;
            Avatar.ShowCareerLevel = true;
        }
    }
}
