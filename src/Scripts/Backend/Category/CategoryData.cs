/*
 * Defines the category record and turns raw JSON objects into it. A missing id becomes 0, and a
 * null array yields a shared empty list instead of null.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
    public class CategoryData
    {
        public int Id;
        public string Name;
        public string PictureUrl;
    }
    
    public static class CategoryDataFactory
    {
        private static readonly List<CategoryData> EmptyCategoriesList = new List<CategoryData>();
        private static CategoryData ParseCategory(IDictionary<string, object> json)
        {
            return new CategoryData
            {
                Id = JsonConvertor.GetInt(json, "id", 0),
                Name = JsonConvertor.GetString(json, "name"),
                PictureUrl = JsonConvertor.GetString(json, "picture")
            };
        }

        public static IReadOnlyList<CategoryData> ParseCategoryList(IEnumerable<object> json)
        {
            // The cast gives both branches the IReadOnlyList type, and the static empty list is
            // shared across all calls.
            return json == null
                ? (IReadOnlyList<CategoryData>) EmptyCategoriesList
                : JsonConvertor.ParseList(json, ParseCategory);
        }
    }
}
