using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public static class JObjectExtensions
    {
        /// <summary>
        /// The field converted to T, or default(T) when the field is missing or null.
        /// </summary>
        public static T ValueOrDefault<T>(this JObject jObject, string key)
        {
            JToken token = jObject[key];

            if (token == null || token.Type == JTokenType.Null)
            {
                return default;
            }

            return token.Value<T>();
        }
    }
}
