using BelviLix.Plugins.Revit.UI.ViewModels;

namespace BelviLix.Plugins.Revit.UI.Views;

public partial class RevitInstallView
{
    /// <summary>
    /// The view model is set before InitializeComponent so bindings made while loading resolve
    /// against it.
    /// </summary>
    public RevitInstallView(RevitInstallViewModel revitInstallViewModel)
    {
        DataContext = revitInstallViewModel;
        InitializeComponent();
    }
}
