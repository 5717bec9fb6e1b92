/*
 * Runs a multi-step wizard by switching `CurrentStep` among injected step view models. `Next`
 * moves forward only when the current step's own guard holds, and it prepares the following step
 * (`BeginCapture`, `LoadCaptured`, `Begin`, `Prepare`) before showing it. `Back` only maps each
 * step to the one before it, so nothing is re-prepared and both sessions are kept. When the user
 * leaves the preconditions step, a coverage check decides whether the flap capture and the systems
 * walk run. `activeSession` and `systemsSession` carry captured data to the submit step, which
 * builds them. `Start` must be called before use, and every exit goes through
 * `CleanupWizardState`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Flaps;
using Seltera.Pegasus.Models.Systems;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Services.Flaps;
using Seltera.Pegasus.Services.Systems;
using Seltera.Pegasus.Services.Wizard;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
///     Orchestrates the flap profile wizard: flap capture and review, then the aircraft systems
///     walk (observe, inventory, quick pass, switch walk, coverage, pitot heat, parking brake,
///     spoilers), then submission.
/// </summary>
public partial class FlapWizardViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly IFlapCaptureService captureService;
    private readonly IFlapSubmissionService submissionService;
    private readonly IAircraftCaptureService aircraftCaptureService;
    private readonly IXPlaneWebApiDiscovery xplaneWebApiDiscovery;
    private readonly IWapidDiscoveryService wapidDiscoveryService;
    private readonly ISimulatorConnectionService connectionService;
    private readonly ISimulatorDataService simulatorDataService;
    private readonly IWizardCoverageService wizardCoverageService;
    private readonly INavigationService navigationService;
    private readonly ISettingsService settingsService;
    private readonly IWizardEvidenceSignal wizardEvidenceSignal;

    /// <summary>
    /// Step view models live as long as the wizard, so going back revisits the same instances and
    /// their state is kept.
    /// </summary>
    private readonly FlapWizardIntroViewModel introVm;
    private readonly FlapWizardPreconditionsViewModel preconditionsVm;
    private readonly FlapWizardCaptureViewModel captureVm;
    private readonly FlapWizardReviewViewModel reviewVm;
    private readonly WizardObserveViewModel observeVm;
    private readonly WizardInventoryViewModel inventoryVm;
    private readonly WizardQuickPassViewModel quickPassVm;
    private readonly WizardSwitchWalkViewModel switchWalkVm;
    private readonly WizardCoverageViewModel coverageVm;
    private readonly WizardPitotViewModel pitotVm;
    private readonly WizardBrakeViewModel brakeVm;
    private readonly WizardSpoilersViewModel spoilersVm;
    private readonly FlapWizardSubmitViewModel submitVm;

    /// <summary>
    /// Null when flap capture was skipped. `Back` and `BuildSummaryLines` use that null to tell
    /// whether the flap steps ran.
    /// </summary>
    private IFlapCaptureSession? activeSession;
    /// <summary>
    /// Created only once per `Start`, in `BeginObserveStep`, so moving back and forth through the
    /// systems steps keeps the same session.
    /// </summary>
    private IAircraftCaptureSession? systemsSession;
    /// <summary>
    /// True when `Start` received no aircraft name. It selects the coverage inputs and where
    /// `CloseWizard` navigates.
    /// </summary>
    private bool launchedFromSettings;
    /// <summary>
    /// Aircraft name the wizard was offered for after in-flight detection. Cleanup may record a
    /// dismissal against it.
    /// </summary>
    private string? offeredAircraftName;

    [ObservableProperty]
    private ViewModelBase currentStep;

    /// <summary>
    /// Intro, preconditions and review fall to true, but `Next` still applies its own guards there:
    /// `CanProceed` for preconditions and a non-null session for review. The value is computed on
    /// demand, so it is announced on step change and from `OnStepPropertyChanged`.
    /// </summary>
    public bool CanAdvance => CurrentStep switch
    {
        FlapWizardCaptureViewModel => captureVm.IsCaptureComplete,
        WizardObserveViewModel => observeVm.IsComplete,
        WizardInventoryViewModel => inventoryVm.IsComplete,
        WizardQuickPassViewModel => quickPassVm.IsComplete,
        WizardSwitchWalkViewModel => switchWalkVm.IsComplete,
        WizardCoverageViewModel => coverageVm.IsComplete,
        WizardPitotViewModel => pitotVm.IsComplete,
        WizardBrakeViewModel => brakeVm.IsComplete,
        WizardSpoilersViewModel => spoilersVm.IsComplete,
        FlapWizardSubmitViewModel => submitVm.IsSuccess,
        _ => true
    };

    // Per-capability needs, resolved when leaving preconditions. Both default to required.
    private bool needsFlapCapture = true;
    /// <summary>
    /// Read by `BeginSystemsOrSubmit` and by `Back` from the submit step. They are only consulted
    /// after `ResolveRequiredCaptures` has set them.
    /// </summary>
    private bool needsSystemsCapture = true;

    /// <summary>
    /// Leaves every service null except the evidence signal, and does not subscribe to step changes
    /// or wire the restart callbacks. `EvaluateCoverage` checks for null services, and other paths
    /// on such an instance assume the services exist.
    /// </summary>
    public FlapWizardViewModel()
    {
        logger = null!;
        wizardEvidenceSignal = new WizardEvidenceSignal();
        captureService = null!;
        submissionService = null!;
        aircraftCaptureService = null!;
        xplaneWebApiDiscovery = null!;
        wapidDiscoveryService = null!;
        connectionService = null!;
        simulatorDataService = null!;
        wizardCoverageService = null!;
        navigationService = null!;
        settingsService = null!;
        introVm = new FlapWizardIntroViewModel();
        preconditionsVm = new FlapWizardPreconditionsViewModel();
        captureVm = new FlapWizardCaptureViewModel();
        reviewVm = new FlapWizardReviewViewModel();
        observeVm = new WizardObserveViewModel();
        inventoryVm = new WizardInventoryViewModel();
        quickPassVm = new WizardQuickPassViewModel();
        switchWalkVm = new WizardSwitchWalkViewModel();
        coverageVm = new WizardCoverageViewModel();
        pitotVm = new WizardPitotViewModel();
        brakeVm = new WizardBrakeViewModel();
        spoilersVm = new WizardSpoilersViewModel();
        submitVm = new FlapWizardSubmitViewModel();
    }

    public FlapWizardViewModel(
        ILogger<FlapWizardViewModel> logger,
        IFlapCaptureService captureService,
        IFlapSubmissionService submissionService,
        IAircraftCaptureService aircraftCaptureService,
        IXPlaneWebApiDiscovery xplaneWebApiDiscovery,
        IWapidDiscoveryService wapidDiscoveryService,
        ISimulatorConnectionService connectionService,
        ISimulatorDataService simulatorDataService,
        IWizardCoverageService wizardCoverageService,
        INavigationService navigationService,
        ISettingsService settingsService,
        IWizardEvidenceSignal wizardEvidenceSignal,
        FlapWizardIntroViewModel introVm,
        FlapWizardPreconditionsViewModel preconditionsVm,
        FlapWizardCaptureViewModel captureVm,
        FlapWizardReviewViewModel reviewVm,
        WizardObserveViewModel observeVm,
        WizardInventoryViewModel inventoryVm,
        WizardQuickPassViewModel quickPassVm,
        WizardSwitchWalkViewModel switchWalkVm,
        WizardCoverageViewModel coverageVm,
        WizardPitotViewModel pitotVm,
        WizardBrakeViewModel brakeVm,
        WizardSpoilersViewModel spoilersVm,
        FlapWizardSubmitViewModel submitVm)
    {
        this.logger = logger;
        this.captureService = captureService;
        this.submissionService = submissionService;
        this.aircraftCaptureService = aircraftCaptureService;
        this.xplaneWebApiDiscovery = xplaneWebApiDiscovery;
        this.wapidDiscoveryService = wapidDiscoveryService;
        this.connectionService = connectionService;
        this.simulatorDataService = simulatorDataService;
        this.wizardCoverageService = wizardCoverageService;
        this.navigationService = navigationService;
        this.settingsService = settingsService;
        this.wizardEvidenceSignal = wizardEvidenceSignal;

        this.introVm = introVm;
        this.preconditionsVm = preconditionsVm;
        this.captureVm = captureVm;
        this.reviewVm = reviewVm;
        this.observeVm = observeVm;
        this.inventoryVm = inventoryVm;
        this.quickPassVm = quickPassVm;
        this.switchWalkVm = switchWalkVm;
        this.coverageVm = coverageVm;
        this.pitotVm = pitotVm;
        this.brakeVm = brakeVm;
        this.spoilersVm = spoilersVm;
        this.submitVm = submitVm;

        // A completion flag change on any of these steps refreshes `CanAdvance`. Intro,
        // preconditions and review are left out because `CanAdvance` is constant for them.
        foreach (var step in new ViewModelBase[] { captureVm, observeVm, inventoryVm,
                     quickPassVm, switchWalkVm, coverageVm, pitotVm, brakeVm, spoilersVm, submitVm })
            step.PropertyChanged += OnStepPropertyChanged;

        // Capture and review can both restart through `RestartCapture`, which replaces
        // `activeSession` with a fresh one.
        captureVm.OnRestartCapture = RestartCapture;
        reviewVm.OnRestartCapture = RestartCapture;
    }

    partial void OnCurrentStepChanged(ViewModelBase value)
    {
        // `CanAdvance` depends on which step is current, and so does `Back`'s CanExecute
        // (`CanGoBack`), so both are re-announced on every step change.
        OnPropertyChanged(nameof(CanAdvance));
        BackCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Opens the wizard at the intro step. detectedIssueAircraft is set when opened for an aircraft config issue detected in flight.</summary>
    public void Start(string? detectedIssueAircraft = null)
    {
        // The sessions are cleared so nothing from an earlier run reaches the new submit step. The
        // need flags are not reset here, because they are set again on leaving preconditions
        // before anything reads them.
        wizardEvidenceSignal.IsActive = true;
        activeSession = null;
        systemsSession = null;
        // The submit step is given empty inputs at the start of each run.
        submitVm.Prepare(null, null, null);

        offeredAircraftName = detectedIssueAircraft;
        // With `Start("X")`, launchedFromSettings is false, the intro shows "X" as an issue, and
        // closing returns to booking selection. With `Start()`, the name comes from the evaluated
        // aircraft and closing returns to the simulator settings.
        launchedFromSettings = detectedIssueAircraft is null;
        introVm.IsIssueDetected = detectedIssueAircraft is not null;

        // This evaluation only decides the intro's already-covered flag. The per-capability needs
        // are evaluated again after preconditions.
        var coverage = EvaluateCoverage(launchedFromSettings, out var aircraft);
        introVm.IsAlreadyCovered = coverage.Verdict == WizardCoverage.NotNeeded;
        introVm.AircraftName = detectedIssueAircraft ?? aircraft?.Name;
        // Same behaviour as `Next`'s intro case: preconditions are refreshed before being shown.
        introVm.OnAdvance = () =>
        {
            preconditionsVm.Refresh();
            CurrentStep = preconditionsVm;
        };
        introVm.OnClose = async () => await CloseWizard();
        CurrentStep = introVm;
    }

    /// <summary>
    /// Evaluates whether flap and systems captures are needed for the current aircraft.
    /// Settings-launched: the aircraft from preconditions and the connected simulator.
    /// From an in-flight detection: the simulator snapshot with its flap config issue evidence.
    /// </summary>
    private WizardCoverageResult EvaluateCoverage(bool fromSettings, out AircraftInfo? aircraft)
    {
        aircraft = null;

        // Without the services (parameterless constructor), both captures are reported as needed
        // and `aircraft` stays null.
        if (simulatorDataService is null || wizardCoverageService is null)
            return new WizardCoverageResult { Verdict = WizardCoverage.NoLabelEvidence, NeedsFlapCapture = true, NeedsSystemsCapture = true };

        if (fromSettings)
        {
            aircraft = preconditionsVm.CurrentAircraft;
            // A settings launch passes no issue evidence (`false`, null). The simulator comes from
            // the connection, or None when that is unset.
            return wizardCoverageService.Evaluate(aircraft, connectionService?.FlightSimulator ?? FlightSimulator.None, false, null);
        }

        // After in-flight detection, the aircraft, the simulator, and the issue flag and reason
        // all come from the same flight state snapshot.
        var snapshot = simulatorDataService.FlightState;
        aircraft = snapshot.CurrentAircraft;
        return wizardCoverageService.Evaluate(aircraft, snapshot.CurrentFlightData?.FlightSimulator ?? FlightSimulator.None,
            snapshot.FlapConfigIssueDetected, snapshot.FlapConfigIssueReason);
    }

    [RelayCommand]
    private async Task Next()
    {
        // Each case carries its step's guard. When the guard is false no case matches and `Next`
        // does nothing, so an incomplete step cannot be skipped. Submit only closes the wizard on
        // success.
        switch (CurrentStep)
        {
            case FlapWizardSubmitViewModel when submitVm.IsSuccess:
                await CloseWizard();
                break;

            case FlapWizardIntroViewModel:
                preconditionsVm.Refresh();
                CurrentStep = preconditionsVm;
                break;

            case FlapWizardPreconditionsViewModel when preconditionsVm.CanProceed:
                // Coverage is evaluated again here, so it reflects the aircraft and simulator as
                // they are when leaving preconditions.
                ResolveRequiredCaptures();
                if (!needsFlapCapture)
                {
                    logger.LogInformation("Flap data for this aircraft is present and uncontradicted — skipping the flap capture steps.");
                    // A null session marks the flap steps as skipped: submit builds no flap
                    // capture, and `Back` from observe or submit skips review.
                    activeSession = null;
                    BeginSystemsOrSubmit();
                }
                else
                {
                    // Every pass through preconditions starts a new flap session. Going back to
                    // preconditions and forward again discards earlier readings.
                    activeSession = BeginSession();
                    captureVm.BeginCapture(activeSession);
                    CurrentStep = captureVm;
                }

                break;

            case FlapWizardCaptureViewModel when captureVm.IsCaptureComplete:
                // Review receives the captured positions and the session's capability for display
                // and editing.
                reviewVm.LoadCaptured(captureVm.CapturedPositions, activeSession?.Capability);
                CurrentStep = reviewVm;
                break;

            case FlapWizardReviewViewModel when activeSession is not null:
                // Edited labels are written onto the positions before the session is built at
                // submit.
                WriteBackReviewLabels();
                BeginSystemsOrSubmit();
                break;

            case WizardObserveViewModel when observeVm.IsComplete:
                // Every systems step shares `systemsSession`. Each one's `Begin` runs on every
                // forward entry, including after the user went back.
                inventoryVm.Begin(systemsSession);
                CurrentStep = inventoryVm;
                break;

            case WizardInventoryViewModel when inventoryVm.IsComplete:
                quickPassVm.Begin(systemsSession);
                CurrentStep = quickPassVm;
                break;

            case WizardQuickPassViewModel when quickPassVm.IsComplete:
                switchWalkVm.Begin(systemsSession);
                CurrentStep = switchWalkVm;
                break;

            case WizardSwitchWalkViewModel when switchWalkVm.IsComplete:
                coverageVm.Begin(systemsSession);
                CurrentStep = coverageVm;
                break;

            case WizardCoverageViewModel when coverageVm.IsComplete:
                pitotVm.Begin(systemsSession);
                CurrentStep = pitotVm;
                break;

            case WizardPitotViewModel when pitotVm.IsComplete:
                brakeVm.Begin(systemsSession);
                CurrentStep = brakeVm;
                break;

            case WizardBrakeViewModel when brakeVm.IsComplete:
                spoilersVm.Begin(systemsSession);
                CurrentStep = spoilersVm;
                break;

            case WizardSpoilersViewModel when spoilersVm.IsComplete:
                // Spoilers is the last systems step. `BeginSubmitStep` builds whichever sessions
                // exist.
                BeginSubmitStep();
                break;
        }
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back()
    {
        // Only the current step changes here; sessions and need flags are untouched. Intro falls
        // to the default case and stays put. Back from observe lands on review only if flap
        // capture ran. Back from submit skips the systems steps when `needsSystemsCapture` is
        // false.
        CurrentStep = CurrentStep switch
        {
            FlapWizardPreconditionsViewModel => introVm,
            FlapWizardCaptureViewModel => preconditionsVm,
            FlapWizardReviewViewModel => BackFromReview(),
            WizardObserveViewModel => activeSession is not null ? reviewVm : preconditionsVm,
            WizardInventoryViewModel => observeVm,
            WizardQuickPassViewModel => inventoryVm,
            WizardSwitchWalkViewModel => quickPassVm,
            WizardCoverageViewModel => switchWalkVm,
            WizardPitotViewModel => coverageVm,
            WizardBrakeViewModel => pitotVm,
            WizardSpoilersViewModel => brakeVm,
            FlapWizardSubmitViewModel => !needsSystemsCapture
                ? (activeSession is not null ? reviewVm : preconditionsVm)
                : spoilersVm,
            _ => CurrentStep
        };
    }

    /// <summary>
    /// Announced again from `OnCurrentStepChanged`, so the back button turns off on intro.
    /// </summary>
    private bool CanGoBack() => CurrentStep is not FlapWizardIntroViewModel;

    /// <summary>
    /// Going back from review keeps the label edits and returns to the capture step.
    /// </summary>
    private ViewModelBase BackFromReview()
    {
        // Labels are copied onto the positions, so the edits survive and the next `LoadCaptured`
        // shows them.
        WriteBackReviewLabels();
        return captureVm;
    }

    [RelayCommand]
    private void RestartCapture()
    {
        // Reached from the command and from the capture and review callbacks. Each call replaces
        // the session, and the capture step starts again on the new one.
        activeSession = BeginSession();
        captureVm.BeginCapture(activeSession);
        CurrentStep = captureVm;
    }

    [RelayCommand]
    private async Task Close() => await CloseWizard();

    private async Task CloseWizard()
    {
        // Cleanup runs before navigation, whichever destination is chosen.
        CleanupWizardState();

        // Settings launches return to the simulator settings page. Detected-issue launches return
        // to booking selection.
        if (launchedFromSettings)
            navigationService.OpenSettingsSimulator();
        else
            await navigationService.OpenBookingSelection(false);
    }

    /// <summary>Resets wizard-owned state when the instance is orphaned without going through CloseWizard.</summary>
    internal void HandleOrphaned()
    {
        // Same cleanup as closing, but without navigation.
        CleanupWizardState();
    }

    /// <summary>
    /// Resets the wizard-active flag and, when the wizard was opened for issue detection and
    /// the capture did not fail, records a dismissal so the offer is not raised again for
    /// this aircraft. A failed capture leaves the offer available.
    /// </summary>
    private void CleanupWizardState()
    {
        // Cleared on every exit path, because both `CloseWizard` and `HandleOrphaned` come here.
        wizardEvidenceSignal.IsActive = false;

        // Example: opened for "X" and closed without a failed submit, and no suppression exists
        // yet, so "X" is suppressed with the reason "dismissed". A settings launch has no offered
        // name and records nothing.
        if (offeredAircraftName is not null && !submitVm.HasFailed
            && !settingsService.IsWizardOfferSuppressed(offeredAircraftName))
            settingsService.SuppressWizardOffer(offeredAircraftName, "dismissed");
    }

    private void OnStepPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // `nameof` yields only the member name, so `IsComplete` matches whichever subscribed step
        // raises it, not just observe.
        if (e.PropertyName is nameof(FlapWizardCaptureViewModel.IsCaptureComplete)
            or nameof(WizardObserveViewModel.IsComplete)
            or nameof(FlapWizardSubmitViewModel.IsSuccess))
            OnPropertyChanged(nameof(CanAdvance));
    }

    private void WriteBackReviewLabels()
    {
        // The review's edited labels stay on its items until this loop writes each one to its
        // position.
        foreach (var item in reviewVm.Items)
            item.Position.Label = item.Label;
    }

    /// <summary>
    /// Consults both per-capability verdicts. When neither capture is needed, the wizard
    /// proceeds with both as a deliberate recapture.
    /// </summary>
    private void ResolveRequiredCaptures()
    {
        // The aircraft output is not used here; only the two need flags are kept.
        var coverage = EvaluateCoverage(launchedFromSettings, out var aircraft);
        needsFlapCapture = coverage.NeedsFlapCapture;
        needsSystemsCapture = coverage.NeedsSystemsCapture;

        // Example: flap not needed and systems needed gives a flap skip and a systems walk. When
        // both are not needed, both flags are forced true and a full recapture runs.
        if (needsFlapCapture || needsSystemsCapture) return;

        needsFlapCapture = true;
        needsSystemsCapture = true;
    }

    /// <summary>Enters the systems walk, or goes straight to the submit step when systems are already covered.</summary>
    private void BeginSystemsOrSubmit()
    {
        // When systems are skipped no systems session is created, so submit receives no systems
        // capture.
        if (needsSystemsCapture)
        {
            BeginObserveStep();
            return;
        }

        logger.LogInformation("A validated systems config already exists for this aircraft — skipping the systems capture steps.");
        BeginSubmitStep();
    }

    /// <summary>Prepares the submit step with the built captures and a summary, then shows it.</summary>
    private void BeginSubmitStep()
    {
        // Flap data is built only if a flap session exists. Systems data is built only if the
        // session reports something to submit. The summary is taken from the step view models'
        // current state.
        submitVm.Prepare(activeSession?.Build(), systemsSession is { HasAnythingToSubmit: true } ? systemsSession.Build() : null, BuildSummaryLines());
        CurrentStep = submitVm;
    }

    private void BeginObserveStep()
    {
        // A new systems session and discovery start only when none exists. Re-entering observe
        // after going back reuses them.
        if (systemsSession is null)
        {
            var (sim, aircraftName, path, type) = SessionIdentity();
            logger.LogInformation("Beginning aircraft capture session: simulator={Simulator} aircraft={Aircraft} path={Path} type={Type}",
                sim, aircraftName, path, type);
            systemsSession = aircraftCaptureService.BeginSession(sim, aircraftName, path, type);
            // The hint is set before discovery starts. `BeginAsync` is not awaited, so the observe
            // step appears while it runs.
            observeVm.DiscoveryUnavailableHint = DiscoveryUnavailableHint();
            observeVm.BeginAsync(systemsSession, SelectDiscoveryProvider());
        }

        CurrentStep = observeVm;
    }

    /// <summary>
    /// The hint follows the same simulator split as `SelectDiscoveryProvider`, so it names the
    /// missing source for the simulator in use.
    /// </summary>
    private string DiscoveryUnavailableHint() => connectionService.FlightSimulator switch
    {
        FlightSimulator.MSFS2020 or FlightSimulator.MSFS2024 =>
            "Deep capture is off — Pegasus could not reach FSUIPC's WASM module, so this aircraft's own switch data could not be read. Everything else was still captured: flaps, lights, gear, spoilers, pitot heat and parking brake. For the best results, install FSUIPC7 (it adds the module to MSFS) and run the wizard again.",
        FlightSimulator.XPlane12 =>
            "Deep capture is off — X-Plane's Web API did not answer, so this aircraft's own switch data could not be read. Everything else was still captured: flaps, lights, gear, spoilers, pitot heat and parking brake. For the best results, enable the Web API in X-Plane's network settings and run the wizard again.",
        _ => "Deep capture is off — this aircraft's own switch data could not be read. Everything else was still captured: flaps, lights, gear, spoilers, pitot heat and parking brake."
    };

    /// <summary>
    /// Null when the simulator is not MSFS 2020, MSFS 2024 or X-Plane 12, so observe gets no
    /// discovery provider.
    /// </summary>
    private ISystemsDiscovery? SelectDiscoveryProvider() => connectionService.FlightSimulator switch
    {
        FlightSimulator.MSFS2020 or FlightSimulator.MSFS2024 => wapidDiscoveryService,
        FlightSimulator.XPlane12 => xplaneWebApiDiscovery,
        _ => null
    };

    private IFlapCaptureSession BeginSession()
    {
        // The identity comes from `SessionIdentity`, so the flap and systems sessions describe the
        // aircraft the same way.
        var (sim, aircraftName, path, type) = SessionIdentity();
        logger.LogInformation("Beginning flap capture session: simulator={Simulator} aircraft={Aircraft} path={Path} type={Type}",
            sim, aircraftName, path, type);
        return captureService.BeginSession(sim, aircraftName, path, type);
    }

    private (string Simulator, string Aircraft, string Path, string Type) SessionIdentity()
    {
        var aircraft = preconditionsVm.CurrentAircraft;
        // The path is a non-empty `SimPath`, otherwise the addon's aircraft file, otherwise empty.
        // For example, `SimPath` "" with no addon gives "".
        var path = aircraft?.SimPath is { Length: > 0 } simPath ? simPath : aircraft?.Addon?.AircraftFile ?? string.Empty;
        // "Unknown" when the connection reports no simulator.
        var simulator = connectionService.FlightSimulator?.ToString() ?? "Unknown";

        return (simulator,
            aircraft?.Name ?? string.Empty,
            path,
            aircraft?.Addon?.AircraftType ?? aircraft?.TypeDesignator ?? string.Empty);
    }

    private IEnumerable<string> BuildSummaryLines()
    {
        var lines = new List<string>();

        // Flap line only when flap capture ran, counting the capture step's positions.
        if (activeSession is not null)
            lines.Add($"Flaps: {captureVm.CapturedPositions.Count} readings");

        if (systemsSession is not null)
        {
            foreach (var sw in systemsSession.Switches)
            {
                // Example: a switch with stops "OFF" then "ON" gives "OFF → ON". A skipped switch
                // or one resolved in the quick pass gets a fixed phrase instead.
                var steps = sw.Skipped
                    ? "skipped"
                    : sw.ResolvedByQuickPass
                        ? "captured in the quick pass"
                        : string.Join(" → ", sw.Stops.Select(s => s.PositionLabel));

                lines.Add($"{AircraftCaptureSession.FullLabel(sw.Label, sw.Qualifier)}: {steps}");
            }

            // These three lines appear whenever a systems session exists. A dash marks a step with
            // no recorded mode, and an incomplete brake step also shows a dash.
            lines.Add($"Pitot heat: {pitotVm.Mode ?? "—"}");
            lines.Add($"Parking brake: {(brakeVm.IsComplete ? "captured, finished SET" : "—")}");
            lines.Add($"Speedbrake: {spoilersVm.Mode ?? "—"}");
        }

        return lines;
    }
}
