/*
 * Persists a user's category list as JSON under a key built from the user id, a caller-chosen type
 * and "categories", so each type keeps its own list.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    // Needed because of object loads from json, read-only data
    public class CategoryDao : BaseDao
    {
        private static readonly List<CategoryData> EmptyCategoriesList = new List<CategoryData>();
        
        private readonly string type;
        private readonly int userId;

        public CategoryDao(string type, int userId) : base(null)
        {
            // An empty type is rejected as well, because it forms part of the storage key.
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            this.type = type;
            this.userId = userId;
        }
        
        public List<CategoryData> LoadCategories()
        {
            // When nothing is stored, the one static empty list is returned and shared by every
            // caller, so callers must not add to it.
            return storage.LoadJson<List<CategoryData>>(GetCategoriesKey()) ?? EmptyCategoriesList;
        }

        public void SaveCategories(IEnumerable<CategoryData> categories)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }
            storage.SaveJson(GetCategoriesKey(), categories);
        }
        
        private string GetCategoriesKey()
        {
            return  StorageManager.CreateUserKey(userId, type, "categories");
        }
    }
}
