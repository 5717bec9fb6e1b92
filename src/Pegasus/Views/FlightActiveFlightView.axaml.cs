/*
 * Keeps the event grid scrolled to whichever event the view model selects by subscribing once to
 * its property change notifications during initialization.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Views;

public partial class FlightActiveFlightView : UserControl
{
    /// <summary>
    /// Set only after the handler is attached, so a repeat call cannot subscribe twice.
    /// </summary>
    private bool isEventRegistered;

    public FlightActiveFlightView()
    {
        InitializeComponent();
    }

    protected override void OnInitialized()
    {
        if (!isEventRegistered)
        {
            // If DataContext is not this view model yet, no handler is attached and the flag stays
            // false.
            if (DataContext is FlightActiveFlightViewModel viewModel)
            {
                viewModel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(viewModel.SelectedEvent))
                    {
                        var selected = viewModel.SelectedEvent;
                        // Clearing the selection leaves the scroll position alone.
                        if (selected != null)
                        {
                            // Runs the scroll on a later UI thread pass, not inside the
                            // notification.
                            Dispatcher.UIThread.Post(() =>
                            {
                                EventGrid.ScrollIntoView(selected, null);
                            });
                        }
                    }
                };

                isEventRegistered = true;
            }
        }

        base.OnInitialized();
    }
}
