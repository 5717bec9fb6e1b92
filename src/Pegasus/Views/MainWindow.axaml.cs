/*
 * Sets up the main window and ties its lifecycle to MainWindowViewModel. When loaded, it either
 * starts the update flow or starts services and the startup view. Closing is split on the view
 * model's CloseToTray flag: the window either hides to the task tray or is allowed to close after
 * state is saved. Window position is restored whenever a MainWindowViewModel becomes the
 * DataContext.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the view model react before Close, which raises Closing and so runs Window_Closing.
        /// </summary>
        public void Exit()
        {
            if (DataContext is MainWindowViewModel vm) vm.Exit();

            Close();
        }

        /// <summary>
        /// The handler is async void, so any change to e.Cancel must happen before the first await
        /// to count.
        /// </summary>
        private async void Window_Closing(object? sender, WindowClosingEventArgs e)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                if (vm.CloseToTray)
                {
                    // Set before the message box is awaited, so the close is already cancelled
                    // when the handler yields.
                    e.Cancel = true;

                    if (!vm.MinimizeMessageSeen)
                    {
                        var messageBox = MessageBoxManager
                                            .GetMessageBoxStandard("Pegasus is still tracking a flight",
                                                                   "To ensure uninterrupted tracking, Pegasus will remain running in the background and minimize to the task tray instead of closing.\n\nIf you wish to fully exit the application, please right-click the Pegasus icon in the task tray and select \"Exit\" from the context menu.",
                                                                   ButtonEnum.Ok,
                                                                   MsBox.Avalonia.Enums.Icon.Warning,
                                                                   windowStartupLocation: WindowStartupLocation.CenterOwner);
                        await messageBox.ShowWindowDialogAsync(this);

                        // Once set, later tray closes hide the window without showing the warning
                        // again.
                        vm.MinimizeMessageSeen = true;
                    }

                    // Hiding and dropping the taskbar entry leaves the window reachable only from
                    // the tray icon.
                    Hide();
                    ShowInTaskbar = false;
                    return;
                }
                else
                {
                    // Position and settings are saved only on a real close, not when hiding to the
                    // tray.
                    vm.SaveWindowPosition(this);
                    vm.SaveSettings();
                }
            }

            // Runs on every close that is not cancelled, even without a MainWindowViewModel.
            Services.SettingsService.SaveLogLevel();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Reapplied each time the DataContext changes to a MainWindowViewModel.
            if (DataContext is MainWindowViewModel vm) vm.LoadWindowPosition(this);
        }

        private async void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            // In the designer the update check and the services are skipped.
            if (Avalonia.Controls.Design.IsDesignMode) return;

            if (DataContext is MainWindowViewModel vm)
            {
                // When an update is found, services and the startup view are not started in this
                // run.
                if (await vm.CheckForUpdate())
                {
                    var messageBox = MessageBoxManager
                                        .GetMessageBoxStandard("New version available",
                                                               "There is a new Pegasus version available. Pegasus will now download the update and restart.",
                                                               ButtonEnum.Ok,
                                                               MsBox.Avalonia.Enums.Icon.Info,
                                                               windowStartupLocation: WindowStartupLocation.CenterOwner);
                    await messageBox.ShowWindowDialogAsync(this);

                    await vm.OpenUpdate();
                }
                else
                {
                    vm.StartServices();
                    vm.OpenStartupView();
                }
            }
        }
    }
}
