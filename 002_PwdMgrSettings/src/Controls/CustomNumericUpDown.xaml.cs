/*
 * A numeric entry box made of a text box and up and down buttons, where the text is the single
 * path into Value. The buttons and arrow keys write new text, and the TextChanged handler parses
 * it, clamps it to MinValue and MaxValue, stores it and raises the change event. Writing Value
 * through its setter puts the number back into the text. That re-enters TextChanged, which stops
 * there because the parsed number now equals Value. Keyboard input is filtered to digits and
 * editing keys, and focus changes on the inner text box are passed on to the control.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrSettings.Controls
{
    public partial class CustomNumericUpDown : UserControl
    {
        public CustomNumericUpDown()
        {
            // Default step of 100. An Interval set in markup that uses the control is applied
            // after this constructor and replaces it.
            Interval = 100;

            InitializeComponent();

            // Loaded copies Value into the text once the control is in the tree. The Unloaded
            // handler does nothing.
            Loaded += new RoutedEventHandler(this.Page_Loaded);
            Unloaded += new RoutedEventHandler(this.Page_Unloaded);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Values set in markup or by binding go straight to ValueProperty and skip the setter
            // that writes the text, so they appear only here.
            NumberTextBox.Text = Convert.ToString(Value);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public delegate void ValueChangeEventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Raised from TextChanged after Value is updated, with the text box as sender and the
        /// TextChanged arguments.
        /// </summary>
        public event ValueChangeEventHandler? OnChangeValueEvent;

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                // This re-enters TextChanged, which parses the same number and returns at its
                // equality check, so no second change event fires.
                this.NumberTextBox.Text = value.ToString();
            }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(CustomNumericUpDown), new FrameworkPropertyMetadata(0));
        /// <summary>
        /// Registered without metadata, so MaxValue and MinValue default to 0. With neither set,
        /// TextChanged clamps every entry to 0.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(CustomNumericUpDown));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(CustomNumericUpDown));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(int), typeof(CustomNumericUpDown));

        /// <summary>
        /// Steps from the current text, with empty or unparsable text counting as 0. The bound
        /// check happens before adding, so the text can overshoot; TextChanged then clamps it.
        /// Example: max 250, step 100, text 200 gives 300, which becomes 250.
        /// </summary>
        private void ButtonUP_Click(object sender, RoutedEventArgs e)
        {
            int oldValue = 0;
            if (!string.IsNullOrEmpty(NumberTextBox.Text))
            {
                int.TryParse(NumberTextBox.Text, out oldValue);
            }
            if (oldValue < MaxValue) { NumberTextBox.Text = (oldValue + Interval).ToString(); }
        }

        /// <summary>
        /// Mirrors the up step: it checks against MinValue before subtracting, so the text can
        /// undershoot and TextChanged raises it. Example: min 0, step 100, text 50 gives -50, which
        /// becomes 0.
        /// </summary>
        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            int oldValue = 0;
            if (!string.IsNullOrEmpty(NumberTextBox.Text))
            {
                int.TryParse(NumberTextBox.Text, out oldValue);
            }
            if (oldValue > MinValue) { NumberTextBox.Text = (oldValue - Interval).ToString(); }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Raising Click on the button runs its click handler, so an arrow key steps
                // exactly like a mouse click.
                ButtonUP.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                // IsPressed has no public setter, so its non-public setter is found by reflection
                // to show the button pressed while the key is held. TextBox_PreviewKeyUp clears
                // it. If the lookup returns null, only the pressed look is skipped.
                MethodInfo? privateMethod_128 = typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                if (privateMethod_128 != null)
                {
                    privateMethod_128.Invoke(ButtonUP, new object[] { true });
                }
            }
            else if (e.Key == Key.Down)
            {
                ButtonDown.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                MethodInfo? privateMethod_128 = typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                if (privateMethod_128 != null)
                {
                    privateMethod_128.Invoke(ButtonDown, new object[] { true });
                }
            }
            else if ((e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && (e.Key < Key.D0 || e.Key > Key.D9))
            {
                // Keys outside the digit row and number pad are swallowed unless they are in this
                // list of navigation, editing and modifier keys. Key.System covers keys pressed
                // with Alt. Pasted text does not pass through here, and TextChanged reads
                // unparsable text as 0.
                if (e.Key != Key.Escape && e.Key != Key.Tab && e.Key != Key.CapsLock && e.Key != Key.LeftShift && e.Key != Key.LeftCtrl && e.Key != Key.LWin && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.RightCtrl && e.Key != Key.RightShift && e.Key != Key.Left && e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Right && e.Key != Key.Enter && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.System)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Releases the pressed look set in TextBox_PreviewKeyDown for the matching arrow key.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                MethodInfo? privateMethod_128 = typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                if (privateMethod_128 != null)
                {
                    privateMethod_128.Invoke(ButtonUP, new object[] { false });
                }
            }
            else if (e.Key == Key.Down)
            {
                MethodInfo? privateMethod_128 = typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic);
                if (privateMethod_128 != null)
                {
                    privateMethod_128.Invoke(ButtonDown, new object[] { false });
                }
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Value still holds the last accepted number, so comparing against it shows whether
            // this edit changed anything.
            int oldvalue = Value;

            TextBox? textBox = sender as TextBox;
            int newvalue = 0;
            if (!string.IsNullOrEmpty(textBox!.Text))
            {
                // When parsing fails, TryParse leaves newvalue at 0, so empty and non-numeric text
                // both count as 0. Example: clearing the text while Value is 5 sets Value to 0, or
                // to MinValue if that is higher.
                int.TryParse(textBox.Text, out newvalue);
            }

            // Not changed
            if (oldvalue == newvalue) { return; }

            // Example: MaxValue 250, Value 250, typed text 2500. 2500 differs from 250 and is
            // clamped to 250, and the assignment below rewrites the text back to 250.
            if (newvalue > MaxValue) { newvalue = MaxValue; }
            else if (newvalue < MinValue) { newvalue = MinValue; }

            // Setting Value goes through the setter, so the clamped number also replaces the text.
            // The nested TextChanged that follows returns at the equality check.
            Value = newvalue;

            // Keep the input cursor from jumping to the beginning of the line.
            textBox.SelectionStart = textBox.Text.Length;

            // An event occurs when the value is changed. 
            if (OnChangeValueEvent != null)
            {
                // Raised even when clamping leaves Value where it was, as in the 2500 example
                // above.
                OnChangeValueEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the inner text box's keyboard focus changes to this control's own focus methods.
        /// The GotFocus and LostFocus handlers below do the same for the routed focus events.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.OnGotFocus(e);
            this.OnGotKeyboardFocus(e);
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.OnLostFocus(e);
            this.OnLostKeyboardFocus(e);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.OnGotFocus(e);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.OnLostFocus(e);
        }
    }
}
