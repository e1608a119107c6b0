/*
 * Reads files, picks a custom copy of a resx file, and writes script and stylesheet tags into the
 * page head. ResourceManager records each resource in page.Items, so every module instance on one
 * page shares one record and each resource is written once per request. SetTheme and
 * SetStyleFromFilename must run before LoadThemeAndStyle and GenerateStyleClasses, which read the
 * folders and names they set.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using EvriRen.Modules.LanraVexNews.Library.Core;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class FileHelper
    {
        /// <summary>
        /// A missing file gives null rather than an exception.
        /// </summary>
        public static string ReadFile(string path) => File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static class LocalizationHelper
    {
        // The custom folder's copy of the resx file where it exists, else the file itself.
        public static string GetResxFile(string resxPath, string customResxFolder)
        {
            if (string.IsNullOrEmpty(customResxFolder))
                return resxPath;
            // Only the file name of resxPath is kept. For example, folder "~/Custom" and
            // "~/App_LocalResources/View.ascx.resx" give "~/Custom/View.ascx.resx".
            string custom = VirtualPathUtility.AppendTrailingSlash(customResxFolder) + VirtualPathUtility.GetFileName(resxPath);
            // MapPath needs a current HTTP request.
            return File.Exists(HttpContext.Current.Server.MapPath(custom)) ? custom : resxPath;
        }
    }

    // Puts scripts and stylesheets into the page head, each once for the page; and the widget's theme and style.
    public class ResourceManager
    {
        private readonly Page page;
        private string styleName;

        public ResourceManager(Page page)
        {
            this.page = page;
        }

        public string ThemeName { get; private set; }
        // Whether the theme comes from the portal's folder rather than the module's.
        public bool ThemePortal { get; private set; }
        public string ThemeServerBaseDirectory { get; private set; }
        public string ThemeClientBaseDirectory { get; private set; }

        /// <summary>
        /// The key is the name, not the path, so a second path under a name already registered is
        /// skipped.
        /// </summary>
        public void RegisterJqueryScript(string name, string path) => Register("script " + name, path, true);

        /// <summary>
        /// Keying on the resolved URL makes "~/x.js" and its resolved form count as one script.
        /// </summary>
        public void RegisterScript(string path) => Register("script " + page.ResolveUrl(path), path, true);

        public void RegisterStyleSheet(string path) => Register("style " + page.ResolveUrl(path), path, false);

        public void ExplicitlyRegisterScript(string modulePath) => RegisterScript(Constants.ModulePath + modulePath);

        public void SetTheme(string skinsFolder)
        {
            // The prefix check is case-sensitive.
            ThemePortal = skinsFolder.StartsWith("Portals/");
            ThemeClientBaseDirectory = page.ResolveUrl("~/" + skinsFolder + "/");
            // The trailing "/" lets css file names be appended directly to the physical folder.
            ThemeServerBaseDirectory = page.Server.MapPath(ThemeClientBaseDirectory) + "/";
        }

        // fileName: Theme/Style.css
        public void SetStyleFromFilename(string fileName)
        {
            // For example, "Blue/Dark.css" gives theme "Blue" and style "Dark".
            ThemeName = Path.GetDirectoryName(fileName);
            styleName = Path.GetFileNameWithoutExtension(fileName);
        }

        // The theme's own stylesheet and the style's, where they exist.
        public void LoadThemeAndStyle()
        {
            // Adds Blue/Blue.css, then Blue/Dark.css. Each file's existence is checked on disk,
            // but it is registered by its client URL.
            foreach (string css in new[] { ThemeName + "/" + ThemeName + ".css", ThemeName + "/" + styleName + ".css" })
                if (File.Exists(ThemeServerBaseDirectory + css))
                    RegisterStyleSheet(ThemeClientBaseDirectory + css);
        }

        /// <summary>
        /// For example, style "Dark" gives the class latestArticles_style_Dark.
        /// </summary>
        public string GenerateStyleClasses() => string.IsNullOrEmpty(styleName) ? "" : "latestArticles_style_" + styleName;

        private void Register(string key, string path, bool script)
        {
            // page.Items lasts for one request, so the record starts empty on each request.
            var registered = page.Items["LanraVexNews.Resources"] as HashSet<string>;
            if (registered == null)
                page.Items["LanraVexNews.Resources"] = registered = new HashSet<string>();
            // HashSet.Add returns false for a key already present, which skips the duplicate.
            if (!registered.Add(key))
                return;
            // Attribute-encoding keeps quotes and ampersands in the URL inside the attribute.
            // page.Header exists only when the page's head runs at the server.
            string url = HttpUtility.HtmlAttributeEncode(page.ResolveUrl(path));
            page.Header.Controls.Add(new LiteralControl(script
                ? "<script type=\"text/javascript\" src=\"" + url + "\"></script>\n"
                : "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + url + "\" />\n"));
        }
    }
}
