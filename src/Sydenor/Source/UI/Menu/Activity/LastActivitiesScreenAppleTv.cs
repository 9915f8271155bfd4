using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// Class that represents LastActivitiesScreen used on Apple TV: the desktop screen without the training diary, which needs a browser.
  /// </summary>
  public class LastActivitiesScreenAppleTv : LastActivitiesScreenDesktop
  {
    /// <inheritdoc />
    protected override void Initialize()
    {
      base.Initialize();

      trainingDiaryButton.Hidden = true;
    }

    /// <inheritdoc />
    protected override void SetDiaryNavigation(UINavigation.Node close)
    {
    }
  }
}
