// Stand-in for Jayrock.Json (not served by any registry here). It holds only the members that
// ReadSaveSettingsVPac calls and hands the JSON reading and writing on to Newtonsoft.Json.
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jayrock.Json
{
    /// <summary>A JSON object whose names keep the order in which they were set.</summary>
    public class JsonObject : OrderedDictionary
    {
        /// <summary>The compact JSON text of the object.</summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    public class JsonArray : ArrayList
    {
    }

    public class JsonTextWriter
    {
        internal readonly Newtonsoft.Json.JsonTextWriter Inner;

        public JsonTextWriter(TextWriter writer)
        {
            Inner = new Newtonsoft.Json.JsonTextWriter(writer);
        }

        public bool PrettyPrint
        {
            get { return Inner.Formatting == Formatting.Indented; }
            set { Inner.Formatting = value ? Formatting.Indented : Formatting.None; }
        }

        /// <summary>Flushes this writer and the TextWriter under it.</summary>
        public void Flush()
        {
            Inner.Flush();
        }

        public void Close()
        {
            Inner.Close();
        }
    }

    public class JsonTextReader
    {
        internal readonly Newtonsoft.Json.JsonTextReader Inner;

        public JsonTextReader(TextReader reader)
        {
            // Strings stay strings: a value that looks like a date is not turned into one.
            Inner = new Newtonsoft.Json.JsonTextReader(reader) { DateParseHandling = DateParseHandling.None };
        }

        public void Close()
        {
            Inner.Close();
        }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        /// <summary>Writes a tree of JsonObject, JsonArray, numbers, strings and booleans.</summary>
        public static void Export(object value, JsonTextWriter writer)
        {
            JsonSerializer.CreateDefault().Serialize(writer.Inner, value);
        }

        /// <summary>Reads one JSON value: objects become JsonObject, arrays JsonArray.</summary>
        public static object Import(JsonTextReader reader)
        {
            return FromToken(JToken.ReadFrom(reader.Inner));
        }

        private static object FromToken(JToken token)
        {
            var jObject = token as JObject;
            if (jObject != null)
            {
                var result = new JsonObject();
                foreach (var property in jObject.Properties())
                {
                    result[property.Name] = FromToken(property.Value);
                }
                return result;
            }
            var jArray = token as JArray;
            if (jArray != null)
            {
                var result = new JsonArray();
                foreach (var item in jArray)
                {
                    result.Add(FromToken(item));
                }
                return result;
            }
            return ((JValue)token).Value;
        }
    }
}
