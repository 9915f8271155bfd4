/*
 * Small black bar for the training time, 100 by 33 with a radius of 16 on two corners. It holds a
 * centred white monospaced label that starts at 00:00:00 and is rewritten with TimeFormatter's
 * Style1 on each SetTrainingTime call.
 */
namespace Sydenor.UI.Training
{
    using PeldaRia.UI;
    using PeldaRia.Utils.Formatters;
    using Sydenor.UI.Factories;
    using UnityEngine;

    public class TrainingTimeView : UIView
    {
        private UILabel trainingTime;
    
        private const int width = 100;
        private const int height = 33;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;
            Size = new Vector2(width, height);
            CornerRadius = new Vector4(0, 0, 16, 16);

            // In a monospaced face every digit has the same width, so the label keeps its width as
            // the time changes.
            trainingTime = LabelFactory.Create(transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTime.Color = Colors.White;
        }

        public void SetTrainingTime(double time)
        {
            trainingTime.Text = TimeFormatter.Format(time, TimeFormat.Style1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            trainingTime.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}
