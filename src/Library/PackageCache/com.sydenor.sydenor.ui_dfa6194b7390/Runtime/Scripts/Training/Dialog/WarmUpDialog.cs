/*
 * Warm-up dialog on TrainingDialog's layout that supplies a small green start button and a title
 * and footer from the Training strings; the button factory gets null where a click callback could
 * be passed.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog
{
    public class WarmUpDialog : TrainingDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("startButton"), null, ButtonSize.Small);
        }

        protected override string GetDialogFooterText()
        {
            return I18n.Training.Get("warmUpDialogFooter");
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("warmUpDialogTitle");
        }
    }
}
