using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// Controller of the last activities screen: lists the activities the activity manager has not uploaded yet, newest first,
  /// uploads one again or deletes it, follows their upload states and opens the training diary.
  /// </summary>
  public class LastActivitiesScreenController : BaseScreenController, IHandle<ActivityImportRefreshedMessage>
  {
    private LastActivitiesScreenBase screen;
    private IActivityManager activityManager;
    private UserData user;
    private List<ActivityData> activities = new List<ActivityData>();

    /// <inheritdoc />
    protected override void Awake()
    {
      base.Awake();
      SetCrashHandlerScreenName("last_activities");

      screen = GetScreen<LastActivitiesScreenBase>();
      activityManager = IoC.Get<IActivityManager>();
      user = IoC.Get<IUserManager>().GetUser();

      SubscribeEvents();
    }

    /// <inheritdoc />
    protected override void Start()
    {
      base.Start();
      Reload();
    }

    private void Reload()
    {
      activities = activityManager.GetAllNotImported().OrderByDescending(a => a.StartTimeUtc).ToList();
      screen.SetActivities(activities, user.UnitSystem);
    }

    /// <summary>Sends the activity to the server again; it shows as being uploaded until the server's answer.</summary>
    public void UploadAgain(ActivityData activity)
    {
      activity.Import = new ActivityImportData { State = ActivityImportState.Importing };
      screen.UpdateImportState(activity.LocalId);
      activityManager.StartImport(activity);
    }

    /// <summary>Deletes the activity from the device; it leaves the list.</summary>
    public void Delete(ActivityData activity)
    {
      activityManager.DeleteActivity(activity);
      Reload();
    }

    /// <summary>Opens the user's training diary on the web.</summary>
    public void ShowTrainingDiary()
    {
      Application.OpenURL(SydenorUris.GetUrlForTrainingDiary(user.Username));
    }

    /// <inheritdoc />
    public void Handle(ActivityImportRefreshedMessage message)
    {
      var activity = activities.FirstOrDefault(a => a.LocalId == message.LocalId);
      if (activity == null)
      {
        return;
      }

      activity.Import = message.Import;
      screen.UpdateImportState(message.LocalId);
    }
  }
}
