/*
 * A token counts as empty when it is null, a JSON null, an empty array, an empty object or an
 * empty string; every other token type counts as non-empty.
 */
using Newtonsoft.Json.Linq;

namespace Sytebex.UnityCommon.Json
{
    public static class JsonExtensions
    {
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) || ((token.Type == JTokenType.Array) && !token.HasValues) ||
                   ((token.Type == JTokenType.Object) && !token.HasValues) ||
                   ((token.Type == JTokenType.String) && token.ToString() == string.Empty) ||
                   (token.Type == JTokenType.Null);
        }
    }
}
