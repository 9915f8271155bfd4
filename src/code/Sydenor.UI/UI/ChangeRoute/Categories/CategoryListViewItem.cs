/*
 * A list slot that holds one CategoryView, stretches it to the slot's height and centres it
 * horizontally. With 208-wide slots and 188-wide tiles this leaves 10 units on each side.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoryListViewItem : UIListViewItem
    {
        public CategoryView CategoryView { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            CategoryView = Create<CategoryView>(transform, null);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            CategoryView.Height = Height;
            CategoryView.CenterX = Width * 0.5f;
        }
    }
}
