using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltera.Pegasus.ViewModels;

public partial class LibraryLicenseItemViewModel : ViewModelBase
{
    [ObservableProperty]
    private string name;
    [ObservableProperty]
    private string license;

    /// <summary>
    /// Holds one library and the text of its licence file from Assets/Licenses; a missing or
    /// unreadable file gives an empty text.
    /// </summary>
    public LibraryLicenseItemViewModel(string name, string fileName)
    {
        this.name = name;

        try
        {
            using var reader = new StreamReader(AssetLoader.Open(new Uri($"avares://Pegasus/Assets/Licenses/{fileName}")));
            license = reader.ReadToEnd();
        }
        catch (Exception)
        {
            license = "";
        }
    }
}
