/*
 * A dialog that edits the ordered steps of an app sign-in entry. It keeps the window targets
 * picked for those steps in a second list that stays parallel to the view model's rows by index,
 * so every add, delete, move and reset changes both lists. While the window is loaded, a timer
 * outlines the target of the row with keyboard focus in another window, and the pick button
 * updates one row from a point the user chooses. Init must run before the dialog is shown. OK
 * validates the rows and then rewrites the caller's collection; Cancel, Close and Escape set a
 * false result and leave that collection as it was.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Pages.SsoApp.WindowSearch;
using PwdMgrSettings.Themes;
using PwdMgrSettings.Utilities;

namespace PwdMgrSettings.Pages.SsoApp
{
    public partial class SsoAppAdvancedView : Window
    {
        /// <summary>
        /// Shared by all instances and bound to CommandCancelExecuted, so any instance closes with
        /// a false result when it runs.
        /// </summary>
        public static RoutedCommand CommandCancel = new();

        private SsoAppAdvancedViewModel viewModel = new();
        /// <summary>
        /// Targets parallel to viewModel.Params: the target at index i belongs to row i. The timer
        /// passes them as JSON to the native drawing calls.
        /// </summary>
        WindowSearch.AppSso inspectData = new();

        private ShadowFrame shadowFrame;
        /// <summary>
        /// The caller's collection, which is only changed on OK; it stays null until Init runs.
        /// </summary>
        private ObservableCollection<AppSsoData.Param>? ssoParam;
        private AppSsoData.SETTING_TYPE settingType;
        /// <summary>
        /// The window the outlines are drawn in; zero until a pick sets it or the timer finds one.
        /// </summary>
        private IntPtr currentHWnd = IntPtr.Zero;

        /// <summary>
        /// Null while outlines are not being drawn; StopDrawTimer disposes it and sets it back to
        /// null.
        /// </summary>
        System.Threading.Timer? drawTimer = null;
        /// <summary>
        /// The row whose element has keyboard focus. It is set and cleared by the focus handlers on
        /// the UI thread and read by the timer callback.
        /// </summary>
        private SsoAppAdvancedParamViewModel? currentParam = null;
        /// <summary>
        /// The row the timer drew last, used to clear old outlines when focus moves to another row.
        /// </summary>
        private SsoAppAdvancedParamViewModel? previousParam = null;


        public SsoAppAdvancedView()
        {
            InitializeComponent();
            shadowFrame = new ShadowFrame(this);

            // The shadow is drawn outside the content, so the width grows by the thickness on each
            // side: a thickness of 10 adds 20.
            Width += ShadowFrame.SHADOW_THICKNESS * 2;

            Loaded += Window_Loaded;
            Unloaded += Window_Unloaded;

            WarnValidationError.Visibility = Visibility.Collapsed;

            DataContext = viewModel;

            // Escape triggers the cancel command, which closes the dialog with a false result. The
            // command is static, so it gets its gesture once.
            if (CommandCancel.InputGestures.Count == 0)
            {
                CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            }
        }

        /// <summary>
        /// Takes the caller's steps (written back on OK), the entry's type, its inspected targets
        /// and the window they were read from. The targets are copied so that a cancel leaves the
        /// caller's copy as it was; missing ones are filled with empty targets to stay parallel.
        /// </summary>
        public void Init(ObservableCollection<AppSsoData.Param> param, AppSsoData.SETTING_TYPE type, WindowSearch.AppSso? inspect, IntPtr hWnd)
        {
            ssoParam = param;
            settingType = type;
            currentHWnd = hWnd;
            viewModel.SettingType = type;
            inspectData = (inspect == null) ? new WindowSearch.AppSso() : JsonHelper.Deserialize<WindowSearch.AppSso>(JsonHelper.Serialize(inspect));
            viewModel.ClearParams();
            foreach (var p in param)
            {
                viewModel.AddParam(SsoAppAdvancedParamViewModel.FromCoreParam(p, type));
            }
            // Extra targets are kept as they are; only missing ones are added. For example, 3 rows
            // and 1 target give 2 appended empty targets.
            while (inspectData.Params.Count < viewModel.Params.Count)
            {
                inspectData.Params.Add(new WindowSearch.AppSso.Param());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Drawing starts once the window is loaded and stops when it unloads, which also
            // clears the outlines.
            StartDrawTimer();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            StopDrawTimer();
        }

        private void OnClickSpuitButton(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("OnClickSpuitButton", "SsoAppAdvancedView");

            // Get the window state of MainWindow.
            WindowState b = MainWindow.GetWindowState();

            WaitView waitView = new WaitView();
            waitView.Owner = MainWindow.GetWindow();

            // Outlines are not drawn while the user picks, and the finally block starts them again
            // on every path, including a cancelled search.
            StopDrawTimer();
            try
            {
                // Minimize the selected MainWindow window.
                MainWindow.SetWindowState(WindowState.Minimized);

                WindowSearch.WindowSearchView view = new WindowSearch.WindowSearchView(true, settingType);
                if (view.ShowDialog() == false)
                {
                    return;
                }

                // The chosen point is inspected for the entry's type, and the result comes back as
                // JSON; an empty string leaves the row and its target unchanged.
                string json = Natives.InspectWindowFromPoint((int)settingType, view.TargetX, view.TargetY);

                MainWindow.SetWindowState(b);
                waitView.Show();
                DateTime now = DateTime.Now;
                // The wait view is shown and the UI thread sleeps for 500 ms before the result is
                // applied.
                if ((DateTime.Now - now).TotalMilliseconds < 500)
                {
                    System.Threading.Thread.Sleep(500);
                }
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }
                var param = JsonHelper.Deserialize<WindowSearch.AppSso.Param>(json);

                // The row that was picked for is the DataContext of the button that raised the
                // click.
                SsoAppAdvancedParamViewModel? m = (sender as Control)?.DataContext as SsoAppAdvancedParamViewModel;
                m.SetInspectData(param, settingType);
                // The outlines follow the window the target was picked in.
                currentHWnd = view.GetCurrentPointHwnd();
                int index = viewModel.Params.IndexOf(m);
                // The new target is stored at the row's own index, so the parallel lists still
                // line up.
                if (0 <= index && inspectData.Params.Count > index)
                {
                    inspectData.Params[index] = param;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                // Restoring the main window state.
                MainWindow.SetWindowState(b);

                MainWindow.ActivateWindow();
                // Closing the wait view is guarded, so an error there cannot keep the timer from
                // restarting.
                try
                {
                    waitView.Close();
                }
                catch
                { }

                StartDrawTimer();
            }
        }

        private void OnClickUpParameter(object sender, RoutedEventArgs e)
        {
            SsoAppAdvancedParamViewModel? m = (sender as Control)?.DataContext as SsoAppAdvancedParamViewModel;
            // Moves the row one place up; MoveParam returns false when it refuses the move, and
            // then the targets are left alone so the two lists stay in step.
            int index = viewModel.GetParamIndex(m);
            int new_index = index - 1;
            if (!viewModel.MoveParam(index, new_index))
            {
                return;
            }

            MoveAppSsoIndex(index, new_index);
        }

        private void OnClickDownParameter(object sender, RoutedEventArgs e)
        {
            SsoAppAdvancedParamViewModel? m = (sender as Control)?.DataContext as SsoAppAdvancedParamViewModel;
            int index = viewModel.GetParamIndex(m);
            // Same as moving up, but one place down.
            int new_index = index + 1;
            if (!viewModel.MoveParam(index, new_index))
            {
                return;
            }

            MoveAppSsoIndex(index, new_index);
        }

        private void OnClickDeleteParameter(object sender, RoutedEventArgs e)
        {
            SsoAppAdvancedParamViewModel? m = (sender as Control)?.DataContext as SsoAppAdvancedParamViewModel;
            if (m == null)
            {
                return;
            }

            // The index is read before removal, because the row can no longer be found afterwards;
            // the target at that index is then dropped.
            int index = viewModel.Params.IndexOf(m);
            viewModel.RemoveParam(m);

            if (0 <= index && inspectData.Params.Count > index)
            {
                inspectData.Params.RemoveAt(index);
            }
        }

        private void OnClickValueButton1(object sender, RoutedEventArgs e)
        {
            SsoAppAdvancedParamViewModel? m = (sender as Control)?.DataContext as SsoAppAdvancedParamViewModel;
            // A username row opens the saved-user list, and a password row opens the password
            // generator; other rows do nothing.
            if (m.IsUsernameParam())
            {
                OpenUserListWindow(m);
                return;
            }
            if (m.IsPasswordParam())
            {
                OpenRandamPasswordGenerator(m);
                return;
            }
        }

        private void OnGotKeyboardFocusElement(object? sender, System.Windows.Input.KeyboardFocusChangedEventArgs? e)
        {
            FrameworkElement? ctrl = sender as FrameworkElement;
            if (ctrl == null) return;

            SsoAppAdvancedParamViewModel? m = ctrl.DataContext as SsoAppAdvancedParamViewModel;
            if (m == null) return;

            // Only elements whose DataContext is a row mark that row as current; losing focus
            // clears it, which makes the timer clear the outlines.
            currentParam = m;
        }

        private void OnLostKeyboardFocusElement(object? sender, System.Windows.Input.KeyboardFocusChangedEventArgs? e)
        {
            this.currentParam = null;
        }

        private void OnClickAddParameterButton(object sender, RoutedEventArgs e)
        {
            viewModel.AddEmptyParam();
            // Every new row gets an empty target, so the two lists keep the same length.
            inspectData.Params.Add(new WindowSearch.AppSso.Param());
        }

        private void OnClickResetButton(object sender, RoutedEventArgs e)
        {
            viewModel.ClearParams();
            inspectData.Params.Clear();
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            if (!viewModel.IsParamsValid(settingType))
            {
                WarnValidationError.Visibility = System.Windows.Visibility.Visible;
                // For a built-in rule whose only error is the target, a message asking for the
                // control ID is shown instead of the general one.
                if ((settingType == AppSsoData.SETTING_TYPE.BUILT_IN_RULE) && viewModel.IsErrorOnlyTarget)
                {
                    WarnValidationErrorText.Text = Properties.Resources.RcStrErrorMsgEnterControlIdNumber;
                }
                else
                {
                    WarnValidationErrorText.Text = Properties.Resources.RcStrErrorMsgNotInputRequiredParam;
                }
                return;
            }

            // The caller's steps are replaced in row order with normalized copies, so this needs
            // Init to have set ssoParam.
            ssoParam.Clear();
            foreach (var m in viewModel.GetParams())
            {
                m.NormalizeParamForSave();
                ssoParam.Add(m.ToCoreParam(settingType));
            }
            this.DialogResult = true;
        }

        private void OpenUserListWindow(SsoAppAdvancedParamViewModel param)
        {
            UserListWindow userListView = new UserListWindow(UserListWindow.Type.SsoApp);
            userListView.Owner = Application.Current.MainWindow;
            // The list is shown only when it has entries. On OK it fills this row and then the
            // first password row with the chosen user's password.
            if (0 < userListView.Count)
            {
                if (userListView.ShowDialog() == true)
                {
                    param.Value.Value = userListView.SelectedUserName;

                    foreach (var m in viewModel.Params)
                    {
                        if (m.IsPasswordParam())
                        {
                            m.Value.Value = userListView.SelectedPassword;
                            break;
                        }
                    }
                }
            }
            // Closed whether or not it was shown.
            userListView.Close();
        }

        private void OpenRandamPasswordGenerator(SsoAppAdvancedParamViewModel param)
        {
            var randPwdGeneratorWindow = new RandPwdGeneratorWindow();

            randPwdGeneratorWindow.Owner = Application.Current.MainWindow;
            var result = randPwdGeneratorWindow.ShowDialog();
            // Only an explicit false result counts as a cancel here.
            if (result == false)
            {
                return;
            }

            param.Value.Value = randPwdGeneratorWindow.GetPassword();
        }

        private void OnMouseDownHeader(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // One click drags the window, and a double click toggles it between maximized and
                // normal.
                if (e.ClickCount == 1)
                {
                    this.DragMove();
                }
                else if (e.ClickCount == 2)
                {
                    WindowSizeControl(sender, e);
                }
            }
        }

        private void OnClickMinimizeButton(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void OnClickMaximizeButton(object sender, RoutedEventArgs e)
        {
            WindowSizeControl(sender, e);
        }

        private void OnClickCloseButton(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Moves one target from index to new_index by shifting the targets between them by one
        /// place, in the same way as the row move. For A,B,C,D with index 3 and new_index 1:
        /// temp=D, [3]=C, [2]=B, [1]=D, which gives A,D,B,C. Indexes outside the list do nothing.
        /// </summary>
        private void MoveAppSsoIndex(int index, int new_index)
        {
            if (this.inspectData == null)
            {
                return;
            }

            int max = this.inspectData.Params.Count - 1;
            if (index < 0 || max < index)
            {
                return;
            }
            if (new_index < 0 || max < new_index)
            {
                return;
            }

            int i = 1;
            if (new_index < index)
            {
                i = -1;
            }

            WindowSearch.AppSso.Param temp = this.inspectData.Params[index];
            while (index != new_index)
            {
                this.inspectData.Params[index] = this.inspectData.Params[index + i];
                index += i;
            }
            this.inspectData.Params[new_index] = temp;
        }

        /// <summary>
        /// Each call makes a new timer, which StopDrawTimer disposes.
        /// </summary>
        private void StartDrawTimer()
        {
            if (this.inspectData == null)
            {
                return;
            }

            // The callback runs on a thread-pool thread, first at once and then every 500 ms. It
            // reads currentParam, which the focus handlers set on the UI thread, and reads the rows
            // and targets on the UI thread, where they change.
            System.Threading.TimerCallback tcb = this.drawTimer_Tick;
            this.drawTimer = new System.Threading.Timer(tcb, null, 0, 500);
        }

        private void StopDrawTimer()
        {
            if (this.drawTimer != null)
            {
                // Outlines are cleared only when a timer was running.
                this.drawTimer.Dispose();
                this.drawTimer = null;
                WindowSearch.Natives.ClearRectangles();
            }
        }

        private void drawTimer_Tick(object? sender)
        {
            SsoAppAdvancedParamViewModel? m = this.currentParam;
            if (null != m)
            {
                // A different row from the last tick clears the old outlines before the new ones
                // are drawn.
                if (this.previousParam != m)
                {
                    WindowSearch.Natives.ClearRectangles();
                }
                this.previousParam = m;

                // The targets and the row index are read together, so they match each other.
                string data = string.Empty;
                int index = -1;
                this.Dispatcher.Invoke(() =>
                {
                    data = JsonHelper.Serialize(this.inspectData);
                    index = viewModel.GetParamIndex(m);
                });

                // The target window is searched for again only when the cached handle is no longer
                // a live window, which includes the initial zero handle; a pick replaces it.
                if (!WindowSearch.NativesUser32.IsWindow(this.currentHWnd))
                {
                    this.currentHWnd = WindowSearch.Natives.FindAutoInputTargetWindow(data);
                }
                
                // Nothing is drawn while no window is known; the next tick searches again.
                if (this.currentHWnd != IntPtr.Zero)
                {
                    WindowSearch.Natives.DrawTargetRectangle(data, this.currentHWnd, index);
                }
            }
            else
            {
                // After focus leaves the rows, the outlines are cleared once; previousParam is
                // then null, so later ticks do nothing.
                if (this.previousParam != null)
                {
                    WindowSearch.Natives.ClearRectangles();
                    this.previousParam = null;
                }
            }
        }

        private void WindowSizeControl(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                // The size is capped at the work area plus one shadow thickness before the window
                // is maximized.
                this.MaxWidth = System.Windows.SystemParameters.WorkArea.Width + ShadowFrame.SHADOW_THICKNESS;
                this.MaxHeight = System.Windows.SystemParameters.WorkArea.Height + ShadowFrame.SHADOW_THICKNESS;
                this.WindowState = WindowState.Maximized;
            }
        }

        // Change focus when opening screen
        private void OnLoadedValueTypeComboBox(object sender, RoutedEventArgs e)
        {
            ComboBox? c = sender as ComboBox;
            SsoAppAdvancedParamViewModel? m = (c as FrameworkElement).DataContext as SsoAppAdvancedParamViewModel;
            int index = viewModel.GetParamIndex(m);
            // Only the first row's type box takes focus when it loads.
            if (0 == index)
            {
                c.Focus();
            }
        }

        private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs on Escape, which the constructor binds.
            this.DialogResult = false;
        }

        private void ParamsListView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var type = e.OriginalSource.GetType();
            // The exact type is compared, so subclasses of ContentControl do not match. Focus that
            // lands on such a container is sent to the combo box at row 0, column 0 of the list.
            if (type != typeof(ContentControl))
            {
                return;
            }
            var value = ListViewHelper.GetListViewItemControl<ComboBox>(this.ParamsListView, 0, 0);
            value.Focus();
            e.Handled = true;
        }

        private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Tab presses on these items are marked as handled and go no further.
                e.Handled = true;
            }
        }
    }
}
