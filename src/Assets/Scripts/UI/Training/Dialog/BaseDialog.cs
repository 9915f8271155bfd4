/*
 * Provides the shared base for dialog views: a rounded panel sized by GetDialogSize, a background
 * tint that follows Modal, and escape handling that hides the dialog and then runs
 * MainButtonClickAction. Subclasses supply their main button through CreateMainButton.
 */
namespace Sydenor.UI.Training.Dialog
{
    using System;
    using PeldaRia.UI;
    using PeldaRia.UI.Events;
    using UnityEngine;

    public abstract class BaseDialog : UIView, IEscapeHandler
    {
        private const int width = 368;
        private const int height = 95;

        public UIButton MainButton;

        public Action MainButtonClickAction { get; set; }

        private bool modal;

        public bool Modal
        {
            get => modal;
            set
            {
                // The setter repaints the background at once, so changing Modal after Initialize
                // updates the tint straight away.
                modal = value;
                this.SetDialogBackground();
            }
        }

        public bool BlockEscape { get; protected set; }

        protected abstract UIButton CreateMainButton(Transform parent);

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16F);
            Size = GetDialogSize();
            this.SetDialogBackground();
        }

        private void SetDialogBackground()
        {
            BackgroundColor = Modal ? Colors.White15 : Colors.Black50;
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// The base size is 368 by 95, and Initialize applies whatever this returns, so subclasses
        /// override it to get a different panel size.
        /// </summary>
        protected virtual Vector2 GetDialogSize()
        {
            return new Vector2(width, height);
        }

        /// <summary>
        /// Counts as on top when there is no enclosing UIScreen, or when that screen reports
        /// IsOnTop.
        /// </summary>
        protected bool IsOnTop()
        {
            var screen = GetComponentInParent<UIScreen>();
            if (screen != null)
            {
                if (!screen.IsOnTop)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void OnEscape()
        {
            if (!IsOnTop())
            {
                return;
            }

            // Escape behaves like the main button: the dialog is destroyed first and then the main
            // button's action runs. Nothing happens while another screen is above this one.
            this.Hide();

            MainButtonClickAction?.Invoke();
        }
    }
}
