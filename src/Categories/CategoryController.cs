/*
 * Reads the portal's whole category tree in one query and returns the categories linked to a
 * module. Where asked, it widens them with every descendant category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    public class Category
    {
        public int CategoryID { get; set; }
    }

    public class CategoryController
    {
        // The module's categories, with all their descendants where autoAddChildCategories; categories are not localized here.
        public IList<Category> GetCategories(int portalId, string cultureCode, int moduleId, bool autoAddChildCategories)
        {
            // Maps each of the portal's categories to its parent id, with null for a top-level
            // category.
            var parents = new Dictionary<int, int?>();
            var chosen = new List<int>();
            // The LEFT JOIN keeps every category of the portal. ModuleID is non-null only for the
            // categories linked to moduleId.
            using (var reader = DataProvider.Instance().ExecuteSQL(
                "SELECT k.CategoryID, k.ParentCategoryID, m.ModuleID FROM Categories k LEFT JOIN ModuleCategories m ON m.CategoryID = k.CategoryID AND m.ModuleID = @p1 WHERE k.PortalID = @p0",
                portalId, moduleId))
                while (reader.Read())
                {
                    int id = Convert.ToInt32(reader[0]);
                    parents[id] = reader.IsDBNull(1) ? (int?)null : Convert.ToInt32(reader[1]);
                    if (!reader.IsDBNull(2))
                        chosen.Add(id);
                }
            // The list grows while it is walked, so each added child is visited in turn and its
            // own children are added too; Contains keeps each id once. For example, module
            // category 1, with 2 and 3 under 1 and 4 under 2, gives 1, 2, 3, 4.
            if (autoAddChildCategories)
                for (int i = 0; i < chosen.Count; i++)
                    chosen.AddRange(parents.Where(p => p.Value == chosen[i] && !chosen.Contains(p.Key)).Select(p => p.Key).ToList());
            return chosen.Select(id => new Category { CategoryID = id }).ToList();
        }
    }
}
