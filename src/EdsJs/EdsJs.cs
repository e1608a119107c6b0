/*
 * Holds the folder of the edsjs client scripts and a fixed bundle of the scripts path, Google key
 * and languages that the page hands to those scripts.
 */
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.EdsJs
{
    public static class EdsJs
    {
        public const string edsJsScriptsPath = "~/DesktopModules/LanraVexnews/ControlsNews/common/edsjs/";
    }

    // What the page's client scripts read from the google-signin-client_id meta tag.
    public class EdsJsSettings
    {
        /// <summary>
        /// The values are set once and never change. The languages list is stored as the reference
        /// passed in.
        /// </summary>
        public EdsJsSettings(string scriptsPath, string googleApiKey, List<string> languages)
        {
            ScriptsPath = scriptsPath;
            GoogleApiKey = googleApiKey;
            Languages = languages;
        }

        public string ScriptsPath { get; }
        public string GoogleApiKey { get; }
        public List<string> Languages { get; }
    }
}
