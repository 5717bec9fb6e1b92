/*
 * Builds the view for any ViewModelBase by reflection from its renamed type, or a "Not Found" text
 * when that type does not exist.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus;

/// <summary>
/// Finds a view model's view by name: Seltera.Pegasus.ViewModels.XViewModel -> Seltera.Pegasus.Views.XView.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        var name = data!.GetType().FullName!.Replace("ViewModel", "View");
        var type = Type.GetType(name);

        // The view type needs a public parameterless constructor.
        return type != null ? (Control)Activator.CreateInstance(type)! : new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
