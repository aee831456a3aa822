/*
 * Newtonsoft.Json converter that writes an IPAddress as its string form and reads it back by
 * parsing that string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    public class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IPAddress addr = (IPAddress)value;

            writer.WriteValue(addr.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken addr = JToken.Load(reader);
            // Catches a JSON null before it reaches IPAddress.Parse, which throws FormatException
            // on text that is not an address.
            if (addr.Type == JTokenType.Null)
                return null;

            return IPAddress.Parse(addr.Value<string>());
        }
    }
}
