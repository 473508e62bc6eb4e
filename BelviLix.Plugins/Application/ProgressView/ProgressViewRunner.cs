using System;
using System.Threading;
using System.Windows.Threading;

namespace BelviLix.Plugins.Application.ProgressView
{
    /// <summary>
    /// Shows a progress view on its own UI thread while the caller works: Start shows it after a delay (short work
    /// shows nothing), Stop closes it, waiting for the view's thread at most the given time.
    /// </summary>
    public class ProgressViewRunner
    {
        private readonly Func<ProgressbarView> createView;
        private Thread thread;
        private Dispatcher dispatcher;
        private volatile bool stopped;

        public ProgressViewRunner(Func<ProgressbarView> createView)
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
                ProgressbarView view = createView();
                dispatcher = Dispatcher.CurrentDispatcher;
                view.Closed += (s, e) => dispatcher.InvokeShutdown();
                view.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop(int timeoutMs)
        {
            stopped = true;
            dispatcher?.InvokeShutdown();
            thread?.Join(timeoutMs);
        }
    }
}
