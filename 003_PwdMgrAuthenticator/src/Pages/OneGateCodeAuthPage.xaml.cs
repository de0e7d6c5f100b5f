/*
 * Collects a user name and a control code for a login step, and keeps the OK button enabled only
 * while both fields have text. On load it fills the user name from the settings singleton and
 * focuses whichever field still needs input. While the code is typed, minus key presses are
 * dropped and hyphens are regrouped after every four characters. OK disables the button and raises
 * OnOkEvent; the host then reads the fields through the getters and reports back through
 * SetStatusMessage and SetErrorMessage. Changing the login type saves the user name to settings
 * first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrAuthenticator.Pages
{
    /// <summary>
    /// OneGateCodeAuthPage.xaml の相互作用ロジック
    /// </summary>
    public partial class OneGateCodeAuthPage : Page
    {
        /// <summary>
        /// 処理実行要求イベントハンドラ.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void OkEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised only when a handler is attached; the button is disabled just before, and stays so
        /// until an input change or a reload recomputes it.
        /// </summary>
        public event OkEventHandler OnOkEvent;

        /// <summary>
        /// ログインタイプ変更通知イベントハンドラ.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="ctrlcode"></param>
        public delegate void ChangeLoginTypeHandler(object sender, RoutedEventArgs e, bool ctrlcode);
        /// <summary>
        /// Raised with ctrlcode set to false, after the current user name has been written to
        /// settings.
        /// </summary>
        public event ChangeLoginTypeHandler OnChangeLoginType;


        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public OneGateCodeAuthPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);

            // Both message areas start hidden and empty, because an empty string takes the hide
            // branch in each setter.
            SetStatusMessage(string.Empty);
            SetErrorMessage(string.Empty, string.Empty);
        }

        /// <summary>
        /// 初期表示用イベントハンドラ.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // デフォルトはログインボタン無効化.
            OkButton.IsEnabled = false;

            // The settings singleton holds the last user name, written by OnClickChangeLoginType,
            // so returning to this page refills it.
            var st = Data.SettingsCtrl.GetInstance();

            OneGateUserName.Text = st.LastLoggedinOneGateUserId;
            OneGateCtrlCode.Text = string.Empty;
            OneGateCtrlCode.CharacterCasing = CharacterCasing.Upper;

            // An empty user name gets focus first; otherwise the cursor goes straight to the code
            // field.
            if (string.IsNullOrEmpty(OneGateUserName.Text)) {
                OneGateUserName.Focus();
            }
            else {
                OneGateCtrlCode.Focus();
            }

            // ログインボタン有効化、状態において変わるのでそれぞれ判断
            OkButton.IsEnabled = IsEnabledOkButton();

            // The label shows the same machine name that GetCompName returns.
            LabelCompname.Text = Properties.Resources.RcStrTitleCompname + " " + Environment.MachineName;
        }

        /// <summary>
        /// イベントハンドラ登録解除.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // nothing to do.
        }

        /// <summary>
        /// 画面初期化.
        /// </summary>
        public void Init()
        {
            // Only the error area is cleared; any status message stays as it was.
            SetErrorMessage(String.Empty, String.Empty);
        }

        /// <summary>
        /// ワンゲートユーザー名取得.
        /// </summary>
        /// <returns></returns>
        public string GetOneGateUserName()
        {
            return OneGateUserName.Text;
        }

        /// <summary>
        /// ワンゲート制御コード取得.
        /// </summary>
        /// <returns></returns>
        public string GetOneGateCtrlCode()
        {
            return OneGateCtrlCode.Text;
        }
        /// <summary>
        /// コンピュータ名取得.
        /// </summary>
        /// <returns></returns>
        public string GetCompName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// 通知メッセージ登録.
        /// </summary>
        /// <param name="msg"></param>
        public void SetStatusMessage(string msg)
        {
            // Null or empty hides the status line and clears its text, so no stale text can
            // reappear when it is shown again.
            if (string.IsNullOrEmpty(msg)) {
                StatusMessage.Visibility = Visibility.Hidden;
                StatusMessage.Text = string.Empty;
                return;
            }

            StatusMessage.Visibility = Visibility.Visible;
            StatusMessage.Text = msg;
        }

        /// <summary>
        /// エラーメッセージ登録.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="detail"></param>
        public void SetErrorMessage(string msg, string detail)
        {
            // An empty main message hides the detail too, even if one is passed, so a detail never
            // appears on its own.
            if (string.IsNullOrEmpty(msg)) {
                ErrorMessage.Visibility = Visibility.Hidden;
                ErrorMessage.Text = string.Empty;

                DetailErrorMessage.Visibility = Visibility.Hidden;
                DetailErrorMessage.Text = string.Empty;
                DetailErrorMessage.ToolTip = string.Empty;
                return;
            }

            ErrorMessage.Visibility = Visibility.Visible;
            ErrorMessage.Text = msg;

            // A main message with no detail shows the message alone, with the detail line and its
            // tooltip cleared.
            if (string.IsNullOrEmpty(detail)) {
                DetailErrorMessage.Visibility = Visibility.Hidden;
                DetailErrorMessage.Text = string.Empty;
                DetailErrorMessage.ToolTip = string.Empty;
                return;
            }

            DetailErrorMessage.Visibility = Visibility.Visible;
            DetailErrorMessage.Text = detail;
            DetailErrorMessage.ToolTip = detail;
        }

        /// <summary>
        /// OKボタン有効無効.
        /// </summary>
        /// <returns></returns>
        private bool IsEnabledOkButton()
        {
            // Both fields must be non-null and non-empty; whitespace counts as content, so a
            // single space in each enables OK.
            if (string.IsNullOrEmpty(OneGateUserName.Text)) {
                return false;
            }

            if (string.IsNullOrEmpty(OneGateCtrlCode.Text)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ワンゲートユーザー名の文字列が変更されたときの処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeInput(object sender, RoutedEventArgs e)
        {
            // Recomputes the OK state after the input changes.
            OkButton.IsEnabled = IsEnabledOkButton();
        }

        /// <summary>
        /// ワンゲート制御コード 入力欄キー入力時押下処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDownInputCode(object sender, KeyEventArgs e)
        {
            // ハイフンは自動挿入するため入力させない
            if (e.Key == Key.OemMinus) {
                // Marking the key handled drops the typed minus, since hyphens are placed by
                // OnChangeInputCode.
                e.Handled = true;
            }
        }

        /// <summary>
        /// ワンゲート制御コード 入力中の文字列が変更されたときの処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeInputCode(object sender, RoutedEventArgs e)
        {
            // ハイフンを挿入する.
            if (!string.IsNullOrEmpty(OneGateCtrlCode.Text)) {
                // The sender is used as a TextBox without a null check.
                var txt = sender as TextBox;
                int idx = txt.CaretIndex;   // 変更前のカレット位置

                string s = txt.Text;
                var sb = new System.Text.StringBuilder();
                int counter = 0;
                // Existing hyphens are skipped and the grouping is rebuilt from scratch, e.g.
                // "AB-CDEF" becomes "ABCD-EF" and "ABCDEFGHI" becomes "ABCD-EFGH-I".
                for (int i = 0; i < s.Length; i++) {
                    // ハイフン無視
                    if (s[i] == '-') {
                        continue;
                    }

                    // The hyphen goes before the fifth character rather than after the fourth, so
                    // "ABCD" gets no trailing hyphen.
                    if (counter >= 4) {
                        counter = 0;
                        sb.Append('-');
                    }

                    sb.Append(s[i]);

                    counter++;
                }

                // Grouped text gives back the same string when it is reformatted, so a second pass
                // over it changes nothing.
                txt.Text = sb.ToString();

                // Only a caret that was at position 0 before reformatting is moved to the end;
                // other caret positions are left as the TextBox sets them.
                if (idx == 0) {
                    txt.CaretIndex = txt.Text.Length;
                }
            }

            // This also runs when the code is empty, so clearing the field disables OK.
            OkButton.IsEnabled = IsEnabledOkButton();
        }


        /// <summary>
        /// OKボタンクリック時の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing, and the button stays enabled.
            if (OnOkEvent == null) {
                return;
            }

            // Disabling first stops further clicks from raising the event again while the handler
            // runs.
            OkButton.IsEnabled = false;
            OnOkEvent(sender, e);
        }

        /// <summary>
        /// ログインタイプ変更メッセージクリック時の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickChangeLoginType(object sender, RoutedEventArgs e)
        {
            // 存在しない場合、処理を始めない
            if (OnChangeLoginType == null) {
                // With no subscriber nothing is saved and nothing is raised.
                return;
            }


            {
                // 更新
                var settings = Data.SettingsCtrl.GetInstance();
                // The typed user name is stored even if empty, which overwrites any earlier value.
                settings.LastLoggedinOneGateUserId = OneGateUserName.Text;
            }

            OnChangeLoginType(sender, e, false);
        }
    }
}
