/*
 * A button that opens a list of toggle items and keeps the chosen one on. ShowItems moves the
 * hidden ItemsView and a transparent blocker button under the nearest UIScreen (or the dropdown's
 * parent) so they can cover other controls, chains item navigation and focuses the current item,
 * and HideItems moves both back. Every item toggle change reaches OnItemValueChanged, which
 * switches the others off, closes the list, shows the chosen text on the button and raises
 * OnValueChanged with the new index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeldaRia.UI.Events;

namespace PeldaRia.UI.Dropdown
{
    public class UIDropdown : UIButton, IEscapeHandler
    {
        public const float DefaultItemHeight = 30f;
        public const float DefaultItemsViewInset = 2f;

        /// <summary>
        /// Order is display order and is the index used by SelectedIndex, GetItem and
        /// OnValueChanged.
        /// </summary>
        private readonly List<UIDropdownItem> items = new List<UIDropdownItem>();

        public UIView ItemsView { get; private set; }

        private UIButton blockerButton;

        public DropdownEvent OnValueChanged = new DropdownEvent();
        public UIDropdownItem.DropdownItemEvent OnItemAdded = new UIDropdownItem.DropdownItemEvent();

        public int ItemCount => items.Count;

        /// <summary>
        /// Reads -1 when no item is on; setting turns the item at value on, and if it was off, its
        /// toggle event makes OnItemValueChanged switch the others off.
        /// </summary>
        public int SelectedIndex
        {
            get => items.FindIndex(x => x.IsOn);
            set => items[value].IsOn = true;
        }

        public float ItemHeight { get; set; }

        public bool BlockEscape => !ItemsView.Hidden;

        public void ShowItems()
        {
            // Does nothing when the list is already open or empty.
            if (!ItemsView.Hidden) return;
            if (items.Count == 0) return;

            ItemsView.Hidden = false;
            blockerButton.Hidden = false;

            UIScreen parentScreen = GetComponentInParent<UIScreen>();
            if (parentScreen != null)
            {
                ItemsView.Parent = parentScreen.transform;
                blockerButton.Parent = parentScreen.transform;
            }
            else
            {
                ItemsView.Parent = Parent;
                blockerButton.Parent = Parent;
            }

            // The blocker goes last and then the list after it, so the list draws above the
            // blocker and the blocker above everything else under that parent.
            blockerButton.SetAsLastSibling();
            ItemsView.SetAsLastSibling();

            NeedsLayoutChildren = true;

            // Explicit links chain neighbouring items; the first has no up target and the last has
            // no down target.
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var previousItem = i > 0 ? items[i - 1] : null;
                var nextItem = i < ItemCount - 1 ? items[i + 1] : null;
                var navigation = item.ToggleComponent.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = previousItem?.ToggleComponent;
                navigation.selectOnDown = nextItem?.ToggleComponent;
                item.ToggleComponent.navigation = navigation;
            }

            if (items.Count > 0)
            {
                // Focus starts on the item that is on, or on the first item when none is.
                var selectedItem = items.Find(x => x.IsOn);
                if (selectedItem == null)
                    selectedItem = items[0];
                EventSystem.current?.SetSelectedGameObject(selectedItem.gameObject);
            }
        }

        public void HideItems()
        {
            if (ItemsView.Hidden) return;
            ItemsView.Hidden = true;
            blockerButton.Hidden = true;
            // Focus returns to the dropdown before the list and blocker move back under it.
            EventSystem.current?.SetSelectedGameObject(gameObject);
            ItemsView.Parent = transform;
            blockerButton.Parent = transform;
        }

        public void AddItem(string text)
        {
            var item = Create<UIDropdownItem>(ItemsView.transform, "Item " + (ItemCount + 1));
            item.Text = text;
            item.OnValueChanged.AddListener(OnItemValueChanged);
            items.Add(item);
            OnItemAdded.Invoke(item);
            NeedsLayoutChildren = true;
        }

        public void AddItems(params string[] texts)
        {
            foreach (var text in texts)
            {
                AddItem(text);
            }
        }

        public void SetItems(params string[] texts)
        {
            ClearItems();
            AddItems(texts);
        }

        public void ClearItems()
        {
            // Unity destroys the GameObjects later in the frame, but the list is emptied at once,
            // so item indexes restart at 0.
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            items.Clear();
        }

        public UIDropdownItem GetItem(int index)
        {
            return items[index];
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.white;
            OnClick.AddListener(OnClicked);

            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            ItemsView = Create<UIView>(transform, "ItemsView");
            ItemsView.Hidden = true;

            // Transparent button whose click closes the list; while open it sits just under the
            // list.
            blockerButton = Create<UIButton>(transform, "blockerButton");
            blockerButton.BackgroundColor = Color.clear;
            blockerButton.OnClick.AddListener(HideItems);
            blockerButton.Hidden = true;

            LeftInset = 15f;
            RightInset = 15f;

            ItemHeight = DefaultItemHeight;
            Size = new Vector2(160f, DefaultItemHeight);
        }

        protected override void LayoutChildren()
        {
            NeedsLayoutChildren = false;

            Label.TrimSize();
            Label.Width = Width - (LeftInset + RightInset);
            Label.Layout(0, 0.5f, 0, 0.5f, LeftInset);

            if (HasImage)
            {
                Image.Layout(1, 0.5f, 1, 0.5f, 0, 0, RightInset);
            }

            if (!ItemsView.Hidden)
            {
                LayoutItemsView();
            }

            // While open, the blocker fills its parent and catches clicks outside the list.
            if (!blockerButton.Hidden)
            {
                blockerButton.Position = new Vector2(0, 0);
                blockerButton.Size = blockerButton.ParentSize;
            }
        }

        /// <summary>
        /// Stacks items downward at ItemHeight each, e.g. 4 items of 30 give a 120-high list with
        /// items at y 0, 30, 60 and 90.
        /// </summary>
        protected void LayoutItemsView()
        {
            ItemsView.Width = Width;
            ItemsView.Height = ItemCount * ItemHeight;

            for (int i = 0; i < ItemCount; i++)
            {
                var item = items[i];
                item.Width = ItemsView.Width;
                item.Height = ItemHeight;
                item.Position = new Vector2(0, i * ItemHeight);
            }

            var parentRect = ItemsView.ParentRect;
            if (!TryGetPositionInParent(parentRect, out var point))
                point = Vector2.zero;

            ItemsView.CenterX = point.x + 0.5f * Width;
            ItemsView.Top = point.y + Height + DefaultItemsViewInset;

            // Flips above the button only when the list lies in the parent's lower half and runs
            // past its bottom: with a parent 600 high, a button at y 500 that is 30 high and a
            // 120-high list, top is 532 and bottom 652, so the bottom moves to 498.
            if (ItemsView.CenterY > 0.5f * parentRect.Height && ItemsView.Bottom > parentRect.Height)
            {
                ItemsView.Bottom = point.y - DefaultItemsViewInset;
            }
        }

        protected void OnClicked()
        {
            if (ItemsView.Hidden) ShowItems();
            else HideItems();
        }

        public void OnEscape()
        {
            HideItems();
        }

        protected void OnItemValueChanged(UIDropdownItem item)
        {
            // Listeners come off while toggles are changed here, so these IsOn writes do not
            // re-enter this handler.
            foreach (var dropItem in items)
            {
                dropItem.OnValueChanged.RemoveListener(OnItemValueChanged);
            }

            bool isOn = false;
            // A newly switched-on item becomes the only one on.
            if (item.IsOn)
            {
                foreach (var dropItem in items)
                {
                    dropItem.IsOn = false;
                }

                item.IsOn = true;
                isOn = true;
            }
            else if (SelectedIndex == -1)
            {
                // Switching off the only selected item is undone, so once chosen a selection
                // stays.
                item.IsOn = true;
            }

            foreach (var dropItem in items)
            {
                dropItem.OnValueChanged.AddListener(OnItemValueChanged);
            }

            HideItems();
            Text = items[SelectedIndex].Text;

            // The event fires only when an item was switched on, not when a switch-off was undone.
            if (isOn)
            {
                OnValueChanged.Invoke(SelectedIndex);
            }
        }

        protected override float GetContentWidth()
        {
            if (!HasLabel) return 0f;
            return Label.Width;
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }
    }
}
