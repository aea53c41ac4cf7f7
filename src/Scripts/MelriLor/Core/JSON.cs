namespace MelriLor.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    // JSON text to and from plain objects: Dictionary<string, object>, List<object>, string, long, double, bool.
    public static class JSON
    {
        public static object Deserialise(string json)
        {
            // strings stay strings, dates included
            using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToObject(JToken.ReadFrom(reader));
            }
        }

        public static string Serialise(object obj, bool pretty, bool escape)
        {
            return JsonConvert.SerializeObject(obj, pretty ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { StringEscapeHandling = escape ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default });
        }

        private static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JTokenType.Array:
                    return token.Select(ToObject).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
