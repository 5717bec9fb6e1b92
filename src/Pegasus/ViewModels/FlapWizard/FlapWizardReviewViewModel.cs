/*
 * Shows captured flap positions for review and flags captures that look suspect. LoadCaptured
 * replaces Items with wrapped positions, then checks only the forward items in the order given.
 * Starting over is left to the caller through the OnRestartCapture callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Seltera.Pegasus.Models.Flaps;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

public partial class FlapWizardReviewViewModel : ViewModelBase
{
	private readonly ILogger logger;

	[ObservableProperty]
	private string? qualityWarning;

	public Action? OnRestartCapture { get; set; }

	public ObservableCollection<ReviewItem> Items { get; } = new();

	public FlapWizardReviewViewModel()
	{
		this.logger = default!;
	}

	public FlapWizardReviewViewModel(ILogger<FlapWizardReviewViewModel> logger)
	{
		this.logger = logger;
	}

	/// <summary>
	/// Clears Items before adding the new positions, so calling this again replaces the previous
	/// capture instead of appending to it.
	/// </summary>
	public void LoadCaptured(IEnumerable<FlapsPosition> captured, string? capability = null)
	{
		Items.Clear();
		foreach (FlapsPosition position in captured)
		{
			Items.Add(new ReviewItem(position));
		}

		QualityWarning = BuildQualityWarning(capability);
	}

	private string? BuildQualityWarning(string? capability)
	{
		// Only forward items are checked, kept in capture order. With fewer than two there is
		// nothing to compare, so no warning is produced.
		var forward = Items.Where(item => item.IsForward).Select(item => item.Position).ToList();
		if (forward.Count < 2)
		{
			return null;
		}

		bool isFullDeflection = capability == "full_deflection";
		// This check applies only to the full_deflection capability. If every left deflection
		// equals the first one, the surfaces never moved.
		if (isFullDeflection && forward.All(position => position.FlapsDeflectionLeft == forward[0].FlapsDeflectionLeft))
		{
			return "The flap surfaces never moved during this capture — the data is likely unusable. Only submit if you are certain the aircraft was powered with hydraulics available.";
		}

		// Left deflection must not drop between neighbouring positions. For example, 10, 20, 15
		// warns on the second pair, while equal values pass. Only the first drop is reported.
		for (int i = 1; i < forward.Count; i++)
		{
			if (forward[i].FlapsDeflectionLeft < forward[i - 1].FlapsDeflectionLeft)
			{
				return $"Positions '{forward[i - 1].Label}' → '{forward[i].Label}' show DECREASING flap " +
					"deflection on the way down — the flaps may not have finished moving before a capture. Consider starting over if you captured quickly.";
			}
		}

		return null;
	}

	[RelayCommand]
	private void RestartCapture()
	{
		OnRestartCapture?.Invoke();
	}
}
