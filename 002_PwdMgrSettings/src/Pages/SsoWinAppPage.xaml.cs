/*
 * Runs the page that lists personal application SSO entries, with a detail frame beside the list.
 * The list view shows itemList through its item view, and the view's sort description and search
 * filter decide the order and which entries are visible. The frame shows one of three subpages:
 * view (showPage), new (newPage) or edit (editPage). On load, entries are read from SettingsCtrl.
 * Create, update and delete first change itemList in memory, then call SaveThisData, which writes
 * a copy in the background, each save chained after the one before it. selectedItem, isInited and
 * IsEditing/CanLeaveCurrentItem work together so that moving away from unsaved input needs the
 * user's confirmation.
 */
using PwdMgrSettings.Pages.SsoApp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

// この項目のドキュメントは、https://go.microsoft.com/fwlink/?LinkId=234238 を参照してください

namespace PwdMgrSettings.Pages
{
    /// <summary>
    /// アプリケーションページ
    /// </summary>
    public partial class SsoWinAppPage : Page
    {
        /// <summary>
        /// The show and edit pages are created once and reused; newPage is replaced by
        /// RefreshNewPage. Which of them is SettingPanelFrame.Content decides what IsEditing
        /// reports.
        /// </summary>
        SsoWinAppPageShow showPage;
        SsoWinAppPageNew newPage;
        SsoWinAppPageEdit editPage;

        /// <summary>
        /// The entry shown in the frame. ListViewSelectionChanged compares the list selection
        /// against it to skip selections that are already handled.
        /// </summary>
        SsoAppListItem selectedItem = null;
        /// <summary>
        /// Stays false while LoadThisData fills the list, so the automatic first selection does not
        /// ask for leave confirmation.
        /// </summary>
        bool isInited = false;
        /// <summary>
        /// A plain List raises no change notifications, so after it changes the view is refreshed,
        /// either by InitSorter resetting the sort or by Items.Refresh.
        /// </summary>
        List<SsoAppListItem> itemList = new();
        // The last save started; the next one runs after it, so saves end in the order made.
        Task lastSave = Task.CompletedTask;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SsoWinAppPage()
        {
            InitializeComponent();

            ItemListView.ItemsSource = itemList;

            // 一覧のソート項目を設定
            ItemListViewHeader.AddSortItem(nameof(SsoAppListItem.Name), Properties.Resources.RcStrSortName);
            ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;
            // newPage must exist before ShowPropertyPanel or IsEditing can use it.
            RefreshNewPage();
            showPage = new();
            editPage = new();
            showPage.OnEditEvent += OnEditButtonEvent;
            showPage.OnDeleteEvent += OnDeleteButtonEvent;
            showPage.OnUpdateItemEvent += OnItemUpdateEvent;
            editPage.OnEditEvent += OnEditOkAction;
            editPage.OnCancelEvent += OnEditCancelAction;

            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;

            // At this point the list is empty, so the count text is hidden and the add button
            // follows MAX_REG_COUNT.
            UpdateListStatus();
        }

        /// <summary>
        /// ロード時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Page_Loaded", "SsoWinAppPage");

            // Each load starts over, so returning to the page rereads storage and selects the
            // first entry again.
            selectedItem = null;
            isInited = false;

            // オフラインモードの時はボタンを非表示にする
            if (Data.SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                ItemListViewHeader.AddButtonLabel = string.Empty;
            }

            this.LoadThisData();
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void RefreshNewPage()
        {
            newPage = new();
            newPage.OnCreateEvent += OnCreateOkAction;
            newPage.OnCancelEvent += OnCreateCancelAction;
        }

        /// <summary>
        /// データをロードする
        /// </summary>
        void LoadThisData()
        {
            Trace.WriteLine("LoadThisData", "SsoWinAppPage");

            // If reading the settings throws, the error is shown and the page stays disabled, so
            // no save writes the unread list over the stored entries.
            itemList.Clear();
            // Re-enabled on every load, so a failed earlier load does not leave the page disabled
            // once reading works.
            IsEnabled = true;
            try
            {
                // Entries are copied into the same itemList instance, which keeps the list view
                // bound to it.
                Data.SettingsCtrl.GetInstance().GetSsoWinAppPersonalData(out var list);
                foreach (var i in list)
                {
                    itemList.Add(i);
                }
            }
            catch (Exception ex)
            {
                IsEnabled = false;
                MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this),
                    Properties.Resources.RcStrErrorLoadSecureStorage,
                    ex.Message);
            }

            // InitSorter makes the view take up the loaded entries. ShowPropertyPanel, with
            // selectedItem null, then selects index 0 or shows the new page. isInited is set only
            // afterwards, so that automatic selection skips the leave prompt.
            InitSorter();
            ShowPropertyPanel();
            UpdateListStatus();

            isInited = true;
        }

        /// <summary>
        /// データを保存する
        /// </summary>
        async Task SaveThisData()
        {
            Trace.WriteLine("SaveThisData", "SsoWinAppPage");

            // The copy is taken on the UI thread, before the worker starts, so later changes to
            // itemList do not reach this save.
            List<SsoAppListItem> pVal = new();
            foreach(var item in itemList)
            {
                pVal.Add(item);
            }

            // ContinueWith runs this save only after the previous one has ended, whatever its
            // result, and TaskScheduler.Default puts it on the thread pool rather than the UI
            // thread. pVal is built before the first await, so callers that do not await still
            // save the list as it was when they called.
            await (lastSave = lastSave.ContinueWith(_ =>
            {
                try
                {
                    // The list is stored first; then the whole PERSONAL_APP_SSO category is saved
                    // to the OneGate user data and reloaded.
                    Data.SettingsCtrl.GetInstance().SetSsoWinAppPersonalData(pVal);

                    // 現在のデータをOneGate設定に保存する
                    var c = PwdMgrCsCore.Data.UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
                    var ctrl = Data.SettingsCtrl.GetInstance();
                    ctrl.SaveOneGateUserData(c);
                    ctrl.LoadOneGateUserData(c);

                    // This code runs on a pool thread, so UI feedback is marshalled through the
                    // Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                    });
                }
                catch(SnackErrorException ex)
                {
                    // A SnackErrorException is shown as a snackbar with its own icon instead of an
                    // error dialog.
                    this.Dispatcher.Invoke(() =>
                    {
                        MainWindow.GetSnackbar().ShowMessage(ex.Message, ex.icon);
                    });
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this),
                            Properties.Resources.RcStrErrorMsgFailedToSaveData,
                            ex.Message);
                    });
                }
            }, TaskScheduler.Default));
        }

        /// <summary>
        /// アイテムリストのステータスを更新
        /// </summary>
        void UpdateListStatus()
        {
            // The count appears only from NUMBER_OF_ITEMS_TO_DISPLAY_STATUS entries on, in the
            // form "count / MAX_REG_COUNT", for example "12 / " followed by the limit.
            if (itemList.Count < PwdMgrSettings.Controls.ListHeader.NUMBER_OF_ITEMS_TO_DISPLAY_STATUS)
            {
                ListStatus.Visibility = Visibility.Hidden;
                ListStatus.Text = string.Empty;
            }
            else
            {
                ListStatus.Visibility = Visibility.Visible;
                ListStatus.Text = itemList.Count.ToString() + " / " + PwdMgrCsCore.Data.AppSsoData.MAX_REG_COUNT.ToString();
            }
            // Once the count reaches MAX_REG_COUNT, the add button is disabled.
            ItemListViewHeader.AddButtonEnabled = (itemList.Count < PwdMgrCsCore.Data.AppSsoData.MAX_REG_COUNT);
        }

        /// <summary>
        /// 設定エリアの表示
        /// </summary>
        void ShowPropertyPanel()
        {
            // 表示しているアプリケーションが存在する場合は、その参照を再表示
            if (selectedItem != null)
            {
                // The show page is reinitialized with the item each time, so it shows the latest
                // copy after an edit.
                showPage.InitPage(selectedItem);
                SettingPanelFrame.Navigate(showPage, selectedItem);
                return;
            }

            // 参照できるアプリケーションが存在する場合は、
            // 参照ページの1番目を表示し、これ以外は編集ページを表示
            if (0 < itemList.Count)
            {
                // Setting the index raises ListViewSelectionChanged, which sets selectedItem and
                // calls back here to navigate; the early return avoids navigating twice.
                ItemListView.SelectedIndex = 0;
                return;
            }
            
            // Reached only when the list is empty.
            newPage.InitPage(false);
            SettingPanelFrame.Navigate(newPage);
        }

        #region         // 設定参照ページイベント

        /// <summary>
        /// 編集ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEditButtonEvent(object sender, RoutedEventArgs e)
        {
            // Also reached through EditSelectedItem, which passes null sender and args; those are
            // not used.
            if (selectedItem == null)
            {
                return;
            }            
            editPage.InitPage(selectedItem);
            SettingPanelFrame.Navigate(editPage);
        }

        /// <summary>
        /// 削除ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDeleteButtonEvent(object sender, RoutedEventArgs e)
        {
            if (selectedItem == null)
            {
                return;
            }
            
            // Only an explicit Yes goes on to delete.
            if (MsgBoxWindow.ShowMessageBox(
                Window.GetWindow(this),
                Properties.Resources.RcStrMsgRemoveSelectedItem,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                0) != MessageBoxResult.Yes)
            {
                return;
            }

            // 削除先に配置するアプリケーション配置
            int _nextSelectIndex = ItemListView.SelectedIndex;
            
            // 設定を削除する
            itemList.Remove(selectedItem);

            // アプリケーション設定の保存
            SaveThisData();

            // With selectedItem cleared, ShowPropertyPanel selects index 0 or shows the new page.
            // The line after then moves the selection. For example, removing index 4 from 5
            // entries leaves 4, 4 > 4 is false, so index 3 is selected; removing the only entry
            // gives -1.
            selectedItem = null;
            InitSorter();
            ShowPropertyPanel();
            UpdateListStatus();
            ItemListView.SelectedIndex = (itemList.Count > _nextSelectIndex) ? _nextSelectIndex : (itemList.Count - 1);
            // true waits for the list's item containers to be regenerated before focusing.
            SetFocusSelectedListViewItem(true);
        }

        /// <summary>
        /// アイテム更新処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnItemUpdateEvent(object sender, RoutedEventArgs e)
        {
            // Changes made on the show page come back with the item in e.Source and take the same
            // replace-and-save path as the edit page.
            if (e.Source is not SsoAppListItem item)
            {
                return;
            }

            OnEditOkAction(item, e);
        }

        #endregion

        #region        // 編集ページイベント処理
        #region            // 設定入力イベント

        /// <summary>
        /// 新規追加ボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCreateItem(object sender, RoutedEventArgs e)
        {
            // If the new page is already shown, it is left alone, so its input is not reset.
            if (newPage.IsVisible)
            {
                return;
            }

            if (CanLeaveCurrentItem() == false)
            {
                return;
            }

            // selectedItem is cleared first, so clearing the list selection finds item ==
            // selectedItem and ListViewSelectionChanged returns without prompting.
            selectedItem = null;
            ItemListView.SelectedItem = null;
            newPage.InitPage((itemList.Count > 0));
            SettingPanelFrame.Navigate(newPage);
        }

        /// <summary>
        /// 一覧絞り込み検索機能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnInputSearchTextEvent(object sender, RoutedEventArgs e)
        {
            // Empty search text, or a sender that is not a TextBox, removes the filter and shows
            // every entry.
            if (sender is not TextBox tb || string.IsNullOrEmpty(tb.Text))
            {
                ItemListView.Items.Filter = null;
                return;
            }

            // 表題で絞り込み
            ItemListView.Items.Filter = (item) =>
            {
                // Entries without a Name never match a search.
                if (item is not SsoAppListItem filterItem
                || string.IsNullOrEmpty(filterItem.Name))
                {
                    return false;
                }

                // Case-insensitive substring match; for example, "mail" matches "WebMail".
                return filterItem.Name.Contains(tb.Text, StringComparison.OrdinalIgnoreCase);
            };
            ItemListView.Items.Refresh();

            // 選択アイテムが無くなった場合は、
            // 0番目を選択しにいくか、選択アイテムを消す
            if (ItemListView.SelectedItem is SsoAppListItem == false)
            {
                // 残っているアイテムが存在するならば、0番目を選択
                if (ItemListView.Items.Count > 0)
                {
                    // This goes through ListViewSelectionChanged, which may show the leave prompt
                    // for an open edit.
                    ItemListView.SelectedIndex = 0;
                    return;
                }
                // An open edit is replaced below only if the user agrees; the new-entry page is
                // kept.
                if (Object.ReferenceEquals(newPage, SettingPanelFrame.Content) == false
                    && CanLeaveCurrentItem() == false)
                {
                    return;
                }
                // 登録できるアイテムがある場合は、
                // 追加ページに転移する
                if (itemList.Count < PwdMgrCsCore.Data.AppSsoData.MAX_REG_COUNT)
                {
                    selectedItem = null;
                    if (Object.ReferenceEquals(newPage, SettingPanelFrame.Content) == false)
                    {
                        RefreshNewPage();
                        newPage.InitPage(false, notFocus: true);
                        SettingPanelFrame.Navigate(newPage);
                    }
                    return;
                }
                //登録できない場合は編集画面に遷移しない
                else
                {
                    selectedItem = null;
                    // At the limit, the frame is cleared and no page is shown.
                    SettingPanelFrame.Navigate(null);
                }
            }
        }

        /// <summary>
        /// ソート変更処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSortChangeEvent(object sender, RoutedEventArgs e)
        {
            InitSorter();
        }

        #endregion

        #region            // ページ自体のイベント

        /// <summary>
        /// 一覧の選択状態アイテム変更である
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is null when the selection is cleared or hidden by the filter.
            var item = ItemListView.SelectedItem as SsoAppListItem;
            // Restoring the old selection at the rejection below raises this handler again; that
            // call matches selectedItem and stops here.
            if (ReferenceEquals(item, selectedItem))
            {
                return;
            }

            if (isInited)
            {
                if (CanLeaveCurrentItem() == false)
                {
                    ItemListView.SelectedItem = selectedItem;
                    return;
                }
            }
                        
            // Only after a confirmed or unprompted change does the frame follow the new selection.
            selectedItem = item;
            ShowPropertyPanel();
        }

        /// <summary>
        /// 新規作成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCreateOkAction(object sender, RoutedEventArgs e)
        {
            // Without an item in e.Source, the new page is only asking to navigate, and nothing is
            // added.
            if (e.Source is not SsoAppListItem item)
            {
                // ページ移動のみ
                return;
            }

            // The item is added to the backing list and saved; the view only takes it up at
            // InitSorter below.
            itemList.Add(item);

            SaveThisData();

            selectedItem = item;
            // Re-sorting after the add places the new entry by the current sort order; only then
            // does the view hold it, so it is selected after that.
            InitSorter();
            ItemListView.SelectedItem = selectedItem;
            showPage.InitPage(selectedItem);
            SettingPanelFrame.Navigate(showPage, selectedItem);
            UpdateListStatus();
            SetFocusSelectedListViewItem(true);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEditOkAction(object sender, RoutedEventArgs e)
        {
            if (e.Source is not SsoAppListItem item)
            {
                // ページ移動のみ
                return;
            }

            // The match is made by Id, not by reference, because the item coming back may be a
            // different object from the one in the list.
            int index = -1;
            int count = itemList.Count();
            for (var i = 0; i < count; i++)
            {
                if (itemList[i].Id != item.Id)
                {
                    continue;
                }
                index = i;
                break;
            }
            if (index < 0)
            {
                // IDが存在しないパターン、とはいえ更新ボタンを押したので。。
                return;
            }
            // Replacing an element in a List does not notify the view, so Items.Refresh is needed
            // after the save.
            itemList[index] =  item;
            selectedItem = item;
            SaveThisData();
            ItemListView.Items.Refresh();
            // selectedItem is now the new object, so the show page is reinitialized with the
            // edited data.
            ShowPropertyPanel();
            SetFocusSelectedListViewItem(true);
        }

        /// <summary>
        /// 新規作成キャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCreateCancelAction(object sender, RoutedEventArgs e)
        {
            // Cancelling creation does not prompt; the frame goes back to the selected entry, the
            // first entry, or a new page if the list is empty.
            ShowPropertyPanel();

            SetFocusSelectedListViewItem(false);
        }

        /// <summary>
        /// 更新キャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEditCancelAction(object sender, RoutedEventArgs e)
        {
            // The edit page always counts as editing, so cancelling it always asks for
            // confirmation.
            if (CanLeaveCurrentItem() == false)
            {
                return;
            }

            ShowPropertyPanel();

            SetFocusSelectedListViewItem(false);
        }

        /// <summary>
        /// 選択している一覧の表示位置
        /// </summary>
        void SetFocusSelectedListViewItem(bool refreshed = true)
        {
            // false is used when the list was not rebuilt, so the containers already exist and
            // focus can be set right away.
            if (refreshed == false)
            {
                FocusSelectedListViewItem();
                return;
            }

            // After a refresh, containers are generated later. Each generator status change tries
            // again, and the handler removes itself after the first attempt that succeeds.
            void ContainerItem_StatusChanged(object? sender, EventArgs e)
            {
                if (FocusSelectedListViewItem() == true)
                {
                    ItemListView.ItemContainerGenerator.StatusChanged -= ContainerItem_StatusChanged;
                }
            }

            ItemListView.ItemContainerGenerator.StatusChanged += ContainerItem_StatusChanged;
        }

        /// <summary>
        /// 選択しているアイテムにフォーカスを設定
        /// </summary>
        /// <returns>true 処理完了 / false アイテムのコンテナが未生成</returns>
        bool FocusSelectedListViewItem()
        {
            int index = ItemListView.SelectedIndex;
            // With no selection there is nothing to focus, which counts as done so the handler
            // unsubscribes.
            if (index < 0)
            {
                return true;
            }

            // The container is null while it has not been generated; returning false keeps the
            // handler waiting.
            if (ItemListView.ItemContainerGenerator.ContainerFromIndex(index) is not ListViewItem container)
            {
                return false;
            }

            container.Focus();
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// 表示情報のソート
        /// </summary>
        void InitSorter()
        {
            bool isAscend = ItemListViewHeader.SortAscButton.IsChecked.Value;
            
            // ソート方法の選択
            try
            {
                // Combo box items are pairs whose Key is the property to sort by. If the cast
                // throws, for example with no selection, the exception is swallowed and the
                // current sort stays in place. A successful change of SortDescriptions refreshes
                // the view.
                var settingItem = (KeyValuePair<string, string>)ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;
                ItemListView.Items.SortDescriptions.Clear();
                ItemListView.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription(
                        settingItem.Key,
                        (isAscend) ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending
                        )
                    );
            }
            catch
            { }
        }

        /// <summary>
        /// マウス左クリック時イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While editing, focus moves between items are cancelled (see
            // ListViewItem_PreviewLostKeyboardFocus), so a click sets the selection directly.
            // ListViewSelectionChanged can then show its leave prompt.
            if (IsEditing() == false)
            {
                return;
            }

            ItemListView.SelectedItem = ((ListViewItem)sender).Content;
        }

        /// <summary>
        /// キーボード操作時 キーボードフォーカスがアイテムからフォーカスが変更された際のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListViewItem_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // ListViewItem以外にフォーカスが変更された場合は何もしない
            if (e.NewFocus is not ListViewItem)
            {
                return;
            }

            // 編集中でない場合は何もしない
            if (IsEditing() == false)
            {
                return;
            }

            // ListViewItemからのフォーカス移動をキャンセルする
            e.Handled = true;
        }

        #region        // インターフェイス
        /// <summary>
        /// 離脱可否
        /// </summary>
        /// <returns>true 離脱可 / false 離脱不可</returns>
        bool CanLeaveCurrentItem()
        {
            // Only an explicit No keeps the user on the current item; any other result allows
            // leaving.
            if (IsEditing() == false)
            {
                return true;
            }

            // 編集中は警告ダイアログを表示
            var result = MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow(),
                Properties.Resources.RcStrWarningLeaveEditPage,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.No)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 離脱可否の判定
        /// </summary>
        /// <returns>true 離脱可 / false 離脱不可</returns>
        public bool CanLeave()
        {
            return CanLeaveCurrentItem();
        }

        /// <summary>
        /// 編集中の判定
        /// </summary>
        /// <returns>true 編集中</returns>
        public bool IsEditing()
        {
            // 新規追加ページ
            if (Object.ReferenceEquals(SettingPanelFrame.Content, newPage))
            {
                // The new page counts as editing only once its IsEdited flag is set; the edit page
                // counts as soon as it is shown.
                return newPage.IsEdited;
            }

            // 更新ページ
            if (Object.ReferenceEquals(SettingPanelFrame.Content, editPage))
            {
                return true;
            }

            // 上記以外は編集不可
            return false;
        }

        /// <summary>
        /// アイテム作成
        /// </summary>
        public void CreateItem()
        {
            // OnCreateItem does not use its arguments, so null is passed for both.
            OnCreateItem(null, null);
        }

        /// <summary>
        /// 編集
        /// </summary>
        public void EditSelectedItem()
        {
            OnEditButtonEvent(null, null);
        }

        /// <summary>
        /// ページのコマンド「削除」機能
        /// </summary>
        public void DeleteSelectedItem()
        {
            OnDeleteButtonEvent(null, null);
        }

        /// <summary>
        /// ページのコマンド「有効化トグル」機能
        /// </summary>
        public void ToggleEnabledSelectedItem(object sender, RoutedEventArgs e)
        {
            // Toggling works only while the show page is displayed; on any other page the command
            // does nothing.
            if (Object.ReferenceEquals(SettingPanelFrame.Content, showPage) == false)
            {
                return;
            }

            showPage.ToggleSsoEnableSetting(sender, e);
        }

        /// <summary>
        /// ページのコマンド「キャンセル」機能
        /// </summary>
        public void CommandCancelExecuted()
        {
            // 新規作成ページ
            if (Object.ReferenceEquals(SettingPanelFrame.Content, newPage))
            {
                // The cancel command is routed by whichever page is shown; on the show page or an
                // empty frame it does nothing.
                OnCreateCancelAction(null, null);
                return;
            }

            // 更新ページ
            if (Object.ReferenceEquals(SettingPanelFrame.Content, editPage))
            {
                OnEditCancelAction(null, null);
                return;
            }
        }

        #endregion        // インターフェイス
    }
}
