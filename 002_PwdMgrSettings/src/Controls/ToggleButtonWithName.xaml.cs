/*
 * Mirrors a bool dependency property onto an inner toggle and a text label. When IsChecked is set
 * from code or a binding, IsCheckedPropertyChanged passes the new value to ShowState. A user click
 * goes the other way: it copies the inner toggle's state into IsChecked and then raises the
 * bubbling Click routed event.
 */
using System.Windows;
using System.Windows.Controls;

namespace PwdMgrSettings.Controls
{
    /// <summary>
    /// An on/off toggle with its state written beside it. IsChecked is a plain bool; Click is
    /// raised after a click has changed it.
    /// </summary>
    public partial class ToggleButtonWithName : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(ToggleButtonWithName), new FrameworkPropertyMetadata(false, IsCheckedPropertyChanged));

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleButtonWithName));

        public ToggleButtonWithName()
        {
            InitializeComponent();
            // Shows the default false state at once, because the changed callback does not run for
            // the default value.
            ShowState(IsChecked);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        private static void IsCheckedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ToggleButtonWithName)obj).ShowState((bool)args.NewValue);
        }

        private void ShowState(bool value)
        {
            Toggle.IsChecked = value;
            ToggleName.Text = value ? Properties.Resources.RcStrToggleButtonEnabled : Properties.Resources.RcStrToggleButtonDisabled;
        }

        private void OnClickToggle(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) inner state counts as false.
            IsChecked = Toggle.IsChecked == true;
            // Stops the inner button's click here, so that only this control's own Click event
            // travels up the tree.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
