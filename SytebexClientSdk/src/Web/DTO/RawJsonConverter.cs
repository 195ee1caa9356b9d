/*
 * Json.NET converter that lets a string field hold raw JSON: writing emits the string's text
 * unquoted, and reading captures a JSON object back as text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sytebex.ClientSdk.Web.DTO
{
    public class RawJsonConverter : JsonConverter
    {
        [Sytebex.Core.Utils.PreserveAttribute]
        public RawJsonConverter()
        {
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of {"a":1} is written as the object {"a":1}, not as a quoted string.
            writer.WriteRawValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load needs the current token to be an object, and ToString returns it
            // indented.
            var o = JObject.Load(reader);
            return o.ToString();
        }
    
        public override bool CanConvert(Type objectType)
        {
            return typeof(string).IsAssignableFrom(objectType);
        }

        public override bool CanRead
        {
            get { return true; }
        }
    }
}
