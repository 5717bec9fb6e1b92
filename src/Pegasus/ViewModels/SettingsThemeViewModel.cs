namespace Seltera.Pegasus.ViewModels;

/// <summary>
/// The theme page has no settings yet ("Coming soon").
/// </summary>
public class SettingsThemeViewModel : ViewModelBase;
