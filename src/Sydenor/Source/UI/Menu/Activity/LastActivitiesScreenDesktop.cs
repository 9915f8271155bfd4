using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// Class that represents LastActivitiesScreen used on desktop.
  /// </summary>
  public class LastActivitiesScreenDesktop : LastActivitiesScreenBase
  {
    private UINavigation navigation;

    /// <inheritdoc />
    public override bool HasActivities
    {
      get { return base.HasActivities; }
      set
      {
        // Compares with the old value before the base setter stores the new one, so navigation is
        // rebuilt only on a change.
        if (HasActivities != value)
          UpdateNavigation(value);
        base.HasActivities = value;
      }
    }

    /// <inheritdoc />
    protected override TitleViewBase CreateTitleView()
    {
      return UIRect.Create<TitleViewDesktop>(transform);
    }

    /// <inheritdoc />
    protected override void Initialize()
    {
      base.Initialize();

      // Nodes exist only for visible items, so scrolling requires a rebuild.
      ActivitiesList.OnVisibleItemsChanged.AddListener(() => { UpdateNavigation(HasActivities); });

      navigation = this.AddComponent<UINavigation>();
      navigation.AnimateTransition = false;
      navigation.FocusChanged = OnSelectedGameObjectChanged;

      UpdateNavigation(false);
    }

    /// <summary>
    /// Method to update navigation for Activity list.
    /// </summary>
    /// <param name="listNavigation">Flag if navigation complex including activityList. If set false the dirary navigation will be use.</param>
    private void UpdateNavigation(bool listNavigation)
    {
      // Nodes are rebuilt from scratch on every call.
      navigation.Clear();

      var closseNode = navigation.Add(title.CloseButton.ButtonComponent);

      if (listNavigation)
      {
        var uploadAgainNodes = new List<UINavigation.Node>();
        var deleteNodes = new List<UINavigation.Node>();
        foreach (var item in ActivitiesList.VisibleItems)
        {
          // Only items with a visible upload-again button get nodes, and their delete button joins
          // them. Otherwise the two lists could not be paired by index.
          if (item is ActivityView activityView && !activityView.UploadAgainButton.Hidden)
          {
            var uploadNode = navigation.Add(activityView.UploadAgainButton.ButtonComponent);
            uploadAgainNodes.Add(uploadNode);

            var deleteNode = navigation.Add(activityView.DeleteButton.ButtonComponent);
            deleteNodes.Add(deleteNode);
          }
        }

        var firstUploadAgain = uploadAgainNodes.FirstOrDefault();

        // Upload buttons form a column under close. Each delete button sits beside its upload
        // button and links to the neighbouring delete buttons. With no items, close gets no
        // neighbour.
        closseNode.Set(null, null, null, firstUploadAgain);
        for (int i = 0; i < uploadAgainNodes.Count; i++)
        {
          var upper = i > 0 ? uploadAgainNodes[i - 1] : closseNode;
          var lower = i < uploadAgainNodes.Count - 1 ? uploadAgainNodes[i + 1] : null;

          uploadAgainNodes[i].Set(null, upper, deleteNodes[i], lower);

          var left = i > 0 ? deleteNodes[i - 1] : closseNode;
          var right = i < deleteNodes.Count - 1 ? deleteNodes[i + 1] : null;

          deleteNodes[i].Set(uploadAgainNodes[i], left, null, right);
        }
      }
      else
      {
        SetDiaryNavigation(closseNode);
      }

      // navigation default = close button
      navigation.Default = closseNode;

      // update menu toplogy
      navigation.UpdateTopology();
    }

    /// <summary>
    /// Sets the navigation for diary button.
    /// </summary>
    /// <param name="close">Node for close button.</param>
    protected virtual void SetDiaryNavigation(UINavigation.Node close)
    {
      UINavigation.Node diary = navigation.Add(trainingDiaryButton.ButtonComponent);
      close.Set(null, null, null, diary);
      diary.Set(null, close, null, null);
    }

    /// <summary>
    /// Method that is invoked if current selected game object changed.
    /// </summary>
    private void OnSelectedGameObjectChanged()
    {
      // Selected.Rect may be null; the null-conditional below covers that.
      var go = navigation.Selected.Rect;

      //try to show all selected item (use item instead of control)
      var scrollRect = go?.GetComponentInParent<UIScrollView>();
      if (scrollRect != null)
      {
        // Scrolls to the whole list item rather than just the button, with a 1-pixel margin on
        // each side.
        var child = go.GetComponentInParent<UIListViewItem>() ?? go;

        if (child.TryGetPositionInParent(scrollRect.Content, out var pos))
        {
          var rect = new Rect(pos + new Vector2(-1, -1), child.Size + new Vector2(2, 2));
          scrollRect.ScrollTo(rect, false);
        }
      }
    }
  }
}
