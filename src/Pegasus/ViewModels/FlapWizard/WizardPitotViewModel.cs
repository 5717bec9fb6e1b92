using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// Pitot heat needs an explicit capture of its "ON" state: on approach it is selected ON and stays
/// there, so it cannot be validated from a baseline alone.
/// <para>
/// Some aircraft switch it automatically, so that is recorded as-is and no manual capture is
/// needed. Where there is a real switch, this asks for two deliberate toggles rather than treating
/// "just leave it on" as a default: it has to show that it moves, and that it moves back.
/// </para>
/// </summary>
public partial class WizardPitotViewModel : ViewModelBase
{
    private readonly ILogger? logger;
    private IAircraftCaptureSession? session;

    /// <summary>
    /// "manual" — a real switch; two deliberate toggles are required (the default, and the safe
    /// assumption). "automatic" — the aircraft toggles it itself; no manual step at all.
    /// "absent" — no pitot heat control here. "skipped" — the step was skipped.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsManual))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string? mode;

    [ObservableProperty]
    private bool isCapturing;

    [ObservableProperty]
    private string? captureError;

    public ObservableCollection<string> CapturedLines { get; } = [];

    public bool IsManual => Mode == "manual";

    /// <summary>
    /// Complete either as an automatic aircraft (nothing to do), as absent, as skipped, or once both
    /// of the two deliberate toggles have been captured.
    /// </summary>
    public bool IsComplete => Mode is "automatic" or "absent" or "skipped" || (Mode == "manual" && capturedStates == 3);

    /// <summary>Accepted captures: 1 marks an ON, 2 an OFF; 3 once both are in.</summary>
    private int capturedStates;

    public WizardPitotViewModel()
    {
    }

    public WizardPitotViewModel(ILogger<WizardPitotViewModel> logger)
    {
        this.logger = logger;
    }

    public void Begin(IAircraftCaptureSession captureSession)
    {
        session = captureSession;
        // Mode is cleared to null, so the step counts as incomplete until a mode is chosen.
        Mode = null;
        capturedStates = 0;
        CapturedLines.Clear();
        CaptureError = null;
        // IsComplete depends on the plain field capturedStates, which raises no notification of its own,
        // so it has to be raised by hand.
        OnPropertyChanged(nameof(IsComplete));
    }

    [RelayCommand]
    private async Task SetMode(string newMode)
    {
        if (session == null)
        {
            return;
        }

        // Any mode change discards earlier toggles, so "manual" always needs two fresh captures
        // after it is chosen.
        Mode = newMode;
        session.SetPitotMode(newMode);
        capturedStates = 0;
        CapturedLines.Clear();

        // Even when the automatic snapshot returns null, Mode is already "automatic", so the step
        // still completes.
        if (newMode == "automatic")
        {
            // Nothing to capture, but a snapshot gives the generator a real ON state to work from.
            var stop = await session.CapturePitotAsync(true);
            if (stop != null)
            {
                CapturedLines.Add("Recorded: automatic pitot heat — snapshot taken. Nothing else to do.");
            }
        }
        else if (newMode == "absent")
        {
            CapturedLines.Add("Recorded: no pitot heat control on this aircraft.");
        }

        // Raised again because capturedStates and the collection changed without any notifying setter.
        OnPropertyChanged(nameof(IsComplete));
        logger?.LogInformation("Pitot mode: {Mode}", newMode);
    }

    [RelayCommand]
    private async Task CaptureOn() => await CaptureAsync(true);

    [RelayCommand]
    private async Task CaptureOff() => await CaptureAsync(false);

    private async Task CaptureAsync(bool on)
    {
        if (session == null)
        {
            return;
        }

        IsCapturing = true;
        try
        {
            var stop = await session.CapturePitotAsync(on);
            // A refused capture leaves captures unchanged, so it never counts toward the two
            // toggles.
            if (stop == null)
            {
                // LastRejection says why the capture was refused.
                CaptureError = session.LastRejection;
                return;
            }

            CaptureError = null;
            // ON and OFF are kept apart, so two ON captures do not complete the step.
            capturedStates |= on ? 1 : 2;
            CapturedLines.Add($"{stop.PositionLabel} — {stop.TotalChanged} change(s) recorded");
            OnPropertyChanged(nameof(IsComplete));
        }
        finally
        {
            // In finally so a thrown capture does not leave the UI stuck in the capturing state.
            IsCapturing = false;
        }
    }
}
