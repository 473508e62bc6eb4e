/*
 * Places the preview's WinForms control inside the WPF host and starts the first draw. Ahu
 * assignments made before the host loads are only stored, so the Loaded handler marks the view
 * model loaded and redraws.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Revit.UI.ViewModels;

namespace BelviLix.Plugins.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for PreviewView.xaml
    /// </summary>
    public partial class PreviewView
    {
        public PreviewView()
        {
            InitializeComponent();
        }

        void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext leaves the host's child unchanged.
            if (DataContext is PreviewViewModel vm)
                GSPreviewHost.Child = vm.GraphicsPreviewControl;
        }

        private void GSPreviewHost_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not PreviewViewModel viewModel)
                return;
            
            // Setting the flag first makes later Ahu changes redraw immediately.
            viewModel.PreviewViewLoaded = true;
            viewModel.UpdatePreview();
        }
    }
}
