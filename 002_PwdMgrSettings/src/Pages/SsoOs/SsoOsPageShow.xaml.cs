/*
 * Displays one single sign-on OS account entry read-only and lets the user toggle its enabled flag
 * or ask the host to edit or delete it. The entry comes from InitPage or from the navigation's
 * extra data, and InitParameters copies it into the labels both when the page loads and when
 * navigation to this page completes. Edit and delete only forward the click; the enabled toggle
 * changes the entry in place and raises OnUpdateItemEvent with it in e.Source.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace PwdMgrSettings.Pages.SsoOs
{
    /// <summary>
    /// アイテム表示ページ
    /// </summary>
    public partial class SsoOsPageShow : PageFunction<string>
    {
        /// <summary>
        /// Entry on display; cleared on unload, so it must be supplied again by InitPage or extra
        /// data before the page shows it anew.
        /// </summary>
        private SsoOsListItem? selectedItem;

        #region InnerClass

        public delegate void DeleteEventHandler(object sender, RoutedEventArgs e);
        public event DeleteEventHandler? OnDeleteEvent;

        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        public event EditEventHandler? OnEditEvent;

        public delegate void UpdateItemEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised after the enabled flag and timestamp of selectedItem were changed and UpdateData
        /// was called on it.
        /// </summary>
        public event UpdateItemEventHandler? OnUpdateItemEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SsoOsPageShow()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// ページのロード時イベント
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed first so that a page loaded again registers the handler only once.
            NavigationService.LoadCompleted -= NavigationService_LoadCompleted;
            NavigationService.LoadCompleted += NavigationService_LoadCompleted;

            // 選択されたアイテムを初期化する
            InitParameters(selectedItem);
        }

        /// <summary>
        /// ページのアンロード時イベント
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            selectedItem = null;
        }

        /// <summary>
        /// 読み込みの完了時イベント
        /// </summary>
        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // LoadCompleted fires for any content this navigation service loads, so only loads of
            // this page are handled.
            if (e.Content != this)
            {
                return;
            }
            // A missing or wrongly typed extra data keeps the item set by InitPage.
            selectedItem = e.ExtraData as SsoOsListItem ?? selectedItem;

            // 選択されたアイテムを初期化する
            InitParameters(selectedItem);
        }

        #endregion

        #region Method

        public void InitPage(SsoOsListItem item)
        {
            selectedItem = item;
        }

        /// <summary>
        /// 選択されたアイテムを初期化する
        /// </summary>
        private void InitParameters(SsoOsListItem? item)
        {
            // オフライン時は編集エリアを非表示
            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn == true)
            {
                EditButtonArea.Visibility = Visibility.Hidden;
            }

            // With no entry only the offline hiding runs, and the labels keep their previous text.
            if (item == null)
            {
                return;
            }

            SsoName.Text = item.ssoData.username;
            SsoName.ToolTip = item.ssoData.username;
            SsoEnableSetting.IsChecked = item.ssoData.enabled;
            SsoComment.Text = item.ssoData.description;
            // The password-change label is shown only when reset_password is set on the entry.
            if (item.ssoData.reset_password == true)
            {
                SsoPasswordChangeRequiredLabel.Visibility = Visibility.Visible;
            }
            else
            {
                SsoPasswordChangeRequiredLabel.Visibility = Visibility.Hidden;
            }
            LastUpdated.Text = Util.GetLastUpdateString(item.ssoData.last_update);
        }

        /// <summary>
        /// 編集ボタンをクリック時の処理
        /// </summary>
        private void OnClickEditButton(object sender, RoutedEventArgs e)
        {
            if (OnEditEvent == null)
            {
                return;
            }

            OnEditEvent.Invoke(sender, e);
        }

        /// <summary>
        /// 削除ボタンをクリック時の処理
        /// </summary>
        private void OnClickDeleteButton(object sender, RoutedEventArgs e)
        {
            if (OnDeleteEvent == null)
            {
                return;
            }

            OnDeleteEvent.Invoke(sender, e);
        }

        /// <summary>
        /// 有効/無効切り替えボタンをクリック時の処理
        /// </summary>
        private void OnClickSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            // Both checks run before anything changes, so without an entry or a subscriber the
            // checkbox state is not written to the data.
            if (selectedItem == null)
            {
                return;
            }

            if (OnUpdateItemEvent == null)
            {
                return;
            }

            selectedItem.ssoData.enabled = SsoEnableSetting.IsChecked;
            selectedItem.ssoData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();

            // The data is changed in place first, then UpdateData is called on the same item
            // before subscribers are told.
            selectedItem.UpdateData();

            e.Source = selectedItem;

            OnUpdateItemEvent.Invoke(sender, e);
        }

        /// <summary>
        /// 有効/無効切り替えボタン押下のハンドラ
        /// </summary>
        public void ToggleSsoEnableSetting(object sender, RoutedEventArgs e)
        {
            // チェック状態をトグルし通知する
            SsoEnableSetting.IsChecked = !SsoEnableSetting.IsChecked;
            // Toggling and then calling the click handler follows the same path as a user click;
            // for example checked becomes unchecked and the entry is written as disabled. A null
            // state stays null under the negation.
            OnClickSsoEnableSetting(sender, e);
        }

        #endregion
    }
}
