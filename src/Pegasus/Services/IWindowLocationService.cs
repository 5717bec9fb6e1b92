using Avalonia.Controls;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Keeps the main window's position; null means none is stored.
/// </summary>
public interface IWindowLocationService
{
    int? Left { get; set; }
    int? Top { get; set; }
    void Restore(Window mainWindow);
    void Update(Window mainWindow);
}
