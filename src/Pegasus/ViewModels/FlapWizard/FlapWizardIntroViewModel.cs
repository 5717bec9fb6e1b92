/*
 * Drives the wizard's opening screen. Two flags choose which intro text shows, and the Start and
 * Not now commands pass control back through callbacks that the caller supplies.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

public partial class FlapWizardIntroViewModel : ViewModelBase
{
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowIssueVariant))]
	[NotifyPropertyChangedFor(nameof(ShowGenericVariant))]
	private bool isIssueDetected;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowIssueVariant))]
	[NotifyPropertyChangedFor(nameof(ShowGenericVariant))]
	private bool isAlreadyCovered;

	[ObservableProperty]
	private string? aircraftName;

	/// <summary>
	/// When IsAlreadyCovered is true, both variants are false and neither text shows.
	/// </summary>
	public bool ShowIssueVariant => IsIssueDetected && !IsAlreadyCovered;
	public bool ShowGenericVariant => !IsIssueDetected && !IsAlreadyCovered;

	public Action? OnAdvance { get; set; }
	public Action? OnClose { get; set; }

	[RelayCommand]
	private void Start()
	{
		OnAdvance?.Invoke();
	}

	[RelayCommand]
	private void NotNow()
	{
		OnClose?.Invoke();
	}
}
