/*
 * Provides a labelled text box that can show a "current/maximum" character counter, can be made
 * read-only, and clips pasted text to the length limit. Dependency properties carry the label,
 * watermark, limit, read-only and error-style settings. Page_Loaded applies them to the inner
 * elements, and afterwards only the counter is refreshed, by OnChangeText on each edit. Pasting
 * goes through OnPasteTextField, which replaces the default paste with its own clipped insertion.
 * Text reads and writes the inner TextBox directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrSettings.Controls
{
    public partial class ParamTextArea : UserControl
    {
        public static DependencyProperty ParamLabelProperty = DependencyProperty.Register(
            nameof(ParamLabel), typeof(string), typeof(ParamTextArea), new PropertyMetadata(string.Empty));
        public static DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark), typeof(string), typeof(ParamTextArea), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// A limit of 0 means no limit: the counter stays hidden and pasted text is not clipped.
        /// </summary>
        public static DependencyProperty MaxTextLengthProperty = DependencyProperty.Register(
            nameof(MaxTextLength), typeof(int), typeof(ParamTextArea), new FrameworkPropertyMetadata(0));
        public static DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(ParamTextArea), new FrameworkPropertyMetadata(false));
        public static DependencyProperty IsErrorStyleProperty = DependencyProperty.Register(
            nameof(IsErrorStyle), typeof(bool), typeof(ParamTextArea), new FrameworkPropertyMetadata(false, IsErrorStylePropertyChanged));

        public delegate void ChangedTextEventHandler(object sender, RoutedEventArgs e);
        public event ChangedTextEventHandler? OnChangedTextEvent;

        public ParamTextArea()
        {
            InitializeComponent();

            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;

            // Hooking paste through DataObject lets OnPasteTextField see the clipboard text before
            // the TextBox inserts it.
            DataObject.AddPastingHandler(TextBoxField, OnPasteTextField);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
            {
                TextBoxField.IsReadOnly = true;
                // Read-only also removes the grid's style, not just editing.
                MainGridStyle.Style = null;
            }

            // ラベルが入力されていない場合は、上部部分を非表示
            if (ParamLabel == string.Empty)
            {
                ParamLabelField.Visibility = Visibility.Collapsed;
            }

            // 制限文章数が設定されていないか、読み取り専用の場合は、最大文字数ラベルを非表示
            if (IsReadOnly || MaxTextLength == 0)
            {
                MaxLengthLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Example: 3 characters with a limit of 50 shows "3/50".
                MaxLengthLabel.Text = TextBoxField.Text.Length.ToString() + "/" + MaxTextLength.ToString();
            }

            // The box height is the grid's rendered height minus the label's, set here only, when
            // the control loads.
            TextBoxField.Height = MainGridStyle.ActualHeight - ParamLabelField.ActualHeight;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void SetFocusTextBox()
        {
            if (TextBoxField == null)
            {
                return;
            }

            // フォーカスを入力欄に当てる
            FocusManager.SetFocusedElement(this, TextBoxField);
        }

        public string ParamLabel
        {
            get => (string)GetValue(ParamLabelProperty);
            set => SetValue(ParamLabelProperty, value);
        }
        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
        /// <summary>
        /// Not a dependency property, so it cannot be a binding target; it passes straight through
        /// to the inner TextBox.
        /// </summary>
        public string Text
        {
            get => TextBoxField.Text;
            set => TextBoxField.Text = value;
        }
        public int MaxTextLength
        {
            get => (int)GetValue(MaxTextLengthProperty);
            set => SetValue(MaxTextLengthProperty, value);
        }
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool IsErrorStyle
        {
            get => (bool)GetValue(IsErrorStyleProperty);
            set => SetValue(IsErrorStyleProperty, value);
        }

        private static void IsErrorStylePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            bool newValue = (bool)args.NewValue;
            ((ParamTextArea)obj).IsErrorStyle = newValue;
        }

        private void OnChangeText(object sender, TextChangedEventArgs e)
        {
            // Same condition as Page_Loaded, so the counter is only written while it is visible.
            if (!IsReadOnly && MaxTextLength > 0)
            {
                MaxLengthLabel.Text = TextBoxField.Text.Length.ToString() + "/" + MaxTextLength.ToString();
            }

            this.OnChangedTextEvent?.Invoke(sender, e);
        }

        private void OnPasteTextField(object sender, DataObjectPastingEventArgs e)
        {
            if (sender != this.TextBoxField)
            {
                return;
            }

            // Non-text pastes return without cancelling, so the TextBox's own paste handles them.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }

            string? text = e.SourceDataObject.GetData(DataFormats.UnicodeText, true) as string;
            if (text == null)
            {
                return;
            }
            // Clipped to the room left beside the text that stays.
            var room = this.MaxTextLength - (this.TextBoxField.Text.Length - this.TextBoxField.SelectionLength);
            if (this.MaxTextLength > 0 && text.Length > room)
            {
                // Room goes negative when the text is already over the limit; Max clamps it to 0,
                // so nothing is inserted.
                text = text.Substring(0, System.Math.Max(room, 0));
            }
            // Replaces the current selection, or inserts at the caret when nothing is selected.
            this.TextBoxField.SelectedText = text;
            // Moves the caret forward by the inserted length so typing continues after the pasted
            // text.
            this.TextBoxField.CaretIndex = this.TextBoxField.CaretIndex + text.Length;
            // Cancelling stops the default paste, which would otherwise insert the full clipboard
            // text again.
            e.CancelCommand();
        }
    }
}
