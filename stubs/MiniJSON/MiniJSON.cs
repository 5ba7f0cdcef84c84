// Stand-in for the MiniJSON script: same API, handing on to System.Text.Json for parsing and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// Converts JSON text to plain .NET values and back through System.Text.Json. Deserialize drops
    /// a leading byte-order mark and parses with trailing commas allowed. ToObject then walks the
    /// element tree into dictionaries, lists, strings and bools, giving a long where a number fits
    /// one and a double otherwise; a parse error gives null. Serialize writes values recursively,
    /// with enums as numbers and with non-finite floats and unrecognised types as strings.
    /// </summary>
    public static class Json
    {
        private static readonly JsonDocumentOptions s_readOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            MaxDepth = 512,
        };

        private static readonly JsonWriterOptions s_writeOptions = new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            SkipValidation = true,
        };

        // Dictionary<string,object> for objects, List<object> for arrays, long for integers,
        // double for other numbers, string, bool, null; null on bad input.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            if (json.Length > 0 && json[0] == '\uFEFF') json = json.Substring(1);
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, s_readOptions))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, s_writeOptions))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case int i: w.WriteNumberValue(i); return;
                case long l: w.WriteNumberValue(l); return;
                case uint ui: w.WriteNumberValue(ui); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case short sh: w.WriteNumberValue(sh); return;
                case ushort us: w.WriteNumberValue(us); return;
                case byte by: w.WriteNumberValue(by); return;
                case sbyte sb: w.WriteNumberValue(sb); return;
                case decimal m: w.WriteNumberValue(m); return;
                case float f:
                    if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteStringValue(f.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case double d:
                    if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        w.WritePropertyName(entry.Key.ToString());
                        Write(w, entry.Value);
                    }
                    w.WriteEndObject();
                    return;
                case IEnumerable seq:
                    w.WriteStartArray();
                    foreach (object item in seq) Write(w, item);
                    w.WriteEndArray();
                    return;
                default:
                    w.WriteStringValue(value.ToString());
                    return;
            }
        }
    }
}
