// Stand-in for the JSON reader of the mpv wrapper library (libmpv.Json), which is not part of this
// program's source. It hands on to System.Text.Json, leniently: public fields and properties are read by
// their JSON names in any case, numbers may come as texts ("12") and texts as numbers or booleans, and an
// object-typed slot gets plain .NET values (string, long, double, bool, List<object>,
// Dictionary<string, object>) instead of JsonElement.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace libmpv.Json
{
    public static class JsonSerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            AllowTrailingCommas = true,
            Converters = { new LenientStringConverter(), new PlainObjectConverter() }
        };

        public static T DeserializeObject<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, Options);

        /// <summary>A text slot takes a number or boolean as its JSON text, and an object or list as its raw JSON.</summary>
        private sealed class LenientStringConverter : JsonConverter<string>
        {
            public override bool HandleNull => true;

            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Null:
                        return null;
                    case JsonTokenType.String:
                        return reader.GetString();
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                        return reader.GetBoolean() ? "true" : "false";
                    default:
                        using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                        {
                            return document.RootElement.GetRawText();
                        }
                }
            }

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value);
        }

        private sealed class PlainObjectConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                {
                    return ToPlain(document.RootElement);
                }
            }

            private static object ToPlain(JsonElement element)
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String:
                        return element.GetString();
                    case JsonValueKind.Number:
                        return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
                    case JsonValueKind.True:
                        return true;
                    case JsonValueKind.False:
                        return false;
                    case JsonValueKind.Array:
                        var list = new List<object>();
                        foreach (JsonElement item in element.EnumerateArray()) list.Add(ToPlain(item));
                        return list;
                    case JsonValueKind.Object:
                        var map = new Dictionary<string, object>();
                        foreach (JsonProperty property in element.EnumerateObject()) map[property.Name] = ToPlain(property.Value);
                        return map;
                    default:
                        return null;
                }
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options) =>
                System.Text.Json.JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
        }
    }
}
