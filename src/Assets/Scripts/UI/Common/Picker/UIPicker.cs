/*
 * Subclasses decide only how a value looks, through ShowItem. The base class owns the buttons,
 * their row layout and the selection. Initialize must have run before Set, because Set and the
 * layout use Item and ItemsView. Each Set call rebuilds the row's buttons and shows the given
 * selection on Item without reporting it. Only a click on a row button goes through Select, which
 * can fire ItemChangedAction.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker
{
    // Shows the chosen value on a button (Item); a click on it opens the row of values to choose from beside it,
    // and choosing one closes the row and reports the new value through ItemChangedAction.
    public abstract class UIPicker<T> : UIView
    {
        public const float ItemSize = 44f;
        public const float Space = 10f;

        private readonly List<UIButton> itemButtons = new List<UIButton>();

        public UIButton Item { get; private set; }

        public UIView ItemsView { get; private set; }

        public Action<T> ItemChangedAction { get; set; }

        public T Selected { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Item = Create<UIButton>(transform, "Item");
            Item.OnClick.AddListener(ToggleItems);
            Item.AddComponent<MouseOverPointer>();

            ItemsView = Create<UIView>(transform, "ItemsView");
            ItemsView.Hidden = true;

            Size = new Vector2(ItemSize, ItemSize);
        }

        public void Set(T selected, params T[] items)
        {
            // Set may be called again, so the buttons from the previous call are destroyed first
            // and the row then holds only the new items.
            foreach (var button in itemButtons)
            {
                Destroy(button.gameObject);
            }
            itemButtons.Clear();

            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                // Button names are 1-based. The lambda captures the item declared inside the loop,
                // so each button selects its own value.
                var button = Create<UIButton>(ItemsView.transform, "Item " + (i + 1));
                button.AddComponent<MouseOverPointer>();
                ShowItem(button, item);
                button.OnClick.AddListener(() => Select(item));
                itemButtons.Add(button);
            }

            // Nothing checks that selected is one of the items.
            Selected = selected;
            ShowItem(Item, selected);
            NeedsLayoutChildren = true;
        }

        // Shows a value on a button.
        protected abstract void ShowItem(UIButton button, T item);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Item.Size = new Vector2(ItemSize, ItemSize);
            Item.Position = Vector2.zero;

            // The row is as wide as n buttons with n-1 gaps. For example, three items give 3*54-10
            // = 152. Zero items would give -10, which is clamped to 0.
            ItemsView.Size = new Vector2(Mathf.Max(0f, itemButtons.Count * (ItemSize + Space) - Space), ItemSize);
            // The row starts one item and one gap to the right of the Item button, at x = 54.
            ItemsView.Position = new Vector2(ItemSize + Space, 0f);
            for (int i = 0; i < itemButtons.Count; i++)
            {
                itemButtons[i].Size = new Vector2(ItemSize, ItemSize);
                itemButtons[i].Position = new Vector2(i * (ItemSize + Space), 0f);
            }
        }

        private void ToggleItems()
        {
            ItemsView.Hidden = !ItemsView.Hidden;
            if (!ItemsView.Hidden)
            {
                // Moving the row to the last sibling draws it over the picker's other children
                // while it is open.
                ItemsView.SetAsLastSibling();
            }
        }

        private void Select(T item)
        {
            ItemsView.Hidden = true;
            // Choosing the value already selected only closes the row, and no change is reported.
            if (EqualityComparer<T>.Default.Equals(item, Selected))
            {
                return;
            }
            Selected = item;
            ShowItem(Item, item);
            ItemChangedAction?.Invoke(item);
        }
    }
}
