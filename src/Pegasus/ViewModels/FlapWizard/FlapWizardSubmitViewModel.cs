using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Flaps;
using Seltera.Pegasus.Models.Systems;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Services.AircraftData;
using Seltera.Pegasus.Services.Flaps;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// One label-editing checkpoint: a captured flap position shown for editing
/// on the Review step.
/// </summary>
public partial class ReviewItem : ObservableObject
{
    /// <summary>
    /// The captured position this row edits; fixed for the row's lifetime.
    /// </summary>
    public FlapsPosition Position { get; }

    /// <summary>
    /// True when this row's position is the forward one.
    /// </summary>
    public bool IsForward => Position.IsForward;

    [ObservableProperty]
    private string label;

    public ReviewItem(FlapsPosition position)
    {
        Position = position;
        // Seeded from the captured label so the edit starts from the current value; later edits
        // change only this copy, not Position.Label.
        label = position.Label;
    }
}

/// <summary>
/// Drives the wizard's final Submit step. Sends the captured flaps and systems
/// data through their submission services and reports each outcome to the view.
/// </summary>
public partial class FlapWizardSubmitViewModel : ViewModelBase
{
    private readonly ILogger? logger;
    private readonly IFlapSubmissionService? submissionService;
    private readonly ISystemsSubmissionService? systemsSubmissionService;
    private readonly ISettingsService? settingsService;
    private FlapsInformation? pendingFlaps;
    private SystemsInformationV2? pendingSystems;
    // Captured at Prepare() so the wizard-offer suppression still works after
    // Submit() nulls the pending captures. Either side names the aircraft.
    private string? submittedAircraftName;

    [ObservableProperty]
    private bool isSubmitting;

    [ObservableProperty]
    private bool isSuccess;

    [ObservableProperty]
    private bool hasFailed;

    [ObservableProperty]
    private string? errorMessage;

    /// <summary>
    /// Plain-language lines describing what the capture holds, shown on the
    /// Submit step.
    /// </summary>
    public ObservableCollection<string> SummaryLines { get; } = new();

    /// <summary>
    /// Parameterless constructor for the Avalonia XAML loader; production uses
    /// the injected constructor below.
    /// </summary>
    public FlapWizardSubmitViewModel()
    {
    }

    public FlapWizardSubmitViewModel(
        ILogger<FlapWizardSubmitViewModel> logger,
        IFlapSubmissionService submissionService,
        ISystemsSubmissionService systemsSubmissionService,
        ISettingsService settingsService)
    {
        this.logger = logger;
        this.submissionService = submissionService;
        this.systemsSubmissionService = systemsSubmissionService;
        this.settingsService = settingsService;
    }

    /// <summary>
    /// Resets the step for an upload from scratch. The summary lines are
    /// supplied by the caller.
    /// </summary>
    public void Prepare(FlapsInformation? flaps, SystemsInformationV2? systems,
        IEnumerable<string>? summaryLines = null)
    {
        pendingFlaps = flaps;
        pendingSystems = systems;
        // Whichever side carries the capture names the aircraft — Flaps-only,
        // Systems-only, or both.
        submittedAircraftName = flaps?.Aircraft ?? systems?.Aircraft;

        SummaryLines.Clear();
        // A null sequence leaves the summary empty rather than throwing.
        foreach (var line in summaryLines ?? Array.Empty<string>())
            SummaryLines.Add(line);

        IsSubmitting = false;
        IsSuccess = false;
        HasFailed = false;
        ErrorMessage = null;
        // CanSubmit reads IsSubmitting and IsSuccess, so the command must be re-queried after they
        // are reset or the button can stay disabled from a previous run.
        SubmitCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanSubmit))]
    private async Task Submit()
    {
        // With no capture to send, reaching this step counts as a success
        // rather than an upload.
        if (pendingFlaps is null && pendingSystems is null)
        {
            // IsSubmitting is never raised on this path, so CanSubmit now returns false only via
            // IsSuccess; the command is not re-notified here.
            IsSuccess = true;
            return;
        }

        IsSubmitting = true;
        IsSuccess = false;
        HasFailed = false;
        ErrorMessage = null;
        // Disables the button while the awaits below run, so a second click can't start an
        // overlapping send of the same pending data.
        SubmitCommand.NotifyCanExecuteChanged();

        WizardSubmissionOutcome? failure = null;

        // Flaps first, then systems — independent calls, so each side's outcome
        // is reported on its own and a failed side keeps its data pending for
        // retry without blocking the one that succeeded.
        if (pendingFlaps is not null)
        {
            // The null-forgiving operator assumes the injected constructor was used; under the
            // parameterless constructor the service is null and this throws.
            var flapsOutcome = await submissionService!.Submit(pendingFlaps);
            if (flapsOutcome == WizardSubmissionOutcome.Succeeded)
            {
                logger?.LogInformation("Flap data submitted successfully for aircraft {Aircraft}.", pendingFlaps.Aircraft);
                // Cleared as soon as this side succeeds, so a later failure on
                // the other side doesn't resend what selteRa already accepted.
                pendingFlaps = null;
            }
            else
            {
                // Only the first failing side is kept, so when both sides fail the message
                // reflects the flaps outcome and the systems failure is only visible in the retry.
                failure ??= flapsOutcome;
            }
        }

        if (pendingSystems is not null)
        {
            var systemsOutcome = await systemsSubmissionService!.Submit(pendingSystems);
            if (systemsOutcome == WizardSubmissionOutcome.Succeeded)
            {
                logger?.LogInformation("Systems data submitted successfully for aircraft {Aircraft}.", pendingSystems.Aircraft);
                pendingSystems = null;
            }
            else
            {
                // Set only if flaps did not already fail; a flaps failure takes precedence over
                // this one.
                failure ??= systemsOutcome;
            }
        }

        IsSubmitting = false;

        if (failure is null)
        {
            IsSuccess = true;

            // Once submitted, the wizard offer is suppressed for the aircraft the
            // capture names. A failed submission keeps its offer.
            if (!string.IsNullOrEmpty(submittedAircraftName))
                settingsService!.SuppressWizardOffer(submittedAircraftName, "submitted");
        }
        else
        {
            HasFailed = true;
            // DescribeFailure throws for any outcome it doesn't list, so a new failure value must
            // be added to its switch.
            ErrorMessage = DescribeFailure(failure.Value);
            logger?.LogWarning("Wizard data submission failed: {Outcome}.", failure.Value);
        }

        // Re-evaluated after the outcome: success leaves the command disabled, failure re-enables
        // it so Retry resends only the sides still pending.
        SubmitCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Each outcome gets copy the user can act on.
    /// </summary>
    private static string DescribeFailure(WizardSubmissionOutcome outcome) => outcome switch
    {
        WizardSubmissionOutcome.NetworkFailure =>
            "Couldn't reach selteRa. Check your internet connection and try again — your capture is still here.",
        WizardSubmissionOutcome.AuthenticationFailure =>
            "You're signed out of selteRa, so the capture couldn't be sent. Sign in, then press Retry — your capture is still here.",
        WizardSubmissionOutcome.ServerFailure =>
            "selteRa had a problem saving this. Try again in a few minutes — your capture is still here.",
        WizardSubmissionOutcome.Rejected =>
            "selteRa wouldn't accept this capture. That's a fault on our side, not anything you did — it has been reported automatically, so retrying won't help until it's fixed. Sorry for wasting your time.",
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "Unhandled submission outcome."),
    };

    /// <summary>
    /// Success also disables the command, so a finished upload can't be sent twice; Prepare()
    /// clears IsSuccess to allow a fresh run.
    /// </summary>
    private bool CanSubmit() => !IsSubmitting && !IsSuccess;
}
