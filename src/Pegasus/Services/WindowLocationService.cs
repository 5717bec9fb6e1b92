/*
 * Remembers the main window's top-left position and restores it later, as long as the spot is
 * still visible. Update captures the position only while the window is in the normal state.
 * Restore moves the window only when a saved position lies inside some screen's working area and
 * clear of its right and bottom edges.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public class WindowLocationService : IWindowLocationService
{
    public int? Left { get; set; } = null;

    public int? Top { get; set; } = null;

    public void Restore(Window mainWindow)
    {
        if (mainWindow == null)
        {
            return;
        }

        if (Left == null || Top == null)
        {
            return;
        }

        var position = new PixelPoint(Left.Value, Top.Value);

        var screen = FindScreenContainingPositionInWorkingArea(mainWindow, position);
        if (screen == null)
        {
            return;
        }

        // The saved corner must sit at least 50 pixels inside the right and bottom edges. For
        // example, with a working area at X 0 and width 1920, a Left of 1880 is beyond 1870 and is
        // ignored, so the window is not placed almost off-screen.
        if (Left > screen.WorkingArea.X + screen.WorkingArea.Width - 50 ||
            Top > screen.WorkingArea.Y + screen.WorkingArea.Height - 50)
        {
            return;
        }

        mainWindow.Position = position;
    }

    public void Update(Window mainWindow)
    {
        if (mainWindow == null)
        {
            return;
        }

        // Maximized, minimized or full-screen positions are not stored, so a restore brings back
        // the last normal-window position.
        if (mainWindow.WindowState != WindowState.Normal)
        {
            return;
        }

        Left = mainWindow.Position.X;
        Top = mainWindow.Position.Y;
    }

    private static Screen? FindScreenContainingPositionInWorkingArea(Window? mainWindow, PixelPoint position)
    {
        if (mainWindow == null)
        {
            return null;
        }

        // Returns the first screen whose working area contains the point, or null when the point
        // lies on no current screen, for example after a monitor has been removed.
        return mainWindow.Screens.All.Where(screen => screen.WorkingArea.Contains(position)).FirstOrDefault();
    }
}
