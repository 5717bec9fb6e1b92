// Stand-in for X-Plane, which can't run here (a desktop flight simulator with a GPU and a licence):
// a UDP program on 127.0.0.1 that answers the RREF subscriptions XPlaneService sends, from the
// socket it listens on, with the values of a scripted flight: parked with engines off until told to
// go, then engines on, pushback, taxi, take-off, climb, cruise, descent, approach, landing, taxi in
// and engines off at the arrival. Arguments (all optional):
//   --port 49000  --from 50.0333,8.5706  --to 48.3538,11.7861  --fl 240 (cruise flight level)
//   --vs 6000 (climb and descent, ft/min)  --cruise 70 (seconds level at cruise)
//   --go-file go (the flight starts once this file exists)  --delay S (or starts S seconds after launch)
//   --at S (starts at once at S seconds into the script, e.g. to go on after a restart)
// Positions move along the route during the airborne part of the script, faster than the
// reported ground speed. The script time is printed every 2 s.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

var opts = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    opts[args[i].TrimStart('-')] = args[i + 1];
double Num(string name, string fallback) => double.Parse(opts.GetValueOrDefault(name, fallback), CultureInfo.InvariantCulture);
double[] Point(string name, string fallback) => opts.GetValueOrDefault(name, fallback).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

var from = Point("from", "50.0333,8.5706");
var to = Point("to", "48.3538,11.7861");
var cruise = Num("fl", "240") * 100;
var rate = Num("vs", "6000") / 60;
var goFile = opts.GetValueOrDefault("go-file", "go");
var started = DateTime.UtcNow;
DateTime? go = opts.ContainsKey("at") ? started : null;
var startAt = Num("at", "0");

// Keyframes: time (s), altitude (ft above the field), ground speed (kt), flags (G on ground,
// E engines running, D gear down), flap handle (0..1). Flags and flaps hold from their keyframe on;
// altitude and speed are interpolated to the next keyframe.
var keys = new List<(double T, double Alt, double Gs, string Flags, double Flaps)>();
double time = 0;
void Key(double seconds, double alt, double gs, string flags, double flaps = 0) => keys.Add((time += seconds, alt, gs, flags, flaps));
Key(0, 0, 0, "GD");                                  // parked, engines off
Key(5, 0, 0, "GED");                                 // engines on
Key(10, 0, 3, "GED");                                // pushback
Key(15, 0, 3, "GED");
Key(5, 0, 0, "GED", .25);                            // take-off flaps
Key(10, 0, 15, "GED", .25);                          // taxi out
Key(30, 0, 15, "GED", .25);                          // take-off roll
Key(25, 0, 150, "ED", .25);                          // lift-off
Key(30, 1500, 180, "E");                             // gear and flaps up
Key((cruise - 1500) / rate, cruise, 250, "E");       // top of climb
Key(Num("cruise", "70"), cruise, 250, "E");          // top of descent
Key((cruise - 9000) / rate, 9000, 220, "E", .25);    // approach flaps
Key(6000 / rate, 3000, 160, "ED", 1);                // gear down, full flaps
Key(2950 / 25.0, 50, 140, "ED", 1);                  // final at 1500 ft/min
Key(20, 0, 135, "GED", 1);                           // touchdown at 150 ft/min
Key(25, 0, 20, "GED");                               // rollout, flaps up
Key(30, 0, 15, "GED");                               // taxi in
Key(5, 0, 0, "GED");
Key(10, 0, 0, "GD");                                 // engines off
var liftOff = keys[7].T;
var touchDown = keys[14].T;
var bearing = Bearing(from, to);
var routeNm = 60 * Math.Sqrt(Math.Pow(to[0] - from[0], 2) + Math.Pow((to[1] - from[1]) * Math.Cos(from[0] * Math.PI / 180), 2));

var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, (int)Num("port", "49000")));
// Changed and sent under its lock, so the characters of a string reach the client in order.
var subscriptions = new Dictionary<(IPEndPoint Client, int Index), (string Name, int Frequency)>();
Console.WriteLine($"X-Plane stand-in on {udp.Client.LocalEndPoint}, flight of {keys[^1].T:0} s; waiting for go");

_ = Task.Run(async () =>
{
    while (true)
    {
        try
        {
            var received = await udp.ReceiveAsync();
            var buffer = received.Buffer;
            if (buffer.Length < 13 || Encoding.ASCII.GetString(buffer, 0, 4) != "RREF")
                continue;
            var frequency = BitConverter.ToInt32(buffer, 5);
            var index = BitConverter.ToInt32(buffer, 9);
            var name = Encoding.ASCII.GetString(buffer, 13, buffer.Length - 13).Split('\0')[0];
            lock (subscriptions)
            {
                if (frequency == 0)
                    subscriptions.Remove((received.RemoteEndPoint, index));
                else
                {
                    subscriptions[(received.RemoteEndPoint, index)] = (name, frequency);
                    Send(received.RemoteEndPoint, [(index, Value(name, Now()))]);
                }
            }
        }
        catch (SocketException)
        {
            // a client that went away; keep listening
        }
    }
});

using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(50));
for (long tick = 0; await timer.WaitForNextTickAsync(); tick++)
{
    if (go == null && (File.Exists(goFile) || (opts.ContainsKey("delay") && (DateTime.UtcNow - started).TotalSeconds >= Num("delay", "0"))))
        go = DateTime.UtcNow;
    var t = Now();
    if (tick % 40 == 0)
        Console.WriteLine($"t={t:0} s, {(go == null ? "waiting for go" : "flying")}, {subscriptions.Count} subscriptions");
    // Each reference is sent at the rate asked for (20 ticks a second).
    lock (subscriptions)
        foreach (var client in subscriptions.GroupBy(s => s.Key.Client))
            Send(client.Key, client.Where(s => tick % Math.Max(1, 20 / s.Value.Frequency) == 0)
                .OrderBy(s => s.Key.Index).Select(s => (s.Key.Index, Value(s.Value.Name, t))).ToList());
}

double Now() => go == null ? 0 : startAt + (DateTime.UtcNow - go.Value).TotalSeconds;

// Sends index/value pairs in RREF replies of at most 150 values each.
void Send(IPEndPoint client, List<(int Index, float Value)> values)
{
    foreach (var chunk in values.Chunk(150))
    {
        var packet = new List<byte>(Encoding.ASCII.GetBytes("RREF,"));
        foreach (var (index, value) in chunk)
            packet.AddRange([.. BitConverter.GetBytes(index), .. BitConverter.GetBytes(value)]);
        udp.Send(packet.ToArray(), packet.Count, client);
    }
}

// The value of one dataref (arrays and strings as "name[i]") at script time t.
float Value(string reference, double t)
{
    var bracket = reference.IndexOf('[');
    var name = bracket < 0 ? reference : reference[..bracket];
    var element = bracket < 0 ? 0 : int.Parse(reference[(bracket + 1)..^1]);
    var text = name switch
    {
        "sim/version/sim_build_string" => "X-Plane stand-in",
        "sim/aircraft/view/acf_descrip" or "sim/aircraft/view/acf_ui_name" => "Boeing 737-800",
        "sim/aircraft/view/acf_ICAO" => "B738",
        "sim/aircraft/view/acf_livery_path" => "Aircraft/Laminar Research/Boeing 737-800/liveries/Test Air/",
        "sim/aircraft/view/acf_relative_path" => "Aircraft/Laminar Research/Boeing 737-800/b738.acf",
        _ => null
    };
    if (text != null)
        return element < text.Length ? text[element] : 0;

    var k = Math.Max(0, keys.FindLastIndex(key => key.T <= t));
    var (t0, alt0, gs0, flags, flaps) = keys[k];
    var next = keys[Math.Min(k + 1, keys.Count - 1)];
    var share = next.T > t0 ? Math.Min(1, (t - t0) / (next.T - t0)) : 0;
    var alt = alt0 + (next.Alt - alt0) * share;
    var gs = gs0 + (next.Gs - gs0) * share;
    var vs = next.T > t0 ? (next.Alt - alt0) / (next.T - t0) * 60 : 0;
    var ground = flags.Contains('G');
    // Along the route while airborne, then about half a mile of rollout at 75 kt on average.
    var route = Math.Clamp((t - liftOff) / (touchDown - liftOff), 0, 1) + Math.Clamp(t - touchDown, 0, 25) * 75 / 3600 / routeNm;
    return (float)(name switch
    {
        "sim/version/xplane_internal_version" => 120500,
        "sim/graphics/misc/outside_light_level_r" or "sim/graphics/misc/outside_light_level_g" or "sim/graphics/misc/outside_light_level_b" => 1,
        "sim/aircraft/engine/acf_num_engines" => 2,
        "sim/aircraft/controls/acf_flap_detents" => 8,
        "sim/flightmodel/position/latitude" => from[0] + (to[0] - from[0]) * route,
        "sim/flightmodel/position/longitude" => from[1] + (to[1] - from[1]) * route,
        "sim/flightmodel/position/vh_ind_fpm" => vs,
        "sim/flightmodel/forces/g_nrml" => t >= touchDown && t < touchDown + 1 ? 1.3 : 1,
        "sim/flightmodel/position/indicated_airspeed" => gs,
        "sim/flightmodel/position/groundspeed" => gs / 1.9438452,
        "sim/flightmodel/position/elevation" or "sim/flightmodel/position/y_agl" => alt / 3.2808399,
        "sim/cockpit2/gauges/indicators/altitude_ft_pilot" => alt,
        "sim/flightmodel/failures/onground_any" => ground ? 1 : 0,
        "sim/flightmodel/engine/ENGN_running" => flags.Contains('E') ? 1 : 0,
        "sim/flightmodel/weight/m_fuel_total" => 8000 - Math.Clamp(t, 0, keys[^1].T),
        "sim/flightmodel/weight/m_total" => 70000 - Math.Clamp(t, 0, keys[^1].T),
        "sim/flightmodel/position/theta" => ground ? (gs > 140 ? 6 : 0) : vs > 0 ? 8 : 2,
        "sim/cockpit/switches/gear_handle_status" => flags.Contains('D') ? 1 : 0,
        "sim/flightmodel/controls/flaprqst" => flaps,
        "sim/flightmodel/position/psi" => bearing,
        "sim/time/sim_speed" or "sim/time/ground_speed" => 1,
        "sim/operation/misc/frame_rate_period" => 1 / 30.0,
        _ => 0
    });
}

static double Bearing(double[] a, double[] b)
{
    double Rad(double d) => d * Math.PI / 180;
    var dLon = Rad(b[1] - a[1]);
    var y = Math.Sin(dLon) * Math.Cos(Rad(b[0]));
    var x = Math.Cos(Rad(a[0])) * Math.Sin(Rad(b[0])) - Math.Sin(Rad(a[0])) * Math.Cos(Rad(b[0])) * Math.Cos(dLon);
    return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
}
