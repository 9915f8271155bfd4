using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    public static class HorizontalLayout
    {
        // Lays the rects out in a row inside rect, each keeping its size and centred vertically. With a space
        // they follow each other from the rect's left, that far apart; without one they spread over the whole
        // width, the room left shared out evenly between them.
        public static void LayoutGroup<T>(this IList<T> items, Rect rect, float? space = null) where T : UIRect
        {
            if (items.Count == 0)
            {
                return;
            }

            float gap;
            if (space.HasValue)
            {
                gap = space.Value;
            }
            else
            {
                float contentWidth = 0f;
                foreach (var item in items)
                {
                    contentWidth += item.Width;
                }
                gap = items.Count > 1 ? (rect.width - contentWidth) / (items.Count - 1) : 0f;
            }

            float x = rect.x;
            if (!space.HasValue && items.Count == 1)
            {
                x += 0.5f * (rect.width - items[0].Width);
            }

            foreach (var item in items)
            {
                item.Position = new Vector2(x, rect.y + 0.5f * (rect.height - item.Height));
                x += item.Width + gap;
            }
        }
    }
}
