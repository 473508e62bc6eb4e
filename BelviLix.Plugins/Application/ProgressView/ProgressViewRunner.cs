using System;
using System.Threading;
using System.Windows.Threading;

namespace BelviLix.Plugins.Application.ProgressView
{
    /// <summary>
    /// Shows a progress view on its own UI thread while the caller works: Start shows it after a delay (short work
    /// shows nothing), Stop closes it, waiting for the view's thread at most the given time. A view that can't be
    /// made (no UI) is left out: the work goes on without it.
    /// </summary>
    public class ProgressViewRunner
    {
        private readonly Func<object> createView;
        private Thread thread;
        private Dispatcher dispatcher;
        private volatile bool stopped;

        public ProgressViewRunner(Func<object> createView)
        {
            this.createView = createView;
        }

        public void Start(int delayMs)
        {
            stopped = false;
            thread = new Thread(() =>
            {
                Thread.Sleep(delayMs);
                if (stopped)
                    return;
                try
                {
                    ShowView();
                }
                catch (Exception)
                {
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void ShowView()
        {
            var view = (ProgressbarView)createView();
            dispatcher = Dispatcher.CurrentDispatcher;
            view.Closed += (s, e) => dispatcher.InvokeShutdown();
            view.Show();
            Dispatcher.Run();
        }

        public void Stop(int timeoutMs)
        {
            stopped = true;
            try
            {
                dispatcher?.InvokeShutdown();
            }
            catch (Exception)
            {
            }
            thread?.Join(timeoutMs);
        }
    }
}
