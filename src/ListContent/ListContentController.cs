/*
 * Reads articles and their counts from the Articles table and fills a widget template with one
 * page of them. List and Count build their SQL from the same Where, so a count always covers
 * exactly the rows a list pages through. Parameters are positional, numbered @p0 upward in the
 * order they are added to args. The public Get methods differ only in the event filter (articles,
 * events or both), and they ignore user and additionalFilter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Library.Core;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    // The widget's source: the news module whose articles it lists.
    public class CommonModuleParameters
    {
        /// <summary>
        /// This module is used whenever no moduleId is passed to the list and count methods.
        /// </summary>
        public int NewsModuleId { get; set; }
    }

    // The filled template and what the template asks the page for.
    [Serializable]
    public class HtmlTemplateMeta
    {
        public string TemplateHtml { get; set; }
        public bool IncludeAddThis { get; set; }
        public bool IncludeSecondaryList { get; set; }
        public bool IncludeAuthorFullInfo { get; set; }
        public bool IncludeGravityGallery { get; set; }
    }

    public class GravityGallerySettings
    {
        public enum GalleryLightboxType { PretyPhoto, PretyPhotoWithThumbnails, SelectedFancyMobilePretyDesktop }

        public GalleryLightboxType GalleryLightbox { get; set; }
    }

    public class ListContentController
    {
        public class Article
        {
            public int ArticleID { get; set; }
            public string Title { get; set; }
            public string Summary { get; set; }
            public DateTime PublishDate { get; set; }
        }

        public class UrlMeta
        {
            public UrlMeta(int tabId, int moduleId)
            {
                TabId = tabId;
                ModuleId = moduleId;
            }

            public int TabId { get; }
            public int ModuleId { get; }
        }

        public class RequestControlMeta
        {
            public RequestControlMeta(NewsControlType controlType, int tabId, int moduleId, bool showAllCategories)
            {
                ControlType = controlType;
                TabId = tabId;
                ModuleId = moduleId;
                ShowAllCategories = showAllCategories;
            }

            public NewsControlType ControlType { get; }
            public int TabId { get; }
            public int ModuleId { get; }
            public bool ShowAllCategories { get; }
        }

        // Fills the template: [ITEM]...[/ITEM] is repeated for each article with its [TITLE], [SUMMARY], [DATE] and [URL];
        // [ADDTHIS], [SECONDARYLIST], [AUTHORINFO] and [GALLERY] ask the page for those parts.
        public class ListContent
        {
            public ListContent(HttpRequest request, PortalSettings portalSettings, UserInfo user, SettingsController.NewsPortalSettings newsPortalSettings, SettingsController.NewsModuleSettings newsSettings, PermissionsController.Permissions permissions, UrlMeta urlMeta, RequestControlMeta requestControlMeta, IList<Article> articles, string controlPath, string localResourceFile, string htmlTemplate)
            {
                // Singleline lets an item block span lines, and the lazy .*? ends each block at
                // the next [/ITEM]. With no articles, every block becomes empty. The date uses the
                // current culture's short format. For example, "[ITEM]<li>[TITLE]</li>[/ITEM]"
                // with articles A and B gives "<li>A</li><li>B</li>".
                string html = Regex.Replace(htmlTemplate, @"\[ITEM\](.*?)\[/ITEM\]", item => string.Concat(articles.Select(a => item.Groups[1].Value
                    .Replace("[TITLE]", HttpUtility.HtmlEncode(a.Title))
                    .Replace("[SUMMARY]", HttpUtility.HtmlEncode(a.Summary))
                    .Replace("[DATE]", a.PublishDate.ToString("d"))
                    .Replace("[URL]", HttpUtility.HtmlAttributeEncode(Globals.ApplicationPath + "/Default.aspx?TabId=" + urlMeta.TabId + "&mid=" + urlMeta.ModuleId + "&ArticleID=" + a.ArticleID)))), RegexOptions.Singleline);
                // The flags come from the raw template, and the markers are removed from the
                // output so they never show on the page.
                HtmlTemplateMeta = new HtmlTemplateMeta
                {
                    TemplateHtml = Regex.Replace(html, @"\[(ADDTHIS|SECONDARYLIST|AUTHORINFO|GALLERY)\]", ""),
                    IncludeAddThis = htmlTemplate.Contains("[ADDTHIS]"),
                    IncludeSecondaryList = htmlTemplate.Contains("[SECONDARYLIST]"),
                    IncludeAuthorFullInfo = htmlTemplate.Contains("[AUTHORINFO]"),
                    IncludeGravityGallery = htmlTemplate.Contains("[GALLERY]")
                };
            }

            public HtmlTemplateMeta HtmlTemplateMeta { get; }
        }

        /// <summary>
        /// itemsFrom and itemsTo count from 1 and are both included.
        /// </summary>
        public IList<Article> GetArticles_NoPermissions(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int itemsFrom, int itemsTo, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => List(false, portalSettings, source, itemsFrom, itemsTo, moduleId, categoryId, categoriesForAND);

        public IList<Article> GetEvents_NoPermissions(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int itemsFrom, int itemsTo, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => List(true, portalSettings, source, itemsFrom, itemsTo, moduleId, categoryId, categoriesForAND);

        public IList<Article> GetAll_NoPermissions(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int itemsFrom, int itemsTo, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => List(null, portalSettings, source, itemsFrom, itemsTo, moduleId, categoryId, categoriesForAND);

        public int GetArticles_NoPermissions_Count(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => Count(false, portalSettings, source, moduleId, categoryId, categoriesForAND);

        public int GetEvents_NoPermissions_Count(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => Count(true, portalSettings, source, moduleId, categoryId, categoriesForAND);

        public int GetAll_NoPermissions_Count(PortalSettings portalSettings, UserInfo user, CommonModuleParameters source, int? moduleId, int? categoryId, object additionalFilter, string categoriesForAND)
            => Count(null, portalSettings, source, moduleId, categoryId, categoriesForAND);

        // Items itemsFrom to itemsTo (from 1) of the source, newest first.
        private static IList<Article> List(bool? isEvent, PortalSettings portalSettings, CommonModuleParameters source, int itemsFrom, int itemsTo, int? moduleId, int? categoryId, string categoriesForAND)
        {
            var args = new List<object>();
            string sql = "SELECT a.ArticleID, a.Title, a.Summary, a.PublishDate" + Where(isEvent, portalSettings, source, moduleId, categoryId, categoriesForAND, args);
            // LIMIT and OFFSET take the next two parameter numbers after Where's. For example,
            // items 11 to 20 give LIMIT 10 OFFSET 10. ArticleID breaks ties between equal dates,
            // so consecutive pages neither overlap nor skip rows.
            sql += " ORDER BY a.PublishDate DESC, a.ArticleID DESC LIMIT @p" + args.Count + " OFFSET @p" + (args.Count + 1);
            // These values must be added in this order, right after Where's, to match the numbers
            // chosen above.
            args.Add(itemsTo - itemsFrom + 1);
            args.Add(itemsFrom - 1);
            var articles = new List<Article>();
            using (var reader = DataProvider.Instance().ExecuteSQL(sql, args.ToArray()))
                while (reader.Read())
                    articles.Add(new Article
                    {
                        ArticleID = Convert.ToInt32(reader["ArticleID"]),
                        Title = (string)reader["Title"],
                        Summary = reader["Summary"] as string,
                        PublishDate = Convert.ToDateTime(reader["PublishDate"], CultureInfo.InvariantCulture)
                    });
            return articles;
        }

        private static int Count(bool? isEvent, PortalSettings portalSettings, CommonModuleParameters source, int? moduleId, int? categoryId, string categoriesForAND)
        {
            var args = new List<object>();
            string sql = "SELECT COUNT(*)" + Where(isEvent, portalSettings, source, moduleId, categoryId, categoriesForAND, args);
            return Convert.ToInt32(DataProvider.Instance().ExecuteScalar(sql, args.ToArray()));
        }

        // categoriesForAND: comma-separated category ids, all of which an article must be in.
        private static string Where(bool? isEvent, PortalSettings portalSettings, CommonModuleParameters source, int? moduleId, int? categoryId, string categoriesForAND, List<object> args)
        {
            // The slots are @p0 portal, @p1 module (moduleId wins over the source's), @p2 1, 0 or
            // null for events, articles or all, and @p3 the category or null. A null slot switches
            // its condition off through IS NULL.
            args.AddRange(new object[] { portalSettings.PortalId, moduleId ?? source.NewsModuleId, isEvent.HasValue ? (object)(isEvent.Value ? 1 : 0) : null, categoryId });
            string sql = " FROM Articles a WHERE a.PortalID = @p0 AND a.ModuleID = @p1 AND (@p2 IS NULL OR a.IsEvent = @p2)" +
                " AND (@p3 IS NULL OR EXISTS (SELECT 1 FROM ArticleCategories c WHERE c.ArticleID = a.ArticleID AND c.CategoryID = @p3))";
            if (string.IsNullOrEmpty(categoriesForAND))
                return sql;
            // Duplicates are dropped so the count compares with the number of distinct ids. For
            // example, "3,5,3" gives 3 and 5, and an article qualifies only when it has both. An
            // empty or non-numeric piece makes int.Parse throw.
            var ids = categoriesForAND.Split(',').Select(int.Parse).Distinct().ToList();
            // The placeholders continue after the four slots above, so ids 3 and 5 become @p4 and
            // @p5.
            sql += " AND (SELECT COUNT(DISTINCT c.CategoryID) FROM ArticleCategories c WHERE c.ArticleID = a.ArticleID AND c.CategoryID IN (" +
                string.Join(", ", ids.Select((id, i) => "@p" + (args.Count + i))) + ")) = " + ids.Count;
            // The ids are added only after their placeholders were numbered from args.Count, which
            // keeps numbers and values aligned.
            args.AddRange(ids.Cast<object>());
            return sql;
        }
    }
}
