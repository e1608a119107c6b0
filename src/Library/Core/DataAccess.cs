using System;
using System.Web;
using System.Web.Caching;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.ListContent;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.Library.Core
{
    public static class DataAccess
    {
        // A settings object stored as JSON; null where the module has none of that kind.
        public static T GetSettings<T>(int portalId, int moduleId, string kind) where T : class
        {
            var json = DataProvider.Instance().ExecuteScalar(
                "SELECT Json FROM Settings WHERE PortalID = @p0 AND ModuleID = @p1 AND Kind = @p2", portalId, moduleId, kind) as string;
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        // Records the failure in the EventLog table, where an operator reads it.
        public static void LogException(Exception ex, string operation, int userId, PortalSettings portalSettings)
        {
            DataProvider.Instance().ExecuteScalar(
                "INSERT INTO EventLog (LogDate, Operation, UserID, PortalID, Message) VALUES (@p0, @p1, @p2, @p3, @p4)",
                DateTime.UtcNow.ToString("s"), operation, userId, portalSettings?.PortalId, ex.ToString());
        }
    }

    public class EdsCacheManager
    {
        // The module's gallery settings, or the portal's default ones where useDefault; null where there are none.
        public void GetGravityGallerySettingsFromCache(ref GravityGallerySettings settings, bool useDefault, int portalId, int moduleId, string cacheKeySuffix)
        {
            int settingsModuleId = useDefault ? -1 : moduleId;
            string key = "LanraVexNews_Gallery_" + portalId + "_" + settingsModuleId + cacheKeySuffix;
            settings = HttpRuntime.Cache[key] as GravityGallerySettings;
            if (settings != null)
                return;
            settings = DataAccess.GetSettings<GravityGallerySettings>(portalId, settingsModuleId, "gallery");
            if (settings != null)
                HttpRuntime.Cache.Insert(key, settings, null, DateTime.UtcNow.AddMinutes(5), Cache.NoSlidingExpiration);
        }
    }
}
