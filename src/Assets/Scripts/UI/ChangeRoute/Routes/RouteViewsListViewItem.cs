/*
 * Holds one row of route cards for a list view and lays them out side by side. Add takes over the
 * card's parent transform, and the list order is the left-to-right order used in LayoutChildren.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RouteViewsListViewItem : UIListViewItem
    {
        private List<RouteViewBase> items = new List<RouteViewBase>();

        public float Space { get; set; }
        public int Count => items.Count;

        public void Add(RouteViewBase item)
        {
            item.Parent = transform;
            items.Add(item);
        }

        public void Remove(RouteViewBase item)
        {
            // Removing only drops the card from the list that layout uses, and its transform
            // parent stays as it was.
            items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        /// <summary>
        /// RemoveLast does nothing on an empty row, while RemoveAt and Get follow List indexing and
        /// throw when out of range.
        /// </summary>
        public void RemoveLast()
        {
            if (items.Count > 0)
            {
                RemoveAt(items.Count - 1);
            }
        }

        public RouteViewBase Get(int index)
        {
            return items[index];
        }

        public RouteViewBase GetLast()
        {
            // Returns null rather than throwing when the row is empty.
            return items.Count > 0 ? items[items.Count - 1] : null;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The cards share the full item rect horizontally, with Space between neighbours.
            HorizontalLayout.LayoutGroup<RouteViewBase>(items, new Rect(0, 0, Width, Height), Space);
        }
    }
}
