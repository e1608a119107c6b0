/*
 * Checks the news widget end to end against one running example site, which xUnit's class fixture
 * shares across every test here. Each test picks a module by its mid query value, and that
 * module's settings in the example's data decide source, visibility, paging, template and caching.
 * It then asserts on what comes back: linked titles, markup, head resources, or rows in the event
 * log. The superuser cookie signs a request in, and the user agent chooses desktop or mobile
 * resources.
 */
using System.Text.RegularExpressions;
using Xunit;
using static ExampleSite;

public class WidgetTests : IClassFixture<ExampleSite>
{
    /// <summary>
    /// Cookie value the visibility and admin-notice tests send to request a page as a superuser.
    /// </summary>
    private const string Superuser = "signin=superuser";
    private readonly ExampleSite site;

    public WidgetTests(ExampleSite site) => this.site = site;

    [Fact]
    public void List_ShowsTheNewestItemsOfItsSourceLinkedToItsTabAndModule()
    {
        string page = site.Get("mid=1");
        Assert.Contains("<div class=\"ed_news_widget latestArticles", page);
        // Five titles is also the count the visibility and admin-notice tests use to tell that the
        // full list rendered.
        Assert.Equal(new[] { "Cup final", "Local derby", "City council", "Tennis open", "Weather" }, Titles(page));
        // The article link points at tab 5 and module 100 rather than at the requested mid=1, with
        // each & encoded as &amp; in the HTML.
        Assert.Contains("href=\"/Default.aspx?TabId=5&amp;mid=100&amp;ArticleID=1\"", page);
    }

    /// <summary>
    /// Module 3's eight titles are module 2's three events merged with module 1's five items in one
    /// order; module 5 narrows to a single item.
    /// </summary>
    [Theory]
    [InlineData(2, "Market day|Marathon|Concert")]
    [InlineData(3, "Market day|Cup final|Local derby|Marathon|City council|Tennis open|Concert|Weather")]
    [InlineData(4, "Cup final|Local derby")]
    [InlineData(5, "Local derby")]
    public void List_SelectsEventsBothAndAllCategoriesWithOrWithoutChildren(int moduleId, string titles)
    {
        Assert.Equal(titles.Split('|'), Titles(site.Get("mid=" + moduleId)));
    }

    /// <summary>
    /// Module 6 shows with no TabId or on tab 1 and hides on tab 3, module 7 the reverse; the
    /// superuser cookie brings module 6 back on tab 3.
    /// </summary>
    [Theory]
    [InlineData("mid=6", null, true)]
    [InlineData("mid=6&TabId=1", null, true)]
    [InlineData("mid=6&TabId=3", null, false)]
    [InlineData("mid=7", null, false)]
    [InlineData("mid=7&TabId=1", null, false)]
    [InlineData("mid=7&TabId=3", null, true)]
    [InlineData("mid=6&TabId=3", Superuser, true)]
    public void Visibility_ShowsTheWidgetOnlyWhereItsSettingSaysOrToAnEditor(string query, string cookie, bool shown)
    {
        string page = site.Get(query, cookie: cookie);
        Assert.Equal(shown, page.Contains("DnnModule"));
        Assert.Equal(shown, Titles(page).Length == 5);
    }

    /// <summary>
    /// Module 8 points at a source in another portal and module 9 at a module that is not news; an
    /// anonymous request to module 8 gets no panel and the five titles instead.
    /// </summary>
    [Theory]
    [InlineData(8, Superuser, "published to another portal")]
    [InlineData(9, Superuser, "is not a news module of this portal")]
    [InlineData(8, null, null)]
    public void AdminNotices_ReplaceTheListForAdminsAndSuperusersOnly(int moduleId, string cookie, string notice)
    {
        string page = site.Get("mid=" + moduleId, cookie: cookie);
        if (notice == null)
            Assert.DoesNotContain("NewsAdminPanel", page);
        else
            Assert.Matches("<div class=\"NewsAdminPanel\">[^<]*" + notice, page);
        Assert.Equal(notice == null, Titles(page).Length == 5);
    }

    [Fact]
    public void Errors_AreLoggedAndThePageStillRenders()
    {
        string page = site.Get("mid=10");
        Assert.Contains("Cup final", page);
        // The error row carries the operation name, the anonymous user ID -1 and portal 0, while
        // the page above still showed the list.
        Assert.Contains("ArgumentOutOfRangeException", site.Sql("SELECT Message FROM EventLog WHERE Operation = 'NewsOp=LanraVexPostsView.AddToPage' AND UserID = -1 AND PortalID = 0"));
    }

    /// <summary>
    /// Module 12 pages five titles two at a time, so page 3 holds only Weather; the current page is
    /// a span and every other page a link keyed by page12.
    /// </summary>
    [Theory]
    [InlineData(1, "Cup final|Local derby", "<span class=\"current\">1</span><a href=\"?mid=12&amp;page12=2\">2</a><a href=\"?mid=12&amp;page12=3\">3</a>")]
    [InlineData(2, "City council|Tennis open", "<a href=\"?mid=12&amp;page12=1\">1</a><span class=\"current\">2</span><a href=\"?mid=12&amp;page12=3\">3</a>")]
    [InlineData(3, "Weather", "<a href=\"?mid=12&amp;page12=1\">1</a><a href=\"?mid=12&amp;page12=2\">2</a><span class=\"current\">3</span>")]
    public void PageNumbers_LinkEachPageAndShowItsRange(int number, string titles, string links)
    {
        string page = site.Get("mid=12&page12=" + number);
        Assert.Equal(titles.Split('|'), Titles(page));
        Assert.Contains(links, page);
    }

    [Fact]
    public void PageNumbers_NoneForASinglePage()
    {
        string page = site.Get("mid=14");
        Assert.Equal(3, Titles(page).Length);
        Assert.DoesNotContain("news_paging", page);
    }

    /// <summary>
    /// Module 13 loads two items at a time from five: after page 1 the next load starts at item 3
    /// with 3 left, after page 2 at item 5 with 1 left, and page 3 has shown all, so no loader is
    /// written.
    /// </summary>
    [Theory]
    [InlineData(1, 3, "Showing 2 of 3 entries")]
    [InlineData(2, 5, "Showing last 1 entries")]
    [InlineData(3, 0, null)]
    public void ShowMore_CarriesTheNextRangeAndStatusUntilAllAreShown(int number, int next, string status)
    {
        string page = site.Get("mid=13&page13=" + number);
        if (status == null)
        {
            Assert.DoesNotContain("LoadingMoreNewItems_13", page);
            return;
        }
        // The script call's JSON is matched only up to modid; requestData echoes the query values
        // as strings and adds portal, tab and module as numbers.
        Assert.Contains("LoadMorePostsWhenScrollIsAppropriate({\"moduleId\":13,\"widget\":true,\"itemsFrom\":" + next + ",\"numberOfItems\":2,\"requestData\":{\"mid\":\"13\",\"page13\":\"" + number + "\",\"portalid\":0,\"tabid\":1,\"modid\":13,", page);
        Assert.Contains("\"scrollOnTop\":false", page);
        Assert.Matches("<div id=\"LoadingMoreNewItems_13\" style=\"display:none;\">.*" + status, page);
    }

    [Fact]
    public void Cache_AnswersARepeatRequestFromTheCache()
    {
        // The first two requests fill whatever caches the modules keep before the title changes.
        site.Get("mid=15");
        site.Get("mid=1");
        site.Sql("UPDATE Articles SET Title = 'Cup final, updated' WHERE ArticleID = 1");
        try
        {
            Assert.Equal("Cup final", Titles(site.Get("mid=15"))[0]);
            Assert.Equal("Cup final, updated", Titles(site.Get("mid=1"))[0]);
            // A different query string, here page15=1, gets past module 15's cached copy.
            Assert.Equal("Cup final, updated", Titles(site.Get("mid=15&page15=1"))[0]);
        }
        finally
        {
            // Restores the seeded title even when an assertion fails, since the database is shared
            // with the other tests.
            site.Sql("UPDATE Articles SET Title = 'Cup final' WHERE ArticleID = 1");
        }
    }

    [Fact]
    public void PageResources_GoIntoTheHeadOnceWithTheThemeAndTheMetaTag()
    {
        string page = site.Get("mid=16");
        // Only text before </head> is searched, so each resource counted must sit in the head
        // exactly once.
        string head = page.Substring(0, page.IndexOf("</head>"));
        foreach (string path in new[] { "jqueryui.js", "PopupAuthorInfo.css", "Carousel.js", "Skins/Dark/Dark.css", "Skins/Dark/Blue.css", "JScript.articles.js", "highslide-setup.js" })
            Assert.Single(Regex.Matches(head, Regex.Escape(path)));
        // The meta content is HTML-encoded JSON; the pattern escapes { and [ for the regex and
        // stops after the first language.
        Assert.Single(Regex.Matches(head, "<meta name=\"google-signin-client_id\" content=\"\\{&quot;ScriptsPath&quot;:&quot;/DesktopModules/LanraVexnews/ControlsNews/common/edsjs/&quot;,&quot;GoogleApiKey&quot;:&quot;example-key&quot;,&quot;Languages&quot;:\\[&quot;en-US&quot;"));
        Assert.Contains("class=\"ed_news_widget latestArticles latestArticles_style_Blue widget latestArticles_theme_Dark latestArticles_template_Gallery latestArticles_module_16\"", page);
        Assert.Contains("ShowPopupSecondaryHtml(1, 0, 16, '','true');", page);
    }

    [Theory]
    [InlineData(Desktop, "jquery.fancybox.min.js", "prett?yphoto")]
    [InlineData("Mozilla/5.0 (Linux; Android 14) Mobile Safari/537.36", "prettyPhoto.js", "fancybox")]
    public void PageResources_ChooseTheLightboxByTheDevice(string userAgent, string chosen, string other)
    {
        string page = site.Get("mid=16", userAgent);
        Assert.Contains(chosen, page);
        // (?i) makes the check case-insensitive, and prett?yphoto also matches the one-t spelling,
        // so no form of the other lightbox's name may appear.
        Assert.DoesNotMatch("(?i)" + other, page);
    }
}
