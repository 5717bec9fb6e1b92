// Stand-in for the airline's web API (v1), which can't be had here: signs users of data.json in,
// answers user, pilot, booking and location, stores position reports and PIREPs, and serves the
// files bookings point to. Options: --urls (default http://127.0.0.1:5080), --store (folder of the
// JSON-lines files, default store/ beside this project). Booking times count from the hour the
// server started; a PIREP ends its booking until the server restarts.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), json)!;
var start = DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour);
var sessions = new ConcurrentDictionary<string, User>();
var reports = new List<JsonObject>();
var pireps = new List<JsonObject>();
var ended = new HashSet<int>();
// An aircraft whose nearest stand is within this distance is at that stand's airport.
const double AtAirportNm = 3;

var app = WebApplication.CreateBuilder(args).Build();
var store = Directory.CreateDirectory(app.Configuration["store"] ?? Path.Combine(AppContext.BaseDirectory, "../../../store")).FullName;
app.Use(async (context, next) =>
{
    try { await next(); }
    catch (Fail fail) { await Results.Json(new { status = fail.Code, message = fail.Message }, json, statusCode: fail.Code).ExecuteAsync(context); }
});
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "files")), RequestPath = "/files" });

app.MapPost("api/v1/auth", (JsonObject body) =>
{
    var request = Read(body);
    var user = data.Users.FirstOrDefault(u => u.Email.Equals(request.Email, StringComparison.OrdinalIgnoreCase) && u.Password == request.Password)
        ?? throw new Fail(401, "InvalidCredentials");
    if (user.Pilots.Length == 0) throw new Fail(403, "NoAccounts");
    var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
    sessions[key] = user;
    return Ok(new { ApiKey = key, ServerTime = DateTime.UtcNow });
});
app.MapPost("api/v1/user", (JsonObject body, HttpRequest http) =>
{
    var user = SignedIn(Read(body));
    return Ok(new { User = new { user.Id, user.FirstName, user.LastName, user.Email, Airlines = user.Pilots.Select(p =>
    {
        var airline = data.Airlines.First(a => a.Id == p.AirlineId);
        var b = Current(user, airline.Id);
        return new { airline.Id, airline.Name, airline.Prefix, LogoUrlLight = Url(http, airline.Logo), LogoUrlDark = Url(http, airline.Logo), p.Username,
            Booking = b == null ? null : new { b.Id, b.Callsign, b.FlightNumber, b.AircraftType,
                DepartureAirportIcao = b.Departure, DepartureAirportIata = Find(b.Departure).Iata, DepartureAirportName = Find(b.Departure).Name,
                ArrivalAirportIcao = b.Arrival, ArrivalAirportIata = Find(b.Arrival).Iata, ArrivalAirportName = Find(b.Arrival).Name } };
    }) } });
});
app.MapPost("api/v1/pilot", (JsonObject body, HttpRequest http) =>
{
    var request = Read(body);
    var p = PilotOf(SignedIn(request), request.AirlineId);
    return Ok(new { p.Username, p.MemberSince, Rank = p.Rank with { Image = Url(http, p.Rank.Image)! },
        HonoraryRank = p.HonoraryRank == null ? null : p.HonoraryRank with { Image = Url(http, p.HonoraryRank.Image)! }, p.Alerts, p.Stats });
});
app.MapPost("api/v1/booking", (JsonObject body, HttpRequest http) =>
{
    var request = Read(body);
    var user = SignedIn(request);
    var b = Current(user, PilotOf(user, request.AirlineId).AirlineId);
    if (b == null) return Ok(new { Booking = (object?)null });
    var departure = start.AddMinutes(b.DepartsInMin);
    var arrival = departure.AddMinutes(b.BlockMin);
    return Ok(new { Booking = new { b.Id, b.Callsign, b.FlightNumber, b.Route, b.Altitude, b.CostIndex, b.Network, DepartureTime = departure, ArrivalTime = arrival,
        EstOut = (DateTime?)null, EstIn = (DateTime?)null, b.Type, b.Passengers, b.Freight, b.LuggageWeight, b.Remarks, SimbriefOfpPdf = (string?)null,
        ValidTo = arrival.AddDays(1), CreatedAt = start.AddDays(-1), UpdatedAt = start.AddDays(-1),
        Departure = AirportDto(Find(b.Departure)), Arrival = AirportDto(Find(b.Arrival)), Aircraft = b.Aircraft with { Image = Url(http, b.Aircraft.Image) },
        Soundpack = new[] { "boarding", "pushback", "safety", "climb", "cruise", "descent", "approach", "landing", "unloading" }
            .ToDictionary(phase => phase, phase => b.Sounds.TryGetValue(phase, out var file) ? new { File = Url(http, file), Type = phase } : null) } });
});
app.MapPost("api/v1/location", (JsonObject body) =>
{
    var request = Read(body);
    var b = Own(SignedIn(request), request.BookingId);
    var nearest = data.Airports.SelectMany(a => a.Stands, (a, s) => (a, s, Nm: Nm(request.Latitude, request.Longitude, s.Latitude, s.Longitude))).MinBy(x => x.Nm);
    var (airport, stand, _) = nearest.Nm <= AtAirportNm ? nearest : default;
    var arrival = Find(b.Arrival);
    return Ok(new { StandId = stand?.Id, StandName = stand?.Name, AirportId = airport?.Id, WorldAirportId = airport?.Id, AirportIcao = airport?.Icao, AirportIata = airport?.Iata,
        IsAtDepartureAirport = airport?.Icao == b.Departure, IsAtArrivalAirport = airport?.Icao == b.Arrival,
        HasDiverted = airport != null && airport.Icao != b.Departure && airport.Icao != b.Arrival,
        DistanceToArrivalNm = Math.Round(Nm(request.Latitude, request.Longitude, arrival.Latitude, arrival.Longitude), 1) });
});
app.MapPost("api/v1/position-report", (JsonObject body) =>
{
    var request = Read(body);
    var user = SignedIn(request);
    Own(user, request.BookingId);
    lock (ended) return Ok(new { PositionReportId = Store(reports, "position-reports", body, user) });
});
app.MapPost("api/v1/pirep", (JsonObject body, HttpRequest http) =>
{
    var request = Read(body);
    var user = SignedIn(request);
    var b = data.Bookings.FirstOrDefault(b => b.Id == request.BookingId && b.UserId == user.Id) ?? throw new Fail(400, "InvalidBooking");
    lock (ended)
    {
        if (!ended.Add(b.Id)) throw new Fail(409, "BookingAlreadyHasPirep");
        return Ok(new { PirepId = Store(pireps, "pireps", body, user), PirepUrl = $"{http.Scheme}://{http.Host}/api/v1/pireps" });
    }
});
app.MapGet("api/v1/position-reports", () => { lock (ended) return Results.Json(reports.ToArray(), json); });
app.MapGet("api/v1/pireps", () => { lock (ended) return Results.Json(pireps.ToArray(), json); });
app.MapSentryIntake(store);

if (app.Configuration["urls"] == null) app.Urls.Add("http://127.0.0.1:5080");
app.Run();

IResult Ok(object answer)
{
    var node = JsonSerializer.SerializeToNode(answer, json)!.AsObject();
    node["status"] = 200;
    node["message"] = "OK";
    return Results.Json(node, json);
}

Request Read(JsonObject body)
{
    var request = body.Deserialize<Request>(json)!;
    return data.ApplicationKeys.Contains(request.ApplicationKey) ? request : throw new Fail(403, "InvalidApplication");
}

User SignedIn(Request request) =>
    request.ApiKey != null && sessions.TryGetValue(request.ApiKey, out var user) ? user : throw new Fail(401, "InvalidToken");

Pilot PilotOf(User user, int airlineId) => user.Pilots.FirstOrDefault(p => p.AirlineId == airlineId) ?? throw new Fail(403, "NotAuthorized");

// The user's booking with that airline that has no PIREP yet.
Booking? Current(User user, int airlineId)
{
    lock (ended) return data.Bookings.FirstOrDefault(b => b.UserId == user.Id && b.AirlineId == airlineId && !ended.Contains(b.Id));
}

// The user's booking with that id that has no PIREP yet.
Booking Own(User user, int bookingId)
{
    lock (ended) return data.Bookings.FirstOrDefault(b => b.Id == bookingId && b.UserId == user.Id && !ended.Contains(b.Id)) ?? throw new Fail(400, "InvalidBooking");
}

Airport Find(string icao) => data.Airports.First(a => a.Icao == icao);

object AirportDto(Airport a) => new { a.Id, Identifier = a.Icao, a.Name, a.Latitude, a.Longitude };

string? Url(HttpRequest http, string? file) => file == null ? null : $"{http.Scheme}://{http.Host}/files/{file}";

// Keeps the request without its keys, numbered, in memory and as a line of <store>/<name>.jsonl.
int Store(List<JsonObject> list, string name, JsonObject body, User user)
{
    var entry = new JsonObject { ["id"] = list.Count + 1, ["user"] = user.Email, ["received"] = DateTime.UtcNow };
    foreach (var (key, value) in body.Where(p => !p.Key.EndsWith("_key"))) entry[key] = value?.DeepClone();
    list.Add(entry);
    File.AppendAllText(Path.Combine(store, name + ".jsonl"), entry.ToJsonString() + "\n");
    return list.Count;
}

// Great-circle distance in nautical miles.
static double Nm(double lat1, double lon1, double lat2, double lon2)
{
    double Rad(double degrees) => degrees * Math.PI / 180;
    var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
    return 2 * 3440.065 * Math.Asin(Math.Sqrt(a));
}

/// <summary>A failure answered as {status, message}; the message is an ApiRequestError name.</summary>
class Fail(int code, string name) : Exception(name) { public int Code => code; }

record Request(string? ApplicationKey, string? ApiKey, string? Email, string? Password, int AirlineId, int BookingId, double Latitude, double Longitude);
record Data(string[] ApplicationKeys, Airport[] Airports, Airline[] Airlines, User[] Users, Booking[] Bookings);
record Airport(int Id, string Icao, string Iata, string Name, double Latitude, double Longitude, Stand[] Stands);
record Stand(int Id, string Name, double Latitude, double Longitude);
record Airline(int Id, string Name, string Prefix, string Logo);
record User(int Id, string Email, string Password, string FirstName, string LastName, Pilot[] Pilots);
record Pilot(int AirlineId, string Username, DateTime MemberSince, Rank Rank, Rank? HonoraryRank, JsonObject Stats, JsonArray Alerts);
record Rank(int Id, string Name, string Image);
record Booking(int Id, int UserId, int AirlineId, string Callsign, string FlightNumber, string AircraftType, string? Route, int? Altitude, string? CostIndex,
    string Network, string Type, int? Passengers, int? Freight, int? LuggageWeight, string? Remarks, string Departure, string Arrival,
    int DepartsInMin, int BlockMin, Aircraft Aircraft, Dictionary<string, string> Sounds);
record Aircraft(string Name, string Registration, string? Image, string? ImageAttribution, string? ImageLinkback);
