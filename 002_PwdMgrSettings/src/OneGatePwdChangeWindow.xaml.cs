/*
 * Runs a modal dialog that collects a current and a new password and sends them as a compact JSON
 * object to WrapForCS.OneGateCtrlWrap.ChangeOneGatePassword. It returns OK only when that call
 * succeeds. DoModal is the entry point: it sets the owner, resets result_ and both stored
 * passwords, fills the prompt with the user name from SettingsCtrl, and returns result_ after
 * ShowDialog ends. On failure, the wrapper's JSON reason decides between showing an error message
 * and, for an invalid session, flagging a session error and asking the MainWindow given to the
 * constructor to re-authenticate.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PwdMgrSettings.Data;

namespace PwdMgrSettings
{
    /// <summary>
    /// OneGatePwdChangeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OneGatePwdChangeWindow : Window
    {
        private Themes.ShadowFrame shadowFrame;
        /// <summary>
        /// This is what DoModal returns; it stays Cancel unless the change call succeeds, so the
        /// title-bar close and the Cancel button both yield Cancel.
        /// </summary>
        private MessageBoxResult result_;
        /// <summary>
        /// Used only on an invalid-session failure, to start re-authentication.
        /// </summary>
        private MainWindow mainwin;
        /// <summary>
        /// Overwritten from the boxes on each OK click and cleared in DoModal before the dialog
        /// shows.
        /// </summary>
        string current_password = string.Empty;
        string new_password = string.Empty;

        public OneGatePwdChangeWindow(MainWindow mainwin)
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
            this.mainwin = mainwin;

            Loaded += Window_OnLoaded;
            Closing += Window_OnClosing;
        }

        private void Window_OnLoaded(object sender, EventArgs e)
        {
            CurrentPasswordBox.SetFocus();
        }

        private void Window_OnClosing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// ダイアログを起動する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public MessageBoxResult DoModal(Window owner)
        {
            Owner = owner;
            // Set before showing, so every close path other than a successful OK returns Cancel.
            result_ = MessageBoxResult.Cancel;

            var name = SettingsCtrl.GetInstance().OneGateUserName;
            // A longer name is cut to its first 21 characters plus "..."; a 30-character name
            // shows as 24 characters.
            if (name.Length > 21)
            {
                name = name.Substring(0, 21) + "...";
            }

            DialogMessage.Text = string.Format(Properties.Resources.RcStrChangeOneGatePasswordDialogMessage, name);

            current_password = string.Empty;
            new_password = string.Empty;

            ShowDialog();

            return result_;
        }

        private void NewPasswordBox_OnClickButton1Event(
            object sender,
            RoutedEventArgs e
            )
        {
            var generatorWindow = new RandPwdGeneratorWindow();
            // The generator is owned by the application's main window, not by this dialog.
            generatorWindow.Owner = Application.Current.MainWindow;
            var ret = generatorWindow.ShowDialog();
            // ShowDialog returns bool?; only an explicit false returns early, so true or null
            // still take the generated password.
            if (ret == false)
                return;

            NewPasswordBox.Text = generatorWindow.GetPassword();
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            current_password = CurrentPasswordBox.Text;
            new_password = NewPasswordBox.Text;

            var jsonParam = new JObject()
            {
                ["oldPassword"] = current_password,
                ["newPassword"] = new_password,
            };

            // Formatting.None gives one line, for example {"oldPassword":"a","newPassword":"b"}.
            var param = jsonParam.ToString(Formatting.None);
            // Both builders are output buffers that the wrapper fills with a message and a JSON
            // failure reason.
            var returnString = new StringBuilder();
            var reasonForFailures = new StringBuilder();

            if (WrapForCS.OneGateCtrlWrap.ChangeOneGatePassword(param, returnString, reasonForFailures) == false)
            {
                // The reason is read as JSON holding a reason_msg string and an is_invalid_session
                // flag.
                var reasonJson = JObject.Parse(reasonForFailures.ToString());
                var reasonStr = reasonJson["reason_msg"].Value<string>().Trim();
                var isInvalidSession = reasonJson["is_invalid_session"].Value<bool>();

                // 情報に誤りはなく、セッションが不正と判断された
                if (isInvalidSession)
                {
                    // The message joins the returned text, the trimmed reason, a blank line and
                    // the re-authentication prompt.
                    var msg = returnString.ToString() + "\n" + reasonStr + "\n\n" + Properties.Resources.RcStrConfirmMsgReAuthentication;

                    // Cancel leaves the dialog open, without setting the session flag.
                    if (MsgBoxWindow.ConfirmMessageBox(this, msg) == MessageBoxResult.Cancel)
                        return;

                    //エラー情報にセッションエラーフラグをたてる
                    SettingsCtrl.GetInstance().ErrorStatus.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError, true);
                    //再認証アラートを有効表示
                    mainwin.ExecReAuthenticationAndSave();
                }
                // それ以外の理由
                else
                {
                    MsgBoxWindow.ShowErrorMessage(this, returnString.ToString(), reasonStr);
                }
                // Every failure path keeps the dialog open with result_ still Cancel, so the user
                // can edit and retry.
                return;
            }

            // The only place result_ becomes OK.
            result_ = MessageBoxResult.OK;
            Close();
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            result_ = MessageBoxResult.Cancel;
            Close();
        }

        private void OnChangeCurrentPasswordBoxText(object sender, RoutedEventArgs e)
        {
            ChangeOkButtonStatus();
        }

        private void OnChangeNewPasswordBoxText(object sender, RoutedEventArgs e)
        {
            ChangeOkButtonStatus();
        }

        private void ChangeOkButtonStatus()
        {
            // Only the lengths are checked: any non-empty text in both boxes enables OK.
            if (CurrentPasswordBox.Text.Length > 0 && NewPasswordBox.Text.Length > 0)
            {
                OkButton.IsEnabled = true;
                return;
            }

            OkButton.IsEnabled = false;
        }

        private void OnMouseDownHeader(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.ClickCount == 1)
                {
                    DragMove();
                }
            }
        }

        private void OnClickMinimizeButton(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnClickCloseButton(object sender, RoutedEventArgs e)
        {
            // In a modal window, setting DialogResult closes it; result_ stays Cancel.
            DialogResult = false;
        }

        private void WindowSizeControl(object sender, RoutedEventArgs e)
        {
            // Each call toggles between maximized and normal.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }
    }
}
