/*
 * Wraps a labeled input that shows either a TextBox or a PasswordBox and keeps both in step with
 * one Text dependency property. Property setters and change callbacks swap field visibility,
 * enabled state and styles. Page_Loaded then reapplies the whole layout from the current property
 * values each time the control loads. Typing in either field writes back into Text and raises
 * OnChangedTextEvent, and the two optional side buttons forward their clicks through their own
 * events before returning focus to the visible field. A hide-once mode shows an empty dummy box
 * until it first gets focus, and pastes into the plain text box are clipped to MaxTextLength.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings.Controls
{
    public partial class ParamTextBox : UserControl
    {
        public ParamTextBox() {
            IsPasswordChanged = false;
            // CustomButtonSource2 is registered without a default, so it would start as null, and
            // Page_Loaded reads its Length. It is set here, before InitializeComponent, so values
            // given in XAML can still replace it.
            CustomButtonSource2 = string.Empty;
            InitializeComponent();
            // ロード・終了時
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
            // パスワードの更新
            DummyPasswordBoxField.GotFocus += PasswordBoxField_GotFocus;
            // テキストボックス貼付対応
            DataObject.AddPastingHandler(this.TextBoxField, new DataObjectPastingEventHandler(this.OnPasteTextField));
        }

        // 設定変数
        #region Properties
        // パラメータ名（表示）
        public static DependencyProperty ParamLabelProperty =
            DependencyProperty.Register(nameof(ParamLabel), typeof(string), typeof(ParamTextBox), new PropertyMetadata(string.Empty));
        public string ParamLabel {
            get => (string)GetValue(ParamLabelProperty);
            set => SetValue(ParamLabelProperty, value);
        }

        // サジェストメッセージ
        public static DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(ParamTextBox), new FrameworkPropertyMetadata(string.Empty));
        public string Watermark {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        // テキスト
        public static DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ParamTextBox), new PropertyMetadata(string.Empty, TextPropertyChanged));
        /// <summary>
        /// SetValue stores the value, which is then pushed into whichever child fields exist, and
        /// only when it differs; the PasswordBox receives it only in password mode. The comparison
        /// also ends the round trip with OnChangeText. For example, typing "a" sets Text to "a",
        /// the callback sets Text to "a" again, and since the field already holds "a" nothing more
        /// is written.
        /// </summary>
        public string Text {
            get => (string)GetValue(TextProperty);
            set {
                SetValue(TextProperty, value);
                if (TextBoxField != null && TextBoxField.Text != value) {
                    TextBoxField.Text = value;
                }
                if (PasswordBoxField != null && IsPasswordField && PasswordBoxField.Password != value) {
                    PasswordBoxField.Password = value;
                }
            }
        }

        /// <summary>
        /// Bindings and XAML write through SetValue and bypass the wrapper, so this callback routes
        /// each new value through the Text setter to update the child fields. Assigning the same
        /// value there raises no second change, so the call does not recurse.
        /// </summary>
        private static void TextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            var ctrl = (ParamTextBox)obj;
            ctrl.Text = (string)args.NewValue;
        }

        // テキスト最大長
        public static DependencyProperty MaxTextLengthProperty = DependencyProperty.Register(nameof(MaxTextLength), typeof(int), typeof(ParamTextBox), new FrameworkPropertyMetadata(128));
        /// <summary>
        /// Default 128; OnPasteTextField reads it to clip pasted text.
        /// </summary>
        public int MaxTextLength {
            get => (int)GetValue(MaxTextLengthProperty);
            set => SetValue(MaxTextLengthProperty, value);
        }

        // パスワード入力フィールドとして設定
        public static DependencyProperty IsPasswordFieldProperty =
            DependencyProperty.Register(nameof(IsPasswordField), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false, IsPasswordFieldPropertyChanged));
        /// <summary>
        /// Turning the mode on hides the TextBox and shows the PasswordBox with its reveal toggle;
        /// turning it off does the reverse. Either way, the newly shown field is refilled from Text
        /// so it starts from the current value.
        /// </summary>
        public bool IsPasswordField {
            get => (bool)GetValue(IsPasswordFieldProperty);
            set {
                SetValue(IsPasswordFieldProperty, value);
                if (value) {
                    TextBoxField.Visibility = Visibility.Collapsed;
                    PasswordBoxField.Visibility = Visibility.Visible;
                    PasswordVisibleButton.Visibility = Visibility.Visible;
                    PasswordBoxField.Password = Text;
                }
                else {
                    TextBoxField.Visibility = Visibility.Visible;
                    PasswordBoxField.Visibility = Visibility.Collapsed;
                    PasswordVisibleButton.Visibility = Visibility.Collapsed;
                    TextBoxField.Text = Text;
                }
            }
        }

        // データ型の変換
        private static void IsPasswordFieldPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            // Forwards values set through bindings or XAML to the IsPasswordField setter, so the
            // visibility swap runs for them too.
            var ctrl = (ParamTextBox)obj;
            var value = (bool)args.NewValue;
            ctrl.IsPasswordField = value;
        }

        // パスワード変更したか
        public static DependencyProperty IsPasswordChangedProperty = DependencyProperty.Register(nameof(IsPasswordChanged), typeof(bool), typeof(ParamTextBox));
        /// <summary>
        /// Reset to false in the constructor and again on each load.
        /// </summary>
        public bool IsPasswordChanged {
            get => (bool)GetValue(IsPasswordChangedProperty);
            set => SetValue(IsPasswordChangedProperty, value);
        }

        // パスワード入力フィールドの平文表示有無
        public static DependencyProperty IsPasswordVisibleProperty =
            DependencyProperty.Register(nameof(IsPasswordVisible), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// With no change callback, the field swap below runs only when code assigns this property.
        /// Revealing copies Password into the TextBox, and hiding copies the TextBox text back into
        /// Password, so edits made while revealed carry over. The early return covers the time
        /// before the child elements exist.
        /// </summary>
        public bool IsPasswordVisible {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set {
                SetValue(IsPasswordVisibleProperty, value);
                if (PasswordVisibleButton == null) { return; }

                PasswordVisibleButton.IsChecked = value;
                if (value) {
                    TextBoxField.Visibility = Visibility.Visible;
                    TextBoxField.Text = PasswordBoxField.Password;
                    PasswordBoxField.Visibility = Visibility.Collapsed;
                }
                else {
                    PasswordBoxField.Visibility = Visibility.Visible;
                    PasswordBoxField.Password = TextBoxField.Text;
                    TextBoxField.Visibility = Visibility.Collapsed;
                }
            }
        }

        // 読み取り専用
        public static DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false));
        public bool IsReadOnly {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        // 平文表示ボタンを非表示にする
        public static DependencyProperty IsHidePasswordVisibleButtonProperty =
            DependencyProperty.Register(nameof(IsHidePasswordVisibleButton), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// The setting reaches the toggle only when the control is already in password mode.
        /// Because there is no change callback, a value given in XAML takes effect through
        /// Page_Loaded instead.
        /// </summary>
        public bool IsHidePasswordVisibleButton {
            get => (bool)GetValue(IsHidePasswordVisibleButtonProperty);
            set {
                SetValue(IsHidePasswordVisibleButtonProperty, value);
                // PasswordField コントロールのみ対応
                if (IsPasswordField) {
                    PasswordVisibleButton.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        // OFF時、コントロールそのものを非表示にする
        public static DependencyProperty IsHideWhenDisabledProperty =
            DependencyProperty.Register(nameof(IsHideWhenDisabled), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Read only when IsTextEnabled is set, so changing this alone neither hides nor shows the
        /// control.
        /// </summary>
        public bool IsHideWhenDisabled {
            get => (bool)GetValue(IsHideWhenDisabledProperty);
            set => SetValue(IsHideWhenDisabledProperty, value);
        }

        // テキスト入力可否
        public static DependencyProperty IsTextEnabledProperty =
            DependencyProperty.Register(nameof(IsTextEnabled), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(true, IsTextEnabledPropertyChanged));
        /// <summary>
        /// Enables or disables both inputs together and switches the grid between the
        /// StyleActiveGrid resource and no style; TryFindResource yields null when the key is
        /// absent. With IsHideWhenDisabled on, disabling uses Hidden rather than Collapsed, so the
        /// control keeps its layout space.
        /// </summary>
        public bool IsTextEnabled {
            get => (bool)GetValue(IsTextEnabledProperty);
            set {
                SetValue(IsTextEnabledProperty, value);
                TextBoxField.IsEnabled = value;
                PasswordBoxField.IsEnabled = value;
                MainGridStyle.Style = value ? (Style)TryFindResource("StyleActiveGrid") : null;
                if (IsHideWhenDisabled) {
                    Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        // データ型の変換
        private static void IsTextEnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            // Routes binding and XAML values through the IsTextEnabled setter so the inputs, style
            // and visibility follow.
            var ctrl = (ParamTextBox)obj;
            var value = (bool)args.NewValue;
            ctrl.IsTextEnabled = value;
        }

        // カスタムボタン1（次ページへ遷移）のアイコン
        public static DependencyProperty CustomButtonSource1Property =
            DependencyProperty.Register(nameof(CustomButtonSource1), typeof(string), typeof(ParamTextBox), new FrameworkPropertyMetadata(string.Empty, CustomButtonSource1PropertyChanged));
        /// <summary>
        /// FieldButton1 is shown only for a non-empty icon source, so an empty string collapses it.
        /// Page_Loaded repeats the same check on every load.
        /// </summary>
        public string CustomButtonSource1 {
            get => (string)GetValue(CustomButtonSource1Property);
            set {
                SetValue(CustomButtonSource1Property, value);
                if (CustomButtonSource1.Length > 0) {
                    FieldButton1.Visibility = Visibility.Visible;
                }
                else {
                    FieldButton1.Visibility = Visibility.Collapsed;
                }
            }
        }

        // データ型の変換
        private static void CustomButtonSource1PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            // Routes binding and XAML values through the setter above so FieldButton1 visibility
            // follows changes after load too.
            var ctrl = (ParamTextBox)obj;
            var value = (string)args.NewValue;
            ctrl.CustomButtonSource1 = value;
        }

        // カスタムボタン1（次ページへ遷移）のヘルプメッセージ（ツールチップ）
        public static DependencyProperty CustomButtonSource1HelpProperty = DependencyProperty.Register(nameof(CustomButtonSource1Help), typeof(string), typeof(ParamTextBox));
        public string CustomButtonSource1Help {
            get => (string)GetValue(CustomButtonSource1HelpProperty);
            set => SetValue(CustomButtonSource1HelpProperty, value);
        }

        // カスタムボタン2（詳細編集）のアイコン
        public static DependencyProperty CustomButtonSource2Property = DependencyProperty.Register(nameof(CustomButtonSource2), typeof(string), typeof(ParamTextBox));
        /// <summary>
        /// Has no change callback, so FieldButton2 visibility is decided only in Page_Loaded from
        /// this value.
        /// </summary>
        public string CustomButtonSource2 {
            get => (string)GetValue(CustomButtonSource2Property);
            set => SetValue(CustomButtonSource2Property, value);
        }
        // カスタムボタン2（詳細編集）のヘルプメッセージ（ツールチップ）
        public static DependencyProperty CustomButtonSource2HelpProperty = DependencyProperty.Register(nameof(CustomButtonSource2Help), typeof(string), typeof(ParamTextBox));
        public string CustomButtonSource2Help {
            get => (string)GetValue(CustomButtonSource2HelpProperty);
            set => SetValue(CustomButtonSource2HelpProperty, value);
        }

        // エラー用スタイル適用
        public static DependencyProperty IsErrorStyleProperty =
            DependencyProperty.Register(nameof(IsErrorStyle), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false, IsErrorStylePropertyChanged));
        public bool IsErrorStyle {
            get => (bool)GetValue(IsErrorStyleProperty);
            set {
                SetValue(IsErrorStyleProperty, value);
            }
        }
        private static void IsErrorStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            var ctrl = (ParamTextBox)obj;
            var value = (bool)args.NewValue;
            ctrl.IsErrorStyle = value;
        }

        // パスワード確認フィールドのパスワードを1度だけ非表示にする
        public static DependencyProperty IsHidePasswordOnceProperty = DependencyProperty.Register(nameof(IsHidePasswordOnce), typeof(bool), typeof(ParamTextBox), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// While true, Page_Loaded shows DummyPasswordBoxField empty in place of the real box. The
        /// first focus on the dummy, or a SetFocusTextBox call, clears the real password, swaps the
        /// boxes and sets this back to false, so the stored password must be typed again.
        /// </summary>
        public bool IsHidePasswordOnce {
            get => (bool)GetValue(IsHidePasswordOnceProperty);
            set => SetValue(IsHidePasswordOnceProperty, value);
        }

        // 初期表示時、テキストボックスにフォーカスあて
        public void SetFocus() {
            // パスワードフィールドの場合
            if (IsPasswordField) {
                // Picks the element visible in the current mode: the TextBox when revealed or not
                // in password mode, the dummy box while hide-once is pending, otherwise the
                // PasswordBox. Focusing the dummy fires its GotFocus handler, which immediately
                // swaps in the real box.
                if (IsPasswordVisible) {
                    // 平文表示
                    TextBoxField.Focus();
                }
                else {
                    if (IsHidePasswordOnce) {
                        // 確認用パスワード
                        DummyPasswordBoxField.Focus();
                    }
                    else {
                        // 通常のパスワードフィールド
                        PasswordBoxField.Focus();
                    }
                }
            }
            else {
                TextBoxField.Focus();
            }
        }
        #endregion

        // ロード・アンロード時の処理
        #region PageEvents
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Each load starts masked and unchanged, so a control shown again after unloading does
            // not keep a revealed password.
            IsPasswordVisible = false;
            IsPasswordChanged = false;
            // ReadOnly設定
            if (IsReadOnly) {
                // The TextBox stays selectable but read-only, and the PasswordBox is disabled
                // instead. FindResource here, unlike TryFindResource in IsTextEnabled, throws when
                // StyleInactiveGrid cannot be found.
                TextBoxField.IsReadOnly = true;
                PasswordBoxField.IsEnabled = false;
                MainGridStyle.Style = (Style)FindResource("StyleInactiveGrid");
            }
            // パスワード入力対応の設定があるか
            if (IsPasswordField) {
                TextBoxField.Visibility = Visibility.Collapsed;
                // パスワード確認フィールドのパスワードを1度だけ非表示にする
                if (IsHidePasswordOnce) {
                    // In hide-once mode, the real box and reveal toggle stay hidden behind an
                    // empty dummy. The watermark tells the user whether a value is being entered
                    // for the first time or replaced, judged by whether Text is empty.
                    PasswordBoxField.Visibility = Visibility.Collapsed;
                    DummyPasswordBoxField.Visibility = Visibility.Visible;
                    PasswordVisibleButton.Visibility = Visibility.Collapsed;
                    // ウォーターマークの設定
                    if (string.IsNullOrEmpty(Text)) {
                        // 新規登録時
                        Watermark = Properties.Resources.RcStrFieldInputRequestPlaceholder;
                    }
                    else {
                        // 更新時
                        Watermark = Properties.Resources.RcStrFieldUpdateRequestPlaceholder;
                    }
                    DummyPasswordBoxField.Password = string.Empty;
                }
                else {
                    PasswordBoxField.Visibility = Visibility.Visible;
                    // The toggle follows IsHidePasswordVisibleButton here because that property's
                    // setter reaches the button only once password mode is on.
                    PasswordVisibleButton.Visibility = IsHidePasswordVisibleButton ? Visibility.Collapsed : Visibility.Visible;
                }
                // The real box is filled from Text in both password modes, including hide-once,
                // where it stays hidden until ChangeDisableDummyPwdField clears it.
                PasswordBoxField.Password = Text;
                PasswordVisibleButton.IsChecked = false;
            }
            else {
                // Plain-text mode hides the PasswordBox and its toggle and fills the TextBox from
                // Text.
                PasswordBoxField.Visibility = Visibility.Collapsed;
                PasswordVisibleButton.Visibility = Visibility.Collapsed;
                TextBoxField.Visibility = Visibility.Visible;
                TextBoxField.Text = Text;
            }
            // カスタムボタンの設定があるか
            if (CustomButtonSource1.Length > 0) {
                FieldButton1.Visibility = Visibility.Visible;
            }
            else {
                FieldButton1.Visibility = Visibility.Collapsed;
            }
            if (CustomButtonSource2.Length > 0) {
                FieldButton2.Visibility = Visibility.Visible;
            }
            else {
                FieldButton2.Visibility = Visibility.Collapsed;
            }
            // 項目名が未指定の場合は非表示にする
            if (ParamLabel == string.Empty) {
                // Only an exactly empty label collapses the label field; any other value leaves
                // its visibility unchanged.
                ParamLabelField.Visibility = Visibility.Collapsed;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e) {
        }
        #endregion

        // 表示とパスワードボックスの2つの状態を設定する
        #region FieldStateSetterMethod
        // 確認用パスワード有効・無効の切替え
        void PasswordBoxField_GotFocus(object sender, RoutedEventArgs e) {
            // Attached to DummyPasswordBoxField.GotFocus in the constructor, so the first focus on
            // the dummy box swaps in the real one.
            if (IsHidePasswordOnce) {
                ChangeDisableDummyPwdField();
            }
        }

        private void ChangeDisableDummyPwdField() {
            // The flag is cleared first so later focus calls and SetFocusTextBox do not repeat the
            // swap. The old password is then discarded, and the real box, shown with its reveal
            // toggle, takes focus.
            IsHidePasswordOnce = false;
            PasswordBoxField.Password = string.Empty;
            DummyPasswordBoxField.Visibility = Visibility.Collapsed;
            PasswordBoxField.Visibility = Visibility.Visible;
            PasswordVisibleButton.Visibility = Visibility.Visible;
            PasswordBoxField.Focus();
        }

        // パスワードフィールドが平文表示可能になっていれば
        // 切替えボタン押下により表示状態の切替えを行う
        private void OnClickPasswordVisibleButton(object sender, RoutedEventArgs e) {
            // Copies the toggle state into IsPasswordVisible, whose setter moves the text between
            // the two fields, then refocuses whichever field is now showing.
            IsPasswordVisible = PasswordVisibleButton.IsChecked.Value;
            SetFocusTextBox();
        }

        // 通常のテキストボックスに編集したときの処理
        private void OnChangeText(object sender, RoutedEventArgs e) {
            // Only a differing value is written back to Text. OnChangedTextEvent is raised on
            // every call with the original sender, even when Text already matched.
            if (Text != TextBoxField.Text) {
                Text = TextBoxField.Text;
            }
            OnChangedTextEvent?.Invoke(sender, e);
        }

        // パスワードボックスに入力したときの処理
        private void OnChangePassword(object sender, RoutedEventArgs e) {
            // Same as OnChangeText, reading from the PasswordBox.
            if (Text != PasswordBoxField.Password) {
                Text = PasswordBoxField.Password;
            }
            OnChangedTextEvent?.Invoke(sender, e);
        }

        public delegate void ChangedTextEventHandler(object sender, RoutedEventArgs e);
        public event ChangedTextEventHandler OnChangedTextEvent;
        #endregion

        // 設定項目の欄にいるカスタムボタン欄ボタン押下時の処理
        #region CustomButtonEvent
        // 次ページへ遷移ボタン押下時
        private void OnClickButton1(object sender, RoutedEventArgs e) {
            //親の子コントロール(CustomButton)から発行されたイベントにCountrollerName属性を付けて返す
            if (OnClickButton1Event != null) {
                // Source is replaced with this control so subscribers see the ParamTextBox rather
                // than the inner button. If no handler marks the event Handled, focus returns to
                // the input field. Without subscribers, the click does nothing.
                e.Source = this;
                OnClickButton1Event.Invoke(sender, e);
                if (!e.Handled) {
                    SetFocusTextBox();
                }
            }
        }
        // 詳細編集ボタン押下時
        private void OnClickButton2(object sender, RoutedEventArgs e) {
            //親の子コントロール(CustomButton)から発行されたイベントにCountrollerName属性を付けて返す
            if (OnClickButton2Event != null) {
                // Same flow as OnClickButton1, for the second button and OnClickButton2Event.
                e.Source = this;
                OnClickButton2Event.Invoke(sender, e);
                if (!e.Handled) {
                    SetFocusTextBox();
                }
            }
        }

        public delegate void ButtonEvent1Handler(object sender, RoutedEventArgs e);
        public delegate void ButtonEvent2Handler(object sender, RoutedEventArgs e);
        public event ButtonEvent1Handler OnClickButton1Event;
        public event ButtonEvent2Handler OnClickButton2Event;
        #endregion

        #region SetFocusTextBox
        // 表示状態に合わせてフィールドをフォーカスする
        public void SetFocusTextBox() {
            // Returns when the child fields do not exist yet.
            if(TextBoxField == null ||  PasswordBoxField == null) {
                return;
            }

            // 表示状態に合わせてフォーカスあて
            if (IsPasswordField && !IsPasswordVisible) {
                // SetFocusedElement records the target as the focused element for this control's
                // focus scope rather than calling Focus on it directly.
                FocusManager.SetFocusedElement(this, PasswordBoxField);
            }
            else {
                FocusManager.SetFocusedElement(this, TextBoxField);
            }
            // パスワードを1回だけ非表示にさせるフィールドにフォーカスあてされた場合
            if (IsHidePasswordOnce) {
                // A pending hide-once field is switched to the real box here too, which also moves
                // focus to the PasswordBox.
                ChangeDisableDummyPwdField();
            }
        }
        #endregion

        // テキスト貼付処理（最大長制限）
        #region OnPasteTextField
        private void OnPasteTextField(object sender, DataObjectPastingEventArgs e) {
            // Only pastes into the plain TextBox are handled. Data with no Unicode text falls
            // through to the default paste.
            if (sender != TextBoxField) { return; }
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)) { return; }
            var text = e.SourceDataObject.GetData(DataFormats.UnicodeText, true) as string;
            // Clips the pasted text to the room left beside the text that stays, for example a
            // 200-character paste into 28 characters with the default 128 keeps the first 100.
            var room = MaxTextLength - (TextBoxField.Text.Length - TextBoxField.SelectionLength);
            if (text.Length > room) {
                // Math.Max covers text already past the limit: 130 characters with nothing
                // selected and the default 128 give a room of -2, so an empty string is inserted.
                text = text.Substring(0, System.Math.Max(room, 0));
            }
            // The clipped text replaces the selection and the caret advances by its length.
            // CancelCommand stops the default paste from inserting the full clipboard text as
            // well.
            TextBoxField.SelectedText = text;
            TextBoxField.CaretIndex = TextBoxField.CaretIndex + text.Length;
            e.CancelCommand();
        }
        #endregion
    }
}
