/*
 * Turns a horizontal row of text or sprite toggle items into a single-choice group. Items are
 * created as children, listened to and kept in a list. Adding or removing an item sets
 * NeedsLayoutChildren, so LayoutChildren later gives every item an equal-width slot, with Space
 * between slots. Each item change goes through OnItemValueChanged, which keeps one item on and
 * raises OnValueChanged with the new index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    public class UIToggleBar : UIView
    {
        public class TogglesEvent : UnityEvent<int>
        {
        }

        public const float DefaultInset = 20f;
        public const float DefaultSpace = 0f;

        private readonly List<UIToggleBarItem> items = new List<UIToggleBarItem>();
        public TogglesEvent OnValueChanged = new TogglesEvent();
        public UIToggleBarItem.ToggleBarItemEvent OnItemAdded = new UIToggleBarItem.ToggleBarItemEvent();


        public int ItemCount => items.Count;

        public int SelectedIndex
        {
            // Returns -1 when no item is on, for example right after items are added or when the
            // bar is empty.
            get { return items.FindIndex(x => x.IsOn); }
            // Only switches the chosen item on, and an index outside the list throws. Turning
            // other items off is left to OnItemValueChanged, the listener every item gets when it
            // is added.
            set { items[value].IsOn = true; }
        }

        public float Inset { get; set; }
        public float Space { get; set; }

        #region UI Controls

        public Selectable SelectableComponent { get; private set; }

        #endregion

        #region Control Event Handling

        protected override void Initialize()
        {
            base.Initialize();

            Inset = DefaultInset;
            Space = DefaultSpace;

            SelectableComponent = AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var width = Width;
            if (items.Count > 0)
                width -= (items.Count - 1) * Space;
            // Gaps are taken off before the width is split. Example: Width 300, three items, Space
            // 10 gives 300 - 20 = 280, so each item is 93.33 wide. With no items this divides by
            // zero, but the loop below then does nothing.
            var itemWidth = width / items.Count;

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                item.Size = new Vector2(itemWidth, Height);
                // Items go left to right, each offset by a full slot plus one gap; in the example
                // above the offsets are 0, 103.33 and 206.67.
                item.Layout(0, .5f, 0, .5f, i * (itemWidth + Space), 0, 0, 0);
            }
        }

        #endregion

        #region Item Management

        #region Text Items

        public void AddTextItem(string text)
        {
            var item = Create<UIToggleBarTextItem>(transform, "TextItem");
            item.Text = text;
            item.Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            // Without this listener the item would not take part in the single-choice rule or in
            // OnValueChanged.
            item.OnValueChanged.AddListener(OnItemValueChanged);
            items.Add(item);
            OnItemAdded.Invoke(item);
            NeedsLayoutChildren = true;
        }

        public void AddTextItems(params string[] texts)
        {
            foreach (var text in texts)
                AddTextItem(text);
        }

        #endregion

        #region Template Items

        public void AddTemplateItem(Sprite template)
        {
            var item = Create<UIToggleBarTemplateItem>(transform, "TemplateItem");
            item.Template = template;
            item.OnValueChanged.AddListener(OnItemValueChanged);
            items.Add(item);
            OnItemAdded.Invoke(item);
            NeedsLayoutChildren = true;
        }

        #endregion

        #region Common

        public void RemoveItem(int index)
        {
            // The item leaves the list at once, so indices shift down at once, even though the
            // GameObject is destroyed through Destroy.
            Destroy(items[index].gameObject);
            items.RemoveAt(index);
            NeedsLayoutChildren = true;
        }

        public void RemoveAllItems()
        {
            // Goes from the end so that each RemoveAt leaves the lower indices still valid.
            for (var i = ItemCount - 1; i >= 0; i--)
                RemoveItem(i);
        }

        public UIToggleBarItem GetItem(int index)
        {
            return items[index];
        }

        #endregion

        /// <summary>
        /// Sizes the bar so the widest item, trimmed and then padded by Inset, fits in every slot.
        /// Example: trimmed widths 50 and 70 with Inset 20 give a widest item of 90, so two items
        /// with Space 0 make Width 180. Item widths set here are replaced by the next
        /// LayoutChildren.
        /// </summary>
        public void SetPreferredWidth()
        {
            var itemWidth = 0f;

            foreach (var menuItem in items)
            {
                menuItem.TrimSize();
                menuItem.Width += Inset;
                itemWidth = Mathf.Max(itemWidth, menuItem.Width);
            }

            var width = items.Count * itemWidth;
            if (items.Count > 0)
                width += (items.Count - 1) * Space;
            Width = width;
        }

        /// <summary>
        /// The loop below removes this handler from every item, because setting IsOn here would
        /// otherwise call it again.
        /// </summary>
        protected void OnItemValueChanged(UIToggleBarItem item)
        {
            // Temporarily remove listeners, because the item's value is going to change
            // in this method.
            foreach (var i in items)
                i.OnValueChanged.RemoveListener(OnItemValueChanged);

            var hasChanged = false;
            // An item turned on wins: all others are switched off and the event fires. An item
            // turned off when nothing else is on is switched back on without an event, so the user
            // cannot clear the selection.
            if (item.IsOn)
            {
                foreach (var i in items)
                    i.IsOn = false;
                item.IsOn = true;
                hasChanged = true;
            }
            else if (SelectedIndex == -1)
                item.IsOn = true;

            foreach (var i in items)
                i.OnValueChanged.AddListener(OnItemValueChanged);

            if (hasChanged)
                OnValueChanged.Invoke(SelectedIndex);
        }

        #endregion
    }
}
