using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// The fast path: flip every switch up, then every switch down, inside a single recording. The
/// baseline step has already established what constitutes noise on this aircraft by observing you
/// rather than asking about it, so there is nothing here left to classify — a change that lines up
/// with this pass is yours by definition.
/// <para>
/// The on pass and the off pass are distinct capture operations that share this one UI only because
/// they are two halves of the same gesture.
/// </para>
/// </summary>
public partial class WizardQuickPassViewModel : ViewModelBase
{
    private readonly ILogger? logger;
    private IAircraftCaptureSession? session;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CaptureAllOnCommand))]
    [NotifyCanExecuteChangedFor(nameof(CaptureAllOffCommand))]
    private bool allOnCaptured;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    [NotifyCanExecuteChangedFor(nameof(CaptureAllOffCommand))]
    private bool allOffCaptured;

    [ObservableProperty]
    private bool isCapturing;

    [ObservableProperty]
    private string? captureError;

    [ObservableProperty]
    private string? readabilityVerdict;

    /// <summary>
    /// Whether this aircraft has any maintained toggles. An aircraft with none has nothing here for
    /// the on/off quick pass to do at all, so the step reports complete straight away rather than
    /// demanding gestures it cannot capture.
    /// </summary>
    [ObservableProperty]
    private bool hasToggles;

    /// <summary>
    /// With no toggles the step is complete at once, whatever the state of the two passes.
    /// </summary>
    public bool IsComplete => !HasToggles || AllOffCaptured;

    /// <summary>
    /// What is about to be captured, named before the pass rather than after it.
    /// </summary>
    public ObservableCollection<string> ToggleLabels { get; } = [];

    /// <summary>
    /// The non-toggle controls that are not skipped, named up front as well.
    /// </summary>
    public ObservableCollection<string> MultiLabels { get; } = [];

    public WizardQuickPassViewModel()
    {
    }

    public WizardQuickPassViewModel(ILogger<WizardQuickPassViewModel> logger)
    {
        this.logger = logger;
    }

    public void Begin(IAircraftCaptureSession captureSession)
    {
        // Resets both passes, so calling Begin again re-enables the on command and disables the
        // off command.
        session = captureSession;
        AllOnCaptured = false;
        AllOffCaptured = false;
        ReadabilityVerdict = null;
        CaptureError = null;

        // The pilot sees this *before* they start moving things.
        ToggleLabels.Clear();
        foreach (var toggle in captureSession.QuickPassToggles)
        {
            ToggleLabels.Add(AircraftCaptureSession.FullLabel(toggle.Label, toggle.Qualifier));
        }

        MultiLabels.Clear();
        // Non-toggle controls are listed only so the pilot can see them; they play no part in
        // completion.
        foreach (var switchCapture in captureSession.Switches.Where(s => s.Kind != "toggle" && !s.Skipped))
        {
            MultiLabels.Add(AircraftCaptureSession.FullLabel(switchCapture.Label, switchCapture.Qualifier));
        }

        // Set after the list is filled, so HasToggles matches what the pilot is shown.
        HasToggles = ToggleLabels.Count > 0;
        // HasToggles has no NotifyPropertyChangedFor for IsComplete, so the change is raised here.
        OnPropertyChanged(nameof(IsComplete));
    }

    [RelayCommand(CanExecute = nameof(CanCaptureAllOn))]
    private async Task CaptureAllOn()
    {
        if (session == null)
        {
            return;
        }

        IsCapturing = true;
        try
        {
            // A failed on pass leaves AllOnCaptured false, so the on command stays available for a
            // retry and the off command stays disabled.
            AllOnCaptured = await session.CaptureQuickPassAsync(true);
            CaptureError = AllOnCaptured ? null : session.LastRejection;
        }
        finally
        {
            IsCapturing = false;
        }
    }

    /// <summary>
    /// The on pass can succeed only once per Begin; repeating it would need Begin to be called
    /// again.
    /// </summary>
    private bool CanCaptureAllOn() => !AllOnCaptured;

    [RelayCommand(CanExecute = nameof(CanCaptureAllOff))]
    private async Task CaptureAllOff()
    {
        if (session == null)
        {
            return;
        }

        IsCapturing = true;
        try
        {
            AllOffCaptured = await session.CaptureQuickPassAsync(false);
            CaptureError = AllOffCaptured ? null : session.LastRejection;

            // The verdict is set only after a successful off pass; on failure it keeps its value,
            // which is null after Begin.
            if (AllOffCaptured)
            {
                // Readability is judged once the off pass has completed.
                ReadabilityVerdict = session.EvaluateNameReadability();
                logger?.LogInformation("Quick pass complete: readability={Verdict}", ReadabilityVerdict);
            }
        }
        finally
        {
            IsCapturing = false;
        }

        // Raised outside the try, so it also runs after a failed pass, when an exception has not
        // escaped.
        OnPropertyChanged(nameof(IsComplete));
    }

    /// <summary>
    /// Enforces the order: the off pass is enabled only after the on pass and only until it has
    /// succeeded once.
    /// </summary>
    private bool CanCaptureAllOff() => AllOnCaptured && !AllOffCaptured;
}
