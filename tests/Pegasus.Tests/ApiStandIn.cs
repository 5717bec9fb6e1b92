using System.Diagnostics;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

/// <summary>Runs the airline API stand-in (stubs/ApiServer) on a free port with an empty store, as a
/// class fixture.</summary>
public sealed class ApiStandIn : IDisposable
{
    private readonly string store = Directory.CreateTempSubdirectory().FullName;
    private readonly Process process;

    public ApiStandIn()
    {
        process = new Process { StartInfo = new ProcessStartInfo("dotnet",
            [Path.Combine(AppContext.BaseDirectory, "ApiServer.dll"), "--urls", "http://127.0.0.1:0", "--store", store]) { RedirectStandardOutput = true } };
        var listening = new TaskCompletionSource<string>();
        process.OutputDataReceived += (_, e) => { if (e.Data?.Split("Now listening on: ") is [_, var url]) listening.TrySetResult(url); };
        process.Start();
        process.BeginOutputReadLine();
        ApiUrl = listening.Task.WaitAsync(TimeSpan.FromSeconds(30)).Result + "/api/v1/";
    }

    public string ApiUrl { get; }

    /// <summary>The folder it stores into.</summary>
    public string Store => store;

    /// <summary>Settings that point the program at the stand-in.</summary>
    public ISettingsService Settings()
    {
        var settings = Fake.Of<ISettingsService>(out var fake);
        fake.Answers["get_ApiUrl"] = ApiUrl;
        fake.Answers["get_ApplicationKey"] = "pegasus-local";
        return settings;
    }

    public void Dispose()
    {
        process.Kill(true);
        process.Dispose();
        Directory.Delete(store, true);
    }
}
