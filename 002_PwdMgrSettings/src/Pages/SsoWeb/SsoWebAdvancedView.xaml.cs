/*
 * Edits a working copy of the parent SsoWebViewModel: its list of parameter rows, the "always"
 * switch and the option flags. On load it fills the copy with clones of the parent's rows; if the
 * parent has none, it adds a Username row and a Password row. Row buttons, the spuit picker, the
 * user list, the password generator and OptionWindow all change only the copy. OK checks the rows
 * and, if they are valid, replaces the parent's rows and options with the copy's. Cancel, Escape
 * and close set DialogResult to false and throw the copy away.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Pages;
using PwdMgrSettings.Themes;
using PwdMgrSettings.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrSettings.Pages.SsoWeb
{
	/// <summary>
	/// SsoWebAdvancedView.xaml の相互作用ロジック
	/// </summary>
	public partial class SsoWebAdvancedView : Window
	{
		/// <summary>
		/// The command is static, so a single command object, with a single gesture list, is shared
		/// by every instance of this window.
		/// </summary>
		public static RoutedCommand CommandCancel = new RoutedCommand();

		private ShadowFrame shadowFrame;
		private SsoWebViewModel parentModel;

		/// <summary>
		/// This is the working copy and the window's DataContext. Changes reach parentModel only in
		/// OnClickOkButton.
		/// </summary>
		private SsoWebViewModel viewModel = new SsoWebViewModel();

		public SsoWebAdvancedView(SsoWebViewModel view_model)
		{
			InitializeComponent();
			shadowFrame = new PwdMgrSettings.Themes.ShadowFrame(this);
			// The width grows by one shadow thickness on each side. For example, with a thickness
			// of 10, a window 600 wide becomes 620.
			this.Width += PwdMgrSettings.Themes.ShadowFrame.SHADOW_THICKNESS * 2;
			this.Loaded += new RoutedEventHandler(this.Window_Loaded);
			this.Unloaded += new RoutedEventHandler(this.Window_Unloaded);
			parentModel = view_model;
			this.DataContext = viewModel;
			// The command is static, so its Escape gesture is added by the first window only.
			if (CommandCancel.InputGestures.Count == 0)
			{
				CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
			}
		}

		/// <summary>
		/// ウィンドウロード開始
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The validation warning starts hidden. Only a failed OK shows it.
			WarnValidationError.Visibility = Visibility.Collapsed;

			// ViewModelの初期化
			viewModel.ClearParams();
			// Rows are cloned, so edits in the copy do not touch the parent's rows until OK. An
			// empty parent gets two starter rows: Username first, then Password.
			if (parentModel.parameters.Count > 0)
			{
				foreach (var item in parentModel.parameters)
				{
					viewModel.AddParam(item.Clone());
				}
			}
			else
			{
				// ユーザー名
				var username = new SsoWebViewModel.Param();
				username.action_type.Value = SsoWebConstants.ACTION_TYPE.Username;
				username.label.Value = PwdMgrSettings.Properties.Resources.RcStrUserName;
				viewModel.AddParam(username);
				// パスワード
				var password = new SsoWebViewModel.Param();
				password.action_type.Value = SsoWebConstants.ACTION_TYPE.Password;
				password.label.Value = PwdMgrSettings.Properties.Resources.RcStrUserPassword;
				viewModel.AddParam(password);
			}
			// The options are copied as well, so OptionWindow, which is handed viewModel, changes
			// only the copy.
			viewModel.sso_always.Value = parentModel.sso_always.Value;
			viewModel.option_flags.Value = parentModel.option_flags.Value;
		}

		/// <summary>
		/// ウィンドウロード終了
		/// </summary>
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 対象部品選択ボタンクリック
		/// </summary>
		private void OnPreviewMouseLeftSpuitButton(object sender, MouseButtonEventArgs e)
		{
			// The handler only goes on when the event source is a Button that reports IsPressed.
			// Otherwise it returns before anything is changed.
			if((e.Source as Button)?.IsPressed != true)
			{
				return;
			}

			// DownLeftButton is paired with UpLeftButton in finally, so every call here has its
			// matching release.
			MouseCtrl.DownLeftButton();
			// The main window's state is saved before minimizing, so finally can put it back
			// exactly as it was. For example, a maximized window comes back maximized.
			WindowState marginWindowState = MainWindow.GetWindowState();
			MainWindow.SetWindowState(WindowState.Minimized);

			Exception? error = null;
			try
			{
				var button_ctrl = sender as FrameworkElement;
				if (button_ctrl == null)
				{
					// An early return still runs finally, so the windows are restored on that path
					// too.
					return;
				}
				var param = button_ctrl.DataContext as SsoWebViewModel.Param;
				var action_type = param.action_type.Value;
				// A new row has no action type (None), so there is nothing to pick for.
				if (action_type == default(SsoWebConstants.ACTION_TYPE))
				{
					return;
				}
				// Converts the editor's row type to the native type. Username and Password both
				// map to the WebSsoData Input type.
				var target_action_type = SsoWebConstants.ActionTypeList[action_type].action_type;
				var spuitCtrl = new SpuitCtrl(this);
				// This blocks until the mouse is released. A null result means nothing was
				// reported, and the row is left unchanged.
				var message = spuitCtrl.DoElementSelection(sender, target_action_type);
				if (message != null)
				{
					param.ApplyFromJsonMessage(message);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message, "OnPreviewMouseLeftSpuitButton");
				error = ex;
			}
			finally
			{
				// Runs on every path, including early returns and exceptions.
				MouseCtrl.UpLeftButton();
				MainWindow.SetWindowState(marginWindowState);
				MainWindow.ActivateWindow();
			}
			// Shown once the windows are restored, so the message is not hidden with them.
			if (error != null)
			{
				MsgBoxWindow.ShowErrorMessage(this, error.Message);
			}
		}

		/// <summary>
		/// パラメータリストの行を上に移動
		/// </summary>
		private void OnClickUpParameter(object sender, RoutedEventArgs e)
		{
			var button_ctrl = sender as Control;
			var param = button_ctrl.DataContext as SsoWebViewModel.Param;
			// The button's DataContext is its row, and the row's position in parameters is where
			// the move starts. For example, the row at index 2 moves to index 1.
			var index_plus_one = viewModel.parameters.IndexOf(param);
			viewModel.MoveParam(index_plus_one, index_plus_one - 1);
		}

		/// <summary>
		/// パラメータリストの行を下に移動
		/// </summary>
		private void OnClickDownParameter(object sender, RoutedEventArgs e)
		{
			var button_ctrl = sender as Control;
			var param = button_ctrl.DataContext as SsoWebViewModel.Param;
			var index_plus_one = viewModel.parameters.IndexOf(param);
			viewModel.MoveParam(index_plus_one, index_plus_one + 1);
		}

		/// <summary>
		/// パラメータリストの行を削除
		/// </summary>
		private void OnClickDeleteParameter(object sender, RoutedEventArgs e)
		{
			var button_ctrl = sender as Control;
			var param = button_ctrl.DataContext as SsoWebViewModel.Param;
			// Removes the row from the working copy only.
			viewModel.RemoveParam(param);
		}

		/// <summary>
		/// パラメータリストの値取得ボタンクリック
		/// </summary>
		private void OnClickValueButton1(object sender, RoutedEventArgs e)
		{
			var button_ctrl = sender as Control;
			var param = button_ctrl.DataContext as SsoWebViewModel.Param;
			// Only Username and Password rows have a value picker. For any other row type this
			// button does nothing.
			if (param.IsUsername())
			{
				OpenUserListWindow(param);
			}
			else if (param.IsPassword())
			{
				OpenRandamPasswordGenerator(param);
			}
		}

		/// <summary>
		/// オプション設定ボタンクリック
		/// </summary>
		private void OnClickOptionSettingsButton(object sender, RoutedEventArgs e)
		{
			// The result of ShowDialog is not needed here, because OptionWindow writes straight
			// into viewModel when OK is pressed.
			var dialog = new OptionWindow(viewModel);
			dialog.Owner = this;
			dialog.ShowDialog();
		}

		/// <summary>
		/// パラメータリストに空行を追加ボタンクリック
		/// </summary>
		private void OnClickAddParameterButton(object sender, RoutedEventArgs e)
		{
			viewModel.AddEmptyParam();
		}

		/// <summary>
		/// 初期状態に戻すボタンクリック
		/// </summary>
		private void OnClickResetButton(object sender, RoutedEventArgs e)
		{
			// This clears every row in the copy. The Username and Password starter rows are added
			// only on load, so after a reset the list stays empty until rows are added again.
			viewModel.ClearParams();
		}

		/// <summary>
		/// OKボタンクリック
		/// </summary>
		private void OnClickOkButton(object sender, RoutedEventArgs e)
		{
			// When rows are invalid, the warning is shown, the window stays open and nothing is
			// copied back.
			if (!viewModel.IsParamsValid())
			{
				WarnValidationError.Visibility = Visibility.Visible;
				return;
			}
			// The parent's rows are replaced completely. The rows are added as the same objects,
			// not clones, so after OK the parent and this window's copy share them.
			parentModel.ClearParams();
			foreach (var item in viewModel.parameters)
			{
				parentModel.AddParam(item);
			}

			parentModel.sso_always.Value = viewModel.sso_always.Value;
			parentModel.option_flags.Value = viewModel.option_flags.Value;

			// Setting DialogResult closes the window, and the caller's ShowDialog returns true.
			this.DialogResult = true;
		}

		/// <summary>
		/// キャンセルボタンクリック
		/// </summary>
		private void OnClickCancelButton(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// ユーザー名選択ウィンドウ起動
		/// </summary>
		private void OpenUserListWindow(SsoWebViewModel.Param param)
		{
			var target_window = new UserListWindow(UserListWindow.Type.SSoWeb);
			target_window.Owner = Application.Current.MainWindow;
			// The dialog is shown only when there are users to choose from. Either way,
			// target_window is closed at the end.
			if (target_window.Count > 0)
			{
				if (target_window.ShowDialog() == true)
				{
					// The chosen user's password goes only into the first Password row. For
					// example, with rows Username, Password, Password, only the second row
					// changes.
					param.value.Value = target_window.SelectedUserName;
					foreach (var item in viewModel.parameters)
					{
						if (item.IsPassword())
						{
							item.value.Value = target_window.SelectedPassword;
							break;
						}
					}
				}
			}
			target_window.Close();
		}

		/// <summary>
		/// ランダムパスワード生成起動
		/// </summary>
		private void OpenRandamPasswordGenerator(SsoWebViewModel.Param param)
		{
			var target_window = new RandPwdGeneratorWindow();
			target_window.Owner = Application.Current.MainWindow;
			// Only an explicit false result skips the update.
			if (target_window.ShowDialog() == false)
			{
				return;
			}
			param.value.Value = target_window.GetPassword();
		}

		/// <summary>
		/// 最小化ボタンクリック
		/// </summary>
		private void OnClickMinimizeButton(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// 最大化ボタンクリック
		/// </summary>
		private void OnClickMaximizeButton(object sender, RoutedEventArgs e)
		{
			WindowSizeControl(sender, e);
		}

		/// <summary>
		/// 閉じるボタンクリック
		/// </summary>
		private void OnClickCloseButton(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// 上部タイトルバードラッグ移動
		/// </summary>
		private void OnMouseDownHeader(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (e.ClickCount == 1)
				{
					this.DragMove();
				}
				if (e.ClickCount == 2)
				{
					WindowSizeControl(sender, e);
				}
			}
		}

		/// <summary>
		/// ウィンドウサイズ調整
		/// </summary>
		private void WindowSizeControl(object sender, RoutedEventArgs e)
		{
			// ウィンドウ状態による処理
			if (this.WindowState == WindowState.Maximized)
			{ // 最大化 → 元に戻す
				// Returning to normal size leaves MaxWidth and MaxHeight at the values set when
				// the window was maximized.
				this.WindowState = WindowState.Normal;
			}
			else
			{   // 通常 → 最大化
				// Limits the maximized size to the work area, which is the screen without the
				// taskbar, plus one shadow thickness, and sets the limit just before maximizing.
				this.MaxWidth = System.Windows.SystemParameters.WorkArea.Width + PwdMgrSettings.Themes.ShadowFrame.SHADOW_THICKNESS;
				this.MaxHeight = System.Windows.SystemParameters.WorkArea.Height + PwdMgrSettings.Themes.ShadowFrame.SHADOW_THICKNESS;
				this.WindowState = WindowState.Maximized;
			}
		}

		/// <summary>
		/// コンボボックスロード完了
		/// </summary>
		private void OnLoadedActionTypeComboBox(object sender, RoutedEventArgs e)
		{
			var combobox = sender as ComboBox;
			var param = combobox.DataContext as SsoWebViewModel.Param;
			// 先頭アイテムのコンボボックスにフォーカス当てる
			if (viewModel.parameters.IndexOf(param) != 0)
			{
				return;
			}
			combobox.Focus();
		}

		/// <summary>
		/// コマンドのEsc押下処理
		/// </summary>
		private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// ListViewにフォーカスが当たったとき
		/// </summary>
		private void ListView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Reacts only when focus is about to land on a ContentControl itself. Focus goes to
			// the first row's ComboBox instead (row 0, column 0), and marking the event handled
			// cancels the original focus change.
			if (e.OriginalSource.GetType() != typeof(System.Windows.Controls.ContentControl))
			{
				return;
			}
			var control = ListViewHelper.GetListViewItemControl<ComboBox>(ParamListView, 0, 0);
			control.Focus();
			e.Handled = true;
		}

		/// <summary>
		/// ComboBoxItemのPreviewKeyDown
		/// </summary>
		private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Tab is marked handled, so pressing Tab while a ComboBoxItem has focus does nothing.
			if (e.Key == Key.Tab)
			{
				e.Handled = true;
			}
		}
	}
}
