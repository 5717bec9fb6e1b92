using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Flaps;
using Seltera.Pegasus.Services.Flaps;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// Drives the wizard's Declare + Capture steps — the operator declares the flap
/// positions the aircraft has (quick-pick chips), then the path-following walk
/// visits each one in order and captures a reading at each through the
/// <see cref="IFlapCaptureSession"/>.
/// </summary>
/// <remarks>
/// The walk is two passes: forward UP→…→declared-max (verify the lever is
/// where you think it is), then backward re-checks every declared position
/// below the max.
/// </remarks>
public partial class FlapWizardCaptureViewModel : ViewModelBase
{
    /// <summary>The quick-pick chip labels.</summary>
    public static readonly string[] DetentChips =
        ["UP", "0", "1", "1+F", "2", "3", "5", "8", "10", "11", "15", "18", "20", "25", "28", "30", "35", "40", "FULL", "T.O.", "LDG", "MID"];

    private readonly ILogger? logger;
    private IFlapCaptureSession? session;

    /// <summary>The positions captured so far.</summary>
    public ObservableCollection<FlapsPosition> CapturedPositions { get; } = new();

    /// <summary>The flap position labels the operator declared, in walk order.</summary>
    public ObservableCollection<string> DeclaredLabels { get; } = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeclareDoneCommand))]
    [NotifyCanExecuteChangedFor(nameof(CaptureCommand))]
    private bool isDeclarePhase = true;
    [ObservableProperty] private bool hasDialRange;
    [ObservableProperty] private bool freeTextVisible;
    [ObservableProperty] private string freeTextValue = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsWalkPhase))] private string walkPhase = "forward";
    private int forwardIndex;
    private readonly List<string> backwardQueue = [];
    private int backwardIndex;
    [ObservableProperty] private string instruction = string.Empty;
    [ObservableProperty] private string? currentTargetLabel;
    [ObservableProperty] private string progressText = string.Empty;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CaptureCommand))]
    private bool isCaptureComplete;
    [ObservableProperty] private string? captureError;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CaptureCommand))]
    private bool isCapturing;
    [ObservableProperty] private string? countMismatchWarning;

    /// <summary>Number of live positions captured so far — drives the header.</summary>
    public int CapturedCount => CapturedPositions.Count;

    /// <summary>True from the end of the declare step until the capture completes.</summary>
    public bool IsWalkPhase => !IsDeclarePhase && !IsCaptureComplete;

    /// <summary>
    /// Start-over affordance: lets the operator cut a capture short and retry when
    /// the sim misses or the aircraft has fewer flap positions than they declared.
    /// </summary>
    public Action? OnRestartCapture { get; set; }

    /// <summary>Settle window passed to the capture session for each reading.</summary>
    internal TimeSpan SettleDelay { get; set; } = TimeSpan.FromMilliseconds(1500);

    /// <summary>Design-time/empty constructor — no logging.</summary>
    public FlapWizardCaptureViewModel()
    {
        logger = null;
    }

    public FlapWizardCaptureViewModel(ILogger<FlapWizardCaptureViewModel> logger)
    {
        this.logger = logger;
    }

    /// <summary>Resets the walk and binds to a freshly created capture session.</summary>
    public void BeginCapture(IFlapCaptureSession captureSession)
    {
        session = captureSession;
        DeclaredLabels.Clear();
        HasDialRange = false;
        IsDeclarePhase = true;
        WalkPhase = "forward";
        forwardIndex = 0;
        backwardQueue.Clear();
        backwardIndex = 0;
        IsCaptureComplete = false;
        CaptureError = null;
        CountMismatchWarning = null;
        FreeTextVisible = false;
        CapturedPositions.Clear();
        // CapturedCount and IsWalkPhase are computed, so the collection reset and field writes
        // above do not raise their change notifications on their own.
        OnPropertyChanged(nameof(CapturedCount));
        OnPropertyChanged(nameof(IsWalkPhase));
        CaptureCommand.NotifyCanExecuteChanged();
        DeclareDoneCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Quick-pick chip — declares one position.</summary>
    [RelayCommand]
    private void SelectDetentLabel(string label)
    {
        // Ignored once the walk has started so the declared list cannot shift under forwardIndex
        // or backwardQueue.
        if (!IsDeclarePhase || DeclaredLabels.Contains(label)) return;
        DeclaredLabels.Add(label);
        DeclareDoneCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Removes one declared label from the list.</summary>
    [RelayCommand]
    private void RemoveDeclared(string label)
    {
        // Gated on the declare phase like selection; the list itself is what the walk indexes.
        if (!IsDeclarePhase) return;
        DeclaredLabels.Remove(label);
        DeclareDoneCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Reveals the free-text entry box for a label the chips don't cover.</summary>
    [RelayCommand]
    private void ShowFreeText() => FreeTextVisible = true;

    /// <summary>
    /// Adds the typed label, upper-cased and truncated to 12 characters, with a
    /// trailing <c>" *"</c> marker.
    /// </summary>
    [RelayCommand]
    private void ConfirmFreeText()
    {
        // Normalised to upper case so a typed label is compared against earlier entries in the
        // same case before the duplicate check.
        var label = (FreeTextValue ?? string.Empty).Trim().ToUpperInvariant();
        FreeTextVisible = false;
        FreeTextValue = string.Empty;
        if (label.Length > 0)
            SelectDetentLabel(label[..Math.Min(12, label.Length)] + " *");
    }

    /// <summary>
    /// Capture is only reachable after this succeeds, and both walk passes index DeclaredLabels, so
    /// at least two labels are required.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeclareDone))]
    private void DeclareDone()
    {
        // Without a bound session the declare step stays open rather than starting a walk that
        // cannot capture.
        if (session == null) return;
        // The session receives a copy, so later edits to DeclaredLabels do not change what was
        // handed over.
        session.SetDeclared(DeclaredLabels.ToList(), HasDialRange);
        IsDeclarePhase = false;
        WalkPhase = "forward";
        forwardIndex = 0;
        UpdateWalkState();
        OnPropertyChanged(nameof(IsWalkPhase));
        logger?.LogInformation("Flap detents declared: {Labels} (dial range: {Dial})",
            string.Join(", ", DeclaredLabels), HasDialRange);
    }

    private bool CanDeclareDone() => IsDeclarePhase && DeclaredLabels.Count >= 2;

    /// <summary>
    /// Refreshes the instruction/target/progress text for the current walk step.
    /// </summary>
    private void UpdateWalkState()
    {
        switch (WalkPhase)
        {
            case "forward":
                // forwardIndex is kept below DeclaredLabels.Count by AdvanceWalk, which leaves the
                // forward phase once it reaches the count.
                CurrentTargetLabel = DeclaredLabels[forwardIndex];
                // The first declared position is treated as where the flaps already rest, so no
                // lever movement is asked for.
                Instruction = forwardIndex == 0
                    ? $"Your flaps should already be at {CurrentTargetLabel}. If they are, just press Capture — nothing needs to move for this first one."
                    : $"Move the flap lever to {CurrentTargetLabel}. Wait for the flaps to finish moving, then press Capture.";
                ProgressText = $"forward — position {forwardIndex + 1} of {DeclaredLabels.Count}";
                break;
            case "backward":
                CurrentTargetLabel = backwardQueue[backwardIndex];
                Instruction = $"Verify pass, coming back down: set the flaps to {CurrentTargetLabel}. Wait for the movement to finish, then press Capture.";
                ProgressText = $"verify — position {backwardIndex + 1} of {backwardQueue.Count}";
                break;
            case "dial_min":
                CurrentTargetLabel = "DIAL MIN";
                Instruction = "Dial-a-flap: dial the LOWEST value the selector allows and move the handle to the dial position. Wait for the flaps to settle, then press Capture.";
                ProgressText = "dial range — 1 of 2";
                break;
            case "dial_max":
                CurrentTargetLabel = "DIAL MAX";
                Instruction = "Now dial the HIGHEST value the selector allows. Wait for the flaps to settle, then press Capture.";
                ProgressText = "dial range — 2 of 2";
                break;
        }
    }

    [RelayCommand(CanExecute = nameof(CanCapture))]
    private async Task Capture()
    {
        if (session == null || IsDeclarePhase) return;
        CaptureError = null;
        IsCapturing = true;
        FlapsPosition? sample;
        try
        {
            sample = WalkPhase switch
            {
                "forward" => await session.CaptureSettledAsync(forwardIndex, DeclaredLabels[forwardIndex], true, SettleDelay),
                "backward" => await session.CaptureSettledAsync(DeclaredLabels.IndexOf(backwardQueue[backwardIndex]), backwardQueue[backwardIndex], false, SettleDelay),
                "dial_min" => await session.CaptureDialSettledAsync(false, SettleDelay),
                "dial_max" => await session.CaptureDialSettledAsync(true, SettleDelay),
                _ => null,
            };
        }
        finally
        {
            IsCapturing = false;
        }

        // A null reading leaves the walk step unchanged, so pressing Capture again retries the
        // same target.
        if (sample == null)
        {
            // The session's own rejection reason takes priority; the generic no-data text is only
            // a fallback.
            CaptureError = session.LastRejection
                ?? "No live data from the simulator. Make sure the simulator is connected and an aircraft is loaded, then try again.";
            return;
        }

        CapturedPositions.Add(sample);
        OnPropertyChanged(nameof(CapturedCount));
        logger?.LogInformation("Captured flap position {Label} ({Phase})", sample.Label, WalkPhase);
        AdvanceWalk();
    }

    /// <summary>
    /// Blocks a second press while a reading is settling, which would otherwise capture and advance
    /// twice.
    /// </summary>
    private bool CanCapture() => !IsCaptureComplete && !IsCapturing && !IsDeclarePhase;

    /// <summary>
    /// Advances the walk after a successful capture. Forward exhausted → queue
    /// the declared positions minus the max in reverse (the verify pass). A queue
    /// that ends empty completes (or moves to the dial-range phase when the
    /// selector is a dial).
    /// </summary>
    private void AdvanceWalk()
    {
        switch (WalkPhase)
        {
            case "forward":
                forwardIndex++;
                if (forwardIndex >= DeclaredLabels.Count)
                {
                    var reportedCount = session?.ReportedDetentCount ?? 0;
                    // A zero count from the session is read as "unknown" and raises no warning;
                    // the null check keeps the first warning text for the rest of this capture.
                    if (reportedCount > 0 && reportedCount != DeclaredLabels.Count && CountMismatchWarning == null)
                    {
                        CountMismatchWarning =
                            $"The simulator reports {reportedCount} flap positions but you declared {DeclaredLabels.Count}. " +
                            "If your list is right, just continue — otherwise press Start over and declare the missing ones.";
                    }
                    backwardQueue.Clear();
                    // Reversing and skipping the first drops the last-declared (max) position, so
                    // the verify pass walks from the one below the max back down to UP; for
                    // declared UP,1,5,15 the queue becomes 5,1,UP.
                    backwardQueue.AddRange(DeclaredLabels.Reverse().Skip(1));
                    backwardIndex = 0;
                    // Two declared labels always leave one verify step, so this empty branch only
                    // guards a list shorter than CanDeclareDone allows.
                    if (backwardQueue.Count > 0)
                    {
                        WalkPhase = "backward";
                    }
                    else
                    {
                        FinishOrDial();
                        return;
                    }
                }
                break;
            case "backward":
                backwardIndex++;
                if (backwardIndex >= backwardQueue.Count)
                {
                    FinishOrDial();
                    return;
                }
                break;
            // The dial readings come after both passes and always in min-then-max order.
            case "dial_min":
                WalkPhase = "dial_max";
                break;
            case "dial_max":
                Complete();
                return;
        }
        // Skipped on every path that called FinishOrDial or Complete, which set the walk text
        // themselves.
        UpdateWalkState();
    }

    /// <summary>Walk done: a dial selector still owes its two extra readings, anything else completes.</summary>
    private void FinishOrDial()
    {
        if (HasDialRange)
        {
            WalkPhase = "dial_min";
            UpdateWalkState();
        }
        else
        {
            Complete();
        }
    }

    private void Complete()
    {
        // "done" matches no case in UpdateWalkState or Capture, so a stray capture in this state
        // returns no reading.
        WalkPhase = "done";
        IsCaptureComplete = true;
        CurrentTargetLabel = null;
        Instruction = "Capture complete. Return the flaps to fully up, then press Next to review.";
        ProgressText = string.Empty;
        // IsCaptureComplete also feeds IsWalkPhase, which has no notification of its own.
        OnPropertyChanged(nameof(IsWalkPhase));
        logger?.LogInformation("Flap capture complete: {Count} readings.", CapturedPositions.Count);
    }

    [RelayCommand]
    private void RestartCapture() => OnRestartCapture?.Invoke();
}
