/*
 * Checks whether the wizard may begin. Refresh copies connection, aircraft and engine state from
 * the connection service into flags, and CanProceed combines those flags. When the simulator is
 * X-Plane 12, Refresh also starts a Web API probe without awaiting it. The probe later sets
 * WebApiAvailable and rebuilds the status message. A separate warning lists cockpit readings that
 * are not in the clean state, and the Recheck command simply runs Refresh again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

public partial class FlapWizardPreconditionsViewModel : ViewModelBase
{
	private readonly ILogger logger;
	private readonly ISimulatorConnectionService connectionService;
	private readonly IXPlaneWebApiDiscovery webApiDiscovery;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	[NotifyPropertyChangedFor(nameof(IsBlocked))]
	private bool isConnected;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	[NotifyPropertyChangedFor(nameof(IsBlocked))]
	private bool hasAircraft;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	[NotifyPropertyChangedFor(nameof(IsBlocked))]
	private bool enginesRunning;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	[NotifyPropertyChangedFor(nameof(IsBlocked))]
	private bool webApiRequired;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	[NotifyPropertyChangedFor(nameof(IsBlocked))]
	private bool webApiAvailable;

	[ObservableProperty]
	private string? simulatorName;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(AircraftDisplayName))]
	private string? aircraftName;

	[ObservableProperty]
	private string? statusMessage;

	[ObservableProperty]
	private string? baselineWarning;

	/// <summary>
	/// Web API availability counts only when it is required. For example, being connected with an
	/// aircraft and one engine running on a simulator other than X-Plane 12 gives true, even though
	/// WebApiAvailable is false.
	/// </summary>
	public bool CanProceed => IsConnected && HasAircraft && EnginesRunning && (!WebApiRequired || WebApiAvailable);
	public bool IsBlocked => !CanProceed;
	public string AircraftDisplayName => !string.IsNullOrWhiteSpace(AircraftName) ? AircraftName : "None";

	/// <summary>
	/// Assigns null to all three services. CurrentAircraft tolerates this through null-conditional
	/// access, but Refresh and the probe use the services directly.
	/// </summary>
	public FlapWizardPreconditionsViewModel()
	{
		this.logger = default!;
		this.connectionService = default!;
		this.webApiDiscovery = default!;
	}

	public FlapWizardPreconditionsViewModel(
		ILogger<FlapWizardPreconditionsViewModel> logger,
		ISimulatorConnectionService connectionService,
		IXPlaneWebApiDiscovery webApiDiscovery)
	{
		this.logger = logger;
		this.connectionService = connectionService;
		this.webApiDiscovery = webApiDiscovery;
	}

	public void Refresh()
	{
		IsConnected = connectionService.IsConnected;
		SimulatorName = connectionService.FlightSimulator?.ToString();

		var aircraft = CurrentAircraft;
		HasAircraft = aircraft is not null;
		AircraftName = aircraft?.Name;

		var data = connectionService.LastData;
		// Any single running engine is enough, so flags [false, true] give true. Missing data or
		// an empty array gives false.
		EnginesRunning = data is not null && data.EngineRunning.Any(running => running);
		BaselineWarning = BuildBaselineWarning(data);

		// While disconnected the Web API is never required, so CanProceed fails on IsConnected
		// alone.
		WebApiRequired = IsConnected && connectionService.FlightSimulator == FlightSimulator.XPlane12;
		if (WebApiRequired)
		{
			// Refresh returns before the probe finishes. The status message built below may
			// therefore still use the previous WebApiAvailable value until ProbeWebApiAsync
			// updates it.
			_ = ProbeWebApiAsync();
		}

		StatusMessage = BuildStatusMessage();
		// The flag setters only notify when a value changes, so CanProceed is raised here as well
		// even if nothing changed.
		OnPropertyChanged(nameof(CanProceed));
	}

	private async Task ProbeWebApiAsync()
	{
		bool available;
		try
		{
			// Any exception is turned into false, which keeps the wizard blocked instead of
			// letting the failure escape the unawaited task.
			available = await webApiDiscovery.TryConnectAsync();
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "X-Plane Web API probe failed.");
			available = false;
		}
		WebApiAvailable = available;
		StatusMessage = BuildStatusMessage();
		OnPropertyChanged(nameof(CanProceed));
	}

	/// <summary>
	/// The null-conditional on connectionService lets this property work in an instance built by
	/// the parameterless constructor.
	/// </summary>
	public AircraftInfo? CurrentAircraft => connectionService?.LastData?.Aircraft;

	[RelayCommand]
	private void Recheck()
	{
		Refresh();
	}

	/// <summary>
	/// Returns null when there is no data or nothing differs from the clean state. Otherwise it
	/// joins each finding, so beacon on plus flaps extended gives "Pegasus currently reads: beacon
	/// on, flaps extended." followed by the caution sentence.
	/// </summary>
	private static string? BuildBaselineWarning(FlightData? data)
	{
		if (data is null)
		{
			return null;
		}

		var active = new List<string>();
		if (data.IsNavLightOn)
		{
			active.Add("nav lights on");
		}

		if (data.IsBeaconLightOn)
		{
			active.Add("beacon on");
		}

		if (data.IsLandingLightOn)
		{
			active.Add("landing lights on");
		}

		if (data.IsTaxiLightOn)
		{
			active.Add("taxi light on");
		}

		if (data.IsStrobeLightOn)
		{
			active.Add("strobes on");
		}

		if (data.PitotHeatOn)
		{
			active.Add("pitot heat on");
		}

		// The 0.05 threshold ignores small residual readings. Armed spoilers are flagged even at
		// zero deflection.
		if (data.Spoilers > 0.05 || data.SpoilersArmed)
		{
			active.Add("spoilers not stowed");
		}

		// Either a raw handle value above 0.05 or any nonzero detent index counts as extended.
		if (data.FlapHandleRaw > 0.05 || data.FlapDetentIndexRaw > 0)
		{
			active.Add("flaps extended");
		}

		// Unlike the other checks, this one warns when something is off. A reading below 0.5 is
		// treated as the parking brake not being set.
		if (data.ParkingBrake < 0.5)
		{
			active.Add("parking brake not set");
		}

		if (active.Count == 0)
		{
			return null;
		}

		return "Pegasus currently reads: " + string.Join(", ", active) +
			". These readings may themselves be wrong on this aircraft — just make sure the real cockpit matches the clean state before continuing.";
	}

	/// <summary>
	/// The checks run in the same order as CanProceed's terms, so the first unmet condition picks
	/// the message. When every condition is met, the message is Ready.
	/// </summary>
	private string BuildStatusMessage()
	{
		if (!IsConnected)
		{
			return "No simulator connection detected. Connect to your simulator and load an aircraft, then click Refresh.";
		}

		if (!HasAircraft)
		{
			return "Simulator is connected but no aircraft was detected yet. Load an aircraft in the simulator, then click Refresh.";
		}

		if (!EnginesRunning)
		{
			return "Start at least one engine before continuing — the flaps need hydraulic power to physically move, and Pegasus verifies the movement at every step.";
		}

		if (WebApiRequired && !WebApiAvailable)
		{
			return "X-Plane 12 detected, but the X-Plane Web API is not reachable. The wizard uses it to read your aircraft's own switch data. " +
				"In X-Plane open Settings, go to the Network tab, enable the Web API (default port 8086, requires X-Plane 12.1 or newer), then click Re-check.";
		}

		return $"Ready. Aircraft detected: {AircraftName} in {SimulatorName}. Keep the simulator unpaused and let the flaps finish moving before each capture.";
	}
}
