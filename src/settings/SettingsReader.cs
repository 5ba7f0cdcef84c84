/*
 * Each reader takes a parsed dictionary and a key and converts between numbers, strings and bools,
 * falling back to a default when the key is absent. toInt and toFloat do the per-value conversion
 * for both the scalar and the array readers. getSection is the strict one and throws when a
 * section is missing. readUnit fills the UnitTemplate fields shared by every unit entry. Each
 * template class's Init calls getSection first and then these readers over each keyed entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace settings
{
	// Base of the template classes: lenient readers for the MiniJSON config (long, double, string,
	// bool, List<object>, Dictionary<string, object>). A missing key or null gives the default.
	public class SettingsReader
	{
		public static bool getPossibleBool(Dictionary<string, object> data, string key)
		{
			object value;
			// A bool is returned as is. A string is true only for "true" in any letter case or
			// exactly "1". Any other value is compared with zero as a number, so 2 or 0.5 counts
			// as true.
			if (data == null || !data.TryGetValue(key, out value) || value == null) return false;
			if (value is bool) return (bool)value;
			if (value is string) return ((string)value).ToLowerInvariant() == "true" || (string)value == "1";
			return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
		}

		public static int getPossibleInt(Dictionary<string, object> data, string key)
		{
			object value;
			// A missing key gives 0; a key present with a null value also gives 0, through toInt.
			if (data == null || !data.TryGetValue(key, out value)) return 0;
			return toInt(value);
		}

		public static float getPossibleFloat(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value)) return 0f;
			return toFloat(value);
		}

		public static string getPossibleString(Dictionary<string, object> data, string key)
		{
			object value;
			// Non-string values are turned into text with the invariant culture, so a double 1.5
			// reads as "1.5" whatever the device locale.
			if (data == null || !data.TryGetValue(key, out value) || value == null) return null;
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static int[] getPossibleIntArray(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value)) return null;
			// A non-list value, such as a single number, gives null, not a one-element array.
			List<object> list = value as List<object>;
			if (list == null) return null;
			int[] result = new int[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = toInt(list[i]);
			return result;
		}

		public static string[] getPossibleStringArray(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value)) return null;
			List<object> list = value as List<object>;
			if (list == null) return null;
			string[] result = new string[list.Count];
			// Null items stay null rather than becoming empty strings.
			for (int i = 0; i < list.Count; i++) result[i] = list[i] == null ? null : Convert.ToString(list[i], CultureInfo.InvariantCulture);
			return result;
		}

		// Three resources (plasma, credit, influence), given as a list [p, c, i] or as a dictionary
		// keyed by index or name; always an array of 3.
		public static int[] getPossibleResources(Dictionary<string, object> data, string key)
		{
			int[] result = new int[3];
			object value;
			// A missing key or null value gives zeros, not null, so callers can index 0 to 2
			// without checks.
			if (data == null || !data.TryGetValue(key, out value) || value == null) return result;
			List<object> list = value as List<object>;
			if (list != null)
			{
				// Items past the third are ignored, and a shorter list leaves the rest at 0, so
				// [100, 50] gives {100, 50, 0}.
				for (int i = 0; i < list.Count && i < 3; i++) result[i] = toInt(list[i]);
				return result;
			}
			Dictionary<string, object> dict = value as Dictionary<string, object>;
			// Any other value type leaves all zeros.
			if (dict != null)
			{
				string[] names = { "plasma", "credit", "influence" };
				for (int i = 0; i < 3; i++)
				{
					// An index key wins over a name key: {"0": 5, "plasma": 9} gives plasma 5.
					result[i] = dict.ContainsKey(i.ToString()) ? toInt(dict[i.ToString()]) : getPossibleInt(dict, names[i]);
				}
			}
			return result;
		}

		protected static int toInt(object value)
		{
			if (value == null) return 0;
			if (value is bool) return (bool)value ? 1 : 0;
			if (value is string)
			{
				double d;
				// Strings parse as doubles and truncate toward zero, so "2.9" gives 2 and "-2.9"
				// gives -2; unparsable text gives 0.
				return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
			// MiniJSON numbers (long or double) also truncate, so 3.7 gives 3.
			return (int)Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		protected static float toFloat(object value)
		{
			if (value == null) return 0f;
			if (value is bool) return (bool)value ? 1f : 0f;
			if (value is string)
			{
				float f;
				// Unparsable text gives 0 rather than throwing.
				return float.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		protected static float[] getPossibleFloatArray(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value)) return null;
			List<object> list = value as List<object>;
			if (list == null) return null;
			float[] result = new float[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = toFloat(list[i]);
			return result;
		}

		protected static UnityEngine.Vector3 getPossibleVector3(Dictionary<string, object> data, string key)
		{
			float[] v = getPossibleFloatArray(data, key);
			// No list, or fewer than three numbers, gives the zero vector; numbers beyond the
			// third are ignored.
			if (v == null || v.Length < 3) return UnityEngine.Vector3.zero;
			return new UnityEngine.Vector3(v[0], v[1], v[2]);
		}

		protected static UnityEngine.Color getPossibleColor(Dictionary<string, object> data, string key)
		{
			float[] v = getPossibleFloatArray(data, key);
			// Fewer than three channels gives white; alpha defaults to 1 when only RGB is given.
			if (v == null || v.Length < 3) return UnityEngine.Color.white;
			return new UnityEngine.Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
		}

		protected static Dictionary<string, object> getSection(Dictionary<string, object> config, string name)
		{
			object value;
			// Unlike the other readers this throws KeyNotFoundException, so a missing section
			// stops an Init before it replaces its Templates.
			if (config == null || !config.TryGetValue(name, out value) || !(value is Dictionary<string, object>))
			{
				throw new KeyNotFoundException("config does not contain " + name + " data");
			}
			return (Dictionary<string, object>)value;
		}

		protected static Dictionary<string, object> getDict(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value)) return null;
			// A key that holds a non-dictionary value also yields null.
			return value as Dictionary<string, object>;
		}

		// The fields that every unit's entry holds (mechs and enemies alike).
		protected static void readUnit(UnitTemplate t, string id, Dictionary<string, object> data)
		{
			t.Id = id;
			t.Name = getPossibleString(data, "Name");
			t.Template = getPossibleString(data, "Template");
			t.DeathFX = getPossibleString(data, "DeathFX");
			t.DeathSFX = getPossibleString(data, "DeathSFX");
			t.XP = getPossibleInt(data, "XP");
			t.NeedsLOS = getPossibleBool(data, "NeedsLOS");
			t.DevOnly = getPossibleBool(data, "DevOnly");
		}
	}
}
