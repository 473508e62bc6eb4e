using System;
using System.Windows;
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.ProgressView
{
    /// <summary>
    /// A small progress window. With a work function it runs the work when shown (the work reports with
    /// UpdateProgress and ends with CloseView); with a text only it shows an endless bar.
    /// </summary>
    public class ProgressbarView : Window
    {
        private readonly ProgressBar progressBar;
        private readonly Func<ProgressbarView, bool> work;

        public ProgressbarView(string text, Func<ProgressbarView, bool> work = null, string title = "")
            : this(0, text, work)
        {
            Title = title;
        }

        public ProgressbarView(int count, string text, Func<ProgressbarView, bool> work)
        {
            this.work = work;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            progressBar = new ProgressBar { Height = 18, Maximum = count, IsIndeterminate = count <= 0, Margin = new Thickness(10) };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(10, 10, 10, 0) });
            panel.Children.Add(progressBar);
            Content = panel;
            if (work != null)
                ContentRendered += (s, e) => this.work(this);
        }

        public void UpdateProgress(int value)
        {
            progressBar.Value = value;
        }

        /// <summary>Closes the view; a dialog returns the given result.</summary>
        public void CloseView(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
