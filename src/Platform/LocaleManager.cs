/*
 * Reads the device's default Java Locale through JNI and returns either a language code or a
 * language_country string, with fixed fallbacks.
 */
using UnityEngine;

namespace Platform
{
  public static class LocaleManager
  {
    public static string getCurrentLocale()
    { 
      string language = null;
      string country = null;

      using(AndroidJavaClass clazz = new AndroidJavaClass("java.util.Locale"))
      {
        using(AndroidJavaObject defLocale = clazz.CallStatic<AndroidJavaObject>("getDefault"))
        {
          language = defLocale.Call<string>("getLanguage");
          country = defLocale.Call<string>("getCountry");
        }
      }

      // A null language becomes "en", and the country falls back to "US" only in that case. A
      // known language with a null country therefore returns the language alone.
      if (language == null)
      {
        language = "en";

        if (country == null)
        {
          country = "US";
        }
      }
      else if (language == "in")
      {
        // Java's Locale reports Indonesian with the legacy code "in", so it is rewritten here;
        // "in" with country "ID" returns "id_ID".
        language = "id";
      }

      if (country == null)
      {
        return language;
      }

      return language + "_" + country;
    }

    /// <summary>
    /// Uses the same lookup and fallbacks as getCurrentLocale but returns only the language code.
    /// </summary>
    public static string getPreferredLanguage()
    {
      string language = null;

      using(AndroidJavaClass clazz = new AndroidJavaClass("java.util.Locale"))
      {
        using(AndroidJavaObject defLocale = clazz.CallStatic<AndroidJavaObject>("getDefault"))
        {
          language = defLocale.Call<string>("getLanguage");
        }
      }

      if (language == null)
      {
        language = "en";
      }
      else if (language == "in")
      {
        language = "id";
      }

      return language;
    }
  }
}
