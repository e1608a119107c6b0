/*
 * Runs the example site as a separate process on a loopback port, and gives tests ways to fetch
 * its Default.aspx pages, read the linked titles and query its SQLite database directly. The
 * constructor blocks until the site answers, so every later Get or Sql call reaches a running
 * host. The root folder and port found there are shared by all later calls, and Dispose ends the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

// Starts the example (README's start command, built already) with a fresh database, and requests its pages as a browser would.
public sealed class ExampleSite : IDisposable
{
    public const string Desktop = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0";
    private readonly Process host;
    private readonly string root;
    private readonly int port;

    public ExampleSite()
    {
        root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries' folder to the first ancestor that holds an example
        // folder.
        while (!Directory.Exists(Path.Combine(root, "example")))
            root = Path.GetDirectoryName(root);
        // Binding to port 0 lets the OS pick a free port, which is released again so the started
        // site can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("bash", "example/start " + port) { WorkingDirectory = root, UseShellExecute = false };
        start.EnvironmentVariables["SKIP_BUILD"] = "1";
        host = Process.Start(start);
        // Polls the first widget page once a second; the filter lets a WebException through after
        // the attempt with i = 120, so startup gets about two minutes before the constructor
        // throws.
        for (int i = 0; ; i++)
            try { Get("mid=1"); break; }
            catch (WebException) when (i < 120) { Thread.Sleep(1000); }
    }

    public string Get(string query, string userAgent = Desktop, string cookie = null)
    {
        using (var client = new WebClient())
        {
            client.Headers["User-Agent"] = userAgent;
            client.Headers["Accept"] = "text/html,image/webp";
            if (cookie != null) client.Headers["Cookie"] = cookie;
            return client.DownloadString("http://127.0.0.1:" + port + "/Default.aspx?" + query);
        }
    }

    // The titles the widget links, in order.
    public static string[] Titles(string page) =>
        Regex.Matches(page, @"ArticleID=\d+"">([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

    public string Sql(string sql)
    {
        // The SQL goes to the sqlite3 command line inside double quotes, so statements must use
        // single-quoted strings; the result is sqlite3's raw standard output.
        var run = Process.Start(new ProcessStartInfo("sqlite3", "example/App_Data/news.db \"" + sql + "\"") { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        return output;
    }

    public void Dispose() => host.Kill();
}
