/*
 * Pause dialog whose main button is a green continue button and whose right button is an orange
 * end-training button, both labelled from the Training strings; TwoButtonDialog wires their clicks
 * to its actions.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class TrainingPausedDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"), null);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endTrainingButton"), null);
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("trainingPausedDialogTitle");
        }
    }
}
