using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Systems;
using Seltera.Pegasus.Services.Systems;

namespace Seltera.Pegasus.ViewModels.FlapWizard;

/// <summary>
/// Step 2 - the aircraft's switch inventory as tappable plain-language
/// labels. Tapping a label chip ("NAV") opens the position composer with
/// optional qualifier chips ("R", "NOSE", "INBD") and a free-text entry
/// for anything missing. Add switch adds the composed label to the capture
/// session's inventory; ✕ deletes a mis-parsed row. One parsed switch
/// stays one row.
/// </summary>
public partial class WizardInventoryViewModel : ViewModelBase
{
    // The primary label chips, then the secondary set.
    public static readonly string[] LabelChips =
    [
        "NAV", "POSITION", "NAV & LOGO", "BEACON", "ANTI COLLISION", "STROBE", "LANDING", "TAXI",
        "NOSE", "RWY TURNOFF", "WING", "LOGO", "WHEEL WELL", "RECOG"
    ];
    public static readonly string[] SecondaryLabelChips = ["POSN", "ANT COLL", "RED BCN", "FLARE", "HI INT", "WING INSP", "RECOG/TAXI"];

    // The qualifier chips that tell two switches with the same label apart.
    public static readonly string[] QualifierChips =
        ["L", "R", "NOSE", "INBD", "OUTBD", "FIXED", "RETRACTABLE", "UPPER", "LOWER", "RED", "WHITE", "1", "2", "3", "A", "B"];

    // The position seed per label chip; any other chip opens the
    // composer at 2.
    private static readonly Dictionary<string, int> DefaultPositions = new()
    {
        ["POSITION"] = 3, ["NAV & LOGO"] = 3, ["NOSE"] = 3, ["ANT COLL"] = 3
    };

    private readonly ILogger<WizardInventoryViewModel>? logger;
    private IAircraftCaptureSession? session;

    /// <summary>
    /// Without a logger, logging calls are skipped, and until Begin runs, the commands do nothing.
    /// </summary>
    public WizardInventoryViewModel()
    {
        // Required by Avalonia previewer and dotnet test
    }

    public WizardInventoryViewModel(ILogger<WizardInventoryViewModel> logger)
    {
        this.logger = logger;
    }

    public void Begin(IAircraftCaptureSession captureSession)
    {
        session = captureSession;
        // Rows and chips are rebuilt from the session each time the step starts. Earlier
        // selections, typed qualifier chips and composer state are dropped.
        Rows.Clear();
        foreach (SwitchCapture sw in captureSession.Switches)
        {
            Rows.Add(new SwitchRow { Switch = sw });
        }
        Chips.Clear();
        foreach (string label in LabelChips)
        {
            Chips.Add(new ChipItem { Text = label });
        }
        foreach (string label in SecondaryLabelChips)
        {
            Chips.Add(new ChipItem { Text = label, IsSecondary = true });
        }
        QualChips.Clear();
        foreach (string qualifier in QualifierChips)
        {
            QualChips.Add(new QualChipItem { Text = qualifier });
        }
        ComposerLabel = null;
        NoSwitches = captureSession.NoSwitchesClaimed;
        // Chip states need the session set above, and RefreshChipStates does nothing until then.
        RefreshChipStates();
        OnPropertyChanged(nameof(IsComplete));
    }

    public sealed partial class ChipItem : ObservableObject
    {
        public required string Text { get; init; }
        public bool IsSecondary { get; init; }
        [ObservableProperty]
        private bool isUsed;
        [ObservableProperty]
        private bool isSelected;
        [ObservableProperty]
        private int qualifiedCount;
    }

    public sealed partial class QualChipItem : ObservableObject
    {
        public required string Text { get; init; }
        [ObservableProperty]
        private bool isSelected;
    }

    public sealed class SwitchRow
    {
        public required SwitchCapture Switch { get; init; }
        public string FullLabel => AircraftCaptureSession.FullLabel(Switch.Label, Switch.Qualifier);
        public string PositionText => Switch.ReportedPositionCount.HasValue ? $"{Switch.ReportedPositionCount} positions" : "knob";
    }

    /// <summary>The pending label in the composer pane.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ComposedLabel), nameof(HasComposer))]
    [NotifyCanExecuteChangedFor(nameof(AddSwitchCommand))]
    private string? composerLabel;

    /// <summary>Positions the next Add switch records; 0 = knob switch.</summary>
    [ObservableProperty]
    private int composerPositions = 2;

    [ObservableProperty]
    private bool freeTextVisible;

    [ObservableProperty]
    private string freeTextValue = string.Empty;

    [ObservableProperty]
    private bool qualFreeTextVisible;

    [ObservableProperty]
    private string qualFreeTextValue = string.Empty;

    [ObservableProperty]
    private string? duplicateHint;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private bool noSwitches;

    partial void OnNoSwitchesChanged(bool value)
    {
        // Every toggle, including the one made by AddSwitch, is forwarded to the session, so its
        // claim always follows this flag.
        session?.ClaimNoSwitches(value);
        OnPropertyChanged(nameof(IsComplete));
    }

    public bool HasComposer => ComposerLabel != null;

    public string ComposedLabel
    {
        get
        {
            // Selected qualifiers are joined in QualChips order, not in the order they were
            // tapped. For example, "NAV" with R and 1 becomes "NAV · R · 1".
            List<string> qualifiers = [.. QualChips.Where(q => q.IsSelected).Select(q => q.Text)];
            if (ComposerLabel == null)
            {
                return string.Empty;
            }
            if (qualifiers.Count == 0)
            {
                return ComposerLabel;
            }
            return ComposerLabel + " · " + string.Join(" · ", qualifiers);
        }
    }

    public string PositionsText => ComposerPositions == 0 ? "Knob" : ComposerPositions.ToString();

    public ObservableCollection<ChipItem> Chips { get; } = [];

    public ObservableCollection<QualChipItem> QualChips { get; } = [];

    public ObservableCollection<SwitchRow> Rows { get; } = [];

    /// <summary>No switches in inventory is still a claimed answer.</summary>
    public bool IsComplete => NoSwitches || Rows.Count > 0;

    [RelayCommand]
    private void SelectLabel(ChipItem chip)
    {
        // A used chip already has an unqualified switch. Tapping it would only compose the same
        // label again, so the tap is ignored.
        if (chip.IsUsed)
        {
            return;
        }
        foreach (ChipItem item in Chips)
        {
            // Only one label chip can be selected at a time. Selecting one also clears every
            // qualifier left from the previous label.
            item.IsSelected = ReferenceEquals(item, chip);
        }
        foreach (QualChipItem q in QualChips)
        {
            q.IsSelected = false;
        }
        ComposerLabel = chip.Text;
        OnPropertyChanged(nameof(ComposedLabel));
        // The seed position count comes from the table. Labels without an entry, and typed labels,
        // start at 2.
        ComposerPositions = DefaultPositions.GetValueOrDefault(chip.Text, 2);
        FreeTextVisible = false;
        UpdateDuplicateHint();
        OnPropertyChanged(nameof(PositionsText));
    }

    [RelayCommand]
    private void ToggleQualifier(QualChipItem chip)
    {
        chip.IsSelected = !chip.IsSelected;
        OnPropertyChanged(nameof(ComposedLabel));
        UpdateDuplicateHint();
        AddSwitchCommand.NotifyCanExecuteChanged();
    }

    /// <summary>"Missing chip? tap for free text" - opens the field.</summary>
    [RelayCommand]
    private void ShowFreeText()
    {
        FreeTextVisible = true;
    }

    /// <summary>
    /// Free text committed with the keyboard's Enter key: the
    /// composer takes it as the label, exactly as a tapped chip would.
    /// The "*" marker tells the inventory it was typed.
    /// </summary>
    [RelayCommand]
    private void ConfirmFreeText()
    {
        // Typed text is trimmed and upper-cased so it matches the style of the chip labels.
        // Whitespace-only input just closes the field.
        string text = (FreeTextValue ?? string.Empty).Trim().ToUpperInvariant();
        FreeTextVisible = false;
        FreeTextValue = string.Empty;
        if (text.Length == 0)
        {
            return;
        }
        foreach (ChipItem item in Chips)
        {
            item.IsSelected = false;
        }
        foreach (QualChipItem q in QualChips)
        {
            q.IsSelected = false;
        }
        // Typed labels are upper-cased and cut to 24 characters, then tagged with " *". For
        // example, "cabin flood lt" becomes "CABIN FLOOD LT *". AddSwitch strips exactly the last
        // two characters, so the marker must stay a two-character suffix.
        ComposerLabel = text[..Math.Min(24, text.Length)] + " *";
        ComposerPositions = 2;
        UpdateDuplicateHint();
        OnPropertyChanged(nameof(PositionsText));
    }

    /// <summary>"Missing qualifier? tap for free text" - opens the field.</summary>
    [RelayCommand]
    private void ShowQualFreeText()
    {
        QualFreeTextVisible = true;
    }

    /// <summary>
    /// Free-text qualifier committed with the keyboard's Enter key:
    /// added as a selected term, exactly as a tapped chip would be
    /// (e.g. "SPEED BRAKES" under NAV). A "*" marks it as typed.
    /// </summary>
    [RelayCommand]
    private void ConfirmQualFreeText()
    {
        string text = (QualFreeTextValue ?? string.Empty).Trim().ToUpperInvariant();
        QualFreeTextVisible = false;
        QualFreeTextValue = string.Empty;
        if (text.Length == 0)
        {
            return;
        }
        // A typed qualifier is cut to 12 characters and keeps its " *" inside the recorded
        // qualifier text. Only the label's marker is stripped on add. It joins QualChips as a new
        // chip until the next Begin rebuilds the set.
        QualChips.Add(new QualChipItem { Text = text[..Math.Min(12, text.Length)] + " *", IsSelected = true });
        OnPropertyChanged(nameof(ComposedLabel));
        UpdateDuplicateHint();
        AddSwitchCommand.NotifyCanExecuteChanged();
    }

    /// <summary>- / + steps the position count left of the word.</summary>
    [RelayCommand]
    private void StepPositions(string delta)
    {
        // The delta comes from the view's command parameter and is expected to be a signed integer
        // string such as "-1" or "+1". A non-numeric value makes int.Parse throw.
        int step = int.Parse(delta);
        int next = ComposerPositions + step;
        // 0 = knob; stepping through "1 position" jumps over it.
        if (next > 6)
        {
            // The count wraps around: stepping up past 6 goes to knob (0), and stepping down past
            // knob goes to 6. A delta of +1 from 6 gives 7, so the result is 0.
            next = 0;
        }
        else if (next == 1)
        {
            // A count of 1 is never kept. Going up from knob lands on 2, and going down from 2
            // lands on knob.
            next = step > 0 ? 2 : 0;
        }
        else if (next < 0)
        {
            next = 6;
        }
        ComposerPositions = next;
        OnPropertyChanged(nameof(PositionsText));
    }

    /// <summary>
    /// Add switch - one parsed switch into the inventory. A rejected switch
    /// surfaces the session's rejection message as the hint.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddSwitch))]
    private void AddSwitch()
    {
        // This guards direct calls. CanAddSwitch already blocks the command in these cases.
        if (session is null || ComposerLabel is null)
        {
            return;
        }
        List<string> qualifiers = [.. QualChips.Where(q => q.IsSelected).Select(q => q.Text)];
        string? qualifierText = qualifiers.Count == 0 ? null : string.Join(" · ", qualifiers);
        // A trailing " *" (typed free text) is recorded WITHOUT the
        // asterisk; the recording carries the free-text source instead.
        bool freeText = ComposerLabel.EndsWith(" *", StringComparison.Ordinal);
        // This removes the two-character " *" suffix, so "CABIN FLOOD LT *" is recorded as "CABIN
        // FLOOD LT" with source "free_text".
        string label = freeText ? ComposerLabel[..^2] : ComposerLabel;
        SwitchCapture? added = session.AddSwitch(
            label,
            freeText ? "free_text" : "chip",
            qualifierText,
            ComposerPositions == 0 ? null : ComposerPositions);
        // A null result means the session refused the switch. The composer stays open so the user
        // can add a qualifier and try again.
        if (added is null)
        {
            DuplicateHint = session.LastRejection;
            return;
        }
        logger?.LogInformation("Inventory: added switch {Label}", AircraftCaptureSession.FullLabel(added.Label, added.Qualifier));
        Rows.Add(new SwitchRow { Switch = added });
        CancelComposer();
        // Adding a switch withdraws any earlier "no switches" answer. The change handler passes
        // that on to the session.
        NoSwitches = false;
        OnPropertyChanged(nameof(IsComplete));
    }

    private bool CanAddSwitch()
    {
        if (session is null || ComposerLabel is null)
        {
            return false;
        }
        // The composed label is compared with every " *" removed, but stored qualifiers can still
        // contain a typed qualifier's " *". Because of this, a duplicate with a typed qualifier is
        // not caught here. Any rejection the session makes surfaces through LastRejection instead.
        return !session.Switches.Any(s => AircraftCaptureSession.FullLabel(s.Label, s.Qualifier) == ComposedLabel.Replace(" *", string.Empty));
    }

    [RelayCommand]
    private void CancelComposer()
    {
        ComposerLabel = null;
        DuplicateHint = null;
        FreeTextVisible = false;
        QualFreeTextVisible = false;
        foreach (ChipItem item in Chips)
        {
            item.IsSelected = false;
        }
        RefreshChipStates();
    }

    /// <summary>✕ on a row - deletes a mis-parsed switch.</summary>
    [RelayCommand]
    private void RemoveSwitch(SwitchRow row)
    {
        if (session is null)
        {
            return;
        }
        session.RemoveSwitch(row.Switch);
        Rows.Remove(row);
        RefreshChipStates();
        // Removing a row can make a previously duplicate composed label addable again.
        AddSwitchCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(IsComplete));
    }

    /// <summary>
    /// Shown whenever the composer's label already exists in the
    /// inventory and no qualifier is selected.
    /// </summary>
    private void UpdateDuplicateHint()
    {
        if (session is null || ComposerLabel is null)
        {
            DuplicateHint = null;
            return;
        }
        // The composer label may carry the " *" free-text marker; the
        // inventory label never has one.
        string baseLabel = ComposerLabel.Replace(" *", string.Empty);
        // Only the bare label is compared, so the hint fires even when the stored switch has a
        // qualifier. Selecting any qualifier clears the hint, even if that exact combination
        // already exists.
        bool sameBase = session.Switches.Any(s => s.Label == baseLabel);
        bool anyQualifier = QualChips.Any(q => q.IsSelected);
        DuplicateHint = sameBase && !anyQualifier
            ? "You already added " + ComposerLabel + ". Add a word (L, R, 1, 2…) so the two can be told apart."
            : null;
        AddSwitchCommand.NotifyCanExecuteChanged();
    }

    private void RefreshChipStates()
    {
        if (session is null)
        {
            return;
        }
        foreach (ChipItem chip in Chips)
        {
            // A chip counts as used only when a switch with that label and no qualifier exists.
            // Such chips ignore taps in SelectLabel, but qualified copies stay tappable and are
            // only counted.
            chip.IsUsed = session.Switches.Any(s => s.Label == chip.Text && s.Qualifier is null);
            chip.QualifiedCount = session.Switches.Count(s => s.Label == chip.Text && s.Qualifier is not null);
        }
    }
}
