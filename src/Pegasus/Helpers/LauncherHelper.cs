/*
 * Opens folders and web addresses outside the app. Folders go through the main window's Avalonia
 * launcher, and URLs go through the operating system shell.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace Seltera.Pegasus.Helpers;

public static class LauncherHelper
{
    public static async Task OpenDirectoryAsync(string path)
    {
        // Nothing happens outside a classic desktop lifetime, or when the main window has no
        // launcher, and no error is raised.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            if (TopLevel.GetTopLevel(lifetime.MainWindow)?.Launcher is ILauncher launcher)
            {
                await launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(path));
            }
        }
    }

    public static void OpenUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return;

        // UseShellExecute lets the shell choose the default handler for the address.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
