/*
 * Shows a window with a primary message, and an optional secondary one, while some work runs, then
 * closes it when the work ends, whether the work completes or throws. The async RunAsync overloads
 * and RunWithProgressAsync await the delegate on the calling thread after a yield. The synchronous
 * overloads run the delegate on the thread pool. Show returns a BusyDialogScope whose Dispose
 * closes the window, for callers that use a using block instead of a delegate. Message updates go
 * through the dialog's Dispatcher, so worker threads may call them.
 */
using System;
using System.Windows;

namespace LANNENIA.Rendering.Views
{
    public partial class BusyDialog : Window
    {
        /// <summary>
        /// The constructor is private, so instances come only from the static helpers, and each
        /// helper pairs creation with a Close.
        /// </summary>
        private BusyDialog(string message, string secondaryMessage = null, Window owner = null)
        {
            InitializeComponent();
            TxtPrimaryMessage.Text = message;
            
            // When no secondary text is given, the secondary line's visibility is left as the
            // markup sets it.
            if (!string.IsNullOrEmpty(secondaryMessage))
            {
                TxtSecondaryMessage.Text = secondaryMessage;
                TxtSecondaryMessage.Visibility = Visibility.Visible;
            }

            // An explicit owner wins. Otherwise the main window is used only once it has loaded.
            // If neither applies, the dialog has no owner.
            if (owner != null)
            {
                this.Owner = owner;
            }
            else if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                this.Owner = Application.Current.MainWindow;
            }
        }

        public void UpdateMessage(string message)
        {
            // Dispatcher.Invoke blocks the caller until the text is set on the UI thread.
            Dispatcher.Invoke(() => TxtPrimaryMessage.Text = message);
        }

        public void UpdateSecondaryMessage(string message)
        {
            Dispatcher.Invoke(() => 
            {
                // Null or empty text hides the line instead of leaving a blank row.
                if (string.IsNullOrEmpty(message))
                {
                    TxtSecondaryMessage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TxtSecondaryMessage.Text = message;
                    TxtSecondaryMessage.Visibility = Visibility.Visible;
                }
            });
        }

        public static async System.Threading.Tasks.Task RunAsync(string message, Func<System.Threading.Tasks.Task> action, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            try
            {
                dialog.Show();
                // Yielding returns control to the caller's context before the action's synchronous
                // part starts, so queued dispatcher work such as showing the window can proceed.
                await System.Threading.Tasks.Task.Yield();
                // If the action throws, the finally block still closes the dialog and the
                // exception reaches the awaiting caller.
                await action();
            }
            finally
            {
                dialog.Close();
            }
        }

        public static async System.Threading.Tasks.Task<T> RunAsync<T>(string message, Func<System.Threading.Tasks.Task<T>> action, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            try
            {
                dialog.Show();
                await System.Threading.Tasks.Task.Yield();
                return await action();
            }
            finally
            {
                dialog.Close();
            }
        }

        public static async System.Threading.Tasks.Task RunAsync(string message, Action action, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            try
            {
                dialog.Show();
                // No yield is needed here, because awaiting Task.Run already frees the UI thread
                // while the work runs on the pool.
                await System.Threading.Tasks.Task.Run(action);
            }
            finally
            {
                dialog.Close();
            }
        }

        public static async System.Threading.Tasks.Task<T> RunAsync<T>(string message, Func<T> func, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            try
            {
                dialog.Show();
                return await System.Threading.Tasks.Task.Run(func);
            }
            finally
            {
                dialog.Close();
            }
        }

        public static async System.Threading.Tasks.Task RunWithProgressAsync(string message, Func<BusyDialog, System.Threading.Tasks.Task> action, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            try
            {
                dialog.Show();
                await System.Threading.Tasks.Task.Yield();
                // The work receives the dialog itself and can call UpdateMessage or
                // UpdateSecondaryMessage while it runs.
                await action(dialog);
            }
            finally
            {
                dialog.Close();
            }
        }

        public static BusyDialogScope Show(string message, string secondaryMessage = null, Window owner = null)
        {
            var dialog = new BusyDialog(message, secondaryMessage, owner);
            dialog.Show();
            // An empty action invoked at Render priority returns only after pending work at that
            // priority or higher has run, so the window is drawn before the caller's synchronous
            // work continues.
            dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
            return new BusyDialogScope(dialog);
        }
    }

    /// <summary>
    /// Show returns this handle, which forwards message updates and closes the dialog when
    /// disposed.
    /// </summary>
    public class BusyDialogScope : IDisposable
    {
        private readonly BusyDialog _dialog;
        private bool _disposed;

        internal BusyDialogScope(BusyDialog dialog)
        {
            _dialog = dialog;
        }

        public void UpdateMessage(string message)
        {
            _dialog.UpdateMessage(message);
        }

        public void UpdateSecondaryMessage(string message)
        {
            _dialog.UpdateSecondaryMessage(message);
        }

        public void Dispose()
        {
            // The flag turns repeat calls into no-ops, so Close runs at most once.
            if (_disposed) return;
            _disposed = true;

            // Close is marshalled through the dispatcher so Dispose works from any thread.
            _dialog.Dispatcher.Invoke(() => _dialog.Close());
        }
    }
}
