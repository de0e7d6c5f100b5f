/*
 * Shows the stored SSO app entries of the PERSONAL_APP_SSO data category in a sortable,
 * name-filtered list, and drives a side frame that holds a detail page, a new-item form or an edit
 * form. Events raised by those sub-pages come back to handlers here. The handlers change itemList,
 * start a background save through SettingsCtrl, and then redo sorting, selection, the counter and
 * keyboard focus. selectedItem mirrors the list selection and decides what the frame shows. The
 * frame's content decides IsEditing, which makes each way of leaving an edit ask first. The list
 * is re-read on each Loaded, and saves are chained through lastSave.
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
using PwdMgrSettings.Pages.SsoApp;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings.Pages
{
    /// <summary>
    /// SsoMobileAppPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SsoMobileAppPage : Page
    {
        /// <summary>
        /// Backing store and ItemsSource of the list view. A plain List raises no change
        /// notifications, so after adding, removing or replacing entries the code refreshes the
        /// view through InitSorter or Items.Refresh.
        /// </summary>
        private List<SsoAppListItem> itemList = [];

        private SsoMobileAppPageShow? showPage;

        /// <summary>
        /// RefreshNewPage swaps in a new instance, so comparing SettingPanelFrame.Content with
        /// newPage only matches the form created last.
        /// </summary>
        private SsoMobileAppPageNew? newPage;

        private SsoMobileAppPageEdit? editPage;

        /// <summary>
        /// The entry whose details the frame shows; it is null while the new-item form or an empty
        /// frame is shown. ListViewSelectionChanged compares it with the list selection to ignore
        /// repeated notifications.
        /// </summary>
        private SsoAppListItem? selectedItem = null;

        /// <summary>
        /// False while LoadThisData runs, so the automatic selection of the first row during a
        /// reload does not raise the leave-edit question.
        /// </summary>
        private bool isInited = false;

        /// <summary>
        /// The last save started; the next one runs after it, so saves end in the order made.
        /// </summary>
        private Task lastSave = Task.CompletedTask;

        public SsoMobileAppPage()
        {
            this.InitializeComponent();

            this.ItemListView.ItemsSource = itemList;

            this.ItemListViewHeader.AddSortItem(nameof(SsoAppListItem.Name), Properties.Resources.RcStrSortName);
            // Selecting the Name key here gives InitSorter a key to read. With no selection its
            // cast fails, the failure is caught and the list stays unsorted.
            this.ItemListViewHeader.SorterCategoriesComboBox.SelectedIndex = 0;

            // Creates the first new-item form and hooks its create and cancel events; the detail
            // and edit pages below are created once and kept.
            RefreshNewPage();


            showPage = new SsoMobileAppPageShow();

            editPage = new SsoMobileAppPageEdit();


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
        /// Runs on every Loaded, so the list is read again each time the page is shown. Selection
        /// and isInited are reset first so the reload starts with no selection and no prompt.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Page_Loaded", nameof(SsoMobileAppPage));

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
            newPage = new SsoMobileAppPageNew();

            this.newPage.OnCreateEvent += OnCreateOkAction;

            this.newPage.OnCancelEvent += OnCreateCancelAction;
        }

        #region "Function.Call from init and publics"

        /// <summary>
        /// Reloads the list from stored data. A read failure is reported and leaves the page
        /// disabled until the next successful load.
        /// </summary>
        private void LoadThisData()
        {
            Trace.WriteLine("LoadThisData", nameof(SsoMobileAppPage));

            // The list is cleared before the read so a failed read shows an empty list rather than
            // the previous entries. The page is re-enabled so an earlier failed load no longer
            // blocks it.
            itemList.Clear();
            this.IsEnabled = true;

            try
            {
                List<SsoAppListItem> tmpItemList;
                SettingsCtrl.GetInstance().GetSsoMobileAppPersonalData(out tmpItemList);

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

            // Setting the sort also refreshes the view, so it shows the entries just copied into
            // itemList.
            InitSorter();
            // With selectedItem null, this either selects the first row, which comes back through
            // ListViewSelectionChanged, or shows the new-item form when nothing was read.
            ShowPropertyPanel();

            UpdateListStatus();

            isInited = true;
        }

        //Save this data.
        private async Task SaveThisData()
        {
            Trace.WriteLine("SaveThisData", nameof(SsoMobileAppPage));

            //Save data
            List<SsoAppListItem> saveDataList = [];

            // Copies the list on the UI thread, before the worker starts.
            foreach (var i in itemList)
            {
                // The worker reads only this snapshot. Entries added or removed on the UI thread
                // afterwards do not change what this save writes, and itemList is not touched off
                // the UI thread.
                saveDataList.Add(i);
            }

            // Runs on a pool thread after the previous save and is not awaited by callers, so the
            // UI goes on while the save is in progress. Messages are marshalled back through the
            // Dispatcher.
            await (lastSave = lastSave.ContinueWith(_ =>
            {
                // ContinueWith runs this body whether the previous save succeeded or failed, and
                // each exception is caught inside, so one failed save does not stop later ones.
                // The list is handed to SettingsCtrl, the category is written, then read back.
                try
                {
                    SettingsCtrl.GetInstance().SetSsoMobileAppPersonalData(saveDataList);
                    var saveDataCategory = UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
                    SettingsCtrl.Instance ctrl = SettingsCtrl.GetInstance();
                    ctrl.SaveOneGateUserData(saveDataCategory);
                    ctrl.LoadOneGateUserData(saveDataCategory);

                    // Dispatcher.Invoke waits until the UI thread has shown the message, so the
                    // next chained save starts only after that.
                    this.Dispatcher.Invoke(() =>
                    {
                        MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrSaveSsoDataSucceeded);
                    });
                }
                catch (SnackErrorException ex)
                {
                    // A SnackErrorException carries its own text and icon and is shown in the
                    // snackbar; any other failure opens an error box.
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
        /// Shows the "count / maximum" text only once the list holds at least
        /// NUMBER_OF_ITEMS_TO_DISPLAY_STATUS entries. For example, 12 entries give "12 / " followed
        /// by MAX_REG_COUNT; below the threshold the line is hidden and emptied.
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

            // Add stays enabled while the count is below MAX_REG_COUNT and turns off when the
            // count reaches it.
            ItemListViewHeader.AddButtonEnabled = itemList.Count < AppSsoData.MAX_REG_COUNT;
        }

        /// <summary>
        /// Picks what the frame shows: the detail page for the selected entry, otherwise the first
        /// row of the list, otherwise an empty new-item form.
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
                // Selecting row 0 of the sorted, filtered view raises ListViewSelectionChanged,
                // which sets selectedItem and calls back here to show the detail page.
                this.ItemListView.SelectedIndex = 0;

                return;
            }

            newPage.InitPage(false, false);

            this.SettingPanelFrame.Navigate(newPage);
        }

        #endregion "Function.Call from init and publics"


        #region "Event"

        /// <summary>
        /// Opens the edit form for the current entry. sender and e are not read, so
        /// EditSelectedItem can pass null for both.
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
        /// Removes the selected entry after a Yes answer, saves, and moves the selection to the row
        /// that took its place.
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
                , MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // Taken before removal so the selection can return to the same position.
            int selectedIndex = this.ItemListView.SelectedIndex;

            itemList.Remove(selectedItem);

            SaveThisData();

            selectedItem = null;

            InitSorter();
            // With selectedItem null and rows left, this first selects row 0; the assignment after
            // it then moves the selection to the kept position.
            ShowPropertyPanel();

            UpdateListStatus();

            // For example, five rows with row 4 deleted leave four; 4 > 4 is false, so row 3 is
            // selected. Deleting row 1 keeps index 1, which now holds the next entry. An empty
            // list gives -1, which clears the selection.
            this.ItemListView.SelectedIndex = itemList.Count > selectedIndex ? selectedIndex : itemList.Count - 1;

            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// A change made on the detail page goes through the same replace-and-save path as the edit
        /// form, matched by Id.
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
        /// Does nothing if the new-item form is already shown or the user declines to drop an edit.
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

            // Cleared before the list selection, so the SelectionChanged raised by the next line
            // finds both values null and returns at once instead of showing a detail page again.
            selectedItem = null;

            this.ItemListView.SelectedItem = null;

            // The first argument tells the form whether the list has any entries.
            newPage.InitPage((itemList.Count > 0), false);

            this.SettingPanelFrame.Navigate(newPage);
        }

        /// <summary>
        /// Filters the view to entries whose Name contains the typed text, ignoring case; for
        /// example, "mail" keeps "WebMail". An empty box removes the filter.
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

                // The lambda captures tb and reads its Text on each evaluation, so the Refresh
                // below filters with the current text.
                return i.Name.Contains(tb.Text, StringComparison.OrdinalIgnoreCase);
            };

            this.ItemListView.Items.Refresh();

            // Runs when the filter hid the selected row or nothing was selected; the first visible
            // row is selected if there is one.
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

                    // With no visible row and room for another entry, a fresh new-item form
                    // replaces the frame's page unless one is already there. At the limit the
                    // frame is emptied, since nothing may be added.
                    if (itemList.Count < AppSsoData.MAX_REG_COUNT)
                    {
                        selectedItem = null;

                        if (this.SettingPanelFrame.Content != newPage)
                        {
                            // A new instance, so input typed into an earlier form is not carried
                            // into this one.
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
        /// Keeps selectedItem in step with the list selection, asking before it leaves an edit.
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var newItem = this.ItemListView.SelectedItem as SsoAppListItem;
            // Also stops the repeat notification raised when a refused change puts the old
            // selection back below.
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
        /// Adds the entry from the new-item form, saves it, and shows it selected with its details.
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

            // The SelectionChanged this raises finds selectedItem already equal and returns, which
            // is why the detail page is shown explicitly below.
            this.ItemListView.SelectedItem = selectedItem;

            showPage.InitPage(selectedItem);
            this.SettingPanelFrame.Navigate(showPage, selectedItem);

            UpdateListStatus();

            // Focus waits for the list to regenerate its rows, because the new entry's row does
            // not exist yet.
            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// Replaces the stored entry that has the same Id as the edited one, saves, and shows the
        /// detail page for the new object. An Id with no match changes and saves nothing.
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

            // For example, Ids 3, 7 and 9 with an edited entry of Id 7 put the new object at index
            // 1. Items.Refresh follows because replacing a List element gives the view no notice.
            itemList[itemIndex] = item;

            selectedItem = item;
            SaveThisData();

            this.ItemListView.Items.Refresh();

            // selectedItem already refers to the new object, so this shows its details.
            ShowPropertyPanel();

            this.SetFocusSelectedListViewItem();
        }

        /// <summary>
        /// Leaves the new-item form without asking and lets ShowPropertyPanel pick the page. Focus
        /// is set at once because the rows are not rebuilt.
        /// </summary>
        private void OnCreateCancelAction(object sender, RoutedEventArgs e)
        {
            ShowPropertyPanel();

            this.SetFocusSelectedListViewItem(false);
        }

        /// <summary>
        /// IsEditing is always true on the edit form, so cancelling it always asks before returning
        /// to the details.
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
        /// With refreshed set, focus waits for StatusChanged events of the container generator
        /// until SetFocus succeeds, and then the handler removes itself. The handler is stored in a
        /// variable first so the lambda can refer to it.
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
        /// Replaces any sort with a single one on the chosen category's key, ascending or
        /// descending by the toggle. A failed cast of the combo box item leaves the previous sort
        /// as it was.
        /// </summary>
        private void InitSorter()
        {
            var isAsc = this.ItemListViewHeader.SortAscButton.IsChecked!.Value;

            try
            {
                // This local hides the selectedItem field; its Key is used as the property name to
                // sort by.
                var selectedItem = (KeyValuePair<string, string>)this.ItemListViewHeader.SorterCategoriesComboBox.SelectedItem;
                this.ItemListView.Items.SortDescriptions.Clear();
                this.ItemListView.Items.SortDescriptions.Add(new SortDescription(selectedItem.Key, isAsc ? ListSortDirection.Ascending : ListSortDirection.Descending));
            }
            catch
            {
                //Nothing to do.
            }
        }

        /// <summary>
        /// While editing, a click on a row sets the selection directly, so the change runs through
        /// ListViewSelectionChanged and its leave question.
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
        /// While editing, focus that would move to another row is refused by marking the event
        /// handled, so focus stays on the current row.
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
        /// Asks only when IsEditing. No keeps the user on the form; any other answer lets them
        /// leave.
        /// </summary>
        private bool CanLeaveCurrentItem()
        {
            if (!IsEditing())
            {
                return true;
            }

            if (MsgBoxWindow.ShowMessageBox(MainWindow.GetWindow()
                                         , Properties.Resources.RcStrWarningLeaveEditPage
                                         , MessageBoxButton.YesNo
                                         , MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lets callers outside the page run the same leave check.
        /// </summary>
        public bool CanLeave()
        {
            return CanLeaveCurrentItem();
        }

        /// <summary>
        /// The new-item form counts only once its IsEdited flag is set and the edit form always
        /// counts; the detail page and an empty frame never count.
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
        /// These entry points call the handlers with a null sender and null arguments, which those
        /// handlers never read.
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
        /// Passes the toggle to the detail page only while that page is shown.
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
        /// Cancels whichever form the frame holds; with the detail page or nothing shown, it does
        /// nothing.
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
            // A negative index means nothing is selected, so there is nothing to focus and the
            // wait ends.
            var selectedIndex = this.ItemListView.SelectedIndex;
            if (selectedIndex < 0)
            {
                return true;
            }

            var generator = this.ItemListView.ItemContainerGenerator;
            // Null while the row's container has not been generated; returning false tells the
            // StatusChanged handler to keep listening.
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
