/*
 * Mobile variant of the video manager screen. Its only difference is the title view it creates,
 * TitleViewMobile. Everything else is inherited from VideoManagerScreenBase.
 */
using Caliburn.Micro;
using Sydenor.Backend;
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
    public class VideoManagerScreenMobile : VideoManagerScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }
    }
}
