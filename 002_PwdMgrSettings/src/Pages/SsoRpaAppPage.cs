/*
 * Lists the stored SSO app entries of the SSO_RPA_APP data category with sorting and a name
 * filter, and hosts a detail page, a new-item form or an edit form in a side frame. The sub-pages
 * raise events that land in the handlers here. Those handlers edit itemList, queue a save on a
 * pool thread through SettingsCtrl, and restore sort order, selection, the counter line and
 * keyboard focus. The list selection and selectedItem decide which page the frame shows. The frame
 * content in turn decides IsEditing, which puts an OK/Cancel question before any move away from an
 * edit. Entries are read again on each Loaded, and saves queue behind lastSave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoRpaApp;
using PwdMgrSettings.Properties;
using MsgBox;
using SnackbarForWpf;

namespace PwdMgrSettings.Pages
{
    /// <summary>
    /// SsoRpaAppPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SsoRpaAppPage : Page, ISharedPageFunction
    {
        /// <summary>
        /// Serves as the list view's ItemsSource. Being a plain List, it does not tell the view
        /// about changes, so each handler that alters it refreshes the view itself through
        /// InitSorter or Items.Refresh.
        /// </summary>
        private List<SsoAppListItem> itemList = [];

        private SsoRpaAppPageShow? showPage;

        /// <summary>
        /// RefreshNewPage replaces this instance, and frame comparisons against newPage only
        /// recognise the newest form.
        /// </summary>
        private SsoRpaAppPageNew? newPage;

        private SsoRpaAppPageEdit? editPage;

        /// <summary>
        /// The entry shown on the detail page, or null when the frame shows the new-item form or
        /// nothing. It is compared with the list's selection to drop duplicate selection events.
        /// </summary>
        private SsoAppListItem? selectedItem = null;

        /// <summary>
        /// Kept false during LoadThisData so the first-row selection made while loading skips the
        /// leave question.
        /// </summary>
        private bool isInited = false;

        /// <summary>
        /// The last save started; the next one runs after it, so saves end in the order made.
        /// </summary>
        private Task lastSave = Task.CompletedTask;

        public SsoRpaAppPage()
        {
            this.InitializeComponent();

            this.ItemListView.ItemsSource = itemList;

            this.ItemListViewHeader.AddSortItem(nameof(SsoAppListItem.Name), Properties.Resources.RcStrSortName);

            // With the Name key selected, InitSorter has a KeyValuePair to cast. Without a
            // selection the cast throws, InitSorter swallows the exception and no sort is applied.
            this.ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;

            // Builds the initial new-item form with its events; the detail and edit pages are
            // built once below and reused for every entry.
            RefreshNewPage();


            showPage = new SsoRpaAppPageShow();

            editPage = new SsoRpaAppPageEdit();


            showPage.OnEditEvent += OnEditButtonEvent;
            showPage.OnDeleteEvent += OnDeleteButtonEvent;
            showPage.OnUpdateItemEvent += OnItemUpdateEvent;


            editPage.OnEditEvent += OnEditOkAction;
            editPage.OnCancelEvent += OnEditCancelAction;

            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;


            UpdateListStatus();
        }

        /// <summary>
        /// Fires on each Loaded, so the entries are re-read whenever the page is shown again. The
        /// selection and isInited are cleared beforehand so that reading starts clean and without
        /// prompts.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Page_Loaded", nameof(SsoRpaAppPage));

            selectedItem = null;

            isInited = false;

            if (SettingsCtrl.GetInstance().IsOfflineLoggedIn)
            {
                this.ItemListViewHeader.AddButtonLabel = string.Empty;
            }

            LoadThisData();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void RefreshNewPage()
        {
            newPage = new SsoRpaAppPageNew();

            this.newPage.OnCreateEvent += OnCreateOkAction;

            this.newPage.OnCancelEvent += OnCreateCancelAction;
        }

        #region "Function.Call from init and publics"

        /// <summary>
        /// A failure while reading is reported and leaves the page disabled until the next
        /// successful load.
        /// </summary>
        private void LoadThisData()
        {
            Trace.WriteLine("LoadThisData", nameof(SsoRpaAppPage));

            // Emptying the list first means a failed read leaves no stale entries. Re-enabling
            // undoes a disable left by an earlier failed load.
            itemList.Clear();
            this.IsEnabled = true;

            try
            {
                List<SsoAppListItem> tmpItemList;
                SettingsCtrl.GetInstance().GetSsoRpaAppPersonalData(out tmpItemList);

                for (var i = 0; i < tmpItemList.Count; i++)
                {
                    itemList.Add(tmpItemList[i]);
                }
            }
            catch (Exception ex)
            {
                // The page is disabled so no save writes the unread list over the stored entries.
                this.IsEnabled = false;
                MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorLoadSecureStorage, ex.Message);
            }

            // Changing the sort also makes the view pick up the entries just copied in.
            InitSorter();
            // selectedItem is null here, so this selects row 0 (handled through
            // ListViewSelectionChanged) or, with no entries, shows the new-item form.
            ShowPropertyPanel();

            UpdateListStatus();

            isInited = true;
        }

        //Save this data.
        private async Task SaveThisData()
        {
            Trace.WriteLine("SaveThisData", nameof(SsoRpaAppPage));

            //Save data
            List<SsoAppListItem> saveDataList = [];

            // The list is copied on the UI thread, before the worker starts.
            foreach (var i in itemList)
            {
                // The pool thread works only on this copy. Later additions or removals on the UI
                // thread cannot alter what this save writes, and itemList stays on the UI thread.
                saveDataList.Add(i);
            }

            // Callers do not await this; it runs on a pool thread after the previous save and
            // shows its result through the Dispatcher.
            await (lastSave = lastSave.ContinueWith(_ =>
            {
                // Because ContinueWith fires after the previous task in any state and this body
                // catches everything, a failed save does not block the saves queued after it. The
                // data goes to SettingsCtrl, is written for the category, then is loaded again.
                try
                {
                    SettingsCtrl.GetInstance().SetSsoRpaAppPersonalData(saveDataList);
                    var saveDataCategory = UserSettingsCtrl.DATA_CATEGORY.SSO_RPA_APP;
                    SettingsCtrl.Instance ctrl = SettingsCtrl.GetInstance();
                    ctrl.SaveOneGateUserData(saveDataCategory);
                    ctrl.LoadOneGateUserData(saveDataCategory);

                    // Invoke is synchronous, so this worker, and the save queued after it, wait
                    // until the message has been shown.
                    this.Dispatcher.Invoke(() =>
                    {
                        MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                    });
                }
                catch (SnackErrorException ex)
                {
                    // SnackErrorException supplies the snackbar text and icon; other exceptions go
                    // to an error box instead.
                    this.Dispatcher.Invoke(() =>
                    {
                        MainWindow.GetSnackbar().ShowMessage(ex.Message, ex.icon);
                    });
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RcStrErrorMsgFailedToSaveData, ex.Message);
                    });
                }
            }, TaskScheduler.Default));
        }

        /// <summary>
        /// The counter appears once the entry count reaches NUMBER_OF_ITEMS_TO_DISPLAY_STATUS,
        /// showing for example "20 / " followed by MAX_REG_COUNT for 20 entries; below that it is
        /// collapsed with empty text.
        /// </summary>
        private void UpdateListStatus()
        {
            if (itemList.Count < ListHeader.NUMBER_OF_ITEMS_TO_DISPLAY_STATUS)
            {
                this.ListStatus.Visibility = Visibility.Collapsed;
                this.ListStatus.Text = string.Empty;
            }
            else
            {
                this.ListStatus.Visibility = Visibility.Visible;
                this.ListStatus.Text = itemList.Count.ToString() + " / " + AppSsoData.MAX_REG_COUNT.ToString();
            }

            // Once the count equals MAX_REG_COUNT, the add button is disabled.
            ItemListViewHeader.AddButtonEnabled = itemList.Count < AppSsoData.MAX_REG_COUNT;
        }

        /// <summary>
        /// Shows the selected entry's details if there is one; otherwise it selects the first row;
        /// with no entries it shows a blank new-item form.
        /// </summary>
        private void ShowPropertyPanel()
        {
            if (selectedItem != null)
            {
                showPage.InitPage(selectedItem);

                this.SettingPanelFrame.Navigate(showPage, selectedItem);

                return;
            }

            if (itemList.Count > 0)
            {
                // Index 0 refers to the sorted and filtered view. The resulting SelectionChanged
                // sets selectedItem and re-enters this method to show that entry.
                this.ItemListView.SelectedIndex = 0;

                return;
            }

            newPage.InitPage(false, false);

            this.SettingPanelFrame.Navigate(newPage);
        }

        #endregion "Function.Call from init and publics"


        #region "Event"

        /// <summary>
        /// Switches the frame to the edit form for the selected entry. The handler ignores its
        /// arguments, so EditSelectedItem calls it with nulls.
        /// </summary>
        private void OnEditButtonEvent(object sender, RoutedEventArgs e)
        {
            if (this.selectedItem == null)
            {
                return;
            }

            this.editPage.InitPage(this.selectedItem);

            this.SettingPanelFrame.Navigate(this.editPage);
        }

        /// <summary>
        /// After the user confirms, the selected entry is removed and saved, and the selection
        /// moves to the entry now at the same position.
        /// </summary>
        private void OnDeleteButtonEvent(object sender, RoutedEventArgs e)
        {
            if (selectedItem == null)
            {
                return;
            }

            if (MsgBoxWindow.ShowMessageBox(Window.GetWindow(this)
                , Properties.Resources.RcStrMsgRemoveSelectedItem
                , MessageBoxButton.YesNo
                , MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            // Read before the removal shifts the rows.
            int selectedIndex = this.ItemListView.SelectedIndex;

            itemList.Remove(selectedItem);

            SaveThisData();

            selectedItem = null;

            InitSorter();
            // With rows left, this selects row 0 first, and the line that follows then moves the
            // selection to the remembered position.
            ShowPropertyPanel();

            UpdateListStatus();

            // With four rows and the last (index 3) removed, 3 rows remain; 3 > 3 is false, so
            // index 2 is chosen. Removing index 0 keeps index 0, now the following entry. With no
            // rows the result is -1 and nothing is selected.
            this.ItemListView.SelectedIndex = itemList.Count > selectedIndex ? selectedIndex : itemList.Count - 1;

            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// Changes made on the detail page are stored the same way as an edit-form result, by
        /// matching Id.
        /// </summary>
        private void OnItemUpdateEvent(object sender, RoutedEventArgs e)
        {
            SsoAppListItem? item = e.Source as SsoAppListItem;
            if (item == null)
            {
                return;
            }

            OnEditOkAction(item, e);
        }

        /// <summary>
        /// Ignored while the new-item form is visible, or when the user chooses to stay in an edit.
        /// </summary>
        private void OnCreateItem(object sender, RoutedEventArgs e)
        {
            if (this.newPage.IsVisible)
            {
                return;
            }

            if (!CanLeaveCurrentItem())
            {
                return;
            }

            // Clearing the field first makes the SelectionChanged from the next line see null on
            // both sides and return without touching the frame.
            selectedItem = null;

            this.ItemListView.SelectedItem = null;

            // Passes whether entries already exist to the form.
            newPage.InitPage((itemList.Count > 0), false);

            this.SettingPanelFrame.Navigate(newPage);
        }

        /// <summary>
        /// Keeps entries whose Name contains the search text, with case ignored; for example, "rpa"
        /// matches "MyRPA". Empty text or a non-TextBox sender shows everything.
        /// </summary>
        private void OnInputSearchTextEvent(object sender, RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;

            if ((tb == null) || (string.IsNullOrEmpty(tb.Text)))
            {
                this.ItemListView.Items.Filter = null;

                return;
            }

            this.ItemListView.Items.Filter = item =>
            {
                var i = item as SsoAppListItem;

                if ((i == null) || (string.IsNullOrEmpty(i.Name)))
                {
                    return false;
                }

                // tb is captured, so each evaluation uses its current Text and the Refresh below
                // applies it.
                return i.Name.Contains(tb.Text, StringComparison.OrdinalIgnoreCase);
            };

            this.ItemListView.Items.Refresh();

            // If the filter hid the selected row or nothing was selected, the first visible row,
            // if any, becomes selected.
            if (!(this.ItemListView.SelectedItem is SsoAppListItem))
            {
                if (this.ItemListView.Items.Count > 0)
                {
                    this.ItemListView.SelectedIndex = 0;
                }
                else
                {
                    // An open edit is replaced below only if the user agrees; a new-item form is
                    // kept.
                    if (this.SettingPanelFrame.Content != newPage && !CanLeaveCurrentItem())
                    {
                        return;
                    }

                    // When nothing is visible and the limit is not reached, the frame gets a fresh
                    // new-item form unless it already shows one. At the limit the frame is
                    // cleared, since no entry can be added.
                    if (itemList.Count < AppSsoData.MAX_REG_COUNT)
                    {
                        selectedItem = null;

                        if (this.SettingPanelFrame.Content != newPage)
                        {
                            // Creating a new instance keeps earlier typed input out of this form.
                            RefreshNewPage();
                            newPage.InitPage(false, true);
                            this.SettingPanelFrame.Navigate(newPage);
                        }
                    }
                    else
                    {
                        selectedItem = null;
                        this.SettingPanelFrame.Navigate(null);
                    }
                }
            }
        }

        private void OnSortChangeEvent(object sender, RoutedEventArgs e)
        {
            InitSorter();
        }

        /// <summary>
        /// Follows list selection changes into selectedItem and the frame, with the leave question
        /// while editing.
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var newItem = this.ItemListView.SelectedItem as SsoAppListItem;
            // This check also ends the extra event raised when a refused change puts the previous
            // selection back.
            if (newItem == selectedItem)
            {
                return;
            }

            if (isInited)
            {
                if (!CanLeaveCurrentItem())
                {
                    //Cancel event.
                    this.ItemListView.SelectedItem = selectedItem;

                    return;
                }
            }

            //Data init.
            selectedItem = newItem;

            ShowPropertyPanel();
        }

        /// <summary>
        /// Stores the entry from the new-item form, saves, and shows it selected on the detail
        /// page.
        /// </summary>
        private void OnCreateOkAction(object sender, RoutedEventArgs e)
        {
            SsoAppListItem? newItem = e.Source as SsoAppListItem;
            if (newItem == null)
            {
                return;
            }

            itemList.Add(newItem);
            SaveThisData();

            selectedItem = newItem;

            // The view holds the new item only after InitSorter, so it is selected after that.
            InitSorter();

            // selectedItem already equals the new entry, so the SelectionChanged this raises
            // returns early; the detail page is therefore shown directly below.
            this.ItemListView.SelectedItem = selectedItem;

            showPage.InitPage(selectedItem);
            this.SettingPanelFrame.Navigate(showPage, selectedItem);

            UpdateListStatus();

            // The new row's container is created only when the list regenerates, so focus waits
            // for that.
            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// Finds the entry whose Id equals the edited one, puts the edited object in its place,
        /// saves, and shows it. If no Id matches, nothing changes or saves.
        /// </summary>
        private void OnEditOkAction(object sender, RoutedEventArgs e)
        {
            SsoAppListItem? item = e.Source as SsoAppListItem;
            if (item == null)
            {
                return;
            }

            int itemIndex = -1;

            int itemCount = itemList.Count();
            for (var i = 0; i < itemCount; i++)
            {
                if (itemList[i].Id != item.Id)
                {
                    continue;
                }

                //Update Item.
                itemIndex = i;

                break;
            }

            if (itemIndex < 0)
            {
                return;
            }

            // For example, with Ids 4, 8 and 15 and an edit of Id 15, index 2 is replaced. The
            // view is refreshed below since a List element assignment sends no notice.
            itemList[itemIndex] = item;

            selectedItem = item;
            SaveThisData();

            this.ItemListView.Items.Refresh();

            // Shows the details of the edited object, which selectedItem now refers to.
            ShowPropertyPanel();

            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// Closes the new-item form without a question and lets ShowPropertyPanel choose the next
        /// page. Focus is set directly since no rows are regenerated.
        /// </summary>
        private void OnCreateCancelAction(object sender, RoutedEventArgs e)
        {
            ShowPropertyPanel();

            this.SetFocusSelectedListViewItem(false);
        }

        /// <summary>
        /// The edit form always reports IsEditing, so this cancel always asks first.
        /// </summary>
        private void OnEditCancelAction(object sender, RoutedEventArgs e)
        {
            if (!CanLeaveCurrentItem())
            {
                return;
            }


            ShowPropertyPanel();

            this.SetFocusSelectedListViewItem(false);
        }
        /// <summary>
        /// When refreshed is true, focus is retried on each StatusChanged event of the container
        /// generator until SetFocus reports success, after which the handler unsubscribes. It is
        /// assigned to a variable beforehand so the lambda can name itself.
        /// </summary>
        private void SetFocusSelectedListViewItem(bool refreshed = true)
        {
            if (refreshed)
            {
                EventHandler? handler = null;

                handler = new EventHandler((sender, e) =>
                {
                    if (SetFocus())
                    {
                        this.ItemListView.ItemContainerGenerator.StatusChanged -= handler;
                    }
                });

                this.ItemListView.ItemContainerGenerator.StatusChanged += handler;

                return;
            }

            SetFocus();
        }


        /// <summary>
        /// Sets one sort description from the combo box item's key and the ascending toggle,
        /// replacing any earlier one. If the item cannot be cast, the earlier sort stays.
        /// </summary>
        private void InitSorter()
        {
            var isAsc = this.ItemListViewHeader.SortAscButton.IsChecked!.Value;

            try
            {
                // A local that hides the selectedItem field; Key names the property the view sorts
                // by.
                var selectedItem = (KeyValuePair<string, string>)this.ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;
                this.ItemListView.Items.SortDescriptions.Clear();
                this.ItemListView.Items.SortDescriptions.Add(new SortDescription(selectedItem.Key,
                                                                             isAsc ? ListSortDirection.Ascending : ListSortDirection.Descending));
            }
            catch
            {
                //Nothing to do.
            }


        }

        /// <summary>
        /// During an edit, clicking a row assigns the selection in code, so
        /// ListViewSelectionChanged asks before switching.
        /// </summary>
        private void ListViewItem_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsEditing() == false)
            {
                return;
            }

            this.ItemListView.SelectedItem = (sender as ListViewItem)?.Content;

        }

        /// <summary>
        /// During an edit, a focus move to another row is cancelled by handling the preview event,
        /// so focus remains on the current row.
        /// </summary>
        private void ListViewItem_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is not ListViewItem)
            {
                return;
            }
            if (IsEditing() == false)
            {
                return;
            }

            e.Handled = true;
        }

        #endregion "Event"

        #region "Publics"

        /// <summary>
        /// The question appears only while editing. Cancel keeps the form open; any other result
        /// allows leaving.
        /// </summary>
        private bool CanLeaveCurrentItem()
        {
            if (!IsEditing())
            {
                return true;
            }

            if (MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow()
                                         , Properties.Resources.RcStrWarningLeaveEditPage
                                         , MessageBoxButton.OKCancel
                                         , MessageBoxImage.Information) == MessageBoxResult.Cancel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exposes the same leave check to callers outside the page.
        /// </summary>
        public bool CanLeave()
        {
            return this.CanLeaveCurrentItem();
        }

        /// <summary>
        /// A new-item form counts as editing only after its IsEdited flag is set, and the edit form
        /// always counts; the detail page or an empty frame does not.
        /// </summary>
        public bool IsEditing()
        {
            if (this.SettingPanelFrame.Content == newPage)
            {
                return newPage.IsEdited;
            }
            else if (this.SettingPanelFrame.Content == editPage)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// These entry points pass null for the sender and arguments, which the called handlers do
        /// not use.
        /// </summary>
        public void CreateItem()
        {
            this.OnCreateItem(null!, null!);
        }

        public void EditSelectedItem()
        {
            this.OnEditButtonEvent(null!, null!);
        }

        public void DeleteSelectedItem()
        {
            this.OnDeleteButtonEvent(null!, null!);
        }

        /// <summary>
        /// Only acts while the detail page is in the frame.
        /// </summary>
        public void ToggleEnabledSelectedItem(object sender, RoutedEventArgs e)
        {
            if (this.SettingPanelFrame.Content != showPage)
            {
                return;
            }

            showPage.ToggleSsoEnableSetting(sender, e);
        }

        /// <summary>
        /// Routes a cancel command to whichever form is shown; on the detail page or an empty frame
        /// nothing happens.
        /// </summary>
        public void CommandCancelExecuted()
        {
            if (this.SettingPanelFrame.Content == newPage)
            {
                OnCreateCancelAction(null!, null!);
            }
            else if (this.SettingPanelFrame.Content == editPage)
            {
                OnEditCancelAction(null!, null!);
            }
        }

        #endregion "Publics"

        /// <summary>
        /// 指定行のListViewItemにフォーカスを再設定する.
        /// </summary>
        /// <returns>
        /// true : 処理を終了.     false : まだ、Generatorが存在しない.
        /// </returns>
        private bool SetFocus()
        {
            // With no selected row there is nothing to focus, so the caller stops waiting.
            var selectedIndex = this.ItemListView.SelectedIndex;
            if (selectedIndex < 0)
            {
                return true;
            }

            var generator = this.ItemListView.ItemContainerGenerator;
            // No container exists until the row is generated; false keeps the StatusChanged
            // handler subscribed to try again.
            var container = generator.ContainerFromIndex(selectedIndex) as ListViewItem;
            if (container == null)
            {
                return false;
            }

            container.Focus();

            return true;
        }

    }

}
