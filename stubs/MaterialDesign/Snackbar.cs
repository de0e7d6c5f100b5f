// Stands in for MaterialDesignThemes.Wpf.Snackbar: shows each message of its MessageQueue for a
// few seconds at the bottom of its area, then the next one, and hides when the queue is empty.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        /// <summary>
        /// Each Snackbar reads this once, when it is constructed. The library keeps the message
        /// duration on the SnackbarMessageQueue instead.
        /// </summary>
        public static TimeSpan ShowDuration = TimeSpan.FromSeconds(3);

        private readonly DispatcherTimer timer;

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Bottom;
            timer = new DispatcherTimer { Interval = ShowDuration };
            timer.Tick += (s, e) => ShowNext();
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
            {
                oldQueue.MessageQueued -= bar.OnMessageQueued;
            }
            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageQueued += bar.OnMessageQueued;
                bar.OnMessageQueued(newQueue, EventArgs.Empty);
            }
        }

        private void OnMessageQueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A message already on screen keeps its time; the next one follows on the tick.
                if (!timer.IsEnabled)
                {
                    ShowNext();
                }
            }));
        }

        private void ShowNext()
        {
            timer.Stop();
            object message = MessageQueue?.TryDequeue();
            if (message == null)
            {
                Content = null;
                Visibility = Visibility.Collapsed;
                return;
            }
            // This is a plain dark box holding only the message text. The library's Snackbar
            // slides in, can show an action button and pauses while the mouse is over it, and none
            // of that happens here.
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(16, 8, 16, 8),
                Child = new TextBlock { Text = message.ToString(), Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
            };
            Visibility = Visibility.Visible;
            timer.Start();
        }
    }
}
