using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace EvvaTra.Domain.Convertors
{
    /// <summary>
    /// Writes decimals as JSON strings and reads JSON numbers back into decimals.
    /// </summary>
    public class DecimalToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // Only float and integer tokens are parsed; any other token, a string included, yields
            // null.
            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            {
                return token.ToObject<decimal>();
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // ToString uses the current culture, so 12.50m may be written as "12.50" or "12,50".
            writer.WriteValue(value.ToString());
        }
    }
}
