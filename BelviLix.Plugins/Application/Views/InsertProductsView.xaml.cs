/*
 * Window that shows an InsertProductsViewModel's rows through its DataContext; OK confirms them
 * and closes with a true dialog result.
 */
using System.Windows;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>The configurator's answer for the user to confirm, row by row.</summary>
    public partial class InsertProductsView : Window
    {
        private readonly InsertProductsViewModel viewModel;

        public InsertProductsView(InsertProductsViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
            // A view-only model disables OK, so Confirm cannot run.
            OkButton.IsEnabled = !viewModel.ViewOnly;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirm runs before DialogResult is set, since setting it closes the window.
            viewModel.Confirm();
            DialogResult = true;
        }
    }
}
