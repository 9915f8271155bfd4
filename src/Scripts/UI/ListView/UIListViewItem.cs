/*
 * A list row view that reports its own selection. A pointer click or submit finds the enclosing
 * UIListView and looks up this view's path there. If the view is active and interactable, it
 * selects that path and raises OnItemSelected. Its Selectable component backs Interactable, which
 * UIListView sets from AllowsSelection. AutoDestroy and RecycleId tell the list whether to
 * recycle, destroy or park the row.
 */
namespace PeldaRia.UI.ListView
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UIListViewItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        public static float DefaultSeparatorHeight = 1;

        public Selectable SelectableComponent { get; private set; }

        private UIView separator;
        public UIView Separator
        {
            get
            {
                // Create on demand
                if (separator == null)
                {
                    // Created only on first access, so rows that never touch Separator have none.
                    separator = CreateSeparator(transform);
                }
                return separator;
            }
        }

        public string RecycleId { get; set; }
        public bool AutoDestroy { get; set; }

        public bool Interactable
        {
            get
            {
                return SelectableComponent.interactable;
            }
            set
            {
                SelectableComponent.interactable = value;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Rows default to AutoDestroy, so the list recycles or destroys them once they leave
            // the visible window.
            AutoDestroy = true;
            SelectableComponent = this.AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Checks the field, not the property, so layout never creates a separator.
            if (separator != null)
            {
                Separator.Width = Width;
                Separator.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Select();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Select();
        }

        private void Select()
        {
            if (!SelectableComponent.IsActive() || !Interactable)
            {
                return;
            }
            var listView = GetComponentInParent<UIListView>();
            if (listView != null)
            {
                var path = listView.GetPath(this);
                // MinValue means the list doesn't track this view, for example after it was
                // recycled; such clicks do nothing.
                if (path != ListViewPath.MinValue && path != ListViewPath.MaxValue)
                {
                    listView.SelectItem(path);
                    listView.OnItemSelected.Invoke(path.section, path.row);
                }
            }
        }

        private UIView CreateSeparator(Transform parent)
        {
            var view = UIRect.Create<UIView>(parent);
            view.name = "Separator";
            view.BackgroundColor = Color.grey;
            view.Height = DefaultSeparatorHeight;
            return view;
        }
    }
}
