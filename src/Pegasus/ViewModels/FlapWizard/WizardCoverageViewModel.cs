/*
 * Asks the pilot one question, one at a time, for each light category that the capture session
 * reports as not covered by any switch name. Begin must be called first: it takes the gap list,
 * fills SwitchOptions with the labels of non-skipped switches and shows the first question. Each
 * answer is stored locally, passed to the session through SetCategoryConclusion and logged.
 * Advance then picks the next unanswered category, or sets IsComplete when none remains.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Systems;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>The switch-coverage page: one question per uncovered light category.</summary>
public partial class WizardCoverageViewModel : ViewModelBase
{
    private readonly ILogger logger = null!;
    private IAircraftCaptureSession session = null!;
    /// <summary>
    /// These are the uncovered categories in the order the session returns them, and Advance asks
    /// about them in that order.
    /// </summary>
    private List<string> gaps = [];
    /// <summary>
    /// A category counts as answered once it is a key here. Answering it again overwrites the
    /// earlier value.
    /// </summary>
    private readonly Dictionary<string, string> answers = [];

    [ObservableProperty] private string? currentCategory;
    [ObservableProperty] private string questionText = string.Empty;
    [ObservableProperty] private string progressText = string.Empty;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasGaps))]
    private bool isComplete;
    public bool HasGaps => gaps.Count > 0;

    public ObservableCollection<string> SwitchOptions { get; } = [];
    public ObservableCollection<string> AnsweredLines { get; } = [];

    /// <summary>
    /// Every category returned by UncoveredCategories must be a key here, because Advance reads
    /// this table with the indexer.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryTexts = new()
    {
        ["beacon"] = "RED flashing light (often printed ANTI COLLISION or BEACON)",
        ["strobe"] = "WHITE flashing lights (often printed STROBE)",
        ["nav"] = "steady wingtip lights (often printed NAV or POSITION)",
        ["landing"] = "landing lights",
        ["taxi"] = "taxi light",
    };

    public WizardCoverageViewModel() { }

    public WizardCoverageViewModel(ILogger<WizardCoverageViewModel> logger)
    {
        this.logger = logger;
    }

    public void Begin(IAircraftCaptureSession captureSession)
    {
        session = captureSession;
        gaps = captureSession.UncoveredCategories().ToList();
        // The gaps field is a plain field, so the HasGaps change is raised by hand when the list
        // is replaced.
        OnPropertyChanged(nameof(HasGaps));
        answers.Clear();
        AnsweredLines.Clear();
        SwitchOptions.Clear();
        foreach (var sw in captureSession.Switches.Where(s => !s.Skipped))
            SwitchOptions.Add(AircraftCaptureSession.FullLabel(sw.Label, sw.Qualifier));
        Advance();
    }

    private void Advance()
    {
        var next = gaps.FirstOrDefault(g => !answers.ContainsKey(g));
        if (next is null)
        {
            IsComplete = true;
            CurrentCategory = null;
            // An empty gap list means there was nothing to ask. Otherwise every gap has now been
            // answered.
            QuestionText = gaps.Count == 0
                ? "Nothing to check — your switch names already cover every light Pegasus tracks. Press Next."
                : "Done. Press Next.";
            ProgressText = string.Empty;
            return;
        }

        IsComplete = false;
        CurrentCategory = next;
        QuestionText =
            $"None of your switches looks like it controls the {CategoryTexts[next]}. " +
            "Which is true?";
        // For example, with three gaps and one answered, this reads 2 of 3.
        ProgressText = $"{answers.Count + 1} of {gaps.Count}";
    }

    [RelayCommand]
    private void Answer(string answer)
    {
        if (session is null || CurrentCategory is null) return;
        answers[CurrentCategory] = answer;
        session.SetCategoryConclusion(CurrentCategory, answer);
        AnsweredLines.Add($"{CurrentCategory}: {answer}");
        logger.LogInformation("Coverage: {Category} = {Answer}", CurrentCategory, answer);
        Advance();
    }

    [RelayCommand]
    private void AnswerSwitch(string switchLabel) => Answer("switch:" + switchLabel);
}
