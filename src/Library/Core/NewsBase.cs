/*
 * Declares the shared enums, the module's base path and its template tokens. NewsBase, the base
 * class for the news controls, carries a gallery cache manager and checks a module id against the
 * Settings table.
 */
using System;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews.Library.Core
{
    public enum Visibility { Always, OnlyForPortalHomePage, NotOnPortalHomePage }

    public enum MainNewsPaginationType { WithPageNumbers, ShowMore, ShowMoreWithScrollOnTop }

    public enum NewsControlType { MainNewsListing }

    public static class Constants
    {
        public const string ModulePath = "~/DesktopModules/LanraVexnews/ControlsNews/";
    }

    public static class CustomTokens
    {
        public class Token
        {
            private readonly string name;
            private readonly string path;

            public Token(string name, string path)
            {
                this.name = name;
                this.path = path;
            }

            /// <summary>
            /// Templates write a token as its name between percent signs, e.g. %PortalRoot%.
            /// GetFullToken gives the path it is replaced by.
            /// </summary>
            public string GetToken() => "%" + name + "%";

            public string GetFullToken() => path;
        }

        /// <summary>
        /// A request whose Accept header carries this type takes WebP images.
        /// </summary>
        public const string RequestAcceptWebpToken = "image/webp";

        public static readonly Token PortalRoot = new Token("PortalRoot", "Portals/0/");

        /// <summary>
        /// Each call builds a new Token.
        /// </summary>
        public static Token GetCarouselFlexslider() => new Token("CarouselFlexslider", "common/flexslider/2.2.2/flexslider");
    }

    public class NewsBase : PortalModuleBase
    {
        protected EdsCacheManager edsCacheManager = new EdsCacheManager();

        // Whether the module is a news module of this portal.
        protected bool _IsModuleValid(int moduleId, string portalRootToken)
        {
            // The module counts as valid when at least one Settings row of kind news exists for it
            // in the control's own PortalId.
            return Convert.ToInt32(DataProvider.Instance().ExecuteScalar(
                "SELECT COUNT(*) FROM Settings WHERE PortalID = @p0 AND ModuleID = @p1 AND Kind = 'news'", PortalId, moduleId)) > 0;
        }
    }
}
