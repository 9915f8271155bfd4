using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
  /// <summary>
  /// Class that represents LastActivitiesScreen used on mobile.
  /// </summary>
  public class LastActivitiesScreenMobile : LastActivitiesScreenBase
  {
    /// <inheritdoc />
    protected override TitleViewBase CreateTitleView()
    {
      // On mobile, only the title view differs from the base screen.
      return UIRect.Create<TitleViewMobile>(transform);
    }
  }
}
