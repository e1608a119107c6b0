/*
 * Loads the portal and module settings stored as JSON, builds a widget's own copy of a news
 * module's settings, and decides edit rights. Portal settings come first: GetModuleSettings takes
 * its portal id from them and returns null without them.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Widgets.LatestArticles;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.Library.Core
{
    public class SettingsController
    {
        public class NewsPortalSettings
        {
            public int PortalID { get; set; }
            public string GoogleAPIKey { get; set; }
        }

        public class NewsModuleSettings
        {
            public int PortalID { get; set; }
            public int ModuleID { get; set; }
            public bool EnableWebpImages { get; set; }
            public MainNewsPaginationType MainNewsPaginationType { get; set; }
            public int ItemsPerPage { get; set; }
            public string CustomResxFolder { get; set; }
            public bool ShowAuthorsProfile { get; set; }
            public bool ShowAuthorsGroupProfile { get; set; }
            public bool UseGalleryDefault { get; set; }
            // Seconds that a list's output stays cached; 0 caches nothing.
            public int CacheDuration { get; set; }
        }

        public NewsPortalSettings GetPortalSettings(int portalId)
        {
            // Portal-wide settings are stored under module id -1. PortalID is set from the
            // argument rather than taken from the stored JSON.
            var settings = DataAccess.GetSettings<NewsPortalSettings>(portalId, -1, "portal");
            if (settings != null)
                settings.PortalID = portalId;
            return settings;
        }

        public NewsModuleSettings GetModuleSettings(NewsPortalSettings portalSettings, int newsModuleId)
        {
            return portalSettings == null ? null : DataAccess.GetSettings<NewsModuleSettings>(portalSettings.PortalID, newsModuleId, "news");
        }

        // A copy of the news module's settings for the widget module, with the widget's list settings laid over it.
        public NewsModuleSettings GetDummyNewsModuleSettingsClone(int portalId, int moduleId, LatestArticlesSettings widgetSettings, NewsModuleSettings newsSettings)
        {
            // The JSON round trip gives an independent copy, so the changes below leave
            // newsSettings untouched. newsSettings must not be null: a null round-trips to null,
            // and the next line then throws.
            var clone = JsonConvert.DeserializeObject<NewsModuleSettings>(JsonConvert.SerializeObject(newsSettings));
            clone.PortalID = portalId;
            clone.ModuleID = moduleId;
            // Only the pagination type and page size come from the widget. Everything else, such
            // as CacheDuration and EnableWebpImages, stays the news module's.
            clone.MainNewsPaginationType = widgetSettings.MainNewsPaginationType;
            clone.ItemsPerPage = widgetSettings.ItemsPerPage;
            return clone;
        }
    }

    public class PermissionsController
    {
        public class Permissions
        {
            public bool CanEdit { get; set; }
        }

        public Permissions GetPermissions(PortalSettings portalSettings, UserInfo user, SettingsController.NewsModuleSettings newsSettings)
        {
            // Superusers and members of the portal's administrator role can edit. newsSettings
            // plays no part in the result.
            return new Permissions { CanEdit = user.IsSuperUser || user.IsInRole(portalSettings.AdministratorRoleName) };
        }
    }
}
