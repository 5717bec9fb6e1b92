/*
 * Reads a sounds map that may arrive either as a JSON object keyed by name or as an array when
 * there is no data, and always returns a dictionary. Write serializes the dictionary normally, so
 * output is always an object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Helpers;

public class BookingSoundsJsonConverter : JsonConverter<Dictionary<string, BookingSoundDto>>
{
    public override Dictionary<string, BookingSoundDto>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.StartArray)
        {
            // Data is empty and serializer sent "[]" - just consume it
            reader.Read();
            // Stops with the reader on the EndArray token, which is where a converter has to leave
            // it. Any elements before that are read past and discarded.
            while (reader.TokenType != JsonTokenType.EndArray)
            {
                reader.Read();
            }
            return new Dictionary<string, BookingSoundDto>();
        }

        if (reader.TokenType == JsonTokenType.StartObject)
        {
            // Hands the object to the default dictionary handling; the ?? [] keeps the result
            // non-null.
            return JsonSerializer.Deserialize<Dictionary<string, BookingSoundDto>>(ref reader, options) ?? [];
        }

        // Any other token, such as a string or number, fails the whole deserialization.
        throw new JsonException("Unexpected JSON type for 'sounds'");
    }

    public override void Write(Utf8JsonWriter writer, Dictionary<string, BookingSoundDto> value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}
