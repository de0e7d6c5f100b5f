using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;

namespace PwdMgrSettings.Controls
{
    /// <summary>
    /// Caps typed and pasted text at MaxLength. The template must supply a TextBox named
    /// PART_EditableTextBox and a ComboBoxPopup named PART_Popup.
    /// </summary>
    public class EditableComboBox : ComboBox
    {
        /// <summary>
        /// MaxLength defaults to 1. Changes reach the inner text box only when Loaded fires.
        /// </summary>
        public static DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(EditableComboBox), new PropertyMetadata(1, OnMaxLengthChanged));

        public EditableComboBox()
        {
            Loaded += Control_Loaded;
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Resize the width of the editable textbox.
            // If the width is less than the original value, error may occur.
            var textbox = (System.Windows.Controls.TextBox)Template.FindName("PART_EditableTextBox", this);
            // A template without these parts fails on the next line.
            var popup = (ComboBoxPopup)Template.FindName("PART_Popup", this);
            // Example: Width 200 with an offset of -8 gives a text box width of 192.
            textbox.Width = Width + popup.RelativeHorizontalOffset;
            // The default MaxLength never raises OnMaxLengthChanged, so it is handed over here.
            textbox.MaxLength = MaxLength;

            // Removed first so a control that is loaded again keeps one handler of each.
            DataObject.RemovePastingHandler(textbox, OnPasteTextField);
            DataObject.AddPastingHandler(textbox, OnPasteTextField);
            RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
            // Passing true still catches Tab after the template's own handlers have marked the key
            // handled.
            AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), true);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsDropDownOpen) { return; }

            // Disable the Tab key
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        // Restrict pasting functions in an editable combobox
        private void OnPasteTextField(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that contain no text fall through to the default paste.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)) return;

            System.Windows.Controls.TextBox? text_box = sender as System.Windows.Controls.TextBox;
            // Get the text of the clipboard
            string? s = e.SourceDataObject.GetData(DataFormats.UnicodeText, true) as string;
            // Room left beside the text that stays. Example: with MaxLength 5 and "ab" typed,
            // pasting "abcdefgh" inserts "abc".
            int maxLen = text_box!.MaxLength - (text_box.Text.Length - text_box.SelectionLength);

            // If the length of the pasted text is longer than maxLen, cut the text.
            if (s!.Length > maxLen)
            {
                s = s.Substring(0, System.Math.Max(maxLen, 0));
            }

            // Replace the selected text with pasting text
            text_box.SelectedText = s;
            // Move the cursor to the end of the text.
            text_box.CaretIndex = text_box.CaretIndex + s.Length;
            // Cancel the default paste action
            e.CancelCommand();
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Each change adds another Loaded handler, and they run in order, so the last value set
        /// before loading wins. Changes made after loading apply only on the next Loaded.
        /// </summary>
        public static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var combo_box = obj as System.Windows.Controls.ComboBox;
            if (combo_box is null) return;

            combo_box.Loaded += (s, e) =>
            {
                var text_box = combo_box.Template.FindName("PART_EditableTextBox", combo_box) as System.Windows.Controls.TextBox;
                if (text_box is null) return;

                text_box.MaxLength = (int)args.NewValue;
            };
        }
    }
}
