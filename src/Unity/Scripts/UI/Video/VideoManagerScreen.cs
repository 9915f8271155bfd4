/*
 * Lists downloadable route videos and lets the user pause, resume, retry, cancel, delete or select
 * each one. The base screen acts as the list's data source: it builds each row from Data plus the
 * live status and progress reported by its VideoManagerScreenController, and maps every download
 * status to a status text, button labels, button enablement and progress-bar visibility. The
 * controller fills Data, calls ReloadList, and pushes status and progress updates back per route
 * id. Row button clicks go back to the controller, sometimes through a confirmation dialog.
 * Keyboard or gamepad navigation is rebuilt whenever the visible rows or the open dialogs change.
 * Desktop and mobile subclasses supply only the title view.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Messages;
using Sydenor.UI.Training.Dialog;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public abstract class VideoManagerScreenBase : ScreenWithBackground, IListViewDataSource
    {
        #region Constants

        /// <summary>
        /// Serves as the row height and also as the horizontal margin subtracted from the list
        /// width in LayoutChildren.
        /// </summary>
        private const float ItemHeight = 100.0f;

        /// <summary>
        /// Single recycle key, because every row is the same VideoListViewItem type.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";

        #endregion

        #region Controls

        private TitleViewBase titleView;
        private UIListView videoListView;
        private DialogsView dialogsView;
        private UIView noVideosView;
        private UILabel noVideosLabel;
        private UINavigation navigation;

        #endregion

        #region Services

        private VideoManagerScreenController controller;

        #endregion

        #region Properties

        /// <summary>
        /// Implemented by the platform subclasses. Initialize calls it first, and the title's
        /// height later offsets the list in LayoutChildren.
        /// </summary>
        public abstract TitleViewBase CreateTitle();

        /// <summary>
        /// Rows in list order. A row index is the position in this list, and route ids are looked
        /// up in it by GetItemPath. The controller replaces it on every reload.
        /// </summary>
        public List<RouteVideoInfo> Data { get; set; }

        #endregion

        #region Initialization and Destruction

        protected override void Awake()
        {
            base.Awake();

            // The controller is added here in Awake, so it exists before Initialize or any button
            // handler can call into it.
            controller = AddComponent<VideoManagerScreenController>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();

            // Toggled every frame from Data.Count, which assumes the controller has already
            // assigned Data. An empty list shows the "no videos" panel in place of the list.
            noVideosView.Active = Data.Count == 0;
            videoListView.Active = Data.Count > 0;
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = CreateTitle();
            titleView.CloseButtonAction = Close;
            titleView.SetTitle(I18n.Other.Get("menuVideo"));

            videoListView = ListViewFactory.Create(transform);
            videoListView.name = "videoListView";
            videoListView.BackgroundColor = Colors.White25;
            videoListView.SetCornerRadius(16.0f);
            videoListView.MaskChildren = true;
            videoListView.DataSource = this;
            // Rows entering or leaving view change which buttons exist, so the navigation graph is
            // rebuilt.
            videoListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            noVideosView = UIRect.Create<UIView>(transform);
            noVideosView.Size = new Vector2(368.0f, 64.0f);
            noVideosView.SetCornerRadius(16.0f);
            noVideosView.BackgroundColor = Colors.White25;
            
            noVideosLabel = LabelFactory.Create(noVideosView.transform, 16, Fonts.WorkSansBlack);
            noVideosLabel.Size = new Vector2(336.0f, 64.0f);
            noVideosLabel.Color = Colors.White;
            noVideosLabel.Text = I18n.Other.Get("videoManagerNoVideos");

            dialogsView = UIRect.Create<DialogsView>(transform);
            // The dialog layer covers the whole screen (see LayoutChildren), so it is kept from
            // catching pointer hits itself.
            dialogsView.RaycastTarget = false;
            // Opening or closing a dialog switches navigation between the dialog's buttons and the
            // list.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            navigation = AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
            navigation.FocusChanged = OnSelectedGameObjectChanged;
        }

        #endregion

        #region Public methods

        public void ReloadList()
        {
            videoListView.ReloadData();
        }

        /// <summary>
        /// Refreshes only a row that is currently visible. Off-screen rows pick up the new status
        /// from GetItem when they are next built.
        /// </summary>
        public void UpdateDownloadStatus(int routeId, RouteVideoDownloadStatus status)
        {
            var item = GetItem(routeId);

            if (item == null)
            {
                return;
            }

            var statusText = GetDownloadStatusString(status);
            item.SetStatus(statusText);
            item.SetLeftButtonText(GetLeftButtonText(status));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(status));
            item.SetRightButtonText(GetRightButtonText(status));
            item.SetRightButtonInteractable(GetRightButtonInteractable(status));
            item.SetDownloadProgressActive(GetDownloadProgressActive(status));
        }

        public void UpdateDownloadProgress(int routeId, float value)
        {
            var item = GetItem(routeId);

            if (item == null)
            {
                return;
            }

            item.SetDownloadProgress(value);
        }

        /// <summary>
        /// The dialog is parented to dialogsView so it is laid out over the screen and counted for
        /// navigation. Confirming with the right button deletes through the controller, which
        /// reloads the list if the delete succeeds.
        /// </summary>
        public void ShowDeleteVideoDialog(int routeId)
        {
            var dialog = UIRect.Create<DeleteVideoDialog>(dialogsView.transform);
            dialog.Modal = true;
            dialog.RightButtonClickAction = () =>
            {
                controller.DeleteVideo(routeId);
            };
        }

        public void ShowCancelVideoDownloadDialog(int routeId)
        {
            var dialog = UIRect.Create<CancelVideoDownloadDialog>(dialogsView.transform);
            dialog.Modal = true;
            dialog.RightButtonClickAction = () =>
            {
                controller.CancelVideoDownload(routeId);
            };
        }

        #endregion

        #region UI Process and Layout

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Position = new Vector2(0.0f, 0.0f);

            // The list is 100 units narrower than the screen and 150 shorter. For a width of 1000
            // it is 900 wide and, anchored at the top centre, leaves 50 on each side. It starts
            // just below the title.
            videoListView.Size = new Vector2(Width - ItemHeight, Height - 150.0f);
            videoListView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, titleView.GetHeight(), 0.0f, 0.0f);
           
            noVideosView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f);
            noVideosLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            
            dialogsView.Size = Size;
        }

        /// <summary>
        /// Maps a route id to section 0 and the row where it sits in Data. ListViewPath.MinValue is
        /// returned only when Data is null.
        /// </summary>
        private ListViewPath GetItemPath(int routeId)
        {
            if (Data == null)
            {
                return ListViewPath.MinValue;
            }

            var row = Data.FindIndex(x => x.RouteId == routeId);
            return new ListViewPath(0, row);
        }

        /// <summary>
        /// Returns null when Data is null or the row's item is not of type VideoListViewItem, for
        /// example when the row is not visible.
        /// </summary>
        private VideoListViewItem GetItem(int routeId)
        {
            var path = GetItemPath(routeId);

            if (path == ListViewPath.MinValue)
            {
                return null;
            }

            return videoListView.GetVisibleItem(path) as VideoListViewItem;
        }

        /// <summary>
        /// Internal and static so it can be used without a screen instance. A status outside the
        /// listed cases yields null.
        /// </summary>
        internal static string GetDownloadStatusString(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return I18n.Other.Get("videoManagerNotDownloaded");
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerDownloading");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The progress bar is shown only while a transfer is active or winding down: Running,
        /// Pausing or Cancelling.
        /// </summary>
        private bool GetDownloadProgressActive(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return true;
                default:
                    return false;
            }
        }

        private string GetSizeString(long bytes)
        {
            var memoryString = Units.FormatMemory(bytes);
            // The localized format string receives the formatted memory size as its first
            // argument.
            return string.Format(I18n.Other.Get("videoManagerSizeFormat"), memoryString);
        }

        private string GetQualityString(int quality)
        {
            return string.Format(I18n.Other.Get("videoManagerQualityFormat"), quality);
        }

        /// <summary>
        /// Left button meaning per status: Pause while active, Continue when paused, Retry after
        /// cancel or failure, Select when done. It is blank for None. This table must match the
        /// dispatch in OnLeftButtonClicked.
        /// </summary>
        private string GetLeftButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerPause");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerContinue");
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerRetry");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerSelect");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Right button meaning per status: Cancel while active, Delete once stopped or finished.
        /// It is blank for None.
        /// </summary>
        private string GetRightButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancel");
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDelete");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both buttons are disabled during the Pausing and Cancelling transitions, so they still
        /// show Pause and Cancel but cannot be pressed.
        /// </summary>
        private bool GetLeftButtonInteractable(RouteVideoDownloadStatus status)
        {
            return status != RouteVideoDownloadStatus.Cancelling &&
                   status != RouteVideoDownloadStatus.Pausing;
        }

        private bool GetRightButtonInteractable(RouteVideoDownloadStatus status)
        {
            return status != RouteVideoDownloadStatus.Cancelling &&
                   status != RouteVideoDownloadStatus.Pausing;
        }

        #endregion

        #region UI Event Handling

        /// <summary>
        /// Acts on the status the controller reports at click time, not on the status the row last
        /// displayed. None, Pausing and Cancelling fall through and do nothing.
        /// </summary>
        private void OnLeftButtonClicked(int routeId)
        {
            var status = controller.GetDownloadStatus(routeId);

            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                    controller.PauseVideoDownload(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                    controller.ResumeVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    controller.RestartVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Failed:
                    // A failed download first tries to resume. Only if the resume returns false is
                    // the download restarted from scratch.
                    if (!controller.ResumeVideoDownloadAsync(routeId))
                    {
                        controller.RestartVideoDownloadAsync(routeId);
                    }
                    break;
                case RouteVideoDownloadStatus.Done:
                    controller.SelectRoute(routeId);
                    break;
            }
        }

        /// <summary>
        /// Stopping a running download and deleting a paused, failed or finished video both ask for
        /// confirmation first. A cancelled download is deleted at once without a dialog.
        /// </summary>
        private void OnRightButtonClicked(int routeId)
        {
            var status = controller.GetDownloadStatus(routeId);

            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                    ShowCancelVideoDownloadDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    controller.DeleteVideo(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                case RouteVideoDownloadStatus.Done:
                    ShowDeleteVideoDialog(routeId);
                    break;
            }
        }

        #endregion

        #region IListViewDataSource

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (Data == null)
            {
                return 0;
            }

            return Data.Count;
        }

        /// <summary>
        /// Builds or reuses a row and fills every field from Data and the controller's current
        /// status. This gives UpdateItem nothing left to do. Rows alternate backgrounds: even rows
        /// such as row 0 get Black25, odd rows are clear. The click lambdas capture this row's
        /// videoInfo, so a recycled item is rebound to the route it now shows.
        /// </summary>
        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = listView.GetRecycledItem(ItemRecycleId) as VideoListViewItem;

            if (item == null)
            {
                item = UIRect.Create<VideoListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
            }

            item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;

            var videoInfo = Data[row];
            var status = controller.GetDownloadStatus(videoInfo.RouteId);
            var down = controller.GetDownloadProgress(videoInfo.RouteId);

            item.SetName(videoInfo.Name);
            item.SetSize(GetSizeString(videoInfo.Size));
            item.SetQuality(GetQualityString(videoInfo.Quality));
            item.SetStatus(GetDownloadStatusString(status));
            // The progress value is narrowed to float for the item's progress bar.
            item.SetDownloadProgress((float)down.Value);
            item.SetDownloadProgressActive(GetDownloadProgressActive(status));
            item.SetLeftButtonText(GetLeftButtonText(status));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(status));
            item.LeftButtonClicked = () => OnLeftButtonClicked(videoInfo.RouteId);
            item.SetRightButtonText(GetRightButtonText(status));
            item.SetRightButtonInteractable(GetRightButtonInteractable(status));
            item.RightButtonClicked = () => OnRightButtonClicked(videoInfo.RouteId);

            return item;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return ItemHeight;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0.0f;
        }

        #endregion

        #region Update Navigation

        /// <summary>
        /// Rebuilds the focus graph from scratch. While a TwoButtonDialog exists among this
        /// screen's children, only its two buttons are linked to each other and the main one is the
        /// default. Otherwise the close button and each visible row's left and right buttons are
        /// linked, and the close button is the default. UpdateTopology must run after all links are
        /// set.
        /// </summary>
        private void UpdateNavigation()
        {
            navigation.Clear();

            var pointDialog = GetComponentInChildren<TwoButtonDialog>();

            if (pointDialog != null)
            {
                var point = navigation.Add(pointDialog.MainButton.ButtonComponent, null, true);
                var point2 = navigation.Add(pointDialog.RightButton.ButtonComponent, null, true);

                point.Set(null, null, point2, null);
                point2.Set(point, null, null, null);

                navigation.Default = point;
            }
            else
            {
                var close = navigation.Add(titleView.CloseButton.ButtonComponent, null, true);
                var left = new List<UINavigation.Node>();
                var right = new List<UINavigation.Node>();

                foreach (VideoListViewItem item in videoListView.VisibleItems)
                {
                    var leftButton = navigation.Add(item.leftButton.ButtonComponent, null, true);
                    var rightButton = navigation.Add(item.rightButton.ButtonComponent, null, true);

                    left.Add(leftButton);
                    right.Add(rightButton);
                }

                // The close button links to the first row's right button. With no visible rows,
                // first is null and the close button has no neighbours.
                var first = right.FirstOrDefault();
                close.Set(first, null, null, first);

                // Left buttons form a chain through the previous and next rows, and each one links
                // across to its row's right button. The first row's previous link is the close
                // button, and the last row has no next link. With three rows, left[0] links back
                // to close and forward to left[1], while left[2] has no next.
                for (int i = 0; i < left.Count; i++)
                {
                    var prev = i > 0 ? left[i - 1] : close;
                    var next = i < left.Count - 1 ? left[i + 1] : null;

                    left[i].Set(null, prev, right[i], next);
                }

                for (int i = 0; i < right.Count; i++)
                {
                    var prev = i > 0 ? right[i - 1] : close;
                    var next = i < right.Count - 1 ? right[i + 1] : null;

                    // Right buttons chain the same way, link back to their row's left button, and
                    // also link to the close button.
                    right[i].Set(left[i], prev, close, next);
                }

                navigation.Default = close;
            }

            navigation.UpdateTopology();
        }

        #endregion

        #region OnSelectedGameObjectChanged

        /// <summary>
        /// Keeps the focused control in view. If it sits inside a scroll view, the whole enclosing
        /// list row, or the control itself if there is no row, is scrolled into view. A 1-unit
        /// margin is added on each side. A row at (0, 200) of size 900x100 gives bounds from (-1,
        /// 199) of size 902x102.
        /// </summary>
        private void OnSelectedGameObjectChanged()
        {
            var selectedRect = navigation.Selected.Rect;
            var scrollView = selectedRect?.GetComponentInParent<UIScrollView>();

            if (scrollView != null)
            {
                var rect = selectedRect.GetComponentInParent<UIListViewItem>() ?? selectedRect;

                var pos = Vector2.zero;
                if (rect.TryGetPositionInParent(scrollView.Content, out pos))
                {
                    var expand = new Vector2(1.0f, 1.0f);
                    var bounds = new Rect(pos - expand, rect.Size + expand * 2.0f);
                    scrollView.ScrollTo(bounds, false);
                }
            }
        }

        #endregion

        /// <summary>
        /// UIScreen.CreateScreen chooses the concrete screen from the desktop and mobile subclasses
        /// given as type arguments. The desktop type fills two of the three slots.
        /// </summary>
        public static VideoManagerScreenBase CreateScreen()
        {
            return UIScreen.CreateScreen<VideoManagerScreenBase, VideoManagerScreenDesktop, VideoManagerScreenMobile, VideoManagerScreenDesktop>();
        }
    }
}
