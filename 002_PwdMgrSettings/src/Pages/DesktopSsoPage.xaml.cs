/*
 * Runs a settings page that lists personal desktop sign-on entries and shows one side panel at a
 * time: a read-only view, an edit form or a create form. Entries are read from the settings
 * controller into itemList, which backs the list view. The create, edit, update and delete
 * handlers change itemList first, then call SaveThisData, which copies the list and writes it on a
 * worker chained after earlier saves. selectedItem tracks the entry shown in the panel, and
 * CanLeaveCurrentItem asks before an unsaved edit is dropped. The public menu methods call the
 * same handlers with null arguments.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoOs;
using Reactive.Bindings;

namespace PwdMgrSettings.Pages;

/// <summary>
///     DesktopSsoPage.xaml の相互作用ロジック
/// </summary>
public partial class DesktopSsoPage
{
    private ReactiveProperty<string> searchText { get; set; } = new ReactiveProperty<string>();

    /// <summary>
    /// Backing store of the list view. It is a plain List, so the view sees adds and removes only
    /// when it is refreshed, either by InitSorter changing the sort descriptions or by
    /// Items.Refresh.
    /// </summary>
    private List<SsoOsListItem> itemList = new List<SsoOsListItem>();

    private SsoOsPageShow showPage;
    /// <summary>
    /// RefreshNewPage replaces this with a fresh instance, while the show and edit pages are built
    /// once and reused.
    /// </summary>
    private SsoOsPageNew newPage;
    private SsoOsPageEdit editPage;

    /// <summary>
    /// Entry shown in the side panel, or null while the create form or nothing is shown.
    /// ListViewSelectionChanged compares the list's selection with it to tell real changes from
    /// repeats.
    /// </summary>
    private SsoOsListItem selectedItem = null;

    /// <summary>
    /// False while LoadThisData runs, so selection changes made by loading skip the leave-edit
    /// prompt.
    /// </summary>
    private bool isInited = false;

    // The last save started; the next one runs after it, so saves end in the order made.
    private Task lastSave = Task.CompletedTask;

    //====================================================================================
    //  コンストラクタ・デストラクタ
    //====================================================================================
    public DesktopSsoPage()
    {
        InitializeComponent();

        // ユーザーリスト
        ItemListView.ItemsSource = itemList;

        // Name is the only sort key, and selecting it lets InitSorter find a key/value pair to
        // sort by.
        ItemListViewHeader.AddSortItem("Name", Properties.Resources.RcStrSortUserName);
        ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;
        // newPage must exist before ShowPropertyPanel or IsEditing reads it.
        RefreshNewPage();

        showPage = new SsoOsPageShow();
        editPage = new SsoOsPageEdit();

        showPage.OnEditEvent      += OnEditButtonEvent;
        showPage.OnDeleteEvent    += OnDeleteButtonEvent;
        showPage.OnUpdateItemEvent  += OnItemUpdateEvent;

        editPage.OnEditEvent      += OnEditOkAction;
        editPage.OnCancelEvent    += OnEditCancelAction;

        // Entries are read on every Loaded rather than here, so returning to the page rereads what
        // is stored.
        Loaded += Page_Loaded;
        Unloaded += Page_Unloaded;

        UpdateListStatus();
    }

    //====================================================================================
    //  イベントハンドラ
    //====================================================================================
    //--------------------------------------------------------------------
    //  DesktopSsoPageページ
    //--------------------------------------------------------------------
    private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        System.Diagnostics.Trace.WriteLine("Page_Loaded", GetType().Name);
        // Reset so the reload starts with no selection; ShowPropertyPanel then selects the first
        // entry or shows the create form.
        selectedItem = null;
        isInited = false;

        // オフラインログインの場合は、新規作成、編集、削除ボタンを無効化
        if(SettingsCtrl.GetInstance().IsOfflineLoggedIn) {
            ItemListViewHeader.AddButtonLabel = string.Empty;
        }

        LoadThisData();
    }

    private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    //--------------------------------------------------------------------
    //  新規作成ページ初期化
    //--------------------------------------------------------------------
    private void RefreshNewPage()
    {
        newPage = new SsoOsPageNew();
        newPage.OnCreateEvent += OnCreateOkAction;
        newPage.OnCancelEvent += OnCreateCancelAction;
    }

    //--------------------------------------------------------------------
    //  リストの読み込み＆保存
    //--------------------------------------------------------------------
    private void LoadThisData()
    {
        System.Diagnostics.Trace.WriteLine("LoadThisData", GetType().Name);

        // Cleared first, so a failed read leaves an empty list rather than the previous entries.
        itemList.Clear();
        // Set back on each load so a page disabled by an earlier failed read works again once a
        // read succeeds.
        IsEnabled = true;
        try {
            SettingsCtrl.GetInstance().GetSsoDesktopPersonalData(out var sso);
            // The list is copied item by item into itemList. If the load throws, the error is
            // shown and the page is disabled, so no save writes the unread list over the stored
            // entries.
            var count = sso.Count;
            for(var i = 0; i < count; ++i) {
                itemList.Add(sso[i]);
            }
        }
        catch(Exception ex) {
            IsEnabled = false;
            MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorLoadSecureStorage, ex.Message);
        }
        // Refreshes the view so it shows the newly filled itemList in the chosen order.
        InitSorter();

        ShowPropertyPanel();
        UpdateListStatus();

        isInited = true;
    }

    /// <summary>
    /// The returned task completes once this save's write and its message have finished.
    /// </summary>
    private async Task SaveThisData()
    {
        System.Diagnostics.Trace.WriteLine("SaveThisData", GetType().Name);

        // The list is copied on the UI thread, before the worker starts.
        List<SsoOsListItem> settings = new List<SsoOsListItem>();
        {
            // A snapshot, so later changes to itemList on the UI thread do not alter what this
            // save writes.
            var cnt = itemList.Count();
            for(var i = 0; i < cnt; ++i) {
                settings.Add(itemList[i]);
            }
        }

        // ContinueWith runs the body however the previous save ended, and each body catches its
        // own errors, so one failed save does not block the next. TaskScheduler.Default puts the
        // write on the thread pool.
        await (lastSave = lastSave.ContinueWith(_ => {
            try {
                // Stores the list in the controller, writes the personal OS SSO category, then
                // reads that category back.
                SettingsCtrl.GetInstance().SetSsoDesktopPersonalData(settings);

                UserSettingsCtrl.DATA_CATEGORY data_category = UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO;
                SettingsCtrl.Instance settingsCtrl = SettingsCtrl.GetInstance();
                settingsCtrl.SaveOneGateUserData(data_category);
                settingsCtrl.LoadOneGateUserData(data_category);

                // The snackbar and dialogs belong to the UI thread, while this code runs on a pool
                // thread, so they are reached through Dispatcher.Invoke.
                Dispatcher.Invoke(() => {
                    MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                });
            }
            catch(SnackErrorException ex) {
                // This exception carries its own message and icon and is shown as a snackbar
                // instead of an error dialog.
                Dispatcher.Invoke(() => {
                    MainWindow.GetSnackbar().ShowMessage(ex.Message, ex.icon);
                });
            }
            catch(Exception ex) {
                Dispatcher.Invoke(() => {
                    MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message);
                });
            }
        }, TaskScheduler.Default));
    }

    //--------------------------------------------------------------------
    //  ステータス表示
    //--------------------------------------------------------------------
    private void UpdateListStatus()
    {
        // The counter appears only once the entry count reaches the display threshold; it then
        // reads as count over maximum, for example "5 / " followed by MAX_REG_COUNT.
        if(itemList.Count < ListHeader.NUMBER_OF_ITEMS_TO_DISPLAY_STATUS) {
            ListStatus.Visibility = Visibility.Collapsed;
            ListStatus.Text = string.Empty;
        }
        else {
            ListStatus.Visibility = Visibility.Visible;
            ListStatus.Text = itemList.Count.ToString() + " / " + OsAccountData.MAX_REG_COUNT.ToString();
        }

        // Adding is blocked at the registration limit; the search path in OnInputSearchTextEvent
        // checks the same limit.
        ItemListViewHeader.AddButtonEnabled = (itemList.Count < OsAccountData.MAX_REG_COUNT);
    }
    //--------------------------------------------------------------------
    //  プロパティパネル処理
    //--------------------------------------------------------------------
    private void ShowPropertyPanel()
    {
        if(selectedItem != null) {
            // The entry is passed to InitPage and also as navigation data.
            showPage.InitPage(selectedItem);
            SettingPanelFrame.Navigate(showPage, selectedItem);

            return;
        }

        // 選択されていないときは、ユーザーがいる場合は先頭項目を選択、居ない場合は新規作成
        if(itemList.Count > 0) {
            // Setting the index raises ListViewSelectionChanged, which sets selectedItem and calls
            // back here to show that entry.
            ItemListView.SelectedIndex = 0;
            return;
        }

        // Reached only when the list is empty.
        newPage.InitPage(false);
        SettingPanelFrame.Navigate(newPage);
    }

    //--------------------------------------------------------------------
    //  編集ボタンイベント
    //--------------------------------------------------------------------
    private void OnEditButtonEvent(object sender, RoutedEventArgs e)
    {
        // Menu commands call this with null arguments, so the selection is the only input checked.
        if(selectedItem == null) {
            return;
        }

        // 編集
        editPage.InitPage(selectedItem);
        SettingPanelFrame.Navigate(editPage);
    }

    //--------------------------------------------------------------------
    //  削除ボタンイベント
    //--------------------------------------------------------------------
    private void OnDeleteButtonEvent(object sender, RoutedEventArgs e)
    {
        if(selectedItem == null) {
            return;
        }

        // Any answer other than Yes leaves the list untouched.
        if(MsgBoxWindow.ShowMessageBox(Window.GetWindow(this), Properties.Resources.RcStrMsgRemoveSelectedItem,
                                       MessageBoxButton.YesNo, MessageBoxImage.Question)
           != MessageBoxResult.Yes) {
            return;
        }

        // 選択項目を削除
        int index = ItemListView.SelectedIndex;
        // Removes by reference the entry the panel shows.
        itemList.Remove(selectedItem);
        // リスト更新
        SaveThisData();
        // Cleared before ShowPropertyPanel so that it does not show the removed entry.
        selectedItem = null;

        InitSorter();

        ShowPropertyPanel();
        UpdateListStatus();

        // Deleting index 2 of 5 leaves 4, so index 2, the next entry, is selected; deleting index
        // 2 of 3 leaves 2, so index 1 is selected; with none left the index becomes -1.
        ItemListView.SelectedIndex = (itemList.Count > index) ? index : (itemList.Count - 1);
        SetFocusSelectedListViewItem();
    }

    //--------------------------------------------------------------------
    //  アイテム更新イベント（プロパティ更新）
    //--------------------------------------------------------------------
    private void OnItemUpdateEvent(object sender, RoutedEventArgs e)
    {
        // The show page reports a change with the updated entry as the event source, and it is
        // stored the same way as a confirmed edit.
        if(e.Source is not SsoOsListItem item) {
            return;
        }
        OnEditOkAction(item, e);
    }

    //--------------------------------------------------------------------
    //  ユーザー新規作成ボタンイベント
    //--------------------------------------------------------------------
    private void OnCreateItem(object sender, RoutedEventArgs e)
    {
        // ボタンが押された時に新規登録ページが表示されている場合は処理しない
        // (タイマーサービス開始のリソースロック衝突の抑止)
        if(newPage.IsVisible) {
            return;
        }

        // 未選択に戻す
        if(!CanLeaveCurrentItem()) {
            // Asks first if an unsaved edit is open; declining keeps the current panel.
            return;
        }

        selectedItem = null;
        ItemListView.SelectedItem = null;

        // New ボタン有効/無効
        newPage.InitPage((itemList.Count > 0));

        // No save happens here; the entry is stored only when the form raises OnCreateEvent.
        SettingPanelFrame.Navigate(newPage);
    }

    //--------------------------------------------------------------------
    //  検索フィルタ
    //--------------------------------------------------------------------
    private void OnInputSearchTextEvent(object sender, RoutedEventArgs e)
    {
        TextBox tb = sender as TextBox;

        // An empty box removes the filter, so every entry is shown again.
        if(tb == null || string.IsNullOrEmpty(tb.Text)) {
            ItemListView.Items.Filter = null;
            return;
        }

        // フィルタ
        ItemListView.Items.Filter = delegate(object item) {
            SsoOsListItem? it = item as SsoOsListItem;

            if(it == null || string.IsNullOrEmpty(it.Name)) {
                return false;
            }

            // The closure reads tb.Text each time the filter runs, so it uses the box's current
            // text.
            return (it.Name.Contains(tb.Text, StringComparison.OrdinalIgnoreCase));
        };
        // Applies the new filter to the view.
        ItemListView.Items.Refresh();

        // If the selected entry still passes the filter, the panel is left as it is.
        if(ItemListView.SelectedItem as SsoOsListItem != null) {
            return;
        }

        // 選択項目なし
        if(ItemListView.Items.Count > 0) {
            // 検索ワードにヒットした項目を選択
            ItemListView.SelectedIndex = 0;
        }
        else {
            // 検索ワードにヒットした項目が無い
            // An open edit is replaced below only if the user agrees; the new page is kept.
            if(SettingPanelFrame.Content != newPage && !CanLeaveCurrentItem()) {
                return;
            }
            if(itemList.Count < OsAccountData.MAX_REG_COUNT) {
                // 新規作成 ページ表示
                selectedItem = null;
                if(SettingPanelFrame.Content != newPage) {
                    // A fresh form is built so no earlier input carries over, and it is opened
                    // with a second argument of true, which only this path passes.
                    RefreshNewPage();
                    newPage.InitPage(false, true);
                    SettingPanelFrame.Navigate(newPage);
                }
            }
            else {
                // 登録数オーバーなので表示を消去
                selectedItem = null;
                // At the limit no create form can be offered, so the panel is emptied.
                SettingPanelFrame.Navigate(null);
            }
        }
    }

    //--------------------------------------------------------------------
    //  ソートキー変更ボタンイベント
    //--------------------------------------------------------------------
    private void OnSortChangeEvent(object sender, RoutedEventArgs e)
    {
        // Both a new sort key and a new direction go through InitSorter, which reads them from the
        // header.
        InitSorter();
    }

    //--------------------------------------------------------------------
    //  パフォーマンスを考慮し、ListViewの VirtualizingPanel.IsVirtualizingWhenGrouping属性をFalseに設定しているので
    //  コンテナ以外のListViewの空白部分をクリックした場合にListViewItem以外がFocusされる。
    //  また、ListViewItem（Container）以外のコンテンツを選択し、他コントロールの表示編集（フォーカスが切り替わる）直後にキーボードで上下して
    //  ListViewの選択状態が変更されるとListViewItemをFocusしようとしてエラーになる。
    //  上記事象を抑止するためにListViewの選択状態が変更された場合はしてに対象のListViewItemをFocusする
    //--------------------------------------------------------------------
    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Entries are compared by reference, so reselecting the current entry returns early,
        // including the reselection made when a prompt is declined below.
        SsoOsListItem? item = ItemListView.SelectedItem as SsoOsListItem;

        if(item == selectedItem) {
            return;
        }

        // During loading no prompt is shown.
        if(isInited) {
            if(!CanLeaveCurrentItem()) {
                // Declining puts the selection back; the event this raises returns early because
                // the item then equals selectedItem.
                ItemListView.SelectedItem = selectedItem;
                return;
            }
        }

        selectedItem = item;
        ShowPropertyPanel();
    }

    //--------------------------------------------------------------------
    //  新規項目保存ボタンイベント
    //--------------------------------------------------------------------
    private void OnCreateOkAction(object sender, RoutedEventArgs e)
    {
        // The create form passes the new entry as the event source.
        SsoOsListItem? item = e.Source as SsoOsListItem;

        if(item == null) {
            return;
        }

        itemList.Add(item);
        // リスト更新
        SaveThisData();

        selectedItem = item;

        // The view holds the new item only after InitSorter, so it is selected after that.
        InitSorter();
        // The view holds the new entry only after InitSorter, so it is selected after that call.
        ItemListView.SelectedItem = selectedItem;

        showPage.InitPage(selectedItem);
        SettingPanelFrame.Navigate(showPage, selectedItem);

        UpdateListStatus();
        // With the default argument, focus waits until the list has regenerated its rows after the
        // refresh.
        SetFocusSelectedListViewItem();
    }

    //--------------------------------------------------------------------
    //  編集保存ボタンイベント
    //--------------------------------------------------------------------
    private void OnEditOkAction(object sender, RoutedEventArgs e)
    {
        SsoOsListItem? item = e.Source as SsoOsListItem;

        if(item == null) {
            return;
        }

        // Finds the stored entry with the same Id; an Id that is not in the list leaves everything
        // unchanged.
        int index = -1;
        int count = itemList.Count();
        for(var i = 0; i < count; ++i) {
            if(itemList[i].Id == item.Id) {
                index = i;
                break;
            }
        }
        if(index < 0)
            return;

        // Replaced in place so the entry keeps its position in itemList.
        itemList[index] = item;
        selectedItem = item;

        SaveThisData();
        // Makes the view show the replaced object and its new values.
        ItemListView.Items.Refresh();

        // selectedItem is set, so this shows the read-only view of the saved entry.
        ShowPropertyPanel();

        SetFocusSelectedListViewItem();
    }

    //--------------------------------------------------------------------
    //  新規作成キャンセルボタンイベント
    //--------------------------------------------------------------------
    private void OnCreateCancelAction(object sender, RoutedEventArgs e)
    {
        // Unlike edit cancel, there is no prompt here; the panel goes back to the selected entry,
        // the first entry or the empty create form.
        ShowPropertyPanel();
        // Passing false focuses at once, since no list refresh is pending.
        SetFocusSelectedListViewItem(false);
    }

    //--------------------------------------------------------------------
    //  編集キャンセルボタンイベント
    //--------------------------------------------------------------------
    private void OnEditCancelAction(object sender, RoutedEventArgs e)
    {
        // 未選択の場合は移動確認しない
        if(!CanLeaveCurrentItem()) {
            return;
        }
        ShowPropertyPanel();
        SetFocusSelectedListViewItem(false);
    }

    //--------------------------------------------------------------------
    //  ListViewItemの再生成タイミングが変わるタピオカ問題への対応
    //  STEP1 : ItemListView.UpdateLayout() で ListViewItemを再生成
    //  STEP2 : ListViewItemの切り替えでタピオカが発生しないよう考慮
    //  を行った影響でListViewで新規追加登録・編集保存後の項目選択の制御方法を変更したので対応
    //--------------------------------------------------------------------
    // フォーカス適用
    private void SetFocusSelectedListViewItem(bool refreshed = true)
    {
        // リストの再描画が発生する場合は、リスト再描画後に遅延実行して完了の確認後にフォーカスする
        if(refreshed) {
            // The handler refers to itself so it can unsubscribe. It stays attached across
            // generator status changes until a row exists for the selected index or nothing is
            // selected.
            EventHandler handler = null;
            handler = new EventHandler((sender, e) => {
                if(D_SetFocusSelectedListViewItem()) {
                    ItemListView.ItemContainerGenerator.StatusChanged -= handler;
                }
            });
            ItemListView.ItemContainerGenerator.StatusChanged += handler;
            return;
        }

        // 遅延なしで必ず完了できる場合は、直接フォーカスする
        D_SetFocusSelectedListViewItem();
    }
    // フォーカス適用
    // True:処理完了 False:処理中とする
    private bool D_SetFocusSelectedListViewItem()
    {
        // A view index, so it matches the sorted and filtered order that the generator uses.
        var index = ItemListView.SelectedIndex;
        // 未選択
        if(index < 0) {
            // 未選択なのでフォーカスせず、遅延処理の完了としてTrue返却
            return true;
        }

        // Null while the list has not yet generated a row for this index.
        var item = ItemListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        if(item == null) {
            // リストの描画がされていなければ未完了として False返却
            return false;
        }
        item.Focus();
        // 遅延処理完了としてTrue返却
        return true;
    }

    private void InitSorter()
    {
        // A toggle with no value counts as descending.
        bool abAsc = ItemListViewHeader.SortAscButton.IsChecked ?? false;

        try {
            // The selected item is the key/value pair added by AddSortItem, and its key is used as
            // the property name to sort by.
            KeyValuePair<string, string> pair = (KeyValuePair<string, string>)ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;

            // ソートクリア
            ItemListView.Items.SortDescriptions.Clear();
            // ソート追加
            ItemListView.Items.SortDescriptions.Add(new SortDescription(pair.Key, abAsc ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        catch {
            // The cast fails before the sort is cleared, so a missing or wrong selection leaves
            // the current sort in place.
            return;
        }
    }

    //==============================================
    // 編集禁止操作の抑止
    //==============================================
    // 編集中にList項目の選択操作をしたとき Previewイベントの通過を抑止
    private void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // When no edit is open, the click goes through and selection works as usual.
        if(!IsEditing())
            return;

        // Setting the selection raises ListViewSelectionChanged, which asks before leaving the
        // open edit.
        ItemListView.SelectedItem = (sender as ListViewItem)?.Content;
    }
    // 編集中にList項目のフォーカスを消失（Listの余白クリック、キー選択するのでListViewItemをクリック操作しても起こりうる）したとき Previewイベントの通過を抑止
    private void ListViewItem_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // 新規フォーカスがListItem以外の時は抑止しない
        if(e.NewFocus is not ListViewItem) {
            return;
        }

        if(!IsEditing())
            return;

        // Marking the event handled keeps focus away from the list rows while an edit is open.
        e.Handled = true;
    }
    //==============================================

    private bool CanLeaveCurrentItem()
    {
        // 編集中なので、確認ダイアログ表示
        if(IsEditing()) {
            // Only a No answer keeps the edit; any other result lets the caller leave.
            if(MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow(), Properties.Resources.RcStrWarningLeaveEditPage,
                                           MessageBoxButton.YesNo, MessageBoxImage.Warning)
               == MessageBoxResult.No) {
                return false; // キャンセル
            }
        }

        return true;
    }

    // 他ページ遷移の可否
    public bool CanLeave()
    {
        // Other pages call this before switching away, so the same prompt guards leaving the whole
        // page.
        return CanLeaveCurrentItem();
    }

    public bool IsEditing()
    {
        // The create form counts as editing only once its input has changed, while the edit form
        // counts as editing whenever it is shown.
        if(SettingPanelFrame.Content == newPage) {
            return newPage.IsEdited;
        }
        if(SettingPanelFrame.Content == editPage) {
            return true;
        }
        return false;
    }

    //====================================================================================
    //  メニューコマンド
    //====================================================================================
    /////////////////////////////////////////////////////////////////////
    // 新規登録
    /////////////////////////////////////////////////////////////////////
    public void CreateItem()
    {
        // The handler reads neither the sender nor the arguments, so both are null.
        OnCreateItem(null, null);
    }

    /////////////////////////////////////////////////////////////////////
    // 編集
    /////////////////////////////////////////////////////////////////////
    public void EditSelectedItem()
    {
        OnEditButtonEvent(null, null);
    }

    /////////////////////////////////////////////////////////////////////
    // 削除
    /////////////////////////////////////////////////////////////////////
    public void DeleteSelectedItem()
    {
        OnDeleteButtonEvent(null, null);
    }

    /////////////////////////////////////////////////////////////////////
    // 有効化/無効化
    /////////////////////////////////////////////////////////////////////
    public void ToggleEnabledSelectedItem(object sender, RoutedEventArgs e)
    {
        // 詳細表示ページ以外は無視
        if(SettingPanelFrame.Content != showPage) {
            // Only the read-only view offers an enable toggle.
            return;
        }

        showPage.ToggleSsoEnableSetting(sender, e);
    }

    /////////////////////////////////////////////////////////////////////
    // キャンセル
    /////////////////////////////////////////////////////////////////////
    public void CommandCancelExecuted()
    {
        // Routes to the cancel handler of whichever form is shown; when the read-only view or
        // nothing is shown, the command does nothing.
        if(SettingPanelFrame.Content == newPage) {
            OnCreateCancelAction(null, null);
        }
        else if(SettingPanelFrame.Content == editPage) {
            OnEditCancelAction(null, null);
        }
    }
}
