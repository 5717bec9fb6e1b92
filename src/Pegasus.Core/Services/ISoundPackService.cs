/*
 * Manages sound pack folders under a base path, either overall or per airline. It lists an
 * airline's packs and finds the file for an announcement sound in a pack, returning null when none
 * is found.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public interface ISoundPackService
{
    void CreateSoundPackDirectory(string soundPackPath);
    void CreateSoundPackDirectory(string soundPackPath, Airline airline);
    List<string> GetSoundPacks(string soundPackPath, Airline airline);
    string? GetSound(string soundPackPath, Airline airline, string soundPack, AnnouncementSound sound);
}
