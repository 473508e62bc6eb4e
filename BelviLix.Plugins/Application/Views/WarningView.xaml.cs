using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Shows the validation warnings (the data context is their text). Update confirms them
    /// (DialogResult true, the units go on to be updated); Cancel or Close does not.
    /// </summary>
    public partial class WarningView : Window
    {
        public WarningView()
        {
            InitializeComponent();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
