/*
 * Shows a room's ventilation systems from the given view model in a dialog. Both buttons close it
 * with DialogResult true, so callers tell the two choices apart only by OpenWithoutSystems.
 */
using System.Windows;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>The systems of a room's products; "Open without systems" goes on with none.</summary>
    public partial class VentilationSystemsSelectionView : Window
    {
        public VentilationSystemsSelectionView(VentilationSystemsSelectionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Only WithoutSystems_Click sets this, so it stays false after Ok.
        /// </summary>
        public bool OpenWithoutSystems { get; private set; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WithoutSystems_Click(object sender, RoutedEventArgs e)
        {
            OpenWithoutSystems = true;
            DialogResult = true;
        }
    }
}
