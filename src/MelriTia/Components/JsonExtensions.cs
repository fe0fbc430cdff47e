/*
 * Treats a JSON token as empty when it is null, a JSON null, an array or object with no children,
 * or a string with empty text.
 */
using Newtonsoft.Json.Linq;

namespace MelriTia.Components
{
    public static class JsonExtensions
    {
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == string.Empty) ||
                   (token.Type == JTokenType.Null);
        }
    }
}
