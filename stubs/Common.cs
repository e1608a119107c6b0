// Stand-in for the DNN Platform's page base, globals, host settings, URL and JSON helpers.
using System.Configuration;
using System.Web;
using Newtonsoft.Json;

namespace DotNetNuke.Framework
{
    public class CDefault : System.Web.UI.Page { }
}

namespace DotNetNuke.Common
{
    public static class Globals
    {
        public static string ApplicationPath => HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
    }
}

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        /// <summary>
        /// The flag is read from appSettings in this stub, while DNN reads it from the host
        /// settings it keeps in the database.
        /// </summary>
        public static bool UseFriendlyUrls => ConfigurationManager.AppSettings["UseFriendlyUrls"] == "true";
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class UrlUtils
    {
        public static string ResolveUrl(string url) => VirtualPathUtility.ToAbsolute(url);
    }

    public static class JsonExtensionsWeb
    {
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
    }
}
