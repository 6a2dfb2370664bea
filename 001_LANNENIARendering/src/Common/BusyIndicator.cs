/*
 * Shows a borderless, topmost window that stays out of the taskbar and is owned by and centered on
 * the application's main window. It holds a message, an indeterminate progress bar and an optional
 * second message. One static field tracks the window, so Show, UpdateMessage and Close all act on
 * the same instance, and a later Show replaces an earlier one. After showing the window or
 * changing its text, the UI thread is made to process render work at once, so the window appears
 * even when the caller then blocks that thread with long work. Run wraps an action so the window
 * closes whether the action returns or throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANNENIA.Rendering.Common
{
    /// <summary>
    /// Provides busy indicator functionality that can be closed programmatically
    /// </summary>
    public static class BusyIndicator
    {
        /// <summary>
        /// Only one window is tracked. Calling Show a second time closes the earlier window
        /// before the new one is shown.
        /// </summary>
        private static Window? _busyWindow;

        public static void Show(string message, string? secondaryMessage = null)
        {
            _busyWindow?.Close();
            // Owner is read from Application.Current.MainWindow, so Show needs a running WPF
            // application and is meant for its UI thread.
            _busyWindow = new Window
            {
                Title = "Please Wait",
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Application.Current.MainWindow
            };

            _busyWindow.Content = CreateContent(message, secondaryMessage);
            _busyWindow.Show();

            // Process UI updates
            DoEvents();
        }

        public static void Close()
        {
            _busyWindow?.Close();
            // Clearing the field makes later UpdateMessage and Close calls do nothing until Show
            // runs again.
            _busyWindow = null;
        }

        /// <summary>
        /// Updates the primary message text while the busy indicator is showing
        /// </summary>
        public static void UpdateMessage(string message)
        {
            // Relies on the layout built by CreateContent: a Border whose child StackPanel holds
            // the primary TextBlock at index 0. When no window is showing, the pattern fails and
            // the call does nothing.
            if (_busyWindow?.Content is Border border &&
                border.Child is StackPanel stackPanel &&
                stackPanel.Children[0] is TextBlock messageBlock)
            {
                messageBlock.Text = message;
                DoEvents();
            }
        }

        private static Border CreateContent(string message, string? secondaryMessage)
        {
            var panel = new StackPanel();

            panel.Children.Add(new TextBlock
            {
                Text = message,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            });

            panel.Children.Add(new ProgressBar
            {
                IsIndeterminate = true,
                Height = 4,
                Width = 200
            });

            // The secondary line is added only for non-empty text, so the panel has two or three
            // children, and the primary TextBlock stays first either way.
            if (!string.IsNullOrEmpty(secondaryMessage))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = secondaryMessage,
                    FontSize = 11,
                    Foreground = Brushes.Gray,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 8, 0, 0)
                });
            }

            var border = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.DodgerBlue,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20, 15, 20, 15),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 15,
                    ShadowDepth = 3,
                    Opacity = 0.3
                },
                Child = panel
            };

            return border;
        }

        private static void DoEvents()
        {
            // Invoking an empty action at Render priority from the UI thread waits until queued
            // work of that priority and higher, such as layout and rendering, has run. The window
            // or its new text is therefore drawn before control returns.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(() => { }));
        }

        /// <summary>
        /// Executes an action with the busy indicator shown and ensures it closes properly
        /// </summary>
        public static void Run(string message, Action action, string? secondaryMessage = null)
        {
            Show(message, secondaryMessage);
            try
            {
                action();
            }
            finally
            {
                // Runs even if the action throws, so the window never outlives the call; the
                // exception still reaches the caller.
                Close();
            }
        }
    }
}
