// Stand-in for the Discord client, which can't run here: listens on the Discord IPC socket where the
// DiscordRichPresence library looks for it, completes the handshake with a READY and logs each
// presence it is sent (one line per SET_ACTIVITY), also to the file given by --log <file>.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

var logFile = args.SkipWhile(a => a != "--log").Skip(1).FirstOrDefault();
var gate = new object();

// The library tries these variables in this order and "/temp" when none is set.
var folder = new[] { "XDG_RUNTIME_DIR", "TMPDIR", "TMP", "TEMP" }.Select(Environment.GetEnvironmentVariable)
    .FirstOrDefault(f => !string.IsNullOrEmpty(f)) ?? "/temp";
Directory.CreateDirectory(folder);
var path = Path.Combine(folder, "discord-ipc-0");
File.Delete(path);
using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
listener.Bind(new UnixDomainSocketEndPoint(path));
listener.Listen();
Log($"Listening on {path}");
while (true)
{
    var client = await listener.AcceptAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(Socket client)
{
    using var stream = new NetworkStream(client, true);
    var header = new byte[8];
    try
    {
        while (true)
        {
            // Frame: int32 LE opcode, int32 LE length, UTF-8 JSON.
            await stream.ReadExactlyAsync(header);
            var opcode = BinaryPrimitives.ReadInt32LittleEndian(header);
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
            await stream.ReadExactlyAsync(body);
            var message = JsonNode.Parse(body)!;
            switch (opcode)
            {
                case 0: // HANDSHAKE
                    Log($"Handshake from application {message["client_id"]}");
                    var config = new JsonObject { ["cdn_host"] = "cdn.discordapp.com", ["api_endpoint"] = "//discord.com/api", ["environment"] = "production" };
                    var user = new JsonObject { ["id"] = "1", ["username"] = Environment.UserName, ["discriminator"] = "0" };
                    await Send(stream, 1, new JsonObject { ["cmd"] = "DISPATCH", ["evt"] = "READY", ["data"] = new JsonObject { ["v"] = 1, ["config"] = config, ["user"] = user } });
                    break;
                case 1: // FRAME: a command, answered under its nonce
                    var activity = message["args"]?["activity"];
                    if ((string?)message["cmd"] == "SET_ACTIVITY")
                        Log(activity is null ? "SET_ACTIVITY cleared" : $"SET_ACTIVITY details=\"{activity["details"]}\" state=\"{activity["state"]}\"");
                    await Send(stream, 1, new JsonObject { ["cmd"] = message["cmd"]?.DeepClone(), ["data"] = activity?.DeepClone(), ["evt"] = null, ["nonce"] = message["nonce"]?.DeepClone() });
                    break;
                case 3: // PING
                    await Send(stream, 4, message);
                    break;
                case 2: // CLOSE
                    Log("Closed by the application");
                    return;
            }
        }
    }
    catch (EndOfStreamException)
    {
        Log("Connection ended");
    }
}

static async Task Send(Stream stream, int opcode, JsonNode message)
{
    var body = Encoding.UTF8.GetBytes(message.ToJsonString());
    var frame = new byte[8 + body.Length];
    BinaryPrimitives.WriteInt32LittleEndian(frame, opcode);
    BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
    body.CopyTo(frame, 8);
    await stream.WriteAsync(frame);
}

void Log(string line)
{
    lock (gate)
    {
        Console.WriteLine(line);
        if (logFile != null)
            File.AppendAllText(logFile, line + Environment.NewLine);
    }
}
