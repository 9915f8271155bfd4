namespace Sydenor.UI.Video
{
    using Sydenor.UI.Factories;
    using Sydenor.UI.Training.Dialog;
    using PeldaRia.UI;
    using UnityEngine;

    // Asked on the video manager screen before it removes the downloaded video: the main button keeps it, the right one goes on
    public class DeleteVideoDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Other.Get("videoManagerKeep"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Other.Get("videoManagerDelete"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("videoManagerDeleteDialogTitle");
        }
    }
}
