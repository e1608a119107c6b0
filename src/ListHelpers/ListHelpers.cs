/*
 * Works out which items a paged list shows and writes the links to its other pages. Both read the
 * page number from the query key "page" followed by the module id, so several lists on one page
 * are paged independently. The range feeds the article query, and the links point to other values
 * of the same key.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using DotNetNuke.Common;
using EvriRen.Modules.LanraVexNews.Library.Core;
using EvriRen.Modules.LanraVexNews.Widgets.LatestArticles;

namespace EvriRen.Modules.LanraVexNews.ListHelpers
{
    // The range of the current page (items from 1), the page number read from the query string.
    public class CalculateListArticlesFromTo
    {
        public CalculateListArticlesFromTo(int moduleId, NameValueCollection query, LatestArticlesSettings widgetSettings)
        {
            // For example, page 3 with 10 per page gives items 21 to 30. Without pagination the
            // range is always page 1.
            int page = CurrentPage(query, moduleId);
            if (!widgetSettings.IsPaginationEnabled)
                page = 1;
            NumberOfItemsToList = widgetSettings.ItemsPerPage;
            ItemsFrom = (page - 1) * NumberOfItemsToList + 1;
            ItemsTo = page * NumberOfItemsToList;
        }

        public int ItemsFrom { get; }
        public int ItemsTo { get; }
        public int NumberOfItemsToList { get; }

        internal static string PageKey(int moduleId) => "page" + moduleId;

        internal static int CurrentPage(NameValueCollection query, int moduleId)
        {
            // A missing, non-numeric, zero or negative value gives page 1. A page past the last
            // one is passed through unchanged.
            return int.TryParse(query[PageKey(moduleId)], out int page) && page > 0 ? page : 1;
        }
    }

    // Page-number links under a list; the current page is no link.
    public class ArticleListPaging
    {
        private readonly NameValueCollection query;
        private readonly int moduleId;
        private readonly SettingsController.NewsModuleSettings newsSettings;
        private readonly int allItemsCount;
        private readonly bool useFriendlyUrls;
        private readonly int tabId;
        private readonly string tabName;
        private readonly string suffix;

        public ArticleListPaging(NameValueCollection query, int moduleId, SettingsController.NewsModuleSettings newsSettings, int allItemsCount, bool useFriendlyUrls, int tabId, string tabName, int portalId, string suffix)
        {
            this.query = query;
            this.moduleId = moduleId;
            this.newsSettings = newsSettings;
            this.allItemsCount = allItemsCount;
            this.useFriendlyUrls = useFriendlyUrls;
            this.tabId = tabId;
            this.tabName = tabName;
            this.suffix = suffix;
        }

        public string GetPagingHTML()
        {
            // This is ceiling division: 25 items at 10 per page give 3 pages. An ItemsPerPage of 0
            // makes it divide by zero.
            int pages = (allItemsCount + newsSettings.ItemsPerPage - 1) / newsSettings.ItemsPerPage;
            // A list with one page or none gets no links.
            if (pages < 2)
                return "";
            int current = CalculateListArticlesFromTo.CurrentPage(query, moduleId);
            var html = new StringBuilder("<div class=\"news_paging\" id=\"" + HttpUtility.HtmlAttributeEncode(suffix + moduleId) + "\">");
            for (int page = 1; page <= pages; page++)
                html.Append(page == current ? "<span class=\"current\">" + page + "</span>" : "<a href=\"" + HttpUtility.HtmlAttributeEncode(PageUrl(page)) + "\">" + page + "</a>");
            return html.Append("</div>").ToString();
        }

        private string PageUrl(int page)
        {
            // The query is re-parsed into a new collection, so every other parameter is kept and
            // the page's own query is left unchanged.
            var pageQuery = HttpUtility.ParseQueryString(query.ToString());
            pageQuery[CalculateListArticlesFromTo.PageKey(moduleId)] = page.ToString();
            if (!useFriendlyUrls)
                return "?" + pageQuery;
            // Each query pair becomes two path segments. TabId is left out because the path
            // already holds it. For example, tab "News" (5) gives ApplicationPath +
            // "/News/TabId/5/page7/2/Default.aspx".
            return Globals.ApplicationPath + "/" + HttpUtility.UrlPathEncode(tabName) + "/TabId/" + tabId +
                string.Concat(pageQuery.AllKeys.Where(key => !"tabid".Equals(key, StringComparison.OrdinalIgnoreCase))
                    .Select(key => "/" + HttpUtility.UrlEncode(key) + "/" + HttpUtility.UrlEncode(pageQuery[key]))) + "/Default.aspx";
        }
    }
}
