/*
 * Stacks dialog views vertically as children of one container and reports on them. On every frame,
 * Update compares the child count with the last one seen and raises NumberOfDialogsChanged when it
 * differs. While any child dialog is Modal, it also blocks raycasts and shows a dark backdrop.
 * Lookups by type or by index go through the transform's children.
 */
namespace Sydenor.UI.Training.Dialog
{
    using System;
    using PeldaRia.UI;
    using UnityEngine;
    using UnityEngine.UI;

    public class DialogsView : UIView
    {
        public Action NumberOfDialogsChanged { get; set; }
        private VerticalLayoutGroup layout;

        public bool IsModalDialogDisplayed
        {
            get
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (GetDialog(i).Modal)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsAnyDialogDisplayed
        {
            get { return transform.childCount > 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Children keep their own sizes: the layout only centers them with 20 units of
            // spacing, without controlling or stretching width or height.
            layout = this.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 20;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlHeight = false;
            layout.childControlWidth = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
        }

        private int displayedDialogs = 0;

        protected override void Update()
        {
            base.Update();

            // Fires at most once per frame for any change in count, including removals. For
            // example, going from 0 to 2 dialogs in one frame fires once. Because the count starts
            // at 0, an empty view never fires.
            if (displayedDialogs != transform.childCount)
            {
                NumberOfDialogsChanged?.Invoke();
                displayedDialogs = transform.childCount;
            }

            // Raycast blocking and the black backdrop are recomputed on every frame, so they clear
            // once the last modal child is gone.
            RaycastTarget = IsModalDialogDisplayed;
            BackgroundColor = IsModalDialogDisplayed ? Colors.Black90 : Colors.Clear;
        }

        public void HideDialog<T>()
            where T : BaseDialog
        {
            // Only the first matching active dialog found among the children is hidden. Hide uses
            // Destroy, which takes effect at the end of the frame, so IsDialogDisplayed can still
            // be true during the same frame.
            var dialog = this.GetDialog<T>();
            if (dialog != null)
            {
                dialog.Hide();
            }
        }

        public T GetDialog<T>()
            where T : BaseDialog
        {
            return transform.GetComponentInChildren<T>();
        }

        public bool IsDialogDisplayed<T>()
            where T : BaseDialog
        {
            return transform.GetComponentInChildren<T>() != null;
        }

        public BaseDialog GetDialog(int i)
        {
            return transform.GetChild(i).GetComponent<BaseDialog>();
        }

        /// <summary>
        /// "Below" means the next sibling, which the vertical layout places under index i. Returns
        /// null for the last dialog.
        /// </summary>
        public BaseDialog GetDialogBellow(int i)
        {
            if (i + 1 >= this.transform.childCount)
            {
                return null;
            }

            return this.transform.GetChild(i + 1).GetComponent<BaseDialog>();
        }

        /// <summary>
        /// Returns the previous sibling, or null for index 0 or less.
        /// </summary>
        public BaseDialog GetDialogAbove(int i)
        {
            if (i <= 0)
            {
                return null;
            }

            return this.transform.GetChild(i - 1).GetComponent<BaseDialog>();
        }
    }
}
