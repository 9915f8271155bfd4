/*
 * Shows the activities given to SetActivities in a list view that this screen feeds as its own
 * data source, or, when there are none, a rounded panel with a note and the training diary button.
 * The controller added in Awake fills the screen, and the row buttons and diary button call back
 * into it. Each row's actions capture their ActivityData, and the list keeps the same ActivityData
 * objects the controller changes. UpdateImportState can therefore redraw a visible row from its
 * Import. Subclasses supply the title view.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// The last activities screen: the user's activities not uploaded yet, newest first, each one to upload again or to delete;
  /// without any, a note that all are uploaded and the button to the training diary.
  /// </summary>
  public abstract class LastActivitiesScreenBase : ScreenWithBackground, IListViewDataSource
  {
    /// <summary>
    /// Each row's height, also used as the list's horizontal inset: the list is 100 narrower than
    /// the screen.
    /// </summary>
    private const float ItemHeight = 100.0f;
    /// <summary>
    /// Every row shares this id, so GetItem can reuse any ActivityView the list gives back.
    /// </summary>
    private const string ItemRecycleId = "ActivityView";

    private bool hasActivities;
    /// <summary>
    /// Row indexes of the list view index this list; it starts empty, so data source calls made
    /// before SetActivities report no rows.
    /// </summary>
    private List<ActivityData> activities = new List<ActivityData>();
    private UnitSystem unitSystem;

    private UIView noActivitiesView;
    private UILabel noActivitiesLabel;

    protected TitleViewBase title;
    protected UIButton trainingDiaryButton;

    public LastActivitiesScreenController Controller { get; private set; }

    /// <summary>The list of the activities.</summary>
    protected UIListView ActivitiesList { get; private set; }

    /// <summary>Whether there are activities to list: the list is shown, else the note and the training diary button.</summary>
    public virtual bool HasActivities
    {
      get { return hasActivities; }
      // Sets both views, so only one of the list and the note panel is active.
      set
      {
        hasActivities = value;
        ActivitiesList.Active = value;
        noActivitiesView.Active = !value;
      }
    }

    protected abstract TitleViewBase CreateTitleView();

    /// <inheritdoc />
    protected override void Awake()
    {
      base.Awake();

      // Added here, before Initialize, so Controller is set when the diary button and row actions
      // call it.
      Controller = AddComponent<LastActivitiesScreenController>();
    }

    /// <inheritdoc />
    protected override void Initialize()
    {
      base.Initialize();

      CloseOnEscape = true;

      title = CreateTitleView();
      title.CloseButtonAction = Close;
      title.SetTitle(I18n.Other.Get("menuLastActivities"));

      ActivitiesList = ListViewFactory.Create(transform);
      ActivitiesList.name = "activitiesList";
      ActivitiesList.BackgroundColor = Colors.White25;
      ActivitiesList.SetCornerRadius(16.0f);
      ActivitiesList.MaskChildren = true;
      // The list view asks this screen for its sections, rows, items and heights.
      ActivitiesList.DataSource = this;

      noActivitiesView = UIRect.Create<UIView>(transform);
      noActivitiesView.name = "noActivitiesView";
      noActivitiesView.Size = new Vector2(408.0f, 140.0f);
      noActivitiesView.SetCornerRadius(16.0f);
      noActivitiesView.BackgroundColor = Colors.White25;

      noActivitiesLabel = LabelFactory.Create(noActivitiesView.transform, 16, Fonts.WorkSansBlack);
      noActivitiesLabel.name = "noActivitiesLabel";
      noActivitiesLabel.Size = new Vector2(376.0f, 64.0f);
      noActivitiesLabel.Color = Colors.White;
      noActivitiesLabel.Text = I18n.Other.Get("lastActivitiesNoActivities");

      trainingDiaryButton = ButtonFactory.CreateBlue(noActivitiesView.transform, I18n.Other.Get("activityDetailTrainingDiaryButton"));
      trainingDiaryButton.name = "trainingDiaryButton";
      trainingDiaryButton.SetPreferredWidth();
      trainingDiaryButton.OnClick.AddListener(() => Controller.ShowTrainingDiary());

      // Starts in the empty state until SetActivities runs; the fields are set directly, which
      // leaves noActivitiesView as created.
      hasActivities = false;
      ActivitiesList.Active = false;
    }

    /// <summary>Lists the activities in the given order, their distances in the given units.</summary>
    public void SetActivities(IEnumerable<ActivityData> activities, UnitSystem unitSystem)
    {
      // The sequence is copied into a new list, but the ActivityData objects are shared with the
      // caller, so the controller's changes to an activity's Import show here.
      this.activities = new List<ActivityData>(activities);
      this.unitSystem = unitSystem;
      // Reloads before switching views, so the list is already filled when it becomes active.
      ActivitiesList.ReloadData();
      HasActivities = this.activities.Count > 0;
    }

    /// <summary>Shows again the upload state of the listed activity with the given local id.</summary>
    public void UpdateImportState(int localId)
    {
      // FindIndex gives -1 for an id that is not listed, and the call then does nothing.
      var row = activities.FindIndex(a => a.LocalId == localId);
      if (row < 0)
      {
        return;
      }

      // A row that is not visible gives null and is skipped; GetItem sets its state from the same
      // activity when it builds the row.
      var item = ActivitiesList.GetVisibleItem(new ListViewPath(0, row)) as ActivityView;
      item?.SetImportState(activities[row].Import);
    }

    /// <inheritdoc />
    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      title.Width = Width;
      title.Position = Vector2.zero;

      ActivitiesList.Size = new Vector2(Width - ItemHeight, Height - 150.0f);
      // Placed below the title, at the title's height.
      ActivitiesList.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, title.GetHeight(), 0.0f, 0.0f);

      // The panel is centred; inside its 408 by 140, the label sits 16 from the top and the button
      // 16 from the bottom.
      noActivitiesView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f);
      noActivitiesLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 16.0f, 0.0f, 0.0f);
      trainingDiaryButton.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0.0f, 0.0f, 0.0f, 16.0f);
    }

    #region IListViewDataSource

    /// <summary>
    /// One section only, which is why UpdateImportState builds its path with section 0.
    /// </summary>
    public int GetSectionCount(UIListView listView)
    {
      return 1;
    }

    public int GetRowCount(UIListView listView, int section)
    {
      return activities.Count;
    }

    public UIListViewItem GetItem(UIListView listView, int section, int row)
    {
      // Reuses a recycled row when one is available; otherwise a new one is created and given the
      // shared recycle id.
      var item = listView.GetRecycledItem(ItemRecycleId) as ActivityView;
      if (item == null)
      {
        item = UIRect.Create<ActivityView>();
        item.RecycleId = ItemRecycleId;
        item.AutoDestroy = true;
      }

      item.name = "activity" + row;
      // Rows alternate: row 0 is Black25, row 1 is clear, row 2 is Black25 again.
      item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;

      var activity = activities[row];
      item.Set(activity, unitSystem);
      // The actions are set again each time the row is bound, so a reused view acts on its current
      // activity rather than a previous one.
      item.UploadAgainAction = () => Controller.UploadAgain(activity);
      item.DeleteAction = () => Controller.Delete(activity);
      return item;
    }

    /// <summary>
    /// Rows are only refreshed through GetItem and UpdateImportState.
    /// </summary>
    public void UpdateItem(UIListView listView, int section, int row)
    {
    }

    public float GetItemHeight(UIListView listView, int section, int row)
    {
      return ItemHeight;
    }

    /// <summary>
    /// The list has no section headers.
    /// </summary>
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
  }
}
