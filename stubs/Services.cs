// Stand-in for the DNN Platform's localization services and its data provider.
// The data provider hands on to the database that web.config's "SiteSqlServer" names, through ADO.NET.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        public static CultureInfo GetPageLocale(PortalSettings portalSettings) => new CultureInfo(portalSettings.CultureCode);

        // The value of the key in the .resx file at the virtual path; null when the file or the key is missing.
        public static string GetString(string key, string resourceFile)
        {
            string path = HttpContext.Current.Server.MapPath(resourceFile);
            if (!File.Exists(path)) return null;
            return XDocument.Load(path).Root.Elements("data")
                .Where(d => (string)d.Attribute("name") == key)
                .Select(d => (string)d.Element("value")).FirstOrDefault();
        }
    }

    public class LocaleController
    {
        // The portal's enabled languages, from the site's "Locales" setting.
        public IList<string> GetLocales(int portalId) =>
            (ConfigurationManager.AppSettings["Locales"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }
}

namespace DotNetNuke.Data
{
    public class DataProvider
    {
        private static readonly DataProvider instance = new DataProvider();

        public static DataProvider Instance() => instance;

        // Runs the SQL with the arguments bound as @p0, @p1, ...; the reader closes the connection.
        public IDataReader ExecuteSQL(string sql, params object[] args) => Command(sql, args).ExecuteReader(CommandBehavior.CloseConnection);

        public object ExecuteScalar(string sql, params object[] args)
        {
            using (var command = Command(sql, args))
            using (command.Connection)
                return command.ExecuteScalar();
        }

        private static DbCommand Command(string sql, object[] args)
        {
            var settings = ConfigurationManager.ConnectionStrings["SiteSqlServer"];
            var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
