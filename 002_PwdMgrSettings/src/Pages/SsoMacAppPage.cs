/*
 * A settings page that lists per-user macOS SSO app entries beside a frame showing one of three
 * sub-pages: a view, a create form or an edit form. On Loaded, entries are read from SettingsCtrl
 * into itemList. Creates, edits and deletes change itemList and then start SaveThisData, which
 * copies the list and chains a background write onto lastSave. selectedItem tracks the entry the
 * frame shows, and CanLeaveCurrentItem asks the user before an edited new form or an open edit
 * page is replaced. Public methods let the host window drive create, edit, delete, toggle and
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Pages.SsoApp;
using Diag = System.Diagnostics;

namespace PwdMgrSettings.Pages {
	/// <summary>
	/// SsoMacAppPage.xaml の相互作用ロジック
	/// </summary>
	public partial class SsoMacAppPage : System.Windows.Controls.Page {
		/// <summary>
		/// itemList is the ListView's ItemsSource; being a plain List, the view picks up changes
		/// only through InitSorter or Items.Refresh.
		/// </summary>
		private List<SsoAppListItem> itemList = new List<SsoAppListItem>();
		private SsoMacAppPageShow showPage;
		private SsoMacAppPageNew newPage;
		private SsoMacAppPageEdit editPage;
		/// <summary>
		/// Null means no entry is shown; ListViewSelectionChanged compares against it to ignore
		/// re-selection of the same entry.
		/// </summary>
		private SsoAppListItem selectedItem;
		/// <summary>
		/// False while LoadThisData runs, so the selection made during loading skips the leave-edit
		/// prompt.
		/// </summary>
		private bool isInited;
		/// <summary>
		/// The last save started; the next one runs after it, so saves end in the order made.
		/// </summary>
		private Task lastSave = Task.CompletedTask;
		/////////////////////////////////////////////////////////////
		public SsoMacAppPage() {
			InitializeComponent();

			ItemListView.ItemsSource = itemList;
			ItemListViewHeader.AddSortItem("Name", Properties.Resources.RcStrSortName);
			// Index 0 picks the Name sort key, the only one added, which InitSorter reads.
			ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;
			// newPage is built through RefreshNewPage so its handlers are wired the same way each
			// time it is recreated.
			RefreshNewPage();
			showPage = new SsoMacAppPageShow();
			editPage = new SsoMacAppPageEdit();
			showPage.OnEditEvent += OnEditButtonEvent;
			showPage.OnDeleteEvent += OnDeleteButtonEvent;
			showPage.OnUpdateItemEvent += OnItemUpdateEvent;
			editPage.OnEditEvent += OnEditOkAction;
			editPage.OnCancelEvent += OnEditCancelAction;

			this.Loaded += Page_Loaded;
			this.Unloaded += Page_Unloaded;
			// This runs on the still-empty list; LoadThisData repeats it once data is read.
			UpdateListStatus();
		}
		/////////////////////////////////////////////////////////////
		private void Page_Loaded(object sender, RoutedEventArgs e) {
			Diag.Trace.WriteLine("Page_Loaded", "SsoWinAppPage");
			// Each load resets the selection, so ShowPropertyPanel later selects the first entry
			// again.
			selectedItem = null;
			isInited = false;
			if (SettingsCtrl.GetInstance().IsOfflineLoggedIn) {
				ItemListViewHeader.AddButtonLabel = string.Empty;
			}
			LoadThisData();
		}
		/////////////////////////////////////////////////////////////
		private void Page_Unloaded(object sender, RoutedEventArgs e) {
		}
		/////////////////////////////////////////////////////////////
		private void RefreshNewPage() {
			newPage = new SsoMacAppPageNew();
			newPage.OnCreateEvent += OnCreateOkAction;
			newPage.OnCancelEvent += OnCreateCancelAction;
		}
		/////////////////////////////////////////////////////////////
		private void LoadThisData() {
			Diag.Trace.WriteLine("LoadThisData", "SsoWinAppPage");
			// Clearing first means a failed read leaves the list empty rather than stale.
			itemList.Clear();
			IsEnabled = true;
			try {
				List<SsoAppListItem> itemSettingList;
				SettingsCtrl.GetInstance().GetSsoMacAppPersonalData(out itemSettingList);
				foreach (var it in itemSettingList) {
					itemList.Add(it);
				}
			}
			catch (Exception ex) {
				// The page is disabled so no save writes the unread list over the stored entries.
				IsEnabled = false;
				MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorLoadSecureStorage, ex.Message);
			}

			// InitSorter also makes the view pick up the refilled list before ShowPropertyPanel
			// selects the first entry or opens the new form.
			InitSorter();
			ShowPropertyPanel();
			UpdateListStatus();
			// Set last so the selection made by ShowPropertyPanel above does not prompt.
			isInited = true;
		}
		/////////////////////////////////////////////////////////////
		private async Task SaveThisData() {
			Diag.Trace.WriteLine("SaveThisData", "SsoWinAppPage");
			// itemList is copied here on the UI thread, before the worker starts; UI calls inside
			// go through Dispatcher.Invoke.
			List<SsoAppListItem> itemSettingList = new List<SsoAppListItem>();
			foreach (var it in itemList) {
				itemSettingList.Add(it);
			}
			// Each save is chained onto the previous one with ContinueWith on the thread pool, so
			// writes run one at a time in call order. The continuation runs whatever the prior
			// task's outcome, and errors are caught inside, so one failed save does not block
			// later ones. Example: a delete followed quickly by a create queues two writes, and
			// the second stores the list with the new entry.
			await (lastSave = lastSave.ContinueWith(_ => {
				try {
					// After the data is written, the category is saved and loaded again.
					SettingsCtrl.GetInstance().SetSsoMacAppPersonalData(itemSettingList);

					// 保存できたので、再読み込みしておく。
					UserSettingsCtrl.DATA_CATEGORY dataCategory = UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
					var setting = SettingsCtrl.GetInstance();
					setting.SaveOneGateUserData(dataCategory);
					setting.LoadOneGateUserData(dataCategory);
					this.Dispatcher.Invoke(new System.Action(() => {
						MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
					}));
				}
				catch (SnackErrorException Ex) {
					this.Dispatcher.Invoke(new System.Action(() => {
						MainWindow.GetSnackbar().ShowMessage(Ex.Message, Ex.icon);
					}));
				}
				catch (Exception ex) {
					this.Dispatcher.Invoke(new System.Action(() => {
						MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message);
					}));
				}
				return;
			}, TaskScheduler.Default));
		}
		/////////////////////////////////////////////////////////////
		private void UpdateListStatus() {
			// Below the threshold the count is hidden; at or above it, 12 entries show as "12 / "
			// followed by MAX_REG_COUNT.
			if (itemList.Count < ListHeader.NUMBER_OF_ITEMS_TO_DISPLAY_STATUS) {
				ListStatus.Visibility = System.Windows.Visibility.Collapsed;
				ListStatus.Text = string.Empty;
			}
			else {
				ListStatus.Visibility = System.Windows.Visibility.Visible;
				ListStatus.Text = itemList.Count.ToString() + " / " + AppSsoData.MAX_REG_COUNT.ToString();
			}
			// Adding is disabled once the list holds MAX_REG_COUNT entries.
			ItemListViewHeader.AddButtonEnabled = (itemList.Count < AppSsoData.MAX_REG_COUNT);
		}
		/////////////////////////////////////////////////////////////
		private void ShowPropertyPanel() {
			// With no selection but a non-empty list, setting index 0 raises
			// ListViewSelectionChanged, which sets selectedItem and re-enters here to open the
			// view page. An empty list opens the new form.
			if (selectedItem != null) {
				showPage.InitPage(selectedItem);
				SettingPanelFrame.Navigate(showPage, selectedItem);
			}
			else if (itemList.Count > 0) {
				ItemListView.SelectedIndex = 0;
			}
			else {
				newPage.InitPage(false);
				SettingPanelFrame.Navigate(newPage);
			}
		}
		/////////////////////////////////////////////////////////////
		// 編集ボタンが押下されたイベント
		private void OnEditButtonEvent(object sender, RoutedEventArgs e) {
			// Returns when nothing is selected, as when the host calls EditSelectedItem or
			// DeleteSelectedItem with no selection.
			if (selectedItem == null) return;
			editPage.InitPage(selectedItem);
			SettingPanelFrame.Navigate(editPage);
		}
		/////////////////////////////////////////////////////////////
		// 削除ボタンが押下されたイベント
		private void OnDeleteButtonEvent(object sender, RoutedEventArgs e) {
			if (selectedItem == null) return;
			string errStr = Properties.Resources.RcStrMsgRemoveSelectedItem;
			if (MsgBoxWindow.ShowMessageBox(Window.GetWindow(this), errStr, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
				return;
			}
			// The old index is kept so the selection can move to the entry now at that position.
			int lastSelectedIndex = ItemListView.SelectedIndex;

			itemList.Remove(selectedItem);
			// The save is started but not awaited, so the UI updates below run while the write
			// proceeds in the background.
			SaveThisData();

			selectedItem = null;
			InitSorter();
			ShowPropertyPanel();
			UpdateListStatus();
			// ShowPropertyPanel has already selected index 0; this moves the selection. Deleting
			// index 2 of 5 leaves 4 entries, so index 2 stays selected. Deleting index 4 of 5
			// selects index 3. An empty list gives -1.
			ItemListView.SelectedIndex = (itemList.Count > lastSelectedIndex) ? lastSelectedIndex : (itemList.Count - 1);
			SetFocusSelectedListViewItem();
		}
		/////////////////////////////////////////////////////////////
		// 保存情報が更新されたイベント
		private void OnItemUpdateEvent(object sender, RoutedEventArgs e) {
			// The show page passes the changed entry as the event Source, and it is stored through
			// the same path as an edit.
			var item = e.Source as SsoAppListItem;
			if (item == null) return;
			OnEditOkAction(item, e);
		}
		/////////////////////////////////////////////////////////////
		// 新規作成ボタンが押下されたイベント
		private void OnCreateItem(object sender, RoutedEventArgs e) {
			// Ignored while the new form is already showing, so a partly filled form is not reset.
			if (newPage.IsVisible) return;
			if (!CanLeaveCurrentItem()) {
				return;
			}
			selectedItem = null;
			ItemListView.SelectedItem = null;
			newPage.InitPage(itemList.Count > 0);
			SettingPanelFrame.Navigate(newPage);
		}
		/////////////////////////////////////////////////////////////
		// 検索欄に書き込まれた時のイベント
		private void OnInputSearchTextEvent(object sender, RoutedEventArgs e) {
			var tb = sender as System.Windows.Controls.TextBox;
			if (tb == null || string.IsNullOrEmpty(tb.Text)) {
				ItemListView.Items.Filter = null;
				return;
			}
			else {
				// Matching is case-insensitive on Name, so "mail" matches "WebMail". Entries
				// without a name are hidden while a search is active.
				ItemListView.Items.Filter = item => {
					var it = item as SsoAppListItem;
					if (it == null || string.IsNullOrEmpty(it.Name)) return false;
					return it.Name.Contains(tb.Text, StringComparison.OrdinalIgnoreCase);
				};
			}

			ItemListView.Items.Refresh();

			// If the filter hid the selected entry, the first visible entry is selected. With no
			// match, the frame shows a fresh new form if the list is below the limit, or otherwise
			// shows nothing.
			if (!(ItemListView.SelectedItem is SsoAppListItem)) {
				if (ItemListView.Items.Count > 0) {
					ItemListView.SelectedIndex = 0;
				}
				// An open edit is replaced below only if the user agrees; a new page is kept.
				else if (SettingPanelFrame.Content != newPage && !CanLeaveCurrentItem()) {
					return;
				}
				else if (itemList.Count < AppSsoData.MAX_REG_COUNT) {
					selectedItem = null;
					if (SettingPanelFrame.Content != newPage) {
						RefreshNewPage();
						newPage.InitPage(false, true);
						SettingPanelFrame.Navigate((System.Windows.Controls.Page)newPage);
					}
				}
				else {
					selectedItem = null;
					SettingPanelFrame.Navigate(null);
				}
			}
		}
		/////////////////////////////////////////////////////////////
		// 並び順が変更された場合
		private void OnSortChangeEvent(object sender, RoutedEventArgs e) {
			InitSorter();
		}
		/////////////////////////////////////////////////////////////
		// セレクション変更されたらイベント
		private void ListViewSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			var newItem = ItemListView.SelectedItem as SsoAppListItem;
			// The equality check also ends the re-entry caused by restoring the selection below.
			if (newItem == selectedItem) return;

			if (isInited && !CanLeaveCurrentItem()) {
				// Restoring the old selection raises this handler again, which returns at the
				// equality check.
				ItemListView.SelectedItem = selectedItem;
				return;
			}

			selectedItem = newItem;
			ShowPropertyPanel();
		}
		/////////////////////////////////////////////////////////////
		// new画面でOKが押された場合
		private void OnCreateOkAction(object sender, RoutedEventArgs e) {
			SsoAppListItem newRecord = e.Source as SsoAppListItem;
			if (newRecord == null) return;

			itemList.Add(newRecord);
			SaveThisData();
			selectedItem = newRecord;
			// Sorting is reapplied after adding because the plain List does not notify the view;
			// the new item can be selected only once the view holds it.
			InitSorter();
			ItemListView.SelectedItem = selectedItem;
			showPage.InitPage(selectedItem);
			SettingPanelFrame.Navigate(showPage, selectedItem);
			UpdateListStatus();
			SetFocusSelectedListViewItem();
		}
		/////////////////////////////////////////////////////////////
		// edit画面でOKが押された場合
		private void OnEditOkAction(object sender, RoutedEventArgs e) {
			SsoAppListItem modRecord = e.Source as SsoAppListItem;
			if (modRecord == null) return;

			int modeIndex = -1;
			// The list object with the same Id is replaced by the record passed in. An unknown Id
			// changes and saves nothing.
			int count = itemList.Count();
			for (int i = 0; i < count; i++) {
				if (itemList[i].Id != modRecord.Id) continue;
				modeIndex = i;
				break;
			}

			if (modeIndex < 0) return;

			itemList[modeIndex] = modRecord;
			selectedItem = modRecord;
			SaveThisData();

			// Refresh makes the view show the replaced element in the plain List.
			ItemListView.Items.Refresh();
			ShowPropertyPanel();
			SetFocusSelectedListViewItem();
		}
		/////////////////////////////////////////////////////////////
		// new画面でキャンセルが押された場合
		private void OnCreateCancelAction(object sender, RoutedEventArgs e) {
			// Unlike an edit cancel, this does not prompt. ShowPropertyPanel returns to the
			// selected entry or the first entry, or shows the new form again when the list is
			// empty.
			ShowPropertyPanel();
			SetFocusSelectedListViewItem(false);
		}
		/////////////////////////////////////////////////////////////
		// edit画面でキャンセルが押された場合
		private void OnEditCancelAction(object sender, RoutedEventArgs e) {
			if (!CanLeaveCurrentItem()) {
				return;
			}
			ShowPropertyPanel();
			SetFocusSelectedListViewItem(false);
		}
		/////////////////////////////////////////////////////////////
		// SelectedListViewItemにフォーカスを当てる
		private void SetFocusSelectedListViewItem(bool refreshed = true) {
			// After a list change the containers may not exist yet. Focus is therefore retried on
			// each StatusChanged, and the handler removes itself once focus is set or nothing is
			// selected. Passing false tries only once, immediately.
			if (refreshed) {
				EventHandler handler = null;
				handler = (sender, e) => {
					if (TrySetFocus()) {
						ItemListView.ItemContainerGenerator.StatusChanged -= handler;
					}
				};
				ItemListView.ItemContainerGenerator.StatusChanged += handler;
			}
			else {
				TrySetFocus();
			}
		}
		/////////////////////////////////////////////////////////////
		// 選択中のListViewItemにフォーカスを当てる。コンテナ未生成ならfalse
		private bool TrySetFocus() {
			int index = ItemListView.SelectedIndex;
			if (index < 0) {
				// No selection counts as done so the waiting handler detaches.
				return true;
			}
			var container = ItemListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
			if (container == null) {
				// The container for this index is not generated yet.
				return false;
			}
			container.Focus();
			return true;
		}
		/////////////////////////////////////////////////////////////
		// 並び順を設定する
		private void InitSorter() {
			bool sortAsc = ItemListViewHeader.SortAscButton.IsChecked.Value;
			try {
				// If the selection is null or not a KeyValuePair, the cast throws before Clear, so
				// the current sort order is kept. The Key is the property name given to
				// AddSortItem.
				var sortItem = (KeyValuePair<string, string>)ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;
				ItemListView.Items.SortDescriptions.Clear();
				ItemListView.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortItem.Key, sortAsc ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending));
			}
			catch { }
		}
		/////////////////////////////////////////////////////////////
		// クリックされそうな場合は先に選択
		private void ListViewItem_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// While editing, pressing another row selects it before focus moves, so
			// ListViewSelectionChanged can prompt and, on refusal, restore the old selection.
			if (!IsEditing()) {
				return;
			}
			ItemListView.SelectedItem = (sender as ListViewItem).Content;
		}
		/////////////////////////////////////////////////////////////
		// 編集中につきselectedItemから他をクリックして選択できないようにする
		private void ListViewItem_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
			if (!(e.NewFocus is ListViewItem)) {
				return;
			}
			if (!IsEditing()) {
				return;
			}
			// Marking the event handled keeps keyboard focus on the current row while an edit is
			// open.
			e.Handled = true;
		}
		/////////////////////////////////////////////////////////////
		// 選択しているアイテムを変更・破棄しても良いかメッセージボックスを開いて確認する

		private bool CanLeaveCurrentItem() {
			if (!IsEditing()) {
				return true;
			}
			var result = MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow(), Properties.Resources.RcStrWarningLeaveEditPage, MessageBoxButton.YesNo, MessageBoxImage.Warning);
			// Any result other than No allows leaving.
			if (result == MessageBoxResult.No) {
				return false;
			}
			else {
				return true;
			}
		}
		/////////////////////////////////////////////////////////////
		// 操作カテゴリページが変更されても良いかどうか
		public bool CanLeave() {
			return CanLeaveCurrentItem();
		}
		/////////////////////////////////////////////////////////////
		// 編集中かどうか
		public bool IsEditing() {
			// The new form counts as editing only once IsEdited is true; the edit page counts as
			// soon as it is shown, changed or not. The view page never does.
			if (SettingPanelFrame.Content == newPage) {
				return newPage.IsEdited;
			}
			if (SettingPanelFrame.Content == editPage) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Host entry points pass null sender and args, which none of these handlers read.
		/// </summary>
		public void CreateItem() {
			OnCreateItem(null, null);
		}
		public void EditSelectedItem() {
			OnEditButtonEvent(null, null);
		}
		public void DeleteSelectedItem() {
			OnDeleteButtonEvent(null, null);
		}
		public void ToggleEnabledSelectedItem(object sender, System.Windows.RoutedEventArgs e) {
			// Toggling works only while the view page is shown.
			if (SettingPanelFrame.Content != showPage) return;
			showPage.ToggleSsoEnableSetting(sender, e);
		}
		public void CommandCancelExecuted() {
			// Cancel is routed by the page the frame shows; on the view page it does nothing.
			if (SettingPanelFrame.Content == newPage) {
				OnCreateCancelAction(null, null);
			}
			else if (SettingPanelFrame.Content == editPage) {
				OnEditCancelAction(null, null);
			}
		}
	}
}
