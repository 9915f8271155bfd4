/*
 * Shows challenges as a horizontally paged carousel with arrow buttons, a page control strip below
 * it and one waiting indicator over the whole page view. UpdateView reuses existing pages by
 * index, creates missing ones and trims extras. Scrolling the page view keeps the page control in
 * step.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.Events;
namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewDesktop : ChallengesViewBase
    {
        private const string previousButtonIcon = "Images/Icons/arrow-left";

        private const string nextButtonIcon = "Images/Icons/arrow-right";
        protected UIPageControl pageControl;
        public UIPageView PageView { get; protected set; }
        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        protected override void Initialize()
        {
            base.Initialize();
            
            PageView = UIRect.Create<UIPageView>(transform);
            PageView.SetCornerRadius(16);
            PageView.MaskChildren = true;
            PageView.OnValueChanged.AddListener(OnPageViewScroll);
            
            pageControl = UIRect.Create<UIPageControl>(transform);
            
            // Parented to the page view, so they are positioned within it rather than within this
            // view.
            PreviousButton = UIRect.Create<UIButton>(PageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(24, 48);
            // The button is 1.5 times its image, so the 24 by 48 icon sits in a 36 by 72 hit area.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(previousButtonIcon);
            PreviousButton.Image.Color = Colors.White25;
            PreviousButton.CornerRadius = Vector4.one * 10;
            PreviousButton.OnClick.AddListener(PageView.ShowPreviousPage);
            
            NextButton = UIRect.Create<UIButton>(PageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            // Gives the same 36 by 72 result as the previous button, reached by setting Size
            // before copying it to the image.
            NextButton.Size =  new Vector2(24, 48);
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(nextButtonIcon);
            NextButton.Image.Color = Colors.White25;
            NextButton.CornerRadius = Vector4.one * 10;
            NextButton.OnClick.AddListener(PageView.ShowNextPage);
            
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(PageView);
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            PageView.Width = Width;
            // The bottom 32 units go to the page control, e.g. a height of 300 gives a 268 page
            // view and a 32 control.
            PageView.Height = Height - 32;
            PageView.Position = Vector2.zero;
            pageControl.Width = Width;
            pageControl.Height = Height - PageView.Height;
            pageControl.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0.0f, PageView.Bottom, 0.0f, 0.0f);
            PreviousButton.Layout(0f, 0.5f, 0f, 0.5f, 10, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);
        }
        /// <summary>
        /// challengeId is not used; the single indicator always covers the page view.
        /// </summary>
        public override void SetWaitingIndicator(bool waiting, int challengeId)
        {
            if (waiting) {
                waitingIndicator.Show();
            } else {
                waitingIndicator.Hide();
            }
        }
        public override void UpdateView(IEnumerable<ChallengeData> challenges)
        {
            var list = new List<ChallengeData>(challenges);
            // Arrows are hidden when there is at most one challenge, since there is nothing to
            // page to.
            bool allChallengesOnSinglePage = list.Count <= 1;
            NextButton.Hidden = allChallengesOnSinglePage;
            PreviousButton.Hidden = allChallengesOnSinglePage;
            for (var i = 0; i < list.Count; ++i) {
                ChallengeData challenge = list[i];
                // Existing pages are reused by index and assumed to be ChallengeView.
                if (i < PageView.PageCount) {
                    var cellView = PageView.GetPage(i) as ChallengeView;
                    cellView.UpdateView(challenge);
                } else {
                    var challengeView = UIRect.Create<ChallengeView>();
                    challengeView.UpdateView(challenge);
                    // Only new pages get the register callback; reused pages keep the one set when
                    // they were created.
                    challengeView.RegisterButtonClicked = Controller.RegisterToChallenge;
                    PageView.AddPage(challengeView);
                }
            }
            // Trims from the end, e.g. 5 pages and 3 challenges removes page 4 and then page 3.
            while (PageView.PageCount > list.Count) {
                PageView.RemovePage(PageView.PageCount - 1);
            }
            // Keeps the control's page count equal to the page view's after pages are added or
            // removed.
            pageControl.PageCount = PageView.PageCount;
            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }
        protected void OnPageViewScroll(UnityEngine.Vector2 vector)
        {
            // Mirrors the page view's current page on the control whenever the page view scrolls.
            pageControl.CurrentPage = PageView.CurrentPage;
        }
    }
}
