/*
 * Builds the About screen: a rounded panel showing a logo, developer and company text, a clickable
 * more-info link and the application version, plus an update-check area when the controller
 * reports update support. Initialize creates every view once. The controller, added in Awake,
 * supplies the click handlers and the update flags. Each frame, Update reads those flags to switch
 * the update widgets on and off, and it rebuilds the navigation map whenever a focusable update
 * button appears or disappears. LayoutChildren places the fixed items at once and defers the
 * size-fitted rows by one frame; subclasses supply the title view.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Update;
using PeldaRia.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    public abstract class AboutScreenBase : ScreenWithBackground
    {
        /// <summary>
        /// Base panel size. Initialize adds 50 to the height when updates are supported, so the
        /// panel becomes 408 by 420.
        /// </summary>
        const int width = 408;
        const int height = 370;

        /// <summary>
        /// Protected so a subclass can re-place the panel after the base layout has run.
        /// </summary>
        protected UIView background;
        protected TitleViewBase title;

        UIImage logo;
        UILabel developedTitleLabel;
        UILabel companyLabel;
        UILabel moreInfoTitleLabel;
        UILabel moreInfoLinkLabel;
        /// <summary>
        /// Row holding the more-info title and link side by side. Its ContentSizeFitter sizes it
        /// from the two labels, so it is positioned only in LayoutInNextFrame.
        /// </summary>
        UIRect moreInfo;
        HorizontalLayoutGroup moreInfoLayout;
        UILabel versionTitleLabel;
        UILabel versionLabel;
        Button linkButton;
        UIButton checkForUpdateButton;
        /// <summary>
        /// The widgets from here down are created only when updates are supported and stay null
        /// otherwise. That is why Update and LayoutChildren check controller.UpdateSupported before
        /// touching them.
        /// </summary>
        UIRect updateCheckInProgress;
        /// <summary>
        /// Reserves a 33 by 33 slot in the in-progress row; the waiting indicator is bound to it
        /// rather than parented into the row.
        /// </summary>
        UIRect waitingIndicatorPlaceholder;
        UIWaitingIndicatorView waitingIndicator;
        UILabel updateCheckInProgressLabel;
        UILabel upToDateLabel;
        UIRect newVersionAvailable;
        UIButton updateButton;
        UILabel newVersionLabel;


        AboutScreenController controller;
        UINavigation navigation;

        #region UIComponent

        /// <summary>
        /// Lets each platform subclass choose the title view; Initialize calls it before setting
        /// the title text and close action.
        /// </summary>
        protected abstract TitleViewBase CreateTitleView();

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads controller.UpdateSupported and hooks button listeners to controller
            // methods, so the controller must exist before then.
            controller = AddComponent<AboutScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;            

            background = UIRect.Create<UIView>(transform);
            background.SetCornerRadius(16);
            background.BackgroundColor = Colors.White15;
            background.Size = new Vector2(width, height); 



            title = CreateTitleView();
            // The title's close button closes this screen; SetupNavigation also uses it as the
            // default focus.
            title.CloseButtonAction = Close;


            title.SetTitle(I18n.Other.Get("menuAbout"));



            logo = UIRect.Create<UIImage>(background.transform);
            logo.Size = new Vector2(224, 57);
            logo.Sprite = Resources.Load<Sprite>("Images/logoSydenorInverted");


            developedTitleLabel = LabelFactory.Create(background.transform, 25, Fonts.WorkSansBlack);
            developedTitleLabel.Color = Colors.White;
            developedTitleLabel.Text = I18n.Other.Get("aboutDevelopedByTitle");
            // Title and value labels are given the full panel width, so each one spans the whole
            // panel.
            developedTitleLabel.Size = new Vector2(background.Width, 32);

            versionTitleLabel = LabelFactory.Create(background.transform, 25, Fonts.WorkSansBlack);
            versionTitleLabel.Color = Colors.White;
            versionTitleLabel.Text = I18n.Other.Get("aboutVersionNumberTitle");
            versionTitleLabel.Size = new Vector2(background.Width, 32);

            companyLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
            companyLabel.Color = Colors.White;
            companyLabel.Text = I18n.Other.Get("aboutCompanyLabel");
            companyLabel.Size = new Vector2(background.Width, 22);
            

            moreInfo = UIRect.Create<UIRect>(background.transform);

            var contentFitter = moreInfo.AddComponent<ContentSizeFitter>();
            contentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            moreInfoLayout = moreInfo.AddComponent<HorizontalLayoutGroup>();
            moreInfoLayout.spacing = 5;

            moreInfoTitleLabel = LabelFactory.Create(moreInfo.transform, 16, Fonts.WorkSansBold);
            moreInfoTitleLabel.Color = Colors.White;                        
            moreInfoTitleLabel.Text = I18n.Other.Get("aboutMoreInfoTitle");

            moreInfoLinkLabel = LabelFactory.Create(moreInfo.transform, 16, Fonts.WorkSansBold);
            moreInfoLinkLabel.Color = Colors.White50;
            moreInfoLinkLabel.Text = I18n.Other.Get("aboutMoreInfoLink");
            // A Unity Button only receives clicks through a Graphic that is a raycast target, so
            // the link label's text must accept raycasts for linkButton to fire.
            moreInfoLinkLabel.TextComponent.raycastTarget = true;
            linkButton = moreInfoLinkLabel.AddComponent<Button>();
            linkButton.onClick.AddListener(controller.OpenSydenorWeb);
            moreInfoLinkLabel.AddComponent<MouseOverPointer>();


            versionLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBlack);
            versionLabel.Color = Colors.White;
            // Keeps the label from being handed null if no version string is set.
            versionLabel.Text = Application.version ?? "";
            versionLabel.Size = new Vector2(background.Width, 22);


            // Navigation is created in both branches, because SetupNavigation always adds at least
            // the close button.
            navigation = AddComponent<UINavigation>();
            if (controller.UpdateSupported)
            {
                // Extra 50 units at the bottom of the panel for the update area, which is laid out
                // against the bottom edge.
                background.Height += 50;

                checkForUpdateButton = ButtonFactory.CreateGreen(background.transform, I18n.Other.Get("aboutCheckForUpdateButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
                checkForUpdateButton.OnClick.AddListener(controller.CheckForUpdate);

                updateCheckInProgress = UIRect.Create<UIRect>(background.transform);
                updateCheckInProgress.Size = new Vector2(background.Width, 44);
                var checkInProgressFitter = updateCheckInProgress.AddComponent<ContentSizeFitter>();
                checkInProgressFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var checkInProgressLayout = updateCheckInProgress.AddComponent<HorizontalLayoutGroup>();
                checkInProgressLayout.childControlWidth = false;
                checkInProgressLayout.spacing = 5f;

                waitingIndicatorPlaceholder = UIRect.Create<UIRect>(updateCheckInProgress.transform);
                waitingIndicatorPlaceholder.Size = new Vector2(33, 33);

                // Created without a parent and attached to the placeholder through SetTarget, with
                // a clear background, so only the spinner itself shows inside the row.
                waitingIndicator = UIRect.Create<UIWaitingIndicatorView>();                
                waitingIndicator.SetTarget(waitingIndicatorPlaceholder);
                waitingIndicator.BackgroundColor = Colors.Clear;
                waitingIndicator.Show();

                updateCheckInProgressLabel = LabelFactory.Create(updateCheckInProgress.transform, 16, Fonts.WorkSansBold);
                updateCheckInProgressLabel.Text = I18n.Other.Get("aboutCheckForUpdateLabel");

                // Shares its layout position with checkForUpdateButton (both use 16 in
                // LayoutChildren). Update never shows both: the button needs UpdateDownloaded to
                // be false, and the label needs it to be true.
                upToDateLabel = LabelFactory.Create(background.transform, 19, Fonts.WorkSansBlack);
                upToDateLabel.Color = Colors.White;
                upToDateLabel.Size = new Vector2(background.Width, 44);
                upToDateLabel.Text = I18n.Other.Get("aboutApplicationUpToDateLabel");

                newVersionAvailable = UIRect.Create<UIRect>(background.transform);
                newVersionAvailable.Size = new Vector2(background.Width, 44);
                var newVersionContentFitter = newVersionAvailable.AddComponent<ContentSizeFitter>();
                newVersionContentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                // Stacks the message above the update button. childControlHeight is false, so the
                // button keeps its own height.
                var newVersionLayout = newVersionAvailable.AddComponent<VerticalLayoutGroup>();
                newVersionLayout.childControlHeight = false;
                newVersionLayout.spacing = 5f;


                newVersionLabel = LabelFactory.Create(newVersionAvailable.transform, 16, Fonts.WorkSansBold);
                newVersionLabel.Color = Colors.White;
                newVersionLabel.Text = I18n.Other.Get("aboutNewVersionAvailableLabel");

                updateButton = ButtonFactory.CreateGreen(newVersionAvailable.transform, I18n.General.Get("updateButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
                updateButton.OnClick.AddListener(controller.OpenUpdateScreen);


                SetupNavigation();
            }
            else
            {
                SetupNavigation();
            }
        }

        protected override void Update()
        {
            base.Update();

            // Without update support the update fields are null, so nothing below may run.
            if (!controller.UpdateSupported)
            {
                return;
            }


            // The old visibility is captured before it changes, so the navigation map is rebuilt
            // only when visibility actually flips. For example, starting a check turns
            // UpdateCheckInProgress true; the button goes from active to inactive, and
            // SetupNavigation runs once.
            var wasActive = checkForUpdateButton.Active;
            checkForUpdateButton.Active = controller.UpdateSupported && !controller.UpdateCheckInProgress && !controller.UpdateDownloaded;
            CheckUpdateNavigation(wasActive, checkForUpdateButton.Active);

            updateCheckInProgress.Active = controller.UpdateCheckInProgress;
            // Shown only after update info was downloaded and reports no newer version; while the
            // check is running, the in-progress row is shown instead.
            upToDateLabel.Active = controller.IsApplicationUpToDate && controller.UpdateDownloaded;

            wasActive = newVersionAvailable.Active;
            // This is the only other focusable update control, so its visibility changes also
            // trigger a navigation rebuild.
            newVersionAvailable.Active = !controller.IsApplicationUpToDate && controller.UpdateDownloaded;
            CheckUpdateNavigation(wasActive, newVersionAvailable.Active);
        }

        /// <summary>
        /// Rebuilds navigation only when the given visibility changed. Calling it with equal values
        /// does nothing, so calling it every frame costs nothing when the state is steady.
        /// </summary>
        private void CheckUpdateNavigation(bool wasActive, bool isActive)
        {
            if (wasActive == isActive)
            {
                return;
            }
            SetupNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            title.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // The mobile subclass replaces this placement after calling the base method.
            background.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 100);

            // The panel items share their first four layout arguments and differ in the sixth,
            // which grows from 32 for the logo to 305 for the version number. This value fixes
            // their order down the panel; moreInfo, at 215, fits between the company and version
            // title.
            logo.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);

            developedTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 120, 0, 0);

            companyLabel.Layout(0.5f, 0, 0.5f, 0, 0, 175, 0, 0);

            versionTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 265, 0, 0);

            versionLabel.Layout(0.5f, 0, 0.5f, 0, 0, 305, 0, 0);

            if (controller.UpdateSupported)
            {                
                updateCheckInProgressLabel.TrimSize();
                newVersionLabel.TrimSize();

                checkForUpdateButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);
                upToDateLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);               
            }

            // A new coroutine starts on every layout pass, so each pass is followed by one
            // deferred pass a frame later.
            StartCoroutine(LayoutInNextFrame());
        }

        /// <summary>
        /// Positions the rows whose size comes from a ContentSizeFitter and layout group. These
        /// sizes are not final in the frame they change, so placing the rows earlier would use
        /// stale widths.
        /// </summary>
        IEnumerator LayoutInNextFrame()
        {
            yield return null;//give Layout Group time to refresh its size

            moreInfo.Layout(0.5f, 0, 0.5f, 0, 0, 215, 0, 0);
            if (controller.UpdateSupported)
            {
                newVersionAvailable.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 40);
                updateCheckInProgress.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);
            }
        }

        /// <summary>
        /// Rebuilds the navigation map from scratch with the close button as the default focus.
        /// With updates supported, it links the close button and whichever update button is visible
        /// as the second node.
        /// </summary>
        void SetupNavigation()
        {
            navigation.Clear();
            var titleNode = navigation.Add(title.CloseButton.ButtonComponent);
            if (controller.UpdateSupported)
            {
                // Picks the visible update button. When the check button is hidden, the update
                // button is used whether or not it is showing at that moment.
                UINavigation.Node secondNode = checkForUpdateButton.Active ? navigation.Add(checkForUpdateButton.ButtonComponent) : navigation.Add(updateButton.ButtonComponent);
                // The close button's fourth neighbour is the update button. The update button's
                // second and third neighbours point back to the close button.
                titleNode.Set(null, null, null, secondNode);
                secondNode.Set(null, titleNode, titleNode, null);
            }
            navigation.Default = titleNode;
            navigation.UpdateTopology();
        }
        #endregion
    }
}
