/*
 * Title bar with a centred label-with-icon, a round close button at the top right and a horizontal
 * layout area at the top left for extra content. Initialize builds the children and sets the
 * height. LayoutChildren stretches the bar to the enclosing screen's width and places the
 * children, and SetTitle fits the label to its text.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Title {
    public class TitleViewBase : UIRect {
        private const float TitleHorizontalOffset = 10;
        private const float TitleVerticalOffset = 3;

        UIImageLabel titleLabel;
      
        UIRect leftSideContent;

        /// <summary>
        /// Returns 100 when UIScreen.Platform() differs from its default value and 75 otherwise.
        /// Initialize uses it for the bar height and LayoutChildren for the label height.
        /// </summary>
        public virtual int GetHeight() {
            if (UIScreen.Platform() != default) {
                return 100;
            }
            return 75;
        }

        public UIButton CloseButton { get; private set; }
        public System.Action CloseButtonAction { get; set; }

        public HorizontalLayoutGroup LeftSideLayout { get; private set; }

        protected override void Initialize() {
            base.Initialize();
            titleLabel = ImageLabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            titleLabel.Label.Color = Colors.White;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            // CloseButtonAction is read at click time, so assigning it after Initialize still
            // takes effect. A null action is ignored.
            CloseButton.OnClick.AddListener(() => {
                CloseButtonAction?.Invoke();
            });

            leftSideContent = UIRect.Create<UIRect>(transform, "leftSideContent");
            LeftSideLayout = leftSideContent.AddComponent<HorizontalLayoutGroup>();
            // Children keep their own sizes and are not stretched; the group only lines them up 10
            // apart.
            LeftSideLayout.childControlWidth = false;
            LeftSideLayout.childControlHeight = false;
            LeftSideLayout.childForceExpandWidth = false;
            LeftSideLayout.childForceExpandHeight = false;
            LeftSideLayout.spacing = 10;

            Height = GetHeight();
        }

        protected override void LayoutChildren()  {
            base.LayoutChildren();

            UIScreen screen = GetComponentInParent<UIScreen>();
            // Without a UIScreen parent, the width set by the caller is kept.
            if (screen) {
                Width = screen.Width;
            }

            titleLabel.Width = Width;
            titleLabel.Height = GetHeight();
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            CloseButton.Layout(1, 0, 1, 0, 0, 24, 30, 0);

            leftSideContent.Layout(0, 0, 0, 0, 30, 24, 0, 0);
        }

        public void SetTitle(string title) {
            titleLabel.Text = title;
            // Uses the bar's current width. The text is then trimmed and padded by 10 horizontally
            // and 3 vertically, so a 200x30 trimmed label becomes 210x33.
            titleLabel.Size = new Vector2(Width, GetHeight());
            titleLabel.Label.TrimSize();
            Vector2 size = titleLabel.Label.Size;
            size.x += TitleHorizontalOffset;
            size.y += TitleVerticalOffset;
            titleLabel.Label.Size = size;
        }

        public void SetTitleIcon(Sprite icon, Vector2 iconSize) {
            titleLabel.Image.Sprite = icon;
            titleLabel.Image.Size = iconSize;
        }

        public void AddLeftSideContent(UIRect content) {
            // Reparenting puts the content under the horizontal layout group, which positions it.
            content.Parent = leftSideContent.transform;
        }
    }
}
