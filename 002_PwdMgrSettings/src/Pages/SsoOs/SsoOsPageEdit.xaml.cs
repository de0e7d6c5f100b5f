/*
 * Edits an existing single sign-on OS account entry: InitPage copies the entry's username,
 * password-change flag and description into the form, and a valid OK click writes the values back
 * into that same entry and raises OnEditEvent with it in e.Source. The entry is held from InitPage
 * until the page unloads, so InitPage must run again before each later OK click can take effect.
 * The password box is shown only while the password-change-required box is unchecked, and a blank
 * password keeps the stored one.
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
    /// プロパティ編集ページ
    /// </summary>
    public partial class SsoOsPageEdit : PageFunction<string>
    {
        /// <summary>
        /// Entry being edited; set by InitPage and cleared on unload, and while it is null the OK
        /// button does nothing.
        /// </summary>
        private SsoOsListItem? selectedItem;

        #region InnerClass

        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised after a valid OK click; e.Source carries the updated SsoOsListItem, the same
        /// instance that was given to InitPage.
        /// </summary>
        public event EditEventHandler? OnEditEvent;

        public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised by the cancel button with the click's own sender and arguments passed on
        /// unchanged.
        /// </summary>
        public event CancelEventHandler? OnCancelEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SsoOsPageEdit()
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

        }

        /// <summary>
        /// ページのアンロード時イベント
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Once the entry is dropped here, OK clicks are ignored until InitPage runs again.
            selectedItem = null;
        }

        #endregion

        #region Method

        /// <summary>
        /// コンテンツの初期化
        /// </summary>
        public void InitPage(SsoOsListItem item)
        {
            selectedItem = item;

            SsoParamUserName.Text = item.ssoData.username;
            SsoPasswordChangeRequired.IsChecked = item.ssoData.reset_password;
            // Calls the checkbox handler directly so the password box visibility matches the
            // loaded flag; the handler reads neither argument, so null is passed for both.
            OnClickSsoPasswordChangeRequired(null!, null!);
            SsoComment.Text = item.ssoData.description;

            WarnValidationError.Visibility = Visibility.Hidden;
            SsoParamUserName.SetFocus();
        }

        /// <summary>
        /// テキストボックスの値が変更された時のイベント
        /// </summary>
        private void OnChangedTextBox(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// パスワード変更に関しての項目チェック時の動作
        /// </summary>
        private void OnClickSsoPasswordChangeRequired(object sender, RoutedEventArgs e)
        {
            // Assumes a two-state checkbox; a null IsChecked would throw here.
            if (SsoPasswordChangeRequired.IsChecked!.Value)
            {
                SsoParamUserPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                SsoParamUserPassword.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 決定ボタンをクリック時の処理
        /// </summary>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click is dropped before validation, so no error marks appear
            // either.
            if(OnEditEvent == null || selectedItem == null)
            {
                return;
            }

            // 入力情報が有効かチェック
            if (IsValid() == false)
            {
                return;
            }

            // The entry's data is updated field by field; the enabled flag and the identifier are
            // not touched by this page.
            OsAccountData.AccountInfo copyData = selectedItem.ssoData;

            copyData.username = SsoParamUserName.Text;
            // An empty or hidden box means keep the current password, so the stored one is only
            // replaced when text was entered in the shown box.
            if (!SsoPasswordChangeRequired.IsChecked!.Value && SsoParamUserPassword.Text.Length > 0)
            {
                copyData.password.SetText(SsoParamUserPassword.Text);
            }
            copyData.description = SsoComment.Text;
            copyData.reset_password = SsoPasswordChangeRequired.IsChecked!.Value;
            // Stored as seconds since the Unix epoch, the same value the show page passes to
            // Util.GetLastUpdateString.
            copyData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();

            // newItem refers to selectedItem itself, so Set updates the entry the caller passed to
            // InitPage.
            SsoOsListItem newItem = selectedItem;
            newItem.Set(copyData);

            e.Source = newItem;

            OnEditEvent.Invoke(sender, e);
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
            // Only an explicit false from the dialog cancels; otherwise the generated password
            // replaces the box text.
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
            // The entry's current username goes as the second argument of the duplicate lookup;
            // the new-entry page passes an empty string there.
            string selectedUserName = (selectedItem != null) ? selectedItem.ssoData.username : string.Empty;
            // A duplicate returns at once with only the username marked, so the other fields keep
            // whatever error style they had before.
            if (SettingsCtrl.GetInstance().FindSsoDesktopPersonalData(SsoParamUserName.Text, selectedUserName))
            {
                ErrorMessageText.Text = Properties.Resources.RcStrErrorMsgUsernameAlreadyRegistered;
                SsoParamUserName.IsErrorStyle = true;
                WarnValidationError.Visibility = Visibility.Visible;
                return false;
            }

            // The message is set before the checks but only becomes visible if one of them fails.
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

            // Password cases: checked needs no password; unchecked and empty keeps the stored one
            // and passes; unchecked with text must pass IsPasswordValid. For example, unchecking
            // the box and leaving it blank saves without changing the password.
            if (SsoPasswordChangeRequired.IsChecked!.Value)
            {
                SsoParamUserPassword.IsErrorStyle = false;
            }
            else if (SsoParamUserPassword.Text.Length > 0)
            {
                if (OsAccountData.IsPasswordValid(SsoParamUserPassword.Text))
                {
                    SsoParamUserPassword.IsErrorStyle = false;
                }
                else
                {
                    SsoParamUserPassword.IsErrorStyle = true;
                    result = false;
                }
            }
            else
            {
                SsoParamUserPassword.IsErrorStyle = false;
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
