// The stand-in's Sentry intake, for Sentry, which can't be had here: a DSN such as
// http://pegasus@127.0.0.1:5080/1 sends the program's crash reports, feedback and aircraft data
// here, and each item of each envelope goes as a JSON line into <store>/sentry.jsonl (JSON payloads
// whole, others by their size).
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

static class SentryIntake
{
    /// <summary>Maps the envelope endpoint the Sentry SDK posts to.</summary>
    public static void MapSentryIntake(this WebApplication app, string store) =>
        app.MapPost("api/{projectId}/envelope/", async (HttpRequest request) =>
        {
            using var buffer = new MemoryStream();
            await (request.Headers.ContentEncoding == "gzip" ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body).CopyToAsync(buffer);
            var data = buffer.ToArray();
            var position = 0;
            var envelope = JsonNode.Parse(Next(data, ref position, null))!;
            var lines = new StringBuilder();
            while (position < data.Length)
            {
                var header = Next(data, ref position, null);
                if (header.Length == 0) continue;
                var item = JsonNode.Parse(header)!.AsObject();
                var payload = Next(data, ref position, (int?)item["length"]);
                item["event_id"] = envelope["event_id"]?.DeepClone();
                item["received"] = DateTime.UtcNow;
                item["payload"] = payload is [(byte)'{', ..] ? JsonNode.Parse(payload) : payload.Length;
                lines.Append(item.ToJsonString()).Append('\n');
            }
            lock (store) File.AppendAllText(Path.Combine(store, "sentry.jsonl"), lines.ToString());
            return Results.Json(new { id = envelope["event_id"]?.ToString() });
        });

    // The next line, or the next length bytes, and steps over the newline after it.
    static byte[] Next(byte[] data, ref int position, int? length)
    {
        var end = length is { } n ? position + n : Array.IndexOf(data, (byte)'\n', position) is >= 0 and var i ? i : data.Length;
        var part = data[position..end];
        position = end + 1;
        return part;
    }
}
