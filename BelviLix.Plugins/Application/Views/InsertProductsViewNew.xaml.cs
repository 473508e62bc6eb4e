using System.Windows;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>The insert dialog: lists the products of its view model; Insert closes it with true, Cancel with false.</summary>
    public partial class InsertProductsViewNew : Window
    {
        public InsertProductsViewNew(InsertProductsViewModelNew viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnInsert(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
