using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// One activity of the last activities list: its date, name, duration, distance and upload state, with the buttons
  /// to upload it again and to delete it while it is not uploaded.
  /// </summary>
  public class ActivityView : UIListViewItem
  {
    private UILabel dateLabel;
    private UILabel nameLabel;
    private UILabel durationLabel;
    private UILabel distanceLabel;
    private UILabel stateLabel;

    /// <summary>Invoked by the upload again button.</summary>
    public Action UploadAgainAction { get; set; }

    /// <summary>Invoked by the delete button.</summary>
    public Action DeleteAction { get; set; }

    public UIButton UploadAgainButton { get; private set; }

    public UIButton DeleteButton { get; private set; }

    /// <inheritdoc />
    protected override void Initialize()
    {
      base.Initialize();

      dateLabel = CreateLabel("dateLabel", Fonts.LargeSize);
      nameLabel = CreateLabel("nameLabel", Fonts.XLargeSize);
      durationLabel = CreateLabel("durationLabel", Fonts.RegularSize);
      distanceLabel = CreateLabel("distanceLabel", Fonts.RegularSize);
      stateLabel = CreateLabel("stateLabel", Fonts.RegularSize);

      UploadAgainButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("activityUploadAgain"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
      UploadAgainButton.name = "uploadAgainButton";
      UploadAgainButton.SetPreferredWidth();
      UploadAgainButton.OnClick.AddListener(() => UploadAgainAction?.Invoke());

      DeleteButton = ButtonFactory.CreateOrange(transform, I18n.Other.Get("lastActivitiesDeleteButton"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
      DeleteButton.name = "deleteButton";
      DeleteButton.SetPreferredWidth();
      DeleteButton.OnClick.AddListener(() => DeleteAction?.Invoke());

      Separator.Hidden = true;
    }

    private UILabel CreateLabel(string name, int fontSize)
    {
      var label = LabelFactory.Create(transform, fontSize: fontSize);
      label.name = name;
      label.Color = Colors.White;
      label.Alignment = TextAnchor.MiddleLeft;
      label.HorizontalOverflow = HorizontalWrapMode.Overflow;
      return label;
    }

    /// <summary>
    /// Shows an activity: its start in local time, its name (the route's, else a free ride), its total time and its distance
    /// in the user's units, and its upload state.
    /// </summary>
    public void Set(ActivityData activity, UnitSystem unitSystem)
    {
      var start = activity.StartTimeUtc.ToLocalTime();
      SetText(dateLabel, start.ToShortDateString() + " " + start.ToShortTimeString());
      SetText(nameLabel, string.IsNullOrEmpty(activity.Name) ? I18n.Other.Get("lastActivitiesFreeRide") : activity.Name);
      SetText(durationLabel, TimeFormatter.Format(activity.TotalTime, TimeFormat.Style1));
      SetText(distanceLabel, Units.FormatDistance(activity.Distance, unitSystem));
      SetImportState(activity.Import);
    }

    /// <summary>
    /// Shows the upload state: waiting for its first upload or failed, it can be uploaded again or deleted; being uploaded or
    /// uploaded, it can't.
    /// </summary>
    public void SetImportState(ActivityImportData import)
    {
      string state;
      switch (import?.State)
      {
        case null:
          state = I18n.Other.Get("lastActivitiesWaitingLabel");
          break;
        case ActivityImportState.Importing:
          state = I18n.Other.Get("activityDetailUploadingStateLabel");
          break;
        case ActivityImportState.Success:
          state = I18n.Other.Get("activityDetailSuccessStateLabel");
          break;
        default:
          state = I18n.Other.Get("activityDetailErrorStateLabel");
          break;
      }
      SetText(stateLabel, state);

      var canUpload = import == null || import.State == ActivityImportState.Error;
      UploadAgainButton.Hidden = !canUpload;
      DeleteButton.Hidden = !canUpload;
    }

    private void SetText(UILabel label, string text)
    {
      label.Text = text;
      label.TrimSize();
      NeedsLayoutChildren = true;
    }

    /// <inheritdoc />
    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      dateLabel.Layout(0, 0.3f, 0, 0.5f, 20, 0, 0, 0);
      nameLabel.Layout(0, 0.3f, 0, 0.5f, 220, 0, 0, 0);
      durationLabel.Layout(0, 0.75f, 0, 0.5f, 220, 0, 0, 0);
      distanceLabel.Layout(0, 0.75f, 0, 0.5f, 340, 0, 0, 0);
      stateLabel.Layout(0, 0.75f, 0, 0.5f, 20, 0, 0, 0);

      DeleteButton.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 20, 0f);
      UploadAgainButton.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, Width - DeleteButton.Left + 20, 0);
    }
  }
}
