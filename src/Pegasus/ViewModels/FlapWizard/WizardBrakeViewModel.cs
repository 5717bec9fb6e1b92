/*
 * Runs the parking-brake page as a small state machine held in the Phase string, moving from found
 * to other and then to done, or to finish and then done. Begin must run first to attach the
 * capture session and reset the page. Both capture commands go through CaptureAsync, which asks
 * the session to record a brake state and advances Phase only when the session accepts it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Systems;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// The parking-brake page. The pilot first captures the brake in whatever
/// position it is in now, then moves it to the other position and captures
/// it again. If the second capture is the released position, the pilot sets
/// the brake once more and confirms that to finish the page.
/// </summary>
public partial class WizardBrakeViewModel : ViewModelBase
{
    private readonly ILogger logger = null!;
    private IAircraftCaptureSession session = null!;

    /// <summary>
    /// Phase takes the values found, other, finish and done. The attributes raise change
    /// notifications for the four Is flags whenever it is set, because each flag is computed from
    /// it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFoundPhase))]
    [NotifyPropertyChangedFor(nameof(IsOtherPhase))]
    [NotifyPropertyChangedFor(nameof(IsFinishPhase))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string phase = "found";
    public bool IsFoundPhase => Phase == "found";
    public bool IsOtherPhase => Phase == "other";
    public bool IsFinishPhase => Phase == "finish";
    public bool IsComplete => Phase == "done";

    [ObservableProperty] private string otherStateText = string.Empty;
    [ObservableProperty] private bool isCapturing;
    [ObservableProperty] private string? captureError;

    public ObservableCollection<string> CapturedLines { get; } = [];

    public WizardBrakeViewModel() { }

    public WizardBrakeViewModel(ILogger<WizardBrakeViewModel> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Calling this again restarts from the found phase and drops earlier captured lines.
    /// OtherStateText is left as it was.
    /// </summary>
    public void Begin(IAircraftCaptureSession captureSession)
    {
        session = captureSession;
        Phase = "found";
        CapturedLines.Clear();
        CaptureError = null;
    }

    [RelayCommand]
    private async Task CaptureFound(string state) => await CaptureAsync(state, isFound: true);

    [RelayCommand]
    private async Task CaptureOther()
    {
        // The first brake stop is taken as the found capture. If it was set, the other capture is
        // released; for any other state, or no stop at all, it is set.
        var captured = session?.BrakeStops.FirstOrDefault()?.State;
        await CaptureAsync(captured == "set" ? "released" : "set", isFound: false);
    }

    private async Task CaptureAsync(string state, bool isFound)
    {
        if (session is null) return;
        IsCapturing = true;
        try
        {
            // A null result means the session refused the capture. Phase stays put so the pilot
            // can retry, and LastRejection supplies the message.
            if (await session.CaptureBrakeAsync(state) is null)
            {
                CaptureError = session.LastRejection;
                return;
            }
            CaptureError = null;
            CapturedLines.Add(state.ToUpperInvariant());
            logger.LogInformation("Parking brake captured: {State}", state);

            if (isFound)
            {
                OtherStateText = state == "set"
                    ? "Release it — lever, handle or your usual keybind."
                    : "Set it.";
                Phase = "other";
            }
            else
            {
                // A second capture of set ends the page at once. Released moves to finish, where
                // ConfirmFinishedSet closes it; for example, found set then other released leads
                // to finish.
                Phase = state == "set" ? "done" : "finish";
            }
        }
        finally
        {
            // This runs in finally, so a rejected or throwing capture still clears the capturing
            // flag.
            IsCapturing = false;
        }
    }

    [RelayCommand]
    private void ConfirmFinishedSet()
    {
        // This only records the pilot's confirmation; no brake state is sent to the session here.
        CapturedLines.Add("FINISHED SET ✓");
        Phase = "done";
    }
}
