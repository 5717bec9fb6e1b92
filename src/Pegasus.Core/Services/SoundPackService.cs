using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Custom sound packs live in &lt;root&gt;/&lt;airline id&gt; - &lt;airline name&gt;/&lt;pack&gt;/&lt;sound&gt;.ogg,
/// with the sound named in lower case, e.g. boarding.ogg.
/// </summary>
public class SoundPackService : ISoundPackService
{
    private static string AirlineFolder(string soundPackPath, Airline airline) => Path.Combine(soundPackPath, $"{airline.Id} - {airline.Name}");

    public void CreateSoundPackDirectory(string soundPackPath) => Directory.CreateDirectory(soundPackPath);

    public void CreateSoundPackDirectory(string soundPackPath, Airline airline) => Directory.CreateDirectory(AirlineFolder(soundPackPath, airline));

    public List<string> GetSoundPacks(string soundPackPath, Airline airline)
    {
        var folder = AirlineFolder(soundPackPath, airline);
        return Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(d => Path.GetFileName(d)!).ToList() : [];
    }

    /// <summary>
    /// An empty pack name means none is chosen.
    /// </summary>
    public string? GetSound(string soundPackPath, Airline airline, string soundPack, AnnouncementSound sound)
    {
        var file = Path.Combine(AirlineFolder(soundPackPath, airline), soundPack, sound.ToString().ToLowerInvariant() + ".ogg");
        return soundPack != "" && File.Exists(file) ? file : null;
    }
}
