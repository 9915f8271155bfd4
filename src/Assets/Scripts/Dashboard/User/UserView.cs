/*
 * Dashboard card showing a user's avatar, name with an optional premium badge, a settings button,
 * a career logo and a career progress bar. SetUserData copies a user record into these parts.
 * Changes that affect the name's width set NeedsLayoutChildren, so LayoutChildren re-trims and
 * repositions the label. Settings clicks are forwarded through SettingsButtonClicked.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.Utils;

namespace Sydenor.UI.Dashboard.User
{
	public class UserView : UIView
	{
		/// <summary>
		/// Id of the last user passed to SetUserData; 0 until then.
		/// </summary>
		public int UserId { get; private set; }
		public Action SettingsButtonClicked;
		private const float Inset = 15f;
		private const string SettingsIconPath = "Images/Icons/icon-cog";
		private const string PremiumIconPath = "Images/Icons/icon-premium";
		private const string CareerPlaceholderPath = "Images/careerPlaceholder";
		
		private AvatarView avatarImageView;
		private UIImageLabel nameImageLabel;
		public UIButton SettingsButton { get; private set; }
		private UICachedImageView careerLogo;
		private CareerProgressView careerProgress;
		private static readonly Vector2 MaxCareerLogoSize = new Vector2(33, 33);

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Black;
			SetCornerRadius(16f);
			
			avatarImageView = CreateAvatarImageView();
			nameImageLabel = CreateNameImageLabel();
			SettingsButton = CreateSettingsButton();
			careerLogo = CreateCareerLogo();
			careerProgress = CreateCareerProgress();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			avatarImageView.Position = new Vector2(12, 13);
			// Trimming first gives the name its text width. The label is then placed 15 units
			// right of the avatar and centred on it vertically.
			nameImageLabel.TrimSize();
			nameImageLabel.Left = avatarImageView.Right + Inset;
			nameImageLabel.CenterY = avatarImageView.CenterY;
			SettingsButton.Layout(1, 0, 1, 0, 0, Inset, Inset, 0);
			careerProgress.Width = 290;
			careerProgress.Layout(0, 1, 0, 1, 63, 0, Inset, 21);
			// The logo sits at a fixed left of 13.5 and is centred vertically on the progress bar.
			careerLogo.Left = 13.5f;
			careerLogo.CenterY = careerProgress.CenterY;
			
			// This later Layout call sets the final placement, with 15-unit insets on every side.
			// The icon is then pinned to the button's left edge.
			SettingsButton.Layout(1, 0, 1, 0, Inset, Inset, Inset, Inset);
			SettingsButton.Image.Left = 0;
		}
		

		public void SetUserData(Backend.User.UserData data)
		{
			// Career and Subscription are read without checks, so the record must carry both. The
			// level colour and the avatar border colour are parsed from hex strings.
			UserId = data.Id;
			SetAvatar(data.AvatarUrl);
			SetName(data.Username);
			SetCareerLogo(data.Career.LogoVerticalUrl);
			var color = ColorUtils.FromHex(data.Career.CurrentLevelColor);
			careerProgress.Set(data.Career.LevelsCount, data.Career.Order, color);
			SetSubscriptionPremium(data.Subscription.Type == Backend.User.Subscription.UserSubscriptionType.Premium);
			avatarImageView.BaseBorderColor = ColorUtils.FromHex(data.JerseyColor);
		}

		public void SetAvatar(string url) => avatarImageView.Url = url;
		public void SetName(string name)
		{
			nameImageLabel.Text = name;
			// The name's width changes, so the next layout pass re-trims and re-places it.
			NeedsLayoutChildren = true;
		}
		
		private AvatarView CreateAvatarImageView()
		{
			var view = UIRect.Create<AvatarView>(transform, "avatarImageView");
			view.Sizes(36f);
			view.MouseOver = false;
			return view;
		}

		private UIImageLabel CreateNameImageLabel()
		{
			var view = UIRect.Create<UIImageLabel>(transform);
			view.name = "nameImageLabel";
			view.HorizontalAlignment = HorizontalAlignment.Left;
			view.Label.Font = Fonts.WorkSansBlack;
			view.Label.FontSize = 28;
			view.Label.Color = Colors.White;
			view.Label.Alignment = TextAnchor.MiddleLeft;
			return view;
		}

		private UIButton CreateSettingsButton()
		{
			var button = ButtonFactory.Create(transform, "", Resources.Load<Sprite>(SettingsIconPath), ButtonSize.Plain);
			button.name = "DashboardUserProfileButton";
			button.BackgroundColor = Colors.Clear;
			button.Size = new Vector2(24, 23);
			button.Image.Size = button.Size;
			button.Image.Color = Colors.White20;
			button.OnClick.AddListener(OnSettingsButtonClicked);
			return button;
		}

		private UICachedImageView CreateCareerLogo()
		{
			var view = UIRect.Create<UICachedImageView>(transform, "careerLogo");
			// Shows a grey placeholder fitted within 33 by 33, aspect kept, until the remote logo
			// loads. CareerLogoLoaded then refits it to the same bound and turns it white.
			view.Sprite = Resources.Load<Sprite>(CareerPlaceholderPath);
			view.PreserveAspect = true;
			view.Image.Size = MaxCareerLogoSize;
			view.TrimSize();
			view.Color = Colors.Gray;
			view.Loaded = CareerLogoLoaded;
			return view;
		}

		private CareerProgressView CreateCareerProgress()
		{
			var view = UIRect.Create<CareerProgressView>(transform);
			view.Height = 12f;
			return view;
		}

		private void SetCareerLogo(string url)
		{
			careerLogo.Url = url;
		}

		private void CareerLogoLoaded()
		{
			careerLogo.Image.Size = MaxCareerLogoSize;
			careerLogo.TrimSize();
			careerLogo.Color = Colors.White;
		}

		private void OnSettingsButtonClicked() => SettingsButtonClicked?.Invoke();

		private void SetSubscriptionPremium(bool isPremium)
		{
			// The badge icon is set up only for premium users; for others the image is hidden. The
			// layout flag re-trims the label in both cases.
			if (isPremium)
			{
				nameImageLabel.Image.Size = new Vector2(24,16);
				nameImageLabel.Image.Sprite = Resources.Load<Sprite>(PremiumIconPath);
				nameImageLabel.Image.Color = Colors.Yellow;
			}
			nameImageLabel.Image.Active = isPremium;
			NeedsLayoutChildren = true;
		}
	}
}
