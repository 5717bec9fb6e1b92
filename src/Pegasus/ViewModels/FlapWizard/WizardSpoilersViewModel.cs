/*
 * Runs the spoilers step of a wizard. The user picks a mode, and for a lever the code walks five
 * fixed handle positions, capturing each through the capture session or marking it not fitted.
 * Begin must run first to attach the session and reset state; until then the capture and skip
 * commands return without doing anything. Mode and AnchorIndex together decide IsComplete, and
 * each capture or skip adds a readable line to CapturedLines and moves the index on by one.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// The spoilers step of the wizard: levered, automatic-only, absent, or skipped,
/// with the lever-anchor path.
/// </summary>
public partial class WizardSpoilersViewModel : ViewModelBase
{
    public sealed record AnchorDef(string Key, string Instruction, string? SkipText);

    /// <summary>
    /// Order matters, because AnchorIndex walks this array from 0 and each Key is what the session
    /// receives. Only entries with a non-null SkipText ("armed" and "between") can be passed over
    /// by SkipAnchor.
    /// </summary>
    public static readonly AnchorDef[] Anchors =
    [
        new("down", "Move the handle fully DOWN — spoilers stowed. It may already be there.", null),
        new("armed", "ARM the spoilers — pull the handle to the ARMED detent, or use the ARM control.",
            "My aircraft has no ARMED position"),
        new("max", "Move the handle to its highest position — fully UP. The spoilers will rise.", null),
        new("between", "Is there a marked stop between ARMED and fully up (often FLIGHT DETENT)? Move the handle there.",
            "No marked stop in between"),
        new("down_end", "Move the handle fully DOWN again — finish with the spoilers stowed.", null)
    ];

    private readonly ILogger? logger;
    private IAircraftCaptureSession? session;

    /// <summary>
    /// Null until the user picks a mode, and a null mode never counts as complete.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLever))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string? mode; // lever | automatic_only | absent | skipped

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentInstruction))]
    [NotifyPropertyChangedFor(nameof(CurrentSkipText))]
    [NotifyPropertyChangedFor(nameof(ProgressText))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private int anchorIndex;

    [ObservableProperty] private bool isSettling;
    [ObservableProperty] private string? captureError;

    public bool IsLever => Mode == "lever";

    public string CurrentInstruction => AnchorIndex < Anchors.Length ? Anchors[AnchorIndex].Instruction : string.Empty;

    public string? CurrentSkipText => AnchorIndex < Anchors.Length ? Anchors[AnchorIndex].SkipText : null;

    /// <summary>
    /// Clamped so that after the last anchor (index 5) the text reads "step 5 of 5" rather than
    /// "step 6 of 5".
    /// </summary>
    public string ProgressText => $"step {Math.Min(AnchorIndex + 1, Anchors.Length)} of {Anchors.Length}";

    /// <summary>
    /// Non-lever modes finish at once; lever mode finishes only when all five anchors have been
    /// captured or skipped.
    /// </summary>
    public bool IsComplete => Mode is "automatic_only" or "absent" or "skipped"
                              || (Mode == "lever" && AnchorIndex >= Anchors.Length);

    public ObservableCollection<string> CapturedLines { get; } = new();

    public WizardSpoilersViewModel()
    {
    }

    public WizardSpoilersViewModel(ILogger<WizardSpoilersViewModel> logger)
    {
        this.logger = logger;
    }

    public void Begin(IAircraftCaptureSession captureSession)
    {
        session = captureSession;
        Mode = null;
        AnchorIndex = 0;
        CapturedLines.Clear();
        CaptureError = null;
        // Raised explicitly because, when Mode and AnchorIndex already hold null and 0, their
        // setters raise no change and the binding would not refresh.
        OnPropertyChanged(nameof(IsComplete));
    }

    [RelayCommand]
    private void SetMode(string newMode)
    {
        Mode = newMode;
        session?.SetSpoilerMode(newMode);
        // A new mode restarts the anchor walk and discards the lines already shown, including any
        // captured earlier in lever mode.
        AnchorIndex = 0;
        CapturedLines.Clear();

        if (newMode == "automatic_only")
        {
            CapturedLines.Add("Recorded: automatic ground spoilers, no cockpit control.");
        }
        else if (newMode == "absent")
        {
            CapturedLines.Add("Recorded: no spoilers on this aircraft.");
        }

        logger?.LogInformation("Spoiler mode: {Mode}", newMode);
        // Raised explicitly for the same reason as in Begin: choosing the same mode twice triggers
        // no change notification from the setters.
        OnPropertyChanged(nameof(IsComplete));
    }

    [RelayCommand]
    private async Task CaptureAnchor()
    {
        if (session == null || AnchorIndex >= Anchors.Length)
        {
            return;
        }

        var anchor = Anchors[AnchorIndex];
        // IsSettling stays true while the capture is awaited, and the finally block clears it even
        // on rejection or an exception.
        IsSettling = true;

        try
        {
            var captured = await session.CaptureSpoilerAnchorAsync(anchor.Key);

            // A null result means the session rejected the capture. The index stays put, so the
            // user retries the same anchor.
            if (captured == null)
            {
                CaptureError = session.LastRejection;
                return;
            }

            CaptureError = null;
            // For example, key "down_end" with SpoilersValue 0.5 while armed gives "DOWN END —
            // spoilers 50%, armed" under an en-US culture.
            CapturedLines.Add(
                $"{anchor.Key.ToUpperInvariant().Replace('_', ' ')} — spoilers {captured.SpoilersValue:P0}" +
                $"{(captured.SpoilersArmed ? ", armed" : string.Empty)}");
            AnchorIndex++;
            logger?.LogInformation("Spoiler anchor {Anchor} captured.", anchor.Key);
        }
        finally
        {
            IsSettling = false;
        }
    }

    [RelayCommand]
    private void SkipAnchor()
    {
        // This command does nothing at an anchor without skip text, because that position must be
        // captured.
        if (session == null || AnchorIndex >= Anchors.Length || Anchors[AnchorIndex].SkipText == null)
        {
            return;
        }

        session.MarkSpoilerAnchorNotFitted(Anchors[AnchorIndex].Key);
        CapturedLines.Add(
            Anchors[AnchorIndex].Key.ToUpperInvariant().Replace('_', ' ') + " — not fitted (recorded)");
        AnchorIndex++;
    }
}
