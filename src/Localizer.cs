/*
 * Loads localized strings as page and label pairs and answers lookups for the rest of the client.
 * init builds a file name from the language plus a stored namespace or the manifest revision, and
 * chooses a culture for number formatting. It then parses a cached copy or downloads one. Success
 * calls OnComplete; a failed load or parse calls OnFailure, or without one a client-disabled
 * fatal. Lookups made before any data has loaded fall back to bundled defaults kept under the
 * internal page. All state is static and shared.
 */
using utils;
using net;
using Platform;
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using System;
using utils;
using System.Globalization;

public class Localizer
{
    public delegate void Callback();

    public static Callback OnComplete;
    public static Callback OnFailure;
    public const string INTERNAL = "internal";

    private static string m_namespace = string.Empty;
    private static string m_filename;
    private static string m_url;
    private static CultureInfo m_cultureInfo;

    private static bool m_ready = false;
    private static Dictionary<string, Dictionary<string, string>> m_data;

    public static void init()
    {
        if (PlayerPrefs.HasKey("namespace"))
        {
            string ns = PlayerPrefs.GetString("namespace");
            if (ns != null && ns.Length > 0) m_namespace = ns;
        }

        // With no namespace and revision 42 the name becomes zh.42.json.gz; with namespace beta it
        // becomes zh.beta.json.gz.
        if (m_namespace.Length > 0)
        {
            m_filename = systemLanguage + "." + m_namespace + ".json";
        }
        else
        {
            m_filename = systemLanguage + "." + ManifestManager.revision + ".json";
        }

        m_filename += ".gz";

        try
        {
            // Platform locales use underscores while culture names use hyphens, so en_US becomes
            // en-US; a failure in either the lookup or the probe format falls back to the
            // invariant culture.
            string locale = Platform.LocaleManager.getCurrentLocale().Replace("_", "-");
            m_cultureInfo = CultureInfo.GetCultureInfo(locale);
            // quick test for unsupported culture on iOS
            formatNumber(1234.5f);
        }
        catch (Exception e)
        {
            m_cultureInfo = CultureInfo.InvariantCulture;
        }

        // A cached copy is parsed at once, so OnComplete can fire inside init; otherwise the
        // result arrives later through the client callbacks.
        if (StringCache.Exists(m_filename))
        {
            parse(StringCache.Get(m_filename));
        }
        else
        {
            m_url = Global.LOCALE_CDN_URL + m_filename;
            HttpClient client = HttpClient.create(m_url);
            client.OnSuccess += onDownloadSuccess;
            client.OnFailure += onDownloadFailure;
        }
    }

    /// <summary>
    /// Takes the language's section from the bundled file, or zh when that language is absent, and
    /// files it under the internal page.
    /// </summary>
    private static void init_defaults()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Configuration/locale.json");
        object parsed = MiniJSON.Json.Deserialize(textAsset.text) as object;

        if (parsed is Dictionary<string, object>)
        {
            Dictionary<string, object> parsedDefaults = parsed as Dictionary<string, object>;
            string lang = parsedDefaults.ContainsKey(systemLanguage) ? systemLanguage : "zh";

            if (parsedDefaults.ContainsKey(lang))
            {
                Dictionary<string, object> outer = new Dictionary<string, object>();
                outer.Add(INTERNAL, parsedDefaults[lang]);
                consume(outer);
            }
        }
    }

    public static string systemLanguage
    {
        get
        {
            return "zh";
        }
    }

    public static bool ready
    {
        get { return m_ready; }
    }

    public static void destroy()
    {
        m_ready = false;
        m_data = null;
    }

    private static void onDownloadSuccess(string data, Dictionary<string, string> headers)
    {
        parse(data);
    }

    private static void onDownloadFailure(string message, Dictionary<string, string> headers)
    {
        Logger.Crash("[Localizer] could not load " + m_url + " error=" + message);

        // A handler registered on OnFailure takes over; without one the client is disabled.
        if (OnFailure != null) OnFailure();
        else UI.Fatals.ClientDisabled();
    }

    private static void parse(string data)
    {
        object parsed = MiniJSON.Json.Deserialize(data);

        if (parsed is Dictionary<string, object>)
        {
            consume(parsed);
        }

        // A payload that is not a JSON object takes the same path as a failed download.
        if (!(parsed is Dictionary<string, object>) || m_data == null)
        {
            Logger.Crash("[Localizer] failed to parse " + m_filename);
            onDownloadFailure(null, null);
        }
        else
        {
            // for reinstall
            if (!StringCache.Exists(m_filename))
            {
                StringCache.Set(m_filename, data);
            }

            m_ready = true;
            OnComplete();
        }
    }

    /// <summary>
    /// Merges into m_data rather than replacing it: new pages are added and existing labels are
    /// overwritten, so downloaded text overrides defaults on the same page. Each page value must be
    /// a JSON object or the cast throws; label values are stored through ToString.
    /// </summary>
    private static void consume(object parsed)
    {
        if (m_data == null) m_data = new Dictionary<string, Dictionary<string, string>>();

        Dictionary<string, object> outer = parsed as Dictionary<string, object>;

        foreach (string page in outer.Keys)
        {
            if (!m_data.ContainsKey(page)) m_data[page] = new Dictionary<string, string>();
            Dictionary<string, object> inner = (Dictionary<string, object>)outer[page];

            foreach (string label in inner.Keys)
            {
                m_data[page][label] = inner[label].ToString();
            }
        }
    }

    public static Dictionary<string, string> sub(string key, string val)
    {
        Dictionary<string, string> all = new Dictionary<string, string>();
        all.Add(key, val);
        return all;
    }

    /// <summary>
    /// Accepts section:label; text after a second colon is ignored, and a symbol without a colon is
    /// never found.
    /// </summary>
    public static bool exists(string symbol)
    {
        if (symbol.Contains(":"))
        {
            string[] parts = symbol.Split(':');
            return exists(parts[0], parts[1]);
        }
        else
        {
            return false;
        }
    }

    public static bool exists(string section, string label)
    {
        if (m_data == null)
        {
            // Loading bundled defaults here means lookups made before any load still see the
            // internal page.
            init_defaults();
        }

        return m_data != null && m_data.ContainsKey(section) && m_data[section].ContainsKey(label);
    }

    /// <summary>
    /// Splits the symbol as exists does; returns null for a symbol without a colon or a missing
    /// entry.
    /// </summary>
    public static string lookup(string symbol, Dictionary<string, string> substitutions = null)
    {
        if (symbol.Contains(":"))
        {
            string[] parts = symbol.Split(':');
            return lookup(parts[0], parts[1], substitutions);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Each {key} is replaced by its value in turn, then a literal backslash followed by n becomes
    /// a newline: You have {n} gems with sub("n","3") gives You have 3 gems. A missing entry
    /// returns null, not the key.
    /// </summary>
    public static string lookup(string section, string label, Dictionary<string, string> substitutions = null)
    {
        if (exists(section, label))
        {
            string text = m_data[section][label];

            if (substitutions != null)
            {
                foreach (string key in substitutions.Keys)
                {
                    text = text.Replace("{" + key + "}", substitutions[key]);
                }
            }

            return text.Replace("\\n", "\n");
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// The default format N0 groups digits and shows no decimals, so 1234567 reads 1,234,567 under
    /// en-US; the int overload converts to float, so integers above 16777216 can be rounded.
    /// </summary>
    public static string formatNumber(float value, string overrideFormat = "N0")
    {
        return value.ToString(overrideFormat, m_cultureInfo);
    }
    public static string formatNumber(int value)
    {
        return formatNumber(value, "N0");
    }
}
