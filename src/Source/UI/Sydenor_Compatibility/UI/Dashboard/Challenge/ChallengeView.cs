/*
 * Fills one challenge card with the title, the short description with HTML removed, the logo, the
 * rider count, the days to start or end, and a join button or a registered/completed status. A
 * join click reports the card's current ChallengeId through RegisterButtonClicked, so cards reused
 * by the list views stay correct after UpdateView.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeView : UIView
    {
        /// <summary>
        /// Set by the list views; receives the id of the challenge shown when the button is
        /// clicked.
        /// </summary>
        public System.Action<int> RegisterButtonClicked;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UILabel registeredUsersLabel;
        private UILabel timeInfoLabel;
        private UILabel progressInfoLabel;
        public UIButton JoinButton { get; private set; }
        private UICachedImageView logoImage;
        public int ChallengeId { get; private set; }
        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black;
            // Text sits in fixed-size boxes; the title and description wrap horizontally and are
            // cut off vertically.
            titleLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(224, 30);
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            descriptionLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            descriptionLabel.name = nameof(descriptionLabel);
            descriptionLabel.Color = Colors.LightGray;
            descriptionLabel.Size = new Vector2(224, 90);
            descriptionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            descriptionLabel.Alignment = TextAnchor.UpperLeft;
            registeredUsersLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            registeredUsersLabel.name = nameof(registeredUsersLabel);
            registeredUsersLabel.Color = Colors.White;
            registeredUsersLabel.Size = new Vector2(230, 44);
            registeredUsersLabel.Alignment = TextAnchor.MiddleLeft;
            JoinButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("joinButton"));
            JoinButton.name = nameof(JoinButton);
            // Reads ChallengeId at click time instead of capturing it, so a reused card reports
            // its latest challenge.
            JoinButton.OnClick.AddListener(() => { RegisterButtonClicked?.Invoke(ChallengeId); });
            logoImage = UIRect.Create<UICachedImageView>(transform, "logoImage");
            logoImage.Size = new Vector2(82, 87);
            timeInfoLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            timeInfoLabel.Color = Colors.LightGray;
            timeInfoLabel.Size = new Vector2(82, 18);
            // Hidden until UpdateView finds the user registered or the challenge completed.
            progressInfoLabel = LabelFactory.Create(transform, I18n.Dashboard.Get("challengesYouAreRegistered"), 16, FontTypeFace.Proportional);
            progressInfoLabel.Color = Colors.White;
            progressInfoLabel.Hidden = true;
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.Layout(0.37f, 0.17f, 0f, 0f, 0f, 0f, 0f, 0f);
            descriptionLabel.Layout(0.37f, 0.31f, 0f, 0f, 0f, 0f, 0f, 0f);
            registeredUsersLabel.Layout(0.06f, 0.75f, 0f, 0f, 0f, 0f, 0f, 0f);
            JoinButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            JoinButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            logoImage.Layout(0.13f, 0.12f,  0f, 0f, 0, 0, 0, 0);
            timeInfoLabel.Layout(0.13f, 0.55f, 0f, 0f, 0, 0, 0, 0);
            progressInfoLabel.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            // Shrinks the label to its text after placing it where the join button sits.
            progressInfoLabel.TrimSize();
        }
        public void UpdateView(Backend.Challenge.ChallengeData challenge)
        {
            ChallengeId = challenge.Id;
            // A null short description leaves the label text as it was.
            if (challenge.Descshort != null) {
                descriptionLabel.Text = Sydenor.Utils.HtmlUtils.StripHtml(challenge.Descshort);
            }
            logoImage.Url = challenge.LogoUrl;
            // Uses the singular text only for exactly one rider; zero and larger counts use the
            // plural key.
            registeredUsersLabel.Text = string.Format(I18n.Dashboard.Get(challenge.RacersCount == 1 ?  "challengesRider" : "challengesRiders"), challenge.RacersCount);
            titleLabel.Text = challenge.Title;
            // Planned challenges count down to DateFrom, all others to DateTo.
            if (challenge.Status == Backend.Challenge.ChallengeStatus.Planned) {
                // TimeSpan.Days truncates toward zero, e.g. 1.9 days gives 1 and the singular key,
                // while 2.5 gives 2 and the plural. Past dates give zero or negative values, which
                // also take the singular key.
                int daysToGo = challenge.DateFrom.Subtract(DateTime.Now).Days;
                timeInfoLabel.Text = string.Format(I18n.Dashboard.Get(daysToGo > 1 ? "challengesStartInDays" : "challengesStartInDay"), daysToGo);
            } else {
                int daysLeft = challenge.DateTo.Subtract(DateTime.Now).Days;
                timeInfoLabel.Text = string.Format(I18n.Dashboard.Get(daysLeft > 1 ? "challengesDaysLeft" : "challengesDayLeft"), daysLeft);
            }
            // Registration takes precedence over completion; JoinButton is shown whenever the user
            // is not registered, including for completed challenges.
            if (challenge.IsSigned) {
                progressInfoLabel.gameObject.SetActive(true);
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesYouAreRegistered");
            } else if (challenge.IsCompleted) {
                progressInfoLabel.gameObject.SetActive(true);
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesChallengeCompleted");
            } else {
                progressInfoLabel.Hidden = true;
            }
            JoinButton.gameObject.SetActive(!challenge.IsSigned);
        }
    }
}
