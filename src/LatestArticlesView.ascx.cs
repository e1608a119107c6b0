/*
 * Renders a "latest articles" widget for a DotNetNuke page by loading the widget's settings,
 * deciding whether the widget shows on the current tab, and writing all of its output into one
 * Literal. Page_Load either reuses a cached rendering or queries articles and events, fills an
 * HTML template through ListContentController.ListContent, and optionally counts all items for
 * pagination. AddToPage must run before LoadHtmlIntoControl on both paths, because it registers
 * the page's scripts and stylesheets and sets the wrapper CSS classes that LoadHtmlIntoControl
 * writes into the markup. GetInfiniteScrollData builds the "load more" script call and its hidden
 * status block, and the nested classes hold what gets cached.
 */
#region Imports
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Threading;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using EvriRen.Modules.LanraVexNews.Library.Core;
using EvriRen.Modules.LanraVexNews.Widgets.LatestArticles;
using System.Linq;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.ListContent;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using System.Text;
using static EvriRen.Modules.LanraVexNews.ListContent.ListContentController;
using static EvriRen.Modules.LanraVexNews.Library.Core.NewsBase;
using static EvriRen.Modules.LanraVexNews.ListContent.HtmlTemplateMeta;
#endregion

namespace EvriRen.Modules.LanraVexNews.Widgets.Controls.LatestArticles.View
{
    public class LatestArticlesView : NewsBase
    {
        #region Private Members

        /// <summary>
        /// Starts true and is cleared only by the home-page visibility rules in Page_Load; once
        /// false, the module and its container are hidden for this request.
        /// </summary>
        bool IncludeThisWidget = true;

        /// <summary>
        /// Portal-wide news settings loaded in Page_Load; AddToPage does nothing while this is
        /// still null.
        /// </summary>
        private SettingsController.NewsPortalSettings portalSettings;
        private LatestArticlesSettings widgetSettings;
        private string resxPath = null;
        /// <summary>
        /// Base path for templates, scripts, stylesheets and resx files, and the controlPath passed
        /// to the client-side load-more call.
        /// </summary>
        private string widgetControlPath = null;
        private DotNetNuke.Framework.CDefault _page;
        /// <summary>
        /// Created in Page_Load once the widget is known to be visible; AddToPage,
        /// LoadHtmlIntoControl and InfiniteScrollMeta.LoadScript all register through it.
        /// </summary>
        private ResourceManager resourceManager;
        /// <summary>
        /// Filled by AddToPage and read by LoadHtmlIntoControl for the wrapper div; it stays empty
        /// if AddToPage returns early or fails before the end.
        /// </summary>
        private string widgetCssClasses = "";

        #endregion

        #region Protected Members
        /// <summary>
        /// Receives the whole widget output: the script block, the wrapper div, the template HTML
        /// and the pagination markup, or an admin-only message.
        /// </summary>
        protected Literal ContentLiteral;
        #endregion
        #region Events

        /// <summary>
        /// Each early return leaves ContentLiteral as it is, so missing settings, a missing
        /// template or a failure all render nothing rather than a partial widget.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                widgetSettings = new LatestArticlesController().GetSettings(PortalId, ModuleId);
                if (widgetSettings == null)
                    return;

                // Users who can edit the page always see the widget, so the visibility rules apply
                // only to viewers who cannot edit it.
                if (!IsEditable)
                {
                    if (widgetSettings.Visibility == Visibility.NotOnPortalHomePage)
                    {
                        int tabId = 0;
                        // The widget is hidden when TabId is missing, not a number, or equal to
                        // the home tab. For example, with home tab 40, TabId=55 keeps it visible
                        // and TabId=40 hides it.
                        if (Request.QueryString["TabId"] == null || !int.TryParse(Request.QueryString["TabId"], out tabId) || tabId == PortalSettings.HomeTabId)
                            IncludeThisWidget = false;
                    }
                    else if (widgetSettings.Visibility == Visibility.OnlyForPortalHomePage)
                    {
                        int tabId = 0;
                        // This is the reverse of the rule above, except that a missing or
                        // unparseable TabId keeps the widget visible. Only a numeric TabId other
                        // than the home tab, such as 55 when home is 40, hides it.
                        if (Request.QueryString["TabId"] != null && int.TryParse(Request.QueryString["TabId"], out tabId) && tabId != PortalSettings.HomeTabId)
                            IncludeThisWidget = false;
                    }
                }

                if (!IncludeThisWidget)
                {
                    // Hiding both the module and its container removes the frame and title as well
                    // as the content.
                    ModuleConfiguration.Visibility = DotNetNuke.Entities.Modules.VisibilityState.None;
                    ContainerControl.Visible = false;
                    return;
                }                

                _page = (DotNetNuke.Framework.CDefault)Page;
                resourceManager = new ResourceManager(Page);

                widgetControlPath = Regex.Replace(ControlPath, CustomTokens.PortalRoot.GetToken(), CustomTokens.PortalRoot.GetToken());

                // Resx path built from the page locale, for example
                // ".../Widgets/LatestArticles/View/en-US.resx"; it is used only for the admin
                // messages below.
                resxPath = ControlPath + "Widgets/LatestArticles/View/" + Localization.GetPageLocale(PortalSettings).Name + ".resx";

                #region Show News Admin
                // Only superusers and portal administrators get these diagnostics; other users
                // fall through and simply see nothing if the settings lookup below fails.
                if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName) == true)
                {
                    try
                    {
                        // Imported widgets show a notice to admins and render no articles for
                        // them.
                        if (widgetSettings.Imported)
                        {
                            ContentLiteral.Text = "<div class=\"NewsAdminPanel\">" + Localization.GetString("ContentPublishedToAnotherPortal.Text", resxPath) + "</div>";
                            return;
                        }
                        else if (!_IsModuleValid(widgetSettings.OpenInModuleId, CustomTokens.PortalRoot.GetToken()))
                        {
                            ContentLiteral.Text = "<div class=\"NewsAdminPanel\">" + Localization.GetString("InvalidNewsModuleId.Text", resxPath) + "</div>";
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        ContentLiteral.Text = "<div class=\"NewsAdminPanel\">" + Localization.GetString("InvalidNewsModuleId.Text", resxPath) + "</div>";
                        DataAccess.LogException(ex, "NewsOp=LatestArticlesView", UserId, PortalSettings);
                        return;
                    }
                }
                #endregion

                var settingsCtrl = new SettingsController();
                portalSettings = settingsCtrl.GetPortalSettings(PortalId);
                SettingsController.NewsModuleSettings newsSettings = settingsCtrl.GetModuleSettings(portalSettings, widgetSettings.OpenInModuleId);
                // Either settings object being null ends rendering silently.
                if (portalSettings == null || newsSettings == null)
                    return;

                #region Metatags & Edsjs
                //MetaTags
                

                bool googleMetaTagFounded = false;
                // Only one google-signin-client_id meta tag is added per page, so several widgets
                // or news modules on the same page don't add duplicates.
                foreach (var control in _page.Header.Controls)
                {
                    if (control.GetType().Name == "HtmlMeta")
                    {
                        HtmlMeta metaTag = (HtmlMeta)control;
                        if (metaTag.Name == "google-signin-client_id")
                        {
                            googleMetaTagFounded = true;
                            break;
                        }
                    }
                }

                if (!googleMetaTagFounded)
                {
                    var newMetaTag = new HtmlMeta();
                    newMetaTag.Name = "google-signin-client_id";
                    // The meta content is JSON built from the EdsJs script path, the Google API
                    // key (an empty string when none is set) and the default and current portal
                    // languages.
                    newMetaTag.Content = DotNetNuke.Common.Utilities.JsonExtensionsWeb.ToJson(
                        new EvriRen.Modules.LanraVexNews.EdsJs.EdsJsSettings(
                            UrlUtils.ResolveUrl(EvriRen.Modules.LanraVexNews.EdsJs.EdsJs.edsJsScriptsPath),
                            string.IsNullOrEmpty(portalSettings.GoogleAPIKey) ? "" : portalSettings.GoogleAPIKey,
                            new List<string>() { PortalSettings.DefaultLanguage, PortalSettings.CultureCode }
                    ));
                    _page.Header.Controls.Add(newMetaTag);
                }

                // The cloned module settings, shaped by this widget's settings, drive the
                // rendering, the cache and the pagination below; the original newsSettings is used
                // only for WebP and permissions.
                SettingsController.NewsModuleSettings newsSettingsClone = settingsCtrl.GetDummyNewsModuleSettingsClone(PortalId, ModuleId, widgetSettings, newsSettings);
                #endregion
                #region Load HTML

                bool webpAccepted = false;
                if (newsSettings != null)
                {
                    // WebP is used only when the news module enables it and the browser's Accept
                    // header lists the WebP token; a request with no Accept types never gets it.
                    if (Request.AcceptTypes != null && newsSettings.EnableWebpImages == true && Request.AcceptTypes.Contains(CustomTokens.RequestAcceptWebpToken))
                        webpAccepted = true;

                }

                // The cache is built from the query string, the cloned settings, the item range,
                // the control path, the portal, the page locale and the WebP flag.
                LatestArticlesCache cache = new LatestArticlesCache(
                            Request.QueryString,
                            newsSettingsClone,
                            new CalculateListArticlesFromTo(ModuleId, Request.QueryString, widgetSettings),
                            ControlPath,
                            PortalId,
                            Localization.GetPageLocale(PortalSettings).Name,
                            webpAccepted
                 );

                // On a cache hit, AddToPage still runs because script and stylesheet registration
                // and the CSS classes are per request. Permissions, the template file and the
                // database queries are then skipped entirely.
                if (cache.IsCacheAllowed() && cache.CacheExists())
                {
                    var cachedInfo = cache.CachedValue as ListContentCacheInfo;
                    AddToPage(newsSettingsClone, cachedInfo.HtmlTemplateMeta);

                    LoadHtmlIntoControl(cachedInfo.HtmlTemplateMeta, cachedInfo.HtmlJavaScript, cachedInfo.InfiniteScrollMeta, newsSettingsClone, cachedInfo.AllItemsCountForPageing);

                    return;
                }


                PermissionsController.Permissions permissions = new PermissionsController().GetPermissions(PortalSettings, UserInfo, newsSettings);

                // Template path example: with TemplatesFolder "Default" and HtmlTemplate
                // "List.html" this maps widgetControlPath + "/Default/List.html" to a server path.
                String htmlTemplatePath = Server.MapPath(widgetControlPath + "/" + widgetSettings.TemplatesFolder + "/" + widgetSettings.HtmlTemplate);
                String articlesHtmlTemplate = EvriRen.Modules.LanraVexNews.FrameworkHelpers.FileHelper.ReadFile(htmlTemplatePath);

                // A missing or empty template file renders nothing.
                if (string.IsNullOrEmpty(articlesHtmlTemplate))
                    return;

                // Both filters stay null, so the queries are not narrowed to a single module or
                // category.
                int? moduleIdToSearch = null;
                int? categoryIdToSearch = null;

                CalculateListArticlesFromTo articleLimits = new CalculateListArticlesFromTo(ModuleId, Request.QueryString, widgetSettings);

                string categoriesForANDoperator = null;
                // With the AND option, every category ID for this module is joined into a comma
                // list such as "3,7,12", which each query and count receives as its last argument.
                // Without it, the argument is null.
                if (widgetSettings.UseANDOperatorByCategory)
                {
                    IList<EvriRen.Modules.LanraVexNews.Categories.Category> categories = new EvriRen.Modules.LanraVexNews.Categories.CategoryController().GetCategories(PortalId, "", ModuleId, widgetSettings.AutoAddChildCategories);
                    categoriesForANDoperator = string.Join(",", categories.Select(x => x.CategoryID).ToArray());
                }
                IList<Article> articles = null;
                // Both flags select articles and events together, and the articles flag alone
                // selects articles. Every other combination, including neither flag set, falls to
                // events. The count queries below repeat the same choice.
                if (widgetSettings.FilterByArticles && widgetSettings.FilterByEvents)
                {
                    articles = new ListContentController().GetAll_NoPermissions(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, articleLimits.ItemsFrom, articleLimits.ItemsTo, moduleIdToSearch, categoryIdToSearch, null, categoriesForANDoperator);
                }
                else if (widgetSettings.FilterByArticles)
                {
                    articles = new ListContentController().GetArticles_NoPermissions(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, articleLimits.ItemsFrom, articleLimits.ItemsTo, moduleIdToSearch, categoryIdToSearch, null, categoriesForANDoperator);
                }
                else
                {
                    articles = new ListContentController().GetEvents_NoPermissions(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, articleLimits.ItemsFrom, articleLimits.ItemsTo, moduleIdToSearch, categoryIdToSearch, null, categoriesForANDoperator);
                }

                // ListContent merges the fetched items into the template and exposes the resulting
                // HTML and template flags through HtmlTemplateMeta, which AddToPage, the cache and
                // LoadHtmlIntoControl all read.
                var ctrl = new ListContentController.ListContent(
                        Request,
                        PortalSettings,
                        UserInfo,
                        portalSettings,
                        newsSettingsClone,
                        permissions,
                        new UrlMeta(widgetSettings.OpenInTabId, widgetSettings.OpenInModuleId),
                        new RequestControlMeta(NewsControlType.MainNewsListing, this.TabId, this.ModuleId, widgetSettings.ShowAllCategories),
                        articles,
                        widgetControlPath,
                        Regex.Replace(LocalResourceFile, CustomTokens.PortalRoot.GetToken(), CustomTokens.PortalRoot.GetToken()),
                        articlesHtmlTemplate
                );

                // Collects jQuery-ready snippets that LoadHtmlIntoControl emits as one script
                // block before the widget markup.
                HtmlJavaScript jsString = new HtmlJavaScript();

                // This must come before LoadHtmlIntoControl, since it sets widgetCssClasses and
                // registers the scripts the template relies on.
                AddToPage(newsSettingsClone, ctrl.HtmlTemplateMeta);

                #region Secondary list

                if (ctrl.HtmlTemplateMeta.IncludeSecondaryList)
                {
                    
                        // The last argument is "true" for anonymous users (UserID -1) and "false"
                        // otherwise, written in lower case for JavaScript.
                        jsString.IncludeInJQueryReadyFunc.Add("ShowPopupSecondaryHtml(" + TabId + ", " + PortalId + ", " + ModuleId + ", '" + DotNetNuke.Common.Globals.ApplicationPath + "','" + (UserInfo.UserID == -1).ToString().ToLowerInvariant() + "');");
                    
                }

                #endregion

                #region Pagination stuff
                InfiniteScrollMeta infiniteScrollMeta = null;
                int allItemsCountPageing = 0;

                // Totals are counted without an item range (null bounds) so pagination knows the
                // full size. The count stays 0 when pagination is off.
                if (widgetSettings.IsPaginationEnabled)
                {
                	if (widgetSettings.FilterByArticles && widgetSettings.FilterByEvents)
                	{
                		allItemsCountPageing = new ListContentController().GetAll_NoPermissions_Count(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, null, null, null, categoriesForANDoperator);
                	}
                	else if (widgetSettings.FilterByArticles)
                	{
                		allItemsCountPageing = new ListContentController().GetArticles_NoPermissions_Count(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, null, null, null, categoriesForANDoperator);
                	}
                	else
                	{
                		allItemsCountPageing = new ListContentController().GetEvents_NoPermissions_Count(PortalSettings, UserInfo, widgetSettings.CommonModuleParameters, null, null, null, categoriesForANDoperator);
                	}
                }

                // Page-number pagination is rendered as server-side links in LoadHtmlIntoControl,
                // so only the load-more styles get a script call here.
                if (widgetSettings.IsPaginationEnabled && widgetSettings.MainNewsPaginationType != MainNewsPaginationType.WithPageNumbers)
                {
                    infiniteScrollMeta = GetInfiniteScrollData(newsSettingsClone, ctrl.HtmlTemplateMeta, allItemsCountPageing);
                    if (infiniteScrollMeta != null)
                        jsString.IncludeInJQueryReadyFunc.Add(infiniteScrollMeta.IncludeInJQueryReadyFunc);
                }
                #endregion

                // The stored entry keeps the count and the script snippets with the rendered
                // template, so a later cache hit can rebuild identical output without querying.
                if (cache.IsCacheAllowed())
                {
                    cache.CreateCache(new ListContentCacheInfo()
                    {
                        AllItemsCountForPageing = allItemsCountPageing,
                        HtmlJavaScript = jsString,
                        HtmlTemplateMeta = ctrl.HtmlTemplateMeta,
                        InfiniteScrollMeta = infiniteScrollMeta
                    });
                }

                LoadHtmlIntoControl(ctrl.HtmlTemplateMeta, jsString, infiniteScrollMeta, newsSettingsClone, allItemsCountPageing);

                #endregion
            }
            catch (Exception ex)
            {

                // Failures are only logged; whatever ContentLiteral holds at that point is what
                // renders.
                DataAccess.LogException(ex, "LatestArticlesView", UserId, PortalSettings);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Output order is the ready-function script, the optional AddThis script, a wrapper div
        /// carrying widgetCssClasses, the template HTML, the pagination markup, and the closing
        /// div.
        /// </summary>
        private void LoadHtmlIntoControl(HtmlTemplateMeta templateMeta, HtmlJavaScript jsInfo, InfiniteScrollMeta infiniteScrollMeta, SettingsController.NewsModuleSettings newsSettings, int allItemsCountForPageing)
        {


            StringBuilder sb = new StringBuilder();
            sb.AppendLine(jsInfo.HtmlJS);

            // Adds the AddThis sharing script only when the template uses AddThis.
            if (templateMeta.IncludeAddThis)
            {
                sb.AppendLine("<script type=\"text/javascript\" src=\"//s7.addthis.com/js/300/addthis_widget.js#pubid=" + "ADDTHIS_PUB_ID\"></script>");
            }

            sb.AppendLine("<div class=\"ed_news_widget " + widgetCssClasses + "\">");

            sb.AppendLine(templateMeta.TemplateHtml);

            #region Pagination
            if (widgetSettings.IsPaginationEnabled)
            {
            	// Suffix passed to ArticleListPaging, made from the control path followed by an
            	// underscore.
            	string pagingHtmlSuffix = widgetControlPath + "_";
            	bool useFriendlyUrls = DotNetNuke.Entities.Host.Host.UseFriendlyUrls;
            	
            	if(widgetSettings.MainNewsPaginationType == MainNewsPaginationType.WithPageNumbers)
            	{
            		// Page links are computed from the query string, the module, the total item
            		// count and the host's friendly-URL setting, with the active tab's name and ID
            		// for the link targets.
            		ArticleListPaging paging = new ArticleListPaging(Request.QueryString, ModuleId, newsSettings, allItemsCountForPageing, useFriendlyUrls, TabId, PortalSettings.ActiveTab.TabName, PortalId, pagingHtmlSuffix);
            		sb.AppendLine(paging.GetPagingHTML());
            	}
            	else if (infiniteScrollMeta != null)
            	{
            		infiniteScrollMeta.LoadScript(resourceManager, widgetControlPath);
            		sb.AppendLine(infiniteScrollMeta.Html);
            	}
            }
            #endregion

            sb.AppendLine("</div>");

            ContentLiteral.Text = sb.ToString();
        }

        /// <summary>
        /// Returns null when the cloned settings use page numbers or when all items are already
        /// listed. Otherwise it returns the load-more script call and a hidden status block, and
        /// the script call carries the current query string so the client can request the next
        /// slice.
        /// </summary>
        private InfiniteScrollMeta GetInfiniteScrollData(SettingsController.NewsModuleSettings newsSettings, HtmlTemplateMeta templateMeta, int allItemsCountForPageing)
        {
            if (newsSettings.MainNewsPaginationType == MainNewsPaginationType.WithPageNumbers)
                return null;

            CalculateListArticlesFromTo articleLimits = new CalculateListArticlesFromTo(ModuleId, Request.QueryString, widgetSettings);

            // Example: with 10 items in total and ItemsTo 10 nothing is left to load, so no
            // load-more UI is produced.
            if (allItemsCountForPageing <= articleLimits.ItemsTo)
                return null;


            String culture = null;
            // The culture goes into the request only when the thread culture differs from the
            // portal default and the portal has locales defined.
            if (PortalSettings.DefaultLanguage != Thread.CurrentThread.CurrentCulture.Name && new LocaleController().GetLocales(PortalId).Any())
            {
                culture = Thread.CurrentThread.CurrentCulture.Name;
            }


            string jsonValuesForQueryString = "{";

            var setting = new JsonSerializerSettings();
            setting.NullValueHandling = NullValueHandling.Ignore;
            setting.StringEscapeHandling = StringEscapeHandling.EscapeHtml;
            // Every named query-string value is copied into the request JSON with HTML escaping.
            // modid, portalid and tabid are skipped in any letter case because the server's own
            // values are appended below.
            foreach (string key in Request.QueryString.AllKeys)
            {
                if (string.IsNullOrEmpty(key) == false && key.ToLowerInvariant() != "modid" && key.ToLowerInvariant() != "portalid" && key.ToLowerInvariant() != "tabid")
                {
                    jsonValuesForQueryString += JsonConvert.SerializeObject(key, Formatting.None, setting) + ":" + JsonConvert.SerializeObject(Request.QueryString[key], Formatting.None, setting) + ",";
                }
            }

            InfiniteScrollMeta infiniteScrollMeta = new InfiniteScrollMeta();

            // Each copied pair ends with a comma, so appending these fixed fields always closes
            // the object as valid JSON.
            jsonValuesForQueryString +=
                "\"portalid\":" + PortalId + "," +
                "\"tabid\":" + TabId + "," +
                "\"modid\":" + ModuleId + "," +
                "\"title\":" + JsonConvert.SerializeObject(_page.Title, Formatting.None, setting) + "," +
                (string.IsNullOrEmpty(culture) ? "" : "\"culture\":\"" + culture + "\",") +
                "\"numberOfItems\":" + articleLimits.NumberOfItemsToList + "," +
                "\"loadMore\":true," + "\"openInModuleId\":" + widgetSettings.OpenInModuleId +
                "}";

            // The next slice starts at ItemsFrom + NumberOfItemsToList; for example ItemsFrom 0
            // and 10 items per load give itemsFrom 10. The loadingId matches the id of the hidden
            // div built below.
            infiniteScrollMeta.IncludeInJQueryReadyFunc =
                "LoadMorePostsWhenScrollIsAppropriate({\"moduleId\":" + ModuleId +
                    ",\"widget\":true" + ",\"itemsFrom\":" + (articleLimits.ItemsFrom + articleLimits.NumberOfItemsToList) + "," +
                    "\"numberOfItems\":" + articleLimits.NumberOfItemsToList + "," +
                    "\"requestData\":" + jsonValuesForQueryString + "," +
                    "\"controlPath\":\"" + widgetControlPath + "\"," +
                    "\"loadingId\":\"LoadingMoreNewItems_" + ModuleId + "\"," +
                    "\"scrollOnTop\":" + (newsSettings.MainNewsPaginationType == MainNewsPaginationType.ShowMoreWithScrollOnTop ? "true" : "false") +
                    ",\"includeAddThis\":" + templateMeta.IncludeAddThis.ToString().ToLower() + "," +
                    "\"instanceId\":" + ModuleId +
                    "});";

            // Example: 25 items in total and ItemsTo 10 leave 15.
            int itemsLeft = allItemsCountForPageing - articleLimits.ItemsTo;
            string resxFile = LocalizationHelper.GetResxFile(widgetControlPath + "Widgets/LatestArticles/View/ListTemplate.html.resx", newsSettings.CustomResxFolder);
            string statusText = null;
            // With 15 left and 10 per load, "Showing {1} of {0} entries" becomes "Showing 10 of 15
            // entries". With 8 left, "Showing last {0} entries" becomes "Showing last 8 entries".
            if (itemsLeft > articleLimits.NumberOfItemsToList)
            {
                // The English defaults apply only when localization returns null for the key.
                statusText = Localization.GetString("ShowingX.Text", resxFile) ?? "Showing {1} of {0} entries";
            }
            else
            {
                statusText = Localization.GetString("ShowingLastX.Text", resxFile) ?? "Showing last {0} entries";
            }
            string loadMoreText = Localization.GetString("LoadMore.Text", resxFile) ?? "Load more";

            // The block is hidden at first; its id LoadingMoreNewItems_{ModuleId} is the loadingId
            // passed to LoadMorePostsWhenScrollIsAppropriate.
            infiniteScrollMeta.Html =
                "<div id=\"LoadingMoreNewItems_" + ModuleId +
                "\" style=\"display:none;\">" +
                    "<table  width='100%'><tr>" +
                        "<td>&nbsp;" +
                            "<span><span>" +
                                string.Format(statusText, itemsLeft, articleLimits.NumberOfItemsToList) +
                            "</span>" +
                            "</span>" +
                        "</td></tr><tr><td>&nbsp;<a href='#'>" +
                            loadMoreText +
                        "</a></td></tr>" +
                    "</table>" +
                "</div>";

            return infiniteScrollMeta;
        }

        /// <summary>
        /// Registers all client assets the template needs, applies the chosen theme and style, runs
        /// an optional theme initializer, and builds widgetCssClasses. Any null input returns
        /// before widgetCssClasses is set.
        /// </summary>
        private void AddToPage(SettingsController.NewsModuleSettings newsSettings, HtmlTemplateMeta templateMeta)
        {
            if (widgetSettings == null || templateMeta == null || portalSettings == null || newsSettings == null) return;

            try
            {

                resourceManager.RegisterJqueryScript("jqueryui", Constants.ModulePath + "common/widgetassets/jqueryui/1.11.2/jqueryui.js");

                resourceManager.RegisterStyleSheet(widgetControlPath + "Widgets/LatestArticles/View/widget-not-logged-in.css");
                resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/JScript.js");
                // The author popup stylesheet is loaded only when the template shows full author
                // info and the module shows author or group profiles.
                if (templateMeta.IncludeAuthorFullInfo)
                {
                    if (newsSettings.ShowAuthorsProfile || newsSettings.ShowAuthorsGroupProfile)
                    {
                        resourceManager.RegisterStyleSheet(widgetControlPath + "Widgets/LatestArticles/View/PopupAuthorInfo.css");
                    }
                }
                // Gallery templates pull in the retina, carousel, highslide and zoom scripts plus
                // the theme's carousel stylesheet.
                if (templateMeta.IncludeGravityGallery)
                {
                    resourceManager.RegisterScript(widgetControlPath + "common/retina/1.2.0/retina.min.js");

                    if ((Request.Browser.Browser == "IE" || Request.Browser.Browser == "Internet Explorer"))
                    {

                        // The flexslider script is added here only for Internet Explorer 10 and
                        // earlier.
                        if (Request.Browser.MajorVersion <= 10)
                        {
                            resourceManager.RegisterScript(widgetControlPath + "common/flexslider/2.2.2/jquery.flexslider-min.js");
                        }
                    }

                    resourceManager.RegisterStyleSheet(widgetControlPath + "Widgets/LatestArticles/View/ImageGalleriesStyle.css");
                    resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/Carousel.js");
                    resourceManager.RegisterStyleSheet(widgetControlPath + CustomTokens.GetCarouselFlexslider().GetFullToken());
                    resourceManager.RegisterScript(widgetControlPath + CustomTokens.GetCarouselFlexslider().GetFullToken());
                    resourceManager.RegisterStyleSheet(resourceManager.ThemeClientBaseDirectory + @"newsCarouseslSlider/" + resourceManager.ThemeName + @"/CarouselStyle.css");
                    resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/highslide.js");
                    resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/highslide-setup.js");
                    resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/cloud-zoom.js");

                    EvriRen.Modules.LanraVexNews.ListContent.GravityGallerySettings gallerySettings = null;

                    // Gallery settings are read from the cache manager into the ref variable; if
                    // it stays null, no lightbox assets are added.
                    edsCacheManager.GetGravityGallerySettingsFromCache(ref gallerySettings, newsSettings.UseGalleryDefault, PortalId, ModuleId, null);

                    if (gallerySettings != null)
                    {
                        var jQueryPrettyPhotoNeeded = false;
                        var jQueryFancyBoxNeeded = false;
                        // The PrettyPhoto types always load PrettyPhoto. The mixed type loads
                        // PrettyPhoto on mobile and FancyBox on desktop, and any other type loads
                        // neither.
                        if (gallerySettings.GalleryLightbox == GravityGallerySettings.GalleryLightboxType.PretyPhoto || gallerySettings.GalleryLightbox == GravityGallerySettings.GalleryLightboxType.PretyPhotoWithThumbnails)
                        {
                            jQueryPrettyPhotoNeeded = true;
                        }
                        else if (gallerySettings.GalleryLightbox == GravityGallerySettings.GalleryLightboxType.SelectedFancyMobilePretyDesktop)
                        {
                            // A request counts as mobile if ASP.NET's browser capabilities say so
                            // or the user agent matches this case-insensitive list of phone,
                            // tablet and mobile-browser patterns.
                            if (Request.Browser.IsMobileDevice || new Regex(@"Mobile|Windows Phone|Phone|Nokia|(Google|Sony)(.)+Mobile|(HTC|HUAWEI(.)View)|((BB|bb)\d+)|Android|S60|Symbian|SymbOS|\bMIDP-|\bMOT-|\bUP\.B|\bM2T_|\bM2P_|MOTOROLA|BlackBerry|Mobile Safari|Opera Mini|\bCLDC\b|BlackBerry[0-9]{4}[a-z]{0,1}|Symbian|Windows CE|Opera (Mini|Mobi)|Cellphone|nuanceWEB|SAMSUNG|^(?:(?!ipod).)*jigs browser(?:(?!ipod).)*$|^(?:(?!.+windows phone.+lumia).)*rv:11(?:(?!ipod|tablet|bb\d+; touch).)*$|Kindle|(Silk-|(A|a)ccelerated(.+)Chrome)|(MultiDoc-For-Ch(.)+)|(iPhone)(.)+Version(.)+(Mobile|Community)(.)+[3-5]", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled).IsMatch(Request.UserAgent))
                            {
                                jQueryPrettyPhotoNeeded = true;
                            }else
                            {
                                jQueryFancyBoxNeeded = true;
                            }
                        }

                        if (jQueryPrettyPhotoNeeded)
                        {
                            resourceManager.RegisterStyleSheet(widgetControlPath + "common/jquerypretyPhoto/3.15/dist/css/prettyPhoto.css");
                            resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/highslide-setup.js");
                            resourceManager.RegisterScript(widgetControlPath + "common/jquerypretyPhoto/3.15/dist/js/prettyPhoto.js");
                            resourceManager.RegisterScript(widgetControlPath + "common/jquerypretyPhoto/3.15/dist/js/prettyPhoto.init.js");

                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/Gravity.lightBoxType.pretyphoto.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/PretyPhoto.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/GalleryInitialize.pretyphoto.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/Gravity.pretyPhoto.getItemsFromDom.js");
                        }

                        if (jQueryFancyBoxNeeded)
                        {
                            resourceManager.RegisterStyleSheet(widgetControlPath + "common/jqueryFancyBox/3.3.0/jquery.fancybox.min.css");
                            resourceManager.RegisterStyleSheet(widgetControlPath + "common/jqueryFancyBox/3.3.0/Thumbs/jquery.fancybox-thumbs.css");

                            resourceManager.RegisterScript(widgetControlPath + "common/jqueryFancyBox/3.3.0/jquery.fancybox.min.js");
                            resourceManager.RegisterScript(widgetControlPath + "common/jqueryFancyBox/3.3.0/Thumbs/jquery.fancybox-thumbs.js");

                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/Gravity.lightBoxType.fancybox.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/FancyBox.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/GalleryInitialize.fancybox.js");
                            resourceManager.ExplicitlyRegisterScript("Widgets/LatestArticles/View/Gravity.fancyBox.getItemsFromDom.js");
                        }
                    }
                }

                string selectedStyle = string.Empty;
                // Skin path example: TemplatesFolder "Default" gives
                // ".../LatestArticles/View/Default/Skins".
                string selectedSkin = @"DesktopModules/LanraVexnews/ControlsNews/Widgets/LatestArticles/View/";
                String selectedTemplate = string.Empty;
                string selectedprefix = string.Empty;

                selectedTemplate = widgetSettings.HtmlTemplate;
                selectedSkin = selectedSkin + widgetSettings.TemplatesFolder + @"/Skins";
                selectedStyle = widgetSettings.ThemeStyle;
                selectedprefix = string.Empty;

                // Without a template name, the theme is never set and widgetCssClasses stays
                // empty.
                if (string.IsNullOrEmpty(selectedTemplate)) return;
                resourceManager.SetTheme(selectedSkin);
                resourceManager.SetStyleFromFilename(selectedStyle);

                try
                {
                    // When the theme folder contains Widget.Init.cs, the code looks for a loaded
                    // assembly whose name contains "app_subcode_lanravexwidgets". It creates its
                    // WidgetInit type with the theme, paths, portal settings and user, and invokes
                    // Widget_Init with no arguments.
                    if (System.IO.File.Exists(resourceManager.ThemeServerBaseDirectory + "Widget.Init.cs"))
                    {
                        
                        if (System.IO.File.Exists(resourceManager.ThemeServerBaseDirectory + "Widget.Init.cs") || !System.IO.File.Exists(resourceManager.ThemeServerBaseDirectory + resourceManager.ThemeName + @".ascx"))
                        {
                            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                            foreach (var asm in assemblies)
                            {
                                if (asm.FullName.ToLower().Contains("app_subcode_lanravexwidgets"))
                                {
                                    var widgetInitType = asm.GetType("EvriRen_News_Assembly.WidgetInit");
                                    if (widgetInitType != null)
                                    {
                                        var widgetInit = Activator.CreateInstance(widgetInitType, resourceManager.ThemeName, resourceManager.ThemePortal, Request.PhysicalApplicationPath, Request.ApplicationPath, PortalSettings, UserInfo);
                                        widgetInitType.GetMethod("Widget_Init").Invoke(widgetInit, null);
                                        // Only the first assembly that defines the WidgetInit type
                                        // is used.
                                        break;
                                    }
                                }
                            }
                        }


                    }
                }
                catch(Exception ex)
                {
                    DataAccess.LogException(ex, "LatestArticlesView.Page_Load.Widget_Init()", UserId, PortalSettings);
                }
                
                #region Load Theme & load style sheets
                
                resourceManager.LoadThemeAndStyle();
                string styleSheetClasses = resourceManager.GenerateStyleClasses();
                // Example: theme "Dark", template "List.html", module 412 and no style classes
                // give "latestArticles widget latestArticles_theme_Dark
                // latestArticles_template_List latestArticles_module_412". A template name without
                // a dot makes Remove throw, which the catch below logs, and the classes stay
                // empty.
                widgetCssClasses = "latestArticles" +
                    (styleSheetClasses == string.Empty ? "" : " " + styleSheetClasses) +
                    " widget" +
                    " latestArticles_theme" +
                    "_" +
                    resourceManager.ThemeName +
                    " latestArticles_template_" +
                    selectedTemplate.Remove(selectedTemplate.IndexOf('.')) +
                    (string.IsNullOrEmpty(selectedprefix) ? "" : " latestArticles_prefix_" + selectedprefix) +
                    " latestArticles_module_" +
                    ModuleId.ToString();

                resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/JScript.template.js");
                // The secondary list needs flexslider and the articles script, matching the
                // ShowPopupSecondaryHtml call queued in Page_Load.
                if (templateMeta.IncludeSecondaryList)
                {
                    resourceManager.RegisterScript(widgetControlPath + "common/flexslider/2.2.2/jquery.flexslider-min.js");
                    resourceManager.RegisterScript(widgetControlPath + "Widgets/LatestArticles/View/JScript.articles.js");
                }
                #endregion
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "NewsOp=LanraVexPostsView.AddToPage", UserId, PortalSettings);
            }

        }


        #endregion
        #region Structs
        /// <summary>
        /// The unit stored by LatestArticlesCache. It holds everything needed to repeat a rendering
        /// without querying: template output, script snippets, load-more data and the total item
        /// count.
        /// </summary>
        [Serializable]
        private sealed class ListContentCacheInfo
        {
            public HtmlJavaScript HtmlJavaScript { get; set; }

            public HtmlTemplateMeta HtmlTemplateMeta { get; set; }

            public InfiniteScrollMeta InfiniteScrollMeta { get; set; }

            public int AllItemsCountForPageing { get; set; }
        }

        /// <summary>
        /// Holds the load-more script call and its hidden status block; it is cached with the
        /// rendering and turned into markup by LoadHtmlIntoControl.
        /// </summary>
        [Serializable]
        private class InfiniteScrollMeta
        {
            public string IncludeInJQueryReadyFunc { get; set; }
            public string Html { get; set; }

            public void LoadScript(ResourceManager resourceManager, string newsModuleControlPath)
            {
                // The pagination script is registered only when a load-more call was actually
                // built.
                if (string.IsNullOrEmpty(IncludeInJQueryReadyFunc) == false)
                {
                    resourceManager.RegisterScript(newsModuleControlPath + "Widgets/LatestArticles/View/JScriptSecondary.pagination.js");
                }
            }
        }

        /// <summary>
        /// Gathers jQuery-ready snippets and emits them as a single script element that runs them
        /// inside a LanraVexnews_jQuery ready handler.
        /// </summary>
        [Serializable]
        private class HtmlJavaScript
        {
            StringBuilder sbHtml;

            public string HtmlJS
            {
                get
                {
                    // Example: snippets "A();" and "B();" give "<script
                    // type=\"text/javascript\">LanraVexnews_jQuery(document).ready(function ($)
                    // {A();B();});</script>". With no snippets, the null from AddToJQueryReadyFunc
                    // concatenates as empty, leaving an empty handler.
                    return beginJsTag + beginJQueryReadyFunc + mustBeOnPage + AddToJQueryReadyFunc() + endJQueryReadyFunc + endJsTag;
                }
            }

            /// <summary>
            /// Filled by Page_Load in order, and the snippets run in that order; the list is
            /// created in the constructor, so it is never null.
            /// </summary>
            public List<string> IncludeInJQueryReadyFunc;

            private string beginJQueryReadyFunc;

            private string endJQueryReadyFunc;

            private string beginJsTag;

            private string endJsTag;

            private string mustBeOnPage;

            private String AddToJQueryReadyFunc()
            {
                // Returns null rather than an empty string; HtmlJS treats the two alike.
                if (IncludeInJQueryReadyFunc.Count == 0)
                {
                    return null;
                }


                string str = null;
                foreach (string s in IncludeInJQueryReadyFunc)
                {
                    str += s;
                }

                return str;
            }

            /// <summary>
            /// All markup fragments are fixed here, so HtmlJS depends only on the snippet list.
            /// </summary>
            public HtmlJavaScript()
            {
                sbHtml = new StringBuilder();
                IncludeInJQueryReadyFunc = new List<string>();
                beginJQueryReadyFunc = "LanraVexnews_jQuery(document).ready(function ($) {";
                endJQueryReadyFunc = "});";
                beginJsTag = "<script type=\"text/javascript\">";
                endJsTag = "</script>";
                mustBeOnPage = "";

            }


        }
        #endregion
    }
}
