using System.Windows;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>The products to insert, for the user to confirm: Insert closes it with true (the rows confirmed),
    /// Cancel with false.</summary>
    public partial class InsertProductsViewNew : Window
    {
        private readonly InsertProductsViewModelNew viewModel;

        public InsertProductsViewNew(InsertProductsViewModelNew viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.CanInsert)
                return;
            viewModel.Confirm();
            DialogResult = true;
        }
    }
}
