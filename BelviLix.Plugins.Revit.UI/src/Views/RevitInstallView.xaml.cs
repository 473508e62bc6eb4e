using System.Windows;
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

    /// <summary>
    /// OK confirms the install (the button is enabled only when the view model can install).
    /// </summary>
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
