/*
 * Shows a header bar that swaps between an add-button area and a search field, and passes add
 * clicks, search-text changes and sort changes to the host through its three events. The
 * constructor starts in the add-button state with an empty search and ascending sort checked.
 * Page_Loaded then picks the final state once AddButtonLabel is known. Open and close clicks
 * switch between the two areas. The ascending and descending toggle buttons behave as a pair where
 * only one stays checked. SorterCategories holds the sort choices that AddSortItem appends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace PwdMgrSettings.Controls
{
    public partial class ListHeader : UserControl
    {
        // "xx件"の表記を表示する件数
        public static int NUMBER_OF_ITEMS_TO_DISPLAY_STATUS = 10;

        /// <summary>
        /// Observable, so pairs added after construction raise change notifications; it starts
        /// empty and accepts duplicate keys, since it is a list of pairs, not a dictionary.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> SorterCategories { get; set; } = new ObservableCollection<KeyValuePair<string, string>>();

        /// <summary>
        /// Registered under the name AddButtonLabel. With no default metadata the label is null
        /// until set, and Page_Loaded treats null like empty.
        /// </summary>
        public static DependencyProperty AddButtonTextProperty = DependencyProperty.Register(nameof(AddButtonLabel), typeof(string), typeof(ListHeader));
        /// <summary>
        /// Defaults to true, so the add button is enabled unless the host turns it off.
        /// </summary>
        public static DependencyProperty AddButtonEnabledProperty = DependencyProperty.Register(nameof(AddButtonEnabled), typeof(bool), typeof(ListHeader), new PropertyMetadata(true));

        public delegate void AddEventHandler(object sender, RoutedEventArgs e);
        public event AddEventHandler? OnAddEvent;

        public delegate void InputSearchTextEventHandler(object sender, RoutedEventArgs e);
        public event InputSearchTextEventHandler? OnInputSearchTextEvent;

        public delegate void SortChangeEventHandler(object sender, RoutedEventArgs e);
        public event SortChangeEventHandler? OnSortChangeEvent;

        public ListHeader()
        {
            InitializeComponent();

            // Start state; Page_Loaded may switch to the search state once AddButtonLabel has its
            // value.
            this.CreateButtonField.Visibility = Visibility.Visible;
            this.SearchField.Visibility = Visibility.Hidden;
            InputSearchText.Text = string.Empty;
            SortAscButton.IsChecked = true;

            this.Loaded += this.Page_Loaded;
            this.Unloaded += this.Page_Unloaded;
        }

        public string AddButtonLabel
        {
            get => (string)GetValue(AddButtonTextProperty);
            set => SetValue(AddButtonTextProperty, value);
        }
        public bool AddButtonEnabled
        {
            get => (bool)GetValue(AddButtonEnabledProperty);
            set => SetValue(AddButtonEnabledProperty, value);
        }

        /// <summary>
        /// Runs on every Loaded. Example: label "New" with the search left open shows the add area
        /// again and clears the text; an empty label keeps the search field shown.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // AddButtonTextが空の場合は、常に検索フィールドを表示
            if (string.IsNullOrEmpty(this.AddButtonLabel))
            {
                this.SearchField.Visibility = Visibility.Visible;
                this.CreateButtonField.Visibility = Visibility.Hidden;
            }
            // ページが開いたときに、最後の状態を保持していたら、状態をリセットして、Createボタンを表示
            else if (this.SearchField.IsVisible)
            {
                this.CreateButtonField.Visibility = Visibility.Visible;
                this.SearchField.Visibility = Visibility.Hidden;
                InputSearchText.Text = string.Empty;
            }

            // The shortcut hint is appended to the label; with an empty label the tooltip is just
            // " (Alt + N)".
            AddButton.ToolTip = $"{AddButtonLabel} (Alt + N)";
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnClickAddButton(object sender, RoutedEventArgs e)
        {
            // A click that arrives while the button is disabled raises no OnAddEvent.
            if (!AddButton.IsEnabled)
            {
                return;
            }

            this.OnAddEvent?.Invoke(sender, e);
        }

        private void OnClickSearchFieldOpen(object sender, RoutedEventArgs e)
        {
            // Opening again while the search is shown does nothing; otherwise the areas swap and
            // the search box takes keyboard focus.
            if (this.SearchField.IsVisible)
            {
                return;
            }

            this.SearchField.Visibility = Visibility.Visible;
            this.CreateButtonField.Visibility = Visibility.Hidden;

            this.InputSearchText.Focus();
        }

        private void OnClickSearchFieldClose(object sender, RoutedEventArgs e)
        {
            if (this.CreateButtonField.IsVisible)
            {
                return;
            }

            // Cleared before the label check, so the always-shown search mode still gets an empty
            // box on close.
            InputSearchText.Text = string.Empty;

            // AddButtonTextが空の場合は、常に検索フィールドを表示して、Creatボタンは非表示
            if (string.IsNullOrEmpty(this.AddButtonLabel))
            {
                return;
            }

            this.CreateButtonField.Visibility = Visibility.Visible;
            this.SearchField.Visibility = Visibility.Hidden;
        }

        private void ChangeInputSearchText(object sender, RoutedEventArgs e)
        {
            this.OnInputSearchTextEvent?.Invoke(sender, e);
        }

        private void OnChangeSortCategory(object sender, SelectionChangedEventArgs e)
        {
            this.OnSortChangeEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Lets the two toggles act like a radio pair. A click on the button that is already
        /// checked is marked handled and swallowed, so it cannot uncheck itself. A click on the
        /// unchecked button goes through, and its click handler then unchecks the other. Any other
        /// sender is always swallowed.
        /// </summary>
        private void OnPreviewMouseLeftButtonDownSorterButton(object sender, RoutedEventArgs e)
        {
            // ボタンが押せる状態なら、クリックを反映する
            if (sender == this.SortDescButton)
            {
                if (!this.SortDescButton.IsChecked!.Value)
                {
                    return;
                }
            }
            else if (sender == this.SortAscButton)
            {
                if (!this.SortAscButton.IsChecked!.Value)
                {
                    return;
                }
            }

            e.Handled = true;
        }

        private void OnClickSortDesk(object sender, RoutedEventArgs e)
        {
            // Unchecking the other direction leaves one checked before OnSortChangeEvent is
            // raised.
            this.SortAscButton.IsChecked = false;
            this.OnSortChangeEvent?.Invoke(sender, e);
        }

        private void OnClickSortAsc(object sender, RoutedEventArgs e)
        {
            this.SortDescButton.IsChecked = false;
            this.OnSortChangeEvent?.Invoke(sender, e);
        }

        public void AddSortItem(string key, string value)
        {
            // Appends without any check for an existing key.
            this.SorterCategories.Add(new KeyValuePair<string, string>(key, value));
        }

        private void ComboBoxItem_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // コンボボックスのスペースキーによる、項目選択状態の解除処理を無効化する
            if (e.Key == System.Windows.Input.Key.Space)
            {
                // Marking Space handled keeps it from clearing the combo box's selected item.
                e.Handled = true;
            }
        }
    }
}
