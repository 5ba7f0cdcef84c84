using System;
using System.Collections.Generic;
using MiniJSON;
using net;
using UnityEngine;

namespace utils
{
    // The game configuration: one JSON object, config.<revision>.json.gz on the configuration CDN,
    // keyed by the manifest revision like the localization file, and kept in the StringCache so a
    // later start with the same revision reads it from disk. OnConfigReady and OnConfigFailure are
    // assigned before init; with no failure handler the client is disabled.
    public class ConfigManager
    {
        public delegate void Callback();

        public static Callback OnConfigReady;
        public static Callback OnConfigFailure;

        private static string m_filename;
        private static string m_url;
        private static Dictionary<string, object> m_config;

        public static void init()
        {
            m_filename = "config." + ManifestManager.revision + ".json.gz";

            if (StringCache.Exists(m_filename))
            {
                // A cached copy that no longer parses is dropped and fetched again.
                if (parse(StringCache.Get(m_filename)))
                {
                    ready();
                    return;
                }

                Logger.Crash("[ConfigManager] cached " + m_filename + " did not parse, downloading it");
                StringCache.Delete(m_filename);
            }

            download();
        }

        // The answer to the mobile-data prompt (SplashScreenController.ShowNetTypeHint): the
        // player agreed to download the configuration over mobile data.
        public static void MobiledataDownloadConfig()
        {
            if (m_filename == null)
            {
                m_filename = "config." + ManifestManager.revision + ".json.gz";
            }

            download();
        }

        // The whole configuration, section by section; null before it has loaded and after destroy.
        public static Dictionary<string, object> config
        {
            get { return m_config; }
        }

        // The "assets" section: each asset bundle's name with its version, e.g. {"ui": 12}. Empty
        // when the configuration has none.
        public static Dictionary<string, object> Assets
        {
            get
            {
                if (m_config != null && m_config.ContainsKey("assets"))
                {
                    Dictionary<string, object> assets = m_config["assets"] as Dictionary<string, object>;
                    if (assets != null)
                    {
                        return assets;
                    }
                }
                return new Dictionary<string, object>();
            }
        }

        // Drops the configuration once the templates have been built from it.
        public static void destroy()
        {
            m_config = null;
        }

        private static void download()
        {
            m_url = Global.CONFIG_CDN_URL + m_filename;
            HttpClient client = HttpClient.create(m_url);
            client.OnSuccess += onDownloadSuccess;
            client.OnFailure += onDownloadFailure;
        }

        private static void onDownloadSuccess(string data, Dictionary<string, string> headers)
        {
            if (parse(data))
            {
                StringCache.Set(m_filename, data);
                ready();
            }
            else
            {
                Logger.Crash("[ConfigManager] failed to parse " + m_filename);
                // The message is null here, so the log shows an empty error.
                onDownloadFailure(null, null);
            }
        }

        private static void onDownloadFailure(string message, Dictionary<string, string> headers)
        {
            Logger.Crash("[ConfigManager] failed to load " + m_url + " error=" + message);

            if (OnConfigFailure != null)
            {
                OnConfigFailure();
            }
            else
            {
                UI.Fatals.ClientDisabled();
            }
        }

        // Only a JSON object is a configuration.
        private static bool parse(string data)
        {
            if (data == null)
            {
                return false;
            }

            m_config = Json.Deserialize(data) as Dictionary<string, object>;
            return m_config != null;
        }

        private static void ready()
        {
            if (OnConfigReady != null)
            {
                OnConfigReady();
            }
        }
    }
}
