/*
 * Defines the widget's stored settings, loads them, and caches its rendered output. The cache key
 * is built from every input that shapes the output, so changing any one of them reads and writes a
 * different entry.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Caching;
using EvriRen.Modules.LanraVexNews.Library.Core;
using EvriRen.Modules.LanraVexNews.ListContent;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    public class LatestArticlesSettings
    {
        public Visibility Visibility { get; set; }
        public bool Imported { get; set; }
        public int OpenInModuleId { get; set; }
        public int OpenInTabId { get; set; }
        public string TemplatesFolder { get; set; }
        public string HtmlTemplate { get; set; }
        public string ThemeStyle { get; set; }
        public bool UseANDOperatorByCategory { get; set; }
        public bool AutoAddChildCategories { get; set; }
        public bool FilterByArticles { get; set; }
        public bool FilterByEvents { get; set; }
        public CommonModuleParameters CommonModuleParameters { get; set; }
        public bool ShowAllCategories { get; set; }
        public bool IsPaginationEnabled { get; set; }
        public MainNewsPaginationType MainNewsPaginationType { get; set; }
        public int ItemsPerPage { get; set; }
    }

    public class LatestArticlesController
    {
        public LatestArticlesSettings GetSettings(int portalId, int moduleId)
        {
            // Settings of kind "widget"; null when the module has none.
            return DataAccess.GetSettings<LatestArticlesSettings>(portalId, moduleId, "widget");
        }
    }

    // The widget's output cache: one entry for each set of inputs, kept as long as the news settings say.
    public class LatestArticlesCache
    {
        private readonly string key;
        private readonly int duration;

        public LatestArticlesCache(NameValueCollection query, SettingsController.NewsModuleSettings newsSettings, CalculateListArticlesFromTo itemRange, string controlPath, int portalId, string locale, bool webp)
        {
            // The duration is in seconds and is taken once, when the cache object is built.
            duration = newsSettings.CacheDuration;
            // The inputs are serialized together as one JSON array. A different page changes
            // itemRange's ItemsFrom and ItemsTo, and any extra query parameter changes
            // query.ToString(), so each gets its own entry.
            key = "LanraVexNews_LatestArticles_" + JsonConvert.SerializeObject(new object[] { query.ToString(), newsSettings, itemRange, controlPath, portalId, locale, webp });
        }

        /// <summary>
        /// Each read looks the key up again in the application-wide cache.
        /// </summary>
        public object CachedValue => HttpRuntime.Cache[key];

        /// <summary>
        /// A duration of zero or less means no caching.
        /// </summary>
        public bool IsCacheAllowed() => duration > 0;

        public bool CacheExists() => CachedValue != null;

        public void CreateCache(object value)
        {
            // The expiry is absolute, not sliding, and Insert replaces any entry already under the
            // key.
            HttpRuntime.Cache.Insert(key, value, null, DateTime.UtcNow.AddSeconds(duration), Cache.NoSlidingExpiration);
        }
    }
}
