/*
 * Base for dialogs with a title, a main button and an optional right button, created in Initialize
 * through overridable factory methods. A button click is ignored unless the dialog is on top;
 * otherwise the dialog hides itself and then runs MainButtonClickAction or RightButtonClickAction.
 * Layout centres a lone button under the 36-unit title, or places both buttons side by side below
 * it.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class TwoButtonDialog : BaseDialog
    {
        public Action RightButtonClickAction { get; set; }
        
        private const int titleHeight = 36;
        
        protected UILabel dialogTitleLabel;
        public UIButton RightButton;

        protected override void Initialize()
        {
            base.Initialize();

            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16, FontTypeFace.Proportional);
            dialogTitleLabel.Color = Colors.White;
            dialogTitleLabel.Size = new Vector2(Width, titleHeight);

            MainButton = CreateMainButton(transform);
            if (MainButton != null)
                MainButton.OnClick.AddListener(() =>
                {
                    // The on-top check stops clicks on a dialog that another dialog covers from
                    // doing anything.
                    if (!IsOnTop())
                        return;
                    
                    // Hiding comes before the action, so the action runs with this dialog already
                    // hidden.
                    Hide();
                    this.MainButtonClickAction?.Invoke();
                });

            RightButton = CreateRightButton(transform);
            if (RightButton != null)
                RightButton.OnClick.AddListener(() =>
                {
                    if (!IsOnTop())
                        return;

                    Hide();
                    this.RightButtonClickAction?.Invoke();
                });
        }

        protected override void Start()
        {
            base.Start();
            // Only the topmost dialog gives UI selection focus to its main button, so a covered
            // dialog does not take it.
            if (IsOnTop())
                MainButton.ButtonComponent.Select();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // A single button is centred directly below the title.
            if (RightButton == null && MainButton != null)
                MainButton.Layout(0.5f, 0, 0.5f, 0, 0, titleHeight, 0, 0);
            if (MainButton == null && RightButton != null)
                RightButton.Layout(0.5f, 0, 0.5f, 0, 0, titleHeight, 0, 0);
            
            // With both buttons present, each is kept 10 units from the centre line, below the
            // title.
            if (MainButton != null && RightButton != null)
            {
                MainButton    .Layout(0.5f, 0, 1f, 0, 0, titleHeight, 10, 0);
                RightButton   .Layout(0.5f, 0, 0f, 0, 10, titleHeight, 0, 0);
            }
        }

        protected abstract UIButton CreateRightButton(Transform parent);
        protected abstract string GetDialogTitle();
    }
}
