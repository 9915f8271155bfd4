/*
 * Dark rounded card that lets the user pick a rating and reports each new choice through a
 * callback. Initialize creates a title, info text, the interactive rating control and a waiting
 * indicator bound to the whole card; Set then connects the rating control to the caller's send
 * action. Once a new rating is sent, the indicator stays on until the caller calls
 * SetWaitingIndicator(false). Subclasses supply ViewHeight and position the title and info text;
 * the base positions only the rating control.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityRatingViewBase : UIView
    {
        private const int width = 447;

        protected UILabel titleLabel;

        protected UILabel infoTextLabel;

        private InteractiveRatingView ratingView;

        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// The last rating passed to the send action. It starts at 0, and each incoming rating is
        /// compared against it.
        /// </summary>
        private int lastRating;

        protected abstract int ViewHeight { get; }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(447f, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16f);
            titleLabel = LabelFactory.Create(base.transform, 25, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White;
            titleLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            titleLabel.Size = new Vector2(263f, 32f);
            titleLabel.Text = I18n.Other.Get("activityDetailRatingLabel");
            infoTextLabel = LabelFactory.Create(base.transform, 16, Fonts.WorkSansBold);
            infoTextLabel.Color = Colors.White50;
            infoTextLabel.TextComponent.alignment = TextAnchor.MiddleLeft;
            infoTextLabel.Size = new Vector2(262f, 21f);
            infoTextLabel.Text = I18n.Other.Get("activityDetailRatingInfoLabel");
            ratingView = UIRect.Create<InteractiveRatingView>(base.transform);
            ratingView.Size = new Vector2(351f, 44f);
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(base.transform);
            waitingIndicator.SetTarget(this);
        }

        /// <summary>
        /// Replaces any earlier handler on the rating control. A rating equal to lastRating is
        /// ignored; otherwise lastRating is updated before sending, so picking 4, then 4 again,
        /// then 2 sends only 4 and 2. sendRatingAction is invoked without a null check.
        /// </summary>
        public void Set(Action<int> sendRatingAction)
        {
            ratingView.RatingChangedAction = delegate(int i)
            {
                if (i != lastRating)
                {
                    lastRating = i;
                    SetWaitingIndicator(true);
                    sendRatingAction(i);
                }
            };
        }

        /// <summary>
        /// Nothing in this class hides the indicator after a send starts, so the caller switches it
        /// off when the send finishes.
        /// </summary>
        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            ratingView.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 15f);
        }

        /// <summary>
        /// Index 0 of the rating control's buttons, the start of the chain that SetupNavigation
        /// builds.
        /// </summary>
        public Button GetFirstButton()
        {
            return ratingView.Buttons[0];
        }

        /// <summary>
        /// Reads rating buttons 0 to 4, so the control must hold at least five. Each button gets
        /// the given up and down nodes, and the first and third Set arguments link it to the
        /// previous and next button. This loop gives the first button no previous link and the last
        /// no next link.
        /// </summary>
        public void SetupNavigation(UINavigation navigation, UINavigation.Node up, UINavigation.Node down)
        {
            for (int i = 0; i < 5; i++)
            {
                UINavigation.Node node = navigation.Add(ratingView.Buttons[i]);
                node.Set(null, up, null, down);
                if (i > 0)
                {
                    node.Set(navigation.Add(ratingView.Buttons[i - 1]));
                }
                if (i < 4)
                {
                    node.Set(null, null, navigation.Add(ratingView.Buttons[i + 1]));
                }
            }
        }
    }
}
