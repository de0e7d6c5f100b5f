/*
 * Collects the values for a new single sign-on OS account entry and hands it to the host through
 * OnCreateEvent. InitPage clears the form, requires a password change, hides the password box and
 * decides whether cancel is offered; IsEdited then records whether the user has touched the form.
 * On OK, IsValid checks for a duplicate username and checks each field, and a new AccountInfo with
 * a fresh UUID is wrapped in an SsoOsListItem and passed in e.Source. While logged in offline the
 * page hides itself on load.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using PwdMgrSettings.Properties;
using System;
using System.Windows;
using System.Windows.Navigation;
using static PwdMgrSettings.Controls.ParamTextBox;

namespace PwdMgrSettings.Pages.SsoOs
{
    /// <summary>
    /// 新規作成用のページ
    /// </summary>
    public partial class SsoOsPageNew : PageFunction<string>
    {
        #region Field

        /// <summary>
        /// Set by any text change or checkbox click and cleared by InitPage; public so callers can
        /// read whether the form holds input since the last reset.
        /// </summary>
        public bool IsEdited = false;

        #endregion

        #region InnerClass

        public delegate void CreateEventHandler(object sender, RoutedEventArgs e);
        public event CreateEventHandler? OnCreateEvent;

        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
        public event CancelEventHandler? OnCancelEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SsoOsPageNew()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;

            // パスワードボタンのイベント登録
            SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;
        }

        /// <summary>
        /// ページのロード時イベント
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn == true)
            {
                // Hides only this page's visual; the page and its handlers stay in place.
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// ページのアンロード時イベント
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Method

        /// <summary>
        /// コンテンツの初期化
        /// </summary>
        public void InitPage(bool enableCancel, bool notFocus = false)
        {
            // Reset state: empty fields, password change required and therefore the password box
            // hidden, which matches what OnClickSsoPasswordChangeRequired sets for a checked box.
            SsoParamUserName.Text = string.Empty;
            SsoParamUserPassword.Text = string.Empty;
            SsoPasswordChangeRequired.IsChecked = true;
            SsoParamUserPassword.Visibility = Visibility.Hidden;
            SsoComment.Text = string.Empty;
            // When cancel is not offered it is both disabled and hidden, so it can be neither seen
            // nor clicked.
            CancelButton.IsEnabled = enableCancel;
            CancelButton.Visibility = enableCancel ? Visibility.Visible : Visibility.Hidden;

            WarnValidationError.Visibility = Visibility.Hidden;

            // Cleared after the fields are reset, so change handlers run by those resets do not
            // leave the form marked as edited.
            IsEdited = false;

            // notFocus lets a caller reset the form without moving keyboard focus into the
            // username box.
            if(notFocus == false)
            {
                SsoParamUserName.SetFocus();
            }         
        }

        /// <summary>
        /// テキストボックスの値が変更された時のイベント
        /// </summary>
        private void OnChangedTextBox(object sender, RoutedEventArgs e)
        {
            IsEdited = true;
        }

        /// <summary>
        /// パスワード変更に関しての項目チェック時の動作
        /// </summary>
        private void OnClickSsoPasswordChangeRequired(object sender, RoutedEventArgs e)
        {
            if (SsoPasswordChangeRequired.IsChecked!.Value)
            {
                SsoParamUserPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                SsoParamUserPassword.Visibility = Visibility.Visible;
            }

            IsEdited = true;
        }

        /// <summary>
        /// 決定ボタンをクリック時の処理
        /// </summary>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Without a subscriber nothing is validated or created.
            if (OnCreateEvent == null)
            {
                return;
            }

            // 入力情報が有効かチェック
            if (IsValid() == false)
            {
                return;
            }

            // Every new entry starts enabled with its own UUID; only the username, password, flag
            // and description come from the form.
            var source = new PwdMgrCsCore.Data.OsAccountData.AccountInfo();

            source.CreateNewUUID();
            source.enabled = true;
            source.username = SsoParamUserName.Text;
            source.reset_password = SsoPasswordChangeRequired.IsChecked!.Value;
            if(source.reset_password == true)
            {
                // パスワード変更を要求する場合は、元のデータを参照させないようにクリア
                source.password.Clear(true);
            }
            else
            {
                // パスワード変更を要求しない場合は、新しいパスワードを設定する
                source.password.SetText(SsoParamUserPassword.Text);
            }
            source.description = SsoComment.Text;
            // Seconds since the Unix epoch, the value the display page later formats.
            source.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();

            var newData = new SsoOsListItem(source);

            // The new item travels to the subscriber in e.Source; this page keeps no reference to
            // it.
            e.Source = newData;

            OnCreateEvent.Invoke(sender, e);
        }

        /// <summary>
        /// キャンセルボタンをクリック時の処理
        /// </summary>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            if (OnCancelEvent == null)
            {
                return;
            }

            OnCancelEvent.Invoke(sender, e);
        }

        /// <summary>
        /// 「パスワード」項目のボタン１をクリック時の処理
        /// </summary>
        private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
        {
            RandPwdGeneratorWindow window = new RandPwdGeneratorWindow();
            window.Owner = Application.Current.MainWindow;
            bool? result = window.ShowDialog();
            // Only an explicit false cancels, and then the password box keeps its text.
            if (result == false)
            {
                return;
            }

            SsoParamUserPassword.Text = window.GetPassword();
        }

        /// <summary>
        /// 入力された値が有効かチェックする
        /// </summary>
        private bool IsValid()
        {
            // Empty second argument: unlike the edit page, no existing username is passed to the
            // duplicate lookup. A hit returns at once with only the username marked.
            if (SettingsCtrl.GetInstance().FindSsoDesktopPersonalData(SsoParamUserName.Text, string.Empty))
            {
                ErrorMessageText.Text = Properties.Resources.RcStrErrorMsgUsernameAlreadyRegistered;
                SsoParamUserName.IsErrorStyle = true;
                WarnValidationError.Visibility = Visibility.Visible;
                return false;
            }

            // Default message for the field checks below; it shows only if one of them fails.
            ErrorMessageText.Text = Properties.Resources.RcStrErrorMsgNotInputRequiredParam;
            bool result = true;

            if (OsAccountData.IsUserNameValid(SsoParamUserName.Text))
            {
                SsoParamUserName.IsErrorStyle = false;
            }
            else
            {
                SsoParamUserName.IsErrorStyle = true;
                result = false;
            }

            // パスワード変更が必須
            if (SsoPasswordChangeRequired.IsChecked!.Value)
            {
                SsoParamUserPassword.IsErrorStyle = false;
            }
            // パスワードが有効値かチェック
            else if (OsAccountData.IsPasswordValid(SsoParamUserPassword.Text))
            {
                SsoParamUserPassword.IsErrorStyle = false;
            }
            else
            {
                SsoParamUserPassword.IsErrorStyle = true;
                result = false;
            }

            if (OsAccountData.IsDescriptionValid(SsoComment.Text))
            {
                SsoComment.IsErrorStyle = false;
            }
            else
            {
                SsoComment.IsErrorStyle = true;
                result = false;
            }

            // result is false if any of the three field checks failed, and each field's error
            // style was set along the way, so all bad fields are marked at once.
            if (result)
            {
                WarnValidationError.Visibility = Visibility.Hidden;
            }
            else
            {
                WarnValidationError.Visibility = Visibility.Visible;
            }

            return result;
        }

        #endregion
    }
}
