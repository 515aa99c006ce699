/*
 * Json.NET converter for string-typed members that accepts any JSON token. A string stays as it
 * is, null and {} become "", and other objects, arrays, numbers and booleans become their compact
 * JSON text. For example, {"a":1} becomes the string {"a":1}. Writing emits the value unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NFBLibrary.Util
{
    class ConvertObjJsonToString : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(string));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                return reader.Value?.ToString();
            }

            if (reader.TokenType == JsonToken.Null)
            {
                return "";
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                JObject jObj = JObject.Load(reader);
                // An object with no properties is treated like null.
                if (!jObj.HasValues)
                {
                    return "";
                }
                return jObj.ToString(Newtonsoft.Json.Formatting.None);
            }

            // An array, number or boolean is read whole and kept as its JSON text.
            return JToken.Load(reader).ToString(Newtonsoft.Json.Formatting.None);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
