namespace Sydenor.UI.Video
{
    using Sydenor.UI.Factories;
    using Sydenor.UI.Training.Dialog;
    using PeldaRia.UI;
    using UnityEngine;

    // Asked on the video manager screen before it stops the video download: the main button keeps it, the right one goes on
    public class CancelVideoDownloadDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Other.Get("videoManagerKeep"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Other.Get("videoManagerCancel"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("videoManagerCancelDialogTitle");
        }
    }
}
