/*
 * Runs a modal WPF dialog that edits an ordered list of SSO parameters for the SSO_MAC_APP setting
 * type. Init keeps the caller's collection and loads a converted copy of each entry into the view
 * model. The row buttons, add and reset then change only that view-model list, and the user-list
 * and password-generator dialogs fill in row values. OK validates the list and, if it passes,
 * clears the caller's collection and refills it from the view model, so Init must be called before
 * OK. Cancel, the close button and the Escape command set DialogResult to false, so the caller's
 * collection is not written.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Properties;
using PwdMgrSettings.Themes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// SsoMacAppAdvancedView.xaml の相互作用ロジック
    /// </summary>
    public partial class SsoMacAppAdvancedView : Window
    {
        // 値タイプのコンボボックスのアイテムソース
        public static
        Dictionary<SsoAppAdvancedParamViewModel.ACTION_TYPE, string> ValueTypeList { get; } = new()
        {
            { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_USRNAME, PwdMgrSettings.Properties.Resources.RcStrUserName },
            { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_PASSWORD, PwdMgrSettings.Properties.Resources.RcStrUserPassword },
            { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_WAIT, PwdMgrSettings.Properties.Resources.RcStrSsoAdvancedParamTypeWait },
        };

        // キーボードによるキャンセル操作のハンドルデータ
        public static RoutedCommand CommandCancel = new();

        // 設定データ変数
        private AppSsoData.SETTING_TYPE settingType = AppSsoData.SETTING_TYPE.SSO_MAC_APP;
        /// <summary>
        /// The view model is built with the same setting type as settingType, which is later passed
        /// to validation and to the conversions in both directions.
        /// </summary>
        private SsoAppAdvancedViewModel viewModel = new(AppSsoData.SETTING_TYPE.SSO_MAC_APP);

        // ウィンドウの影枠変数
        private ShadowFrame? shadowFrame;

        // ObservableCollection変数
        private ObservableCollection<AppSsoData.Param> ssoParam;

        //////////////////////////////////////////////////////////////

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SsoMacAppAdvancedView()
        {
            // InitializeComponent must run first, because the named element WarnValidationError is
            // used later in this constructor and the window size is changed just below.
            this.InitializeComponent();

            // ウィンドウの影枠を設定
            shadowFrame = new ShadowFrame(this);

            // 影分の Width 広げる
            this.Width += ShadowFrame.SHADOW_THICKNESS * 2;

            // Both handlers are empty, so subscribing them has no effect on behaviour.
            this.Loaded += Window_Loaded;

            // ウィンドウクローズ通知
            this.Unloaded += Window_Unloaded;

            // The validation warning stays hidden until an OK click fails validation.
            this.WarnValidationError.Visibility = Visibility.Collapsed;

            // ViewModel を設定
            this.DataContext = this.viewModel;

            // キャンセルコマンドにキーを追加
            // The command is static, so it gets its gesture once.
            if (CommandCancel.InputGestures.Count == 0)
            {
                CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            }
        }

        //////////////////////////////////////////////////////////////

        /// <summary>
        /// 編集するパラメータを設定する (OK で書き戻す)
        /// </summary>
        public void Init(ObservableCollection<AppSsoData.Param> param)
        {
            // The caller's collection is kept by reference and not copied, so a successful OK
            // changes the caller's list in place.
            this.ssoParam = param;
            // The view model is cleared first so that a second Init call replaces the rows instead
            // of appending to them.
            this.viewModel.ClearParams();
            foreach (var p in param)
            {
                // Each core parameter is wrapped for editing with the current setting type, and
                // the caller's order is kept as the row order.
                this.viewModel.AddParam(SsoAppAdvancedParamViewModel.FromCoreParam(p, this.settingType));
            }
        }

        //////////////////////////////////////////////////////////////

        /// <summary>
        /// Window_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Window_Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// OnClickUpParameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickUpParameter(object sender, RoutedEventArgs e)
        {
            var obj = (sender as Control);
            var parma = (obj.DataContext as SsoAppAdvancedParamViewModel);
            // The clicked button's DataContext identifies the row, and its position in the
            // view-model list is looked up here.
            int currentIdx = this.viewModel.GetParamIndex(parma);
            int newIdx = currentIdx - 1;
            // The row moves one place toward the top. For example, the row at index 2 moves to
            // index 1 and the row at index 1 moves down to index 2.
            this.viewModel.MoveParam(currentIdx, newIdx);
        }

        /// <summary>
        /// OnClickDownParameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickDownParameter(object sender, RoutedEventArgs e)
        {
            var obj = (sender as Control);
            var parma = (obj.DataContext as SsoAppAdvancedParamViewModel);
            int currentIdx = this.viewModel.GetParamIndex(parma);
            int newIdx = currentIdx + 1;
            // The row moves one place toward the bottom. For example, the row at index 1 moves to
            // index 2.
            this.viewModel.MoveParam(currentIdx, newIdx);
        }

        /// <summary>
        /// OnClickDeleteParameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickDeleteParameter(object sender, RoutedEventArgs e)
        {
            SsoAppAdvancedParamViewModel? param = (sender as Control).DataContext as SsoAppAdvancedParamViewModel;
            // If the button's DataContext is not a parameter row, the click does nothing.
            if (param == null) return;
            var idx = this.viewModel.Params.IndexOf(param);
            // Only the view-model list loses the row; the caller's collection changes only if OK
            // later succeeds.
            this.viewModel.RemoveParam(param);
        }

        /// <summary>
        /// OnClickValueButton1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickValueButton1(object sender, RoutedEventArgs e)
        {
            var param = (sender as Control).DataContext as SsoAppAdvancedParamViewModel;
            // The same row button acts by parameter type: a username row opens the user list and a
            // password row opens the generator. Any other type, such as a wait row, does nothing.
            if (param.IsUsernameParam())
            {
                OpenUserListWindow(param);
            }
            else if (param.IsPasswordParam())
            {
                OpenRandamPasswordGenerator(param);
            }
        }

        /// <summary>
        /// OnClickAddParameterButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickAddParameterButton(object sender, RoutedEventArgs e)
        {
            // Adds a blank row that the user fills in; it counts toward validation when OK is
            // pressed.
            this.viewModel.AddEmptyParam();
        }

        /// <summary>
        /// OnClickResetButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickResetButton(object sender, RoutedEventArgs e)
        {
            // Removes every row from the view model only; the caller's collection is untouched
            // unless OK later succeeds.
            this.viewModel.ClearParams();
        }

        /// <summary>
        /// OnClickCancelButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return false.
            DialogResult = false;
        }

        /// <summary>
        /// OnClickOkButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // ワーニング表示
            if (!this.viewModel.IsParamsValid(this.settingType))
            {
                // Returning here keeps the dialog open and leaves the caller's collection as it
                // was, so the user can correct the rows and press OK again.
                this.WarnValidationError.Visibility = Visibility.Visible;
                if (this.settingType == AppSsoData.SETTING_TYPE.SSO_APP && this.viewModel.IsErrorOnlyTarget == true)
                {
                    // The control-ID message is used only for the SSO_APP type when the view model
                    // reports that the only error is the target.
                    this.WarnValidationErrorText.Text = PwdMgrSettings.Properties.Resources.RcStrErrorMsgEnterControlIdNumber;
                }
                else
                {
                    // Every other validation failure shows the generic required-parameter message.
                    this.WarnValidationErrorText.Text = PwdMgrSettings.Properties.Resources.RcStrErrorMsgNotInputRequiredParam;
                }
                return;
            }

            // 保管するデータの線形リストに書き戻す
            this.ssoParam.Clear();

            // リストに追加
            foreach (var prm in this.viewModel.GetParams())
            {
                // Each row is normalized before conversion so that the stored value matches the
                // saved form; the view-model rows are changed by this call as well.
                prm.NormalizeParamForSave();
                // Rows are appended in view-model order, so the on-screen order becomes the stored
                // order.
                this.ssoParam.Add(prm.ToCoreParam(this.settingType));
            }

            // 閉じる
            DialogResult = true;
        }

        /// <summary>
        /// OpenUserListWindow
        /// </summary>
        private void OpenUserListWindow(SsoAppAdvancedParamViewModel param)
        {
            // The user list is owned by the application's main window, not by this dialog.
            var userListWindow = new UserListWindow(UserListWindow.Type.SsoApp) { Owner = Application.Current.MainWindow };
            // The picker is shown only when there are users to choose from; with none, the window
            // is closed without being shown.
            if (userListWindow.Count > 0)
            {
                // A null dialog result is treated as a cancel.
                var dialog = userListWindow.ShowDialog() ?? false;
                if (dialog == true)
                {
                    // The chosen user name goes into the row whose button was clicked.
                    param.Value.Value = userListWindow.SelectedUserName;

                    // パスワードのパラメータを探してセット
                    foreach (var p in this.viewModel.Params)
                    {
                        // The matching password goes into the first password row in the list,
                        // which need not be next to the username row.
                        if (p.IsPasswordParam())
                        {
                            p.Value.Value = userListWindow.SelectedPassword;
                            // Stopping here means a second password row keeps its own value.
                            break;
                        }
                    }
                }
            }

            // Close runs whether or not the dialog was shown, so the user-list window is disposed
            // of on every path.
            userListWindow.Close();
        }

        /// <summary>
        /// OpenRandamPasswordGenerator
        /// </summary>
        private void OpenRandamPasswordGenerator(SsoAppAdvancedParamViewModel param)
        {
            var window = new RandPwdGeneratorWindow();
            window.Owner = Application.Current.MainWindow;
            // Only an explicit false result leaves the row's value unchanged.
            if (window.ShowDialog() == false) { return; }

            // 期待した処理
            param.Value.Value = window.GetPassword();
        }

        /// <summary>
        /// OnMouseDownHeader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDownHeader(object sender, MouseButtonEventArgs e)
        {
            // Only the left button is handled. A single click drags the window and a double click
            // toggles maximize, as the title-bar button does.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (e.ClickCount == 1)
            {
                // ウインドウ移動
                DragMove();
            }
            else if (e.ClickCount == 2)
            {
                // 最大化／最小化
                this.WindowSizeControl(sender, e);
            }
        }

        /// <summary>
        /// OnClickMinimizeButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMinimizeButton(object sender, RoutedEventArgs e)
        {
            // 最小化
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// OnClickMaximizeButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMaximizeButton(object sender, RoutedEventArgs e)
        {
            this.WindowSizeControl(sender, e);
        }

        /// <summary>
        /// OnClickCloseButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickCloseButton(object sender, RoutedEventArgs e)
        {
            // キャンセルを押下した
            DialogResult = false;
        }

        /// <summary>
        /// WindowSizeControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowSizeControl(object sender, RoutedEventArgs e)
        {
            // ウインドウサイズを制御する
            if (WindowState == WindowState.Maximized)
            {
                // If the window is already maximized, this restores it, so the same call acts as a
                // toggle.
                WindowState = WindowState.Normal;
                return;
            }

            // 最大化処理(タスクバーを無視して、画面最上部からのサイズ)
            this.MaxWidth = SystemParameters.WorkArea.Width + ShadowFrame.SHADOW_THICKNESS;
            // The limits are the work area plus one shadow thickness. For example, with a
            // 1920x1040 work area and a thickness of 10, the window is limited to 1930x1050 before
            // it is maximized.
            this.MaxHeight = SystemParameters.WorkArea.Height + ShadowFrame.SHADOW_THICKNESS;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// OnLoadedValueTypeComboBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadedValueTypeComboBox(object sender, RoutedEventArgs e)
        {
            var control = sender as ComboBox;

            SsoAppAdvancedParamViewModel? param
                = ((FrameworkElement)control).DataContext as SsoAppAdvancedParamViewModel;

            // Every row's combo box raises Loaded, so the index check makes only the first row's
            // combo box take focus.
            if (this.viewModel.GetParamIndex(param) != 0)
            {
                // 先頭のパラメータのコンボボックスではないため処理中断
                return;
            }

            // Focus goes to the first row's type selector, so keyboard input starts there when the
            // rows appear.
            control.Focus();
        }

        /// <summary>
        /// CommandCancelExecuted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            //
            // Esc を押下した
            //
            // キャンセルを押下した
            DialogResult = false;
        }
    }
}
