using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// The optional "let the aircraft speak for itself" step. Runs a baseline observation while the
/// pilot does nothing, and — where the aircraft is its own switch source — turns on per-parameter
/// discovery, which is strictly better than any heuristic.
/// <para>
/// This step is never required. On aircraft with no such data it simply says so and finishes, and
/// the wizard carries on exactly as it always has.
/// </para>
/// </summary>
public partial class WizardObserveViewModel : ViewModelBase
{
    private readonly ILogger? logger;
    private IAircraftCaptureSession? session;

    /// <summary>How long the hands-off baseline runs for.</summary>
    internal TimeSpan Window { get; set; } = TimeSpan.FromSeconds(30);

    [ObservableProperty]
    private double progress;

    [ObservableProperty]
    private string? statusText = "Preparing…";

    [ObservableProperty]
    private bool isComplete;

    /// <summary>True once discovery is genuinely running (the aircraft published its own data).</summary>
    [ObservableProperty]
    private bool isDiscoveryActive;

    /// <summary>
    /// True when the aircraft is not its own switch source — surfaced so the UI can explain, once,
    /// what that does and does not mean, rather than leaving it to guess.
    /// </summary>
    [ObservableProperty]
    private bool isDiscoveryUnavailable;

    public string DiscoveryUnavailableHint { get; set; } = string.Empty;

    public WizardObserveViewModel()
    {
    }

    public WizardObserveViewModel(ILogger<WizardObserveViewModel> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Starts the observation. Takes the discovery service as a parameter rather than resolving it,
    /// so nothing is set up for it when the pilot never reaches this step.
    /// </summary>
    public async Task BeginAsync(IAircraftCaptureSession captureSession, ISystemsDiscovery? discovery)
    {
        // Every observable flag is reset first, so a repeated call starts from a clean state
        // rather than showing the last run's completion.
        session = captureSession;
        Progress = 0;
        IsComplete = false;
        IsDiscoveryActive = false;
        IsDiscoveryUnavailable = false;

        try
        {
            // With no discovery service, both discovery flags stay false; the UI shows neither the
            // active nor the unavailable state.
            if (discovery != null)
            {
                StatusText = "Connecting to your aircraft's own switch data…";
                IsDiscoveryActive = await captureSession.TryEnableDiscoveryAsync(discovery);
                // Set only when discovery was offered and refused, never when it was never
                // attempted.
                IsDiscoveryUnavailable = !IsDiscoveryActive;
            }

            StatusText = "Pegasus is watching your aircraft — do not touch anything.";

            // Progress<T> posts reports to the context captured here, so Progress is updated on
            // the thread that called BeginAsync.
            var progressReporter = new Progress<double>(p => Progress = p);
            await captureSession.ObserveBaselineAsync(Window, progressReporter);

            StatusText = "Done. Anything that changes by itself will be ignored from here on.";
        }
        catch (Exception ex)
        {
            // Observation is strictly optional; a failure here must never strand the pilot.
            logger?.LogWarning(ex, "Baseline observation failed — continuing without it.");
            StatusText = "Done.";
        }

        // Reached on success and on failure alike, so the step always ends at full progress and
        // complete.
        Progress = 1;
        IsComplete = true;
    }
}
