/*
 * Connects the categories strip to the route manager. On Start it loads the manager's categories
 * into the CategoriesView on the same object, and it reloads from the message each time a
 * RouteCategoriesRefreshedMessage arrives. Across each reload it keeps the selection on the same
 * category Id. When that Id is gone, it clears the selection and raises the view's
 * CategorySelected with -1.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoriesViewController : ViewController,
        IHandle<RouteCategoriesRefreshedMessage>
    {
        private IRouteManager routeManager;
        
        private CategoriesView view;

        private IReadOnlyList<CategoryData> categories;

        protected override void Awake()
        {
            base.Awake();
            SubscribeEvents();
            routeManager = IoC.Get<IRouteManager>();
        }

        protected override void Start()
        {
            base.Start();
            view = GetComponent<CategoriesView>();
            LoadCategories();
        }

        public int SelectedCategoryId
        {
            get
            {
                // Maps the view's index back to an Id through the list last passed to
                // LoadCategories, and returns -1 when nothing is selected.
                var selectedCategoryIndex = view.SelectedIndex;
                if (selectedCategoryIndex != -1)
                {
                    return categories[selectedCategoryIndex].Id;
                }

                return -1;
            }
        }

        public void SelectFirstCategory()
        {
            if (categories != null && categories.Count > 0)
            {
                view.SelectedIndex = 0;
            }
        }
        
        private void LoadCategories()
        {
            LoadCategories(routeManager.GetCategories());
        }
        
        private void LoadCategories(IReadOnlyList<CategoryData> categories)
        {
            // This is read before categories is replaced, because the view's index still refers to
            // the old list.
            var selectedCategoryId = SelectedCategoryId;

            this.categories = categories;
            
            // A null list counts as empty, so the search below finds nothing and the selection is
            // cleared.
            var count = categories?.Count ?? 0;

            int selectedCategoryIndex = -1;
            for (int i = 0; i < count; i++)
            {
                if (categories[i].Id == selectedCategoryId)
                {
                    selectedCategoryIndex = i;
                    break;
                }
            }

            // The view is reloaded before the index is set, so the new tiles exist when the
            // highlight is applied.
            view.UpdateView(categories);
            view.SelectedIndex = selectedCategoryIndex;
            
            if (selectedCategoryIndex == -1)
            {
                view.CategorySelected?.Invoke(-1);
            }
        }
        
        public void Handle(RouteCategoriesRefreshedMessage message)
        {
            LoadCategories(message.Categories);
        }
    }
}
