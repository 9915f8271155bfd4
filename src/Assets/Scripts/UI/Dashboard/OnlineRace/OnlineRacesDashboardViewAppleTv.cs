/*
 * Apple TV variant of the desktop online race dashboard. It removes the create-race button and
 * puts a 30-high label pointing to the web portal 10 below the list pager, at the pager's width.
 * Paging with the remote works only while the title's invisible button holds the navigation
 * selection.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewAppleTv : OnlineRacesDashboardViewDesktop
    {
        public UILabel CreateRaceInfoLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Destroy(CreateRaceButton.gameObject);

            CreateRaceInfoLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            CreateRaceInfoLabel.Text = "To create your own online race visit the web portal";

            DialogsView.NumberOfDialogsChanged = OnPasswordDialogVisibilityChange;
        }

        public void OnPasswordDialogVisibilityChange()
        {
        }

        protected override void CheckPagerNavigation()
        {
            if ((Controller.DashboardController.View as DashboardScreenAppleTv).Navigation.Selected?.Rect == TitleInvisibleButton)
            {
                // Horizontal input pages at most once per 0.5 s, because each page change stores
                // Time.time in lastInputTime; Submit is not throttled but also resets that timer.
                if (Time.time - lastInputTime > 0.5)
                {
                    if (Input.GetAxis("Horizontal") < 0)
                    {
                        lastInputTime = Time.time;
                        ShowPreviousPage();
                    }

                    if (Input.GetAxis("Horizontal") > 0)
                    {
                        lastInputTime = Time.time;
                        ShowNextPage();
                    }
                }

                if (Input.GetButtonDown("Submit"))
                {
                    // Submit advances to the next page, passing true to ShowNextPage.
                    ShowNextPage(true);
                    lastInputTime = Time.time;
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            CreateRaceInfoLabel.Width = ListsPageView.Width;
            CreateRaceInfoLabel.Height = 30;
            CreateRaceInfoLabel.Center = ListsPageView.Center;
            CreateRaceInfoLabel.Top = ListsPageView.Bottom + 10;
        }
    }
}
