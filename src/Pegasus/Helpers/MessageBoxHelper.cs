/*
 * Shows a single-button information or warning message box as a popup over the desktop main
 * window. Both methods share one path: they do nothing unless the app runs with a classic desktop
 * lifetime and a main window already exists. Otherwise they build a standard box centered on
 * screen and await the library's popup call.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Application =  Avalonia.Application;

namespace Seltera.Pegasus.Helpers;

public static class MessageBoxHelper
{
    public static async Task ShowInfoBox(string title, string text)
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // A popup needs an owner window, so before the main window exists the call returns
            // without showing anything.
            if (desktop.MainWindow == null)
            {
                return;
            }

            var messageBox = MessageBoxManager.GetMessageBoxStandard(title, text,
                ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info, windowStartupLocation: WindowStartupLocation.CenterScreen);
            await messageBox.ShowAsPopupAsync(desktop.MainWindow);
        }
    }

    public static async Task ShowWarningBox(string title, string text)
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop.MainWindow == null)
            {
                return;
            }

            var messageBox = MessageBoxManager.GetMessageBoxStandard(title, text,
                ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning, windowStartupLocation: WindowStartupLocation.CenterScreen);
            await messageBox.ShowAsPopupAsync(desktop.MainWindow);
        }
    }
}
