// Replacement for the SimpleJSON library, over System.Text.Json: JSON.Parse and a JSONNode whose
// string indexer gives a node whose Value is "" for a missing key.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement? mElement;

        internal JSONNode(JsonElement? element)
        {
            mElement = element;
        }

        public JSONNode this[string aKey]
        {
            get
            {
                if (mElement.HasValue && mElement.Value.ValueKind == JsonValueKind.Object && mElement.Value.TryGetProperty(aKey, out JsonElement child))
                    return new JSONNode(child);
                return new JSONNode(null);
            }
        }

        public string Value
        {
            get
            {
                if (!mElement.HasValue || mElement.Value.ValueKind == JsonValueKind.Null) return string.Empty;
                // Objects and arrays give their raw JSON text here, while SimpleJSON gives an
                // empty Value for them.
                return mElement.Value.ValueKind == JsonValueKind.String ? mElement.Value.GetString() : mElement.Value.GetRawText();
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument document = JsonDocument.Parse(aJSON))
                return new JSONNode(document.RootElement.Clone());
        }
    }
}
