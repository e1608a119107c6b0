// The example's host program: serves the example site on 127.0.0.1:PORT through ASP.NET's own runtime.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;

namespace LanraVexNews.Example
{
    /// <summary>
    /// Program derives from MarshalByRefObject so that the instance CreateApplicationHost builds
    /// inside the site's application domain can be called from Main's domain through a proxy.
    /// Process runs on the site's side of that proxy.
    /// </summary>
    public class Program : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            // Where BaseDirectory ends in '/', trimming that slash makes GetDirectoryName return
            // the folder above it, and that folder is served as the site root.
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            var host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
            var listener = new HttpListener();
            // args[0] is the port, so starting without an argument throws before the listener
            // starts.
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving " + site + " on http://127.0.0.1:" + args[0] + "/");
            // Requests are handled one at a time: GetContext blocks until the next request
            // arrives, and the loop never ends.
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                string page = request.Url.AbsolutePath.TrimStart('/');
                // An empty path (the site root) maps to Default.aspx, and the query is passed
                // without its '?'. Only the Accept, User-Agent and Cookie headers reach the page.
                var result = host.Process(page == "" ? "Default.aspx" : page, request.Url.Query.TrimStart('?'),
                    request.Headers["Accept"], request.UserAgent, request.Headers["Cookie"]);
                // The status is the code recorded by WorkerRequest.SendStatus, or 200 if the page
                // set none. The content type is always HTML, and the page's own response headers
                // are not copied to the listener's response.
                context.Response.StatusCode = int.Parse(result[0]);
                context.Response.ContentType = "text/html; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes(result[1]);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A null lease never expires, so the proxy that Main holds stays usable for the whole
        /// endless loop.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        // Runs in the site's application domain: the status and the body of the page.
        public string[] Process(string page, string query, string accept, string userAgent, string cookie)
        {
            var output = new StringWriter();
            var request = new WorkerRequest(page, query, output, accept, userAgent, cookie);
            // ProcessRequest may return before the page has finished. Waiting on Done until
            // EndOfRequest fires keeps a partial body from being read.
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            // Plain strings cross the application-domain boundary by value.
            return new[] { request.Status.ToString(), output.ToString() };
        }

        /// <summary>
        /// The base class supplies no browser headers. This subclass answers for the three headers
        /// captured by Main and keeps the status code.
        /// </summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string accept, userAgent, cookie;

            public WorkerRequest(string page, string query, TextWriter output, string accept, string userAgent, string cookie) : base(page, query, output)
            {
                this.accept = accept;
                this.userAgent = userAgent;
                this.cookie = cookie;
            }

            public ManualResetEvent Done { get; } = new ManualResetEvent(false);
            public int Status { get; private set; } = 200;

            /// <summary>
            /// Only the numeric code is kept; the description is dropped.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) => Status = statusCode;

            /// <summary>
            /// HeaderAccept, HeaderUserAgent and HeaderCookie are HttpWorkerRequest's known-header
            /// indexes. Every other index falls through to the base class.
            /// </summary>
            public override string GetKnownRequestHeader(int index) =>
                index == HeaderAccept ? accept : index == HeaderUserAgent ? userAgent : index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                // Done is set after the base call, so Process reads the output only once the
                // runtime has finished writing it.
                Done.Set();
            }
        }
    }

    // Does the host's part for each request: the portal, the user, and the widget module named by "mid" in its container.
    public class DefaultPage : DotNetNuke.Framework.CDefault
    {
        /// <summary>
        /// ASP.NET fills this field from the page markup control with the ID Pane. The module's
        /// container is added to it.
        /// </summary>
        protected PlaceHolder Pane;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A TabId that is missing or not a number leaves tabId at 0, so the active tab falls
            // back to 1, named Home. For example, TabId=3 gives tab 3 named Page3.
            int.TryParse(Request.QueryString["TabId"], out int tabId);
            var portal = new PortalSettings
            {
                PortalId = 0,
                AdministratorRoleName = "Administrators",
                DefaultLanguage = "en-US",
                CultureCode = "en-US",
                HomeTabId = 1,
                ActiveTab = new TabInfo { TabID = tabId > 0 ? tabId : 1, TabName = tabId > 1 ? "Page" + tabId : "Home" }
            };
            // Sign-in stand-in: the cookie signin=superuser acts as the host's superuser, who is in the admin role.
            var user = Request.Cookies["signin"]?.Value == "superuser"
                ? new UserInfo { UserID = 1, IsSuperUser = true, Roles = new[] { portal.AdministratorRoleName } }
                : new UserInfo();
            // The DnnModule panel acts as the module's container and is handed to it as
            // ContainerControl.
            var container = new Panel { CssClass = "DnnModule" };
            Pane.Controls.Add(container);
            var module = (PortalModuleBase)LoadControl("~/DesktopModules/LanraVexnews/ControlsNews/LatestArticlesView.ascx");
            // A missing mid means module 1. A mid that is not a number makes int.Parse throw.
            module.ModuleConfiguration = new ModuleInfo { PortalID = 0, TabID = portal.ActiveTab.TabID, ModuleID = int.Parse(Request.QueryString["mid"] ?? "1") };
            module.PortalSettings = portal;
            module.UserInfo = user;
            // Only the superuser sign-in makes the module editable.
            module.IsEditable = user.IsSuperUser;
            module.ContainerControl = container;
            // A control added during OnLoad catches up on its Init and Load at this call, so every
            // property above must be set before it.
            container.Controls.Add(module);
        }
    }
}
