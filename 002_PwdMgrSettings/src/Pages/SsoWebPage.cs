/*
 * Loads the personal web SSO entries into an in-memory list on each Loaded, shows them in a sorted
 * and filtered ListView, and drives a side frame that shows one of three sub-pages: show, new or
 * edit. The create, edit, update and delete handlers change itemList on the UI thread and then
 * call SaveThisData. SaveThisData copies the list and chains a background save after the previous
 * one. selectedItem tracks the entry shown in the frame. Before leaving an unsaved new or edit
 * panel, CanLeaveCurrentItem asks the user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoWeb;
using PwdMgrSettings.Properties;
using Reactive.Bindings;

namespace PwdMgrSettings.Pages {
	public partial class SsoWebPage : Page {
		/// <summary>
		/// A plain List sends no change notifications, so the view picks up adds and removes only
		/// when InitSorter resets its sort or Items.Refresh is called.
		/// </summary>
		List<SsoWebListItem> itemList = new ();
		/// <summary>
		/// The filter reads this value, and each page load resets it to empty.
		/// </summary>
		ReactiveProperty<string> searchText { get; set; } = new ();
		SsoWebPageShow	showPage;
		SsoWebPageNew	newPage;
		SsoWebPageEdit	editPage;
		/// <summary>
		/// This is the entry shown in the frame. It is null while the new-item panel or nothing is
		/// shown.
		/// </summary>
		SsoWebListItem	selectedItem;
		/// <summary>
		/// This stays false while data loads, so selection changes made by loading don't raise the
		/// leave prompt.
		/// </summary>
		bool			isInited;
		// The last save started; the next one runs after it, so saves end in the order made.
		Task			lastSave = Task.CompletedTask;

		public SsoWebPage ()
		{
			InitializeComponent();
			ItemListView.ItemsSource = itemList;
			// These keys are property paths that InitSorter turns into SortDescriptions.
			ItemListViewHeader.AddSortItem("Name", Properties.Resources.RcStrSortName);
			ItemListViewHeader.AddSortItem("Comments", Properties.Resources.RcStrSortUrl);
			ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;
			RefreshNewPage();
			showPage = new SsoWebPageShow();
			editPage = new SsoWebPageEdit();
			showPage.OnEditEvent += OnEditButtonEvent;
			showPage.OnDeleteEvent += OnDeleteButtonEvent;
			showPage.OnUpdateItemEvent += OnItemUpdateEvent;
			editPage.OnEditEvent += OnEditOkAction;
			editPage.OnCancelEvent += OnEditCancelAction;
			Loaded += Page_Loaded;
			Unloaded += Page_Unloaded;

			// The filter is installed once and runs again on every view refresh.
			CreateFilter();
			UpdateListStatus();
		}

		private void Page_Loaded (object sender, RoutedEventArgs e)
		{
			Trace.WriteLine("Page_Loaded", "SsoWebPage");
			isInited = false;
			selectedItem = null;
			searchText.Value = string.Empty;
			if (SettingsCtrl.GetInstance().IsOfflineLoggedIn) {
				ItemListViewHeader.AddButtonLabel = string.Empty;
			}
			LoadThisData();
		}

		private void Page_Unloaded (object sender, RoutedEventArgs e)
		{
		}

		private void RefreshNewPage ()
		{
			// Each call makes a fresh instance, so any input in the previous new-item panel is
			// dropped.
			newPage = new SsoWebPageNew();
			newPage.OnCreateEvent += OnCreateOkAction;
			newPage.OnCancelEvent += OnCreateCancelAction;
		}
		
		private void LoadThisData ()
		{
			Trace.WriteLine("LoadThisData", "SsoWebPage");
			// The list is cleared first, so a failed read leaves it empty.
			itemList.Clear();
			IsEnabled = true;
			try {
				SettingsCtrl.GetInstance().GetSsoWebPersonalData(out var items);
				foreach (var item in items) {
					itemList.Add(item);
				}
			} catch (Exception ex) {
				// The page is disabled so no save writes the unread list over the stored entries.
				IsEnabled = false;
				MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorLoadSecureStorage, ex.Message, 0);
			}
			// Resetting the sort refreshes the view, so ShowPropertyPanel sees the reloaded items.
			InitSorter();
			ShowPropertyPanel();
			UpdateListStatus();
			isInited = true;
		}

		private async Task SaveThisData ()
		{
			Trace.WriteLine("SaveThisData", "SsoWebPage");
			// The list is copied here on the UI thread. Saving runs off the UI thread, so every UI
			// call below is marshalled back through Dispatcher.Invoke.
			var list = new List<SsoWebListItem>();
			// The background save works on this copy and never touches itemList, which the UI
			// keeps changing.
			foreach (SsoWebListItem item in itemList) {
				list.Add(item);
			}
			// The continuation runs whether or not the previous save failed, and it catches its
			// own errors so the chain keeps going. TaskScheduler.Default puts it on the thread
			// pool. Callers discard the returned task.
			await (lastSave = lastSave.ContinueWith(_ => {
				var categoty = UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO;
				try {
					SettingsCtrl.GetInstance().SetSsoWebPersonalData(list);
					var settings = SettingsCtrl.GetInstance();
					settings.SaveOneGateUserData(categoty);
					// The category is reloaded right after saving, so the settings hold the stored
					// copy.
					settings.LoadOneGateUserData(categoty);
					Dispatcher.Invoke(() => {
						// JPN: 保存が完了しました。
						MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
					});
				} catch (SnackErrorException ex) {
					Dispatcher.Invoke(() => {
						MainWindow.GetSnackbar().ShowMessage(ex.Message, ex.icon);
					});
				} catch (Exception ex) {
					Dispatcher.Invoke(() => {
						MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message, 0);
					});
				}
			}, TaskScheduler.Default));
		}
		
		private void UpdateListStatus ()
		{
			// Below the threshold the counter is hidden. At or above it, the counter shows text
			// such as "12 / max".
			if (itemList.Count < ListHeader.NUMBER_OF_ITEMS_TO_DISPLAY_STATUS) {
				ListStatus.Visibility = Visibility.Hidden;
				ListStatus.Text = string.Empty;
			} else {
				ListStatus.Visibility = Visibility.Visible;
				ListStatus.Text = itemList.Count + " / " + WebSsoData.MAX_REG_COUNT;
			}
			// The add button turns off once the count reaches the maximum.
			ItemListViewHeader.AddButtonEnabled = (itemList.Count < WebSsoData.MAX_REG_COUNT);
		}

		private void ShowPropertyPanel ()
		{
			if (selectedItem != null) {
				showPage.InitPage(selectedItem);
				// The item is passed as extra navigation state.
				SettingPanelFrame.Navigate(showPage, selectedItem);
			} else {
				SsoWebListItem item = null;
				// With never-saved sites shown, this takes the first item in the current sorted and
				// filtered view. Otherwise it takes the first item in that view that was saved.
				if (ShowNeverSavedWebSite.IsChecked.Value) {
					item = ItemListView.Items.Count > 0 ? (SsoWebListItem)ItemListView.Items[0] : null;
				} else {
					foreach (SsoWebListItem listitem in ItemListView.Items) {
						if (!listitem.ssoData.personal_settings.never_saved_sso_params) {
							item = listitem;
							break;
						}
					}
				}
				if (item != null) {
					// Setting SelectedItem raises ListViewSelectionChanged, which sets
					// selectedItem and calls back here into the show branch.
					ItemListView.SelectedItem = item;
				} else {
					// 未登録の場合、新規作成パネルを表示する。
					newPage.InitPage(false, false);
					SettingPanelFrame.Navigate(newPage);
				}
			}
		}

		private void OnEditButtonEvent (object sender, RoutedEventArgs e)
		{
			// This covers no selection and the calls from EditSelectedItem that pass null
			// arguments.
			if (selectedItem == null) {
				return;
			}
			editPage.InitPage(selectedItem);
			SettingPanelFrame.Navigate(editPage);
		}

		private void OnDeleteButtonEvent (object sender, RoutedEventArgs e)
		{
			if (selectedItem == null) {
				return;
			}
			// JPN: [警告] 選択されたアイテムを削除します。よろしいですか？
			var result = MsgBoxWindow.ShowMessageBox(Window.GetWindow(this), Properties.Resources.RcStrMsgRemoveSelectedItem, MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result != MessageBoxResult.Yes) {
				return;
			}
			// This is the view index, taken before removal.
			var idx = ItemListView.SelectedIndex;
			itemList.Remove(selectedItem);
			_ = SaveThisData();
			// Clearing selectedItem first makes ShowPropertyPanel pick the first eligible item.
			selectedItem = null;
			InitSorter();
			ShowPropertyPanel();
			UpdateListStatus();
			isInited = true;
			// For 5 items with index 4 removed, 4 > 4 is false, so index 3 is chosen. With index 1
			// removed, index 1 (the next item) is chosen. An empty list gives -1, which clears the
			// selection.
			ItemListView.SelectedIndex = (itemList.Count > idx) ? idx : itemList.Count - 1;
			SetFocusSelectedListViewItem();
		}

		private void OnItemUpdateEvent (object sender, RoutedEventArgs e)
		{
			// The updated entry arrives in e.Source and is applied the same way as an edit OK.
			if (e.Source is not SsoWebListItem item) {
				return;
			}
			OnEditOkAction(item, e);
		}

		private void OnCreateItem (object sender, RoutedEventArgs e)
		{
			if (newPage.IsVisible) {
				return;
			}
			// 渡されているユーザーデータを破棄していいか確認する
			if (!CanLeaveCurrentItem()) {
				return;
			}
			selectedItem = null;
			// The new value is null, which equals selectedItem, so ListViewSelectionChanged
			// returns at once.
			ItemListView.SelectedItem = null;

			newPage.InitPage((itemList.Count > 0), false);
			SettingPanelFrame.Navigate(newPage);
		}
		
		private void OnInputSearchTextEvent (object sender, RoutedEventArgs e)
		{
			if (sender is not TextBox textBox) {
				return;
			}
			searchText.Value = textBox.Text;
			// Resetting the sort refreshes the view, so the filter runs again with the new text.
			InitSorter();
			// The current selection was filtered out, so SelectedItem is null.
			if (ItemListView.SelectedItem is not SsoWebListItem) {
				if (ItemListView.Items.Count > 0) {
					// This raises ListViewSelectionChanged, which may ask before leaving an open
					// edit.
					ItemListView.SelectedIndex = 0;
				} else {
					// An open edit is replaced below only if the user agrees; the new-item panel is
					// kept.
					if (SettingPanelFrame.Content != newPage && !CanLeaveCurrentItem()) {
						return;
					}
					// At the maximum count no new-item panel is offered, and the frame is emptied.
					if (itemList.Count < WebSsoData.MAX_REG_COUNT) {
						selectedItem = null;
						if (SettingPanelFrame.Content != newPage) {
							RefreshNewPage();
							newPage.InitPage(false, true);
							SettingPanelFrame.Navigate(newPage);
						}
					} else {
						selectedItem = null;
						SettingPanelFrame.Navigate(null);
					}
				}
			}
		}

		private void OnSortChangeEvent (object sender, RoutedEventArgs e)
		{
			InitSorter();
		}

		private void ListViewSelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			var item = ItemListView.SelectedItem as SsoWebListItem;
			// Re-selecting the same item, including the revert below, does nothing.
			if (item == selectedItem) {
				return;
			}
			if (isInited && !CanLeaveCurrentItem()) {
				// The user declined, so the old row is selected again. That raises this handler
				// once more, and it returns at the equality check.
				ItemListView.SelectedItem = selectedItem;
				return;
			}
			selectedItem = item;
			ShowPropertyPanel();
		}

		/// <summary>
		/// 新規 OK ボタン押下イベント。新規登録処理を行う。
		/// </summary>
		private void OnCreateOkAction (object sender, RoutedEventArgs e)
		{
			if (e.Source is not SsoWebListItem item) {
				return;
			}
			itemList.Add(item);
			_ = SaveThisData();
			selectedItem = item;
			// The view holds the new item only after InitSorter, so it is selected after that.
			InitSorter();
			// Setting selectedItem first makes the resulting selection event return early, so the
			// show panel is set up only once, here.
			ItemListView.SelectedItem = selectedItem;
			showPage.InitPage(selectedItem);
			SettingPanelFrame.Navigate(showPage, selectedItem);
			UpdateListStatus();
			SetFocusSelectedListViewItem();
		}

		/// <summary>
		/// 編集 OK ボタン押下イベント。情報更新処理を行う。
		/// </summary>
		private void OnEditOkAction (object sender, RoutedEventArgs e)
		{
			if (e.Source is not SsoWebListItem item) {
				return;
			}
			var idx = -1;
			// The entry is matched by Id, not by reference, because the edit page hands back its
			// own object.
			var cnt = itemList.Count();
			for (var i = 0; i < cnt; i++) {
				if (itemList[i].Id == item.Id) {
					idx = i;
					break;
				}
			}
			// If the Id is no longer in the list, for example after a delete, the change is
			// dropped and nothing is saved.
			if (idx < 0) return;
			itemList[idx] = item;
			selectedItem = item;
			_ = SaveThisData();
			// An in-place replacement sends no notification, so the view is redrawn explicitly.
			ItemListView.Items.Refresh();
			ShowPropertyPanel();
			SetFocusSelectedListViewItem();
		}
		
		private void CreateFilter ()
		{
			ItemListView.Items.Filter = (item) => {
				if (item is not SsoWebListItem data) {
					return false;
				}
				if (!ShowNeverSavedWebSite.IsChecked.Value) {
					// Unless the checkbox is on, entries flagged as never saved, and entries with
					// no ssoData, are hidden.
					if (data.ssoData == null || data.ssoData.personal_settings.never_saved_sso_params) {
						return false;
					}
				}
				if (string.IsNullOrEmpty(searchText.Value)) {
					return true;
				}
				if (string.IsNullOrEmpty(data.Name)) {
					return false;
				}
				// The search is a case-insensitive substring test on Name: "mail" matches
				// "Webmail". Entries with empty names are hidden while a search is active.
				return data.Name.Contains(searchText.Value, StringComparison.OrdinalIgnoreCase);
			};
		}

		private void OnClickShowNeverSavedWebSite (object sender, RoutedEventArgs e)
		{
			InitSorter();
			// Unlike the search handler, this one replaces the panel without asking before
			// leaving.
			if (ItemListView.SelectedItem is not SsoWebListItem) {
				if (ItemListView.Items.Count > 0) {
					ItemListView.SelectedIndex = 0;
				} else {
					if (itemList.Count < WebSsoData.MAX_REG_COUNT) {
						selectedItem = null;
						newPage.InitPage(false, false);
						SettingPanelFrame.Navigate(newPage);
					} else {
						selectedItem = null;
						SettingPanelFrame.Navigate(null);
					}
				}
			}
		}

		private void OnCreateCancelAction (object sender, RoutedEventArgs e)
		{
			// Cancelling a new entry asks nothing. The panel goes back to selectedItem or the
			// first eligible item, and focus is set at once because the list is unchanged.
			ShowPropertyPanel();
			SetFocusSelectedListViewItem(false);
		}

		private void OnEditCancelAction (object sender, RoutedEventArgs e)
		{
			// 渡されているユーザーデータを破棄していいか確認する
			if (!CanLeaveCurrentItem()) {
				return;
			}
			ShowPropertyPanel();
			SetFocusSelectedListViewItem(false);
		}

		/// <summary>
		/// 現在表示している ListView の Item からフォーカスを移さないようにする。
		/// </summary>
		private void SetFocusSelectedListViewItem (bool refreshed = true)
		{
			if (refreshed) {
				// Item containers may not exist yet. The handler retries on each generator status
				// change until SetFocus succeeds, then unsubscribes itself.
				System.EventHandler handler = null;
				handler = (sender, e) => {
					if (SetFocus()) {
						ItemListView.ItemContainerGenerator.StatusChanged -= handler;
					}
				};
				ItemListView.ItemContainerGenerator.StatusChanged += handler;
			} else {
				SetFocus();
			}
		}

		/// <summary>
		/// ソートタイプ(昇順降順、検索キーなど)を更新する。
		/// </summary>
		private void InitSorter ()
		{
			var isAscending = ItemListViewHeader.SortAscButton.IsChecked.Value;
			try {
				// An exception, such as unboxing when no category is selected, is swallowed and
				// the page carries on.
				var categoryItem = (KeyValuePair<string, string>)ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;
				// Clearing and adding sort descriptions also refreshes the view after itemList
				// changes.
				ItemListView.Items.SortDescriptions.Clear();
				ItemListView.Items.SortDescriptions.Add(new SortDescription(categoryItem.Key, isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
			} catch {
			}
		}

		private void ListViewItem_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
			// While editing, a press selects the clicked row at once, so ListViewSelectionChanged
			// can ask before focus moves.
			if (!IsEditing()) {
				return;
			}
			ItemListView.SelectedItem = (sender as ListViewItem).Content;
		}

		private void ListViewItem_PreviewLostKeyboardFocus (object sender, KeyboardFocusChangedEventArgs e)
		{
			if (e.NewFocus is not ListViewItem) {
				return;
			}
			if (!IsEditing()) {
				return;
			}
			// Handling the preview event cancels the focus move, so the keyboard can't move
			// between rows during an edit.
			e.Handled = true;
		}

		/// <summary>
		/// メイン画面のタブ切り替え時に呼ばれる、タブ切り替えてよいかを返す。
		/// </summary>
		/// <returns>タブ切り替えてよいなら true、駄目なら false</returns>
		private bool CanLeaveCurrentItem ()
		{
			if (!IsEditing()) {
				return true;
			}
			// JPN: [警告] まだ保存されていません。
			//		ページを移動しても宜しいですか？
			var result = MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow(), Properties.Resources.RcStrWarningLeaveEditPage, MessageBoxButton.YesNo, MessageBoxImage.Warning);
			// Any answer other than No counts as consent, including a dialog closed without an
			// answer.
			return result != MessageBoxResult.No;
		}

		public bool CanLeave ()
		{
			return CanLeaveCurrentItem();
		}

		/// <summary>
		/// 編集中(新規作成または編集中に)モードであるかを返す
		/// </summary>
		/// <returns>編集中モードであれば true、そうでなければ false</returns>
		public bool IsEditing ()
		{
			if (SettingPanelFrame.Content == newPage) {
				// The new-item panel counts as editing only once it has input. The edit panel
				// always counts.
				return newPage.IsEdited;
			} else if (SettingPanelFrame.Content == editPage) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 新規作成メソッド
		/// </summary>
		public void CreateItem ()
		{
			// OnCreateItem does not use its arguments, so nulls are passed.
			OnCreateItem(null, null);
		}

		/// <summary>
		/// 編集実行メソッド
		/// </summary>
		public void EditSelectedItem ()
		{
			OnEditButtonEvent(null, null);
		}

		/// <summary>
		/// 削除実行メソッド
		/// </summary>
		public void DeleteSelectedItem ()
		{
			OnDeleteButtonEvent(null, null);
		}

		/// <summary>
		/// 選択した項目を有効にするかどうかを切り替えるメソッド
		/// </summary>
		public void ToggleEnabledSelectedItem (object sender, RoutedEventArgs e)
		{
			// The toggle acts only while the show panel is displayed.
			if (SettingPanelFrame.Content != showPage) {
				return;
			}
			showPage.ToggleSsoEnableSetting(sender, e);
		}

		/// <summary>
		/// キャンセルまたは閉じるボタンを押したときの処理メソッド
		/// </summary>
		public void CommandCancelExecuted ()
		{
			// With any other content in the frame, this does nothing.
			if (SettingPanelFrame.Content == newPage) {
				OnCreateCancelAction(null, null);
			} else if (SettingPanelFrame.Content == editPage) {
				OnEditCancelAction(null, null);
			}
		}
		
		private bool SetFocus ()
		{
			var idx = ItemListView.SelectedIndex;
			if (idx < 0) {
				// With nothing selected there is nothing to focus, which counts as success.
				return true;
			}
			
			if (ItemListView.ItemContainerGenerator.ContainerFromIndex(idx) is not ListViewItem e) {
				// The container is not generated yet, so the StatusChanged handler will retry.
				return false;
			}
			e.Focus();
			return true;
		}
	}
}
