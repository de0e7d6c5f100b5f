/*
 * Shows the SSO "always" switch and four bits of an integer option field from a SsoWebViewModel as
 * check boxes, and writes them back to that same model. Values are read on Loaded and written only
 * by OK. OK sets or clears just those four bits, so any other bits already in option_flags keep
 * their values. Cancel, close and minimize leave the model as it was.
 */
using PwdMgrSettings.Themes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PwdMgrSettings.Pages.SsoWeb
{
	/// <summary>
	/// OptionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionWindow : Window
	{
		/// <summary>
		/// The four values 32, 128, 256 and 512 are distinct powers of two, so each one tests or
		/// changes a single bit of option_flags.
		/// </summary>
		private const Int32 INPUT_ALL_MATCHINT_ELEMENTS = 32;
		private const Int32 FIRE_INPUT_EVENT = 128;
		private const Int32 EXEC_NEXT_ACTION_WHEN_NOT_FOUND = 256;
		private const Int32 SUBMIT_FORM_AUTOMATICALLY = 512;

		private ShadowFrame shadowFrame;
		/// <summary>
		/// The window edits this model in place. When OK is pressed, the new values are already in
		/// the model by the time ShowDialog returns to the caller.
		/// </summary>
		private SsoWebViewModel parentModel;

		public OptionWindow(SsoWebViewModel view_model)
		{
			InitializeComponent();
			shadowFrame = new PwdMgrSettings.Themes.ShadowFrame(this);
			parentModel = view_model;
			this.Loaded += new RoutedEventHandler(this.Window_OnLoaded);
		}

		/// <summary>
		/// オプションの取得
		/// </summary>
		private void Window_OnLoaded(object sender, EventArgs e)
		{
			SsoOptionAlways.IsChecked = parentModel.sso_always.Value;

			// For example, a flags value of 160 (128 + 32) checks Fire Input Event and Input All
			// Matching, and leaves the other two boxes unchecked.
			Int32 OPTIONS = parentModel.option_flags.Value;
			SsoOptionFireInputEvent.IsChecked = ((OPTIONS & FIRE_INPUT_EVENT) != 0);
			SsoOptionInputAllMatchingElemensts.IsChecked = ((OPTIONS & INPUT_ALL_MATCHINT_ELEMENTS) != 0);
			SsoOptionExecNextActionWhenNotFound.IsChecked = ((OPTIONS & EXEC_NEXT_ACTION_WHEN_NOT_FOUND) != 0);
			SsoOptionAutoSubmit.IsChecked = ((OPTIONS & SUBMIT_FORM_AUTOMATICALLY) != 0);
		}

		/// <summary>
		/// OKボタンクリック
		/// </summary>
		private void OnClickOkButton(object sender, RoutedEventArgs e)
		{
			// The cast to bool requires IsChecked to be non-null, which means each check box must
			// not be in the three-state indeterminate state.
			parentModel.sso_always.Value = (bool)SsoOptionAlways.IsChecked;

			// The current value is the starting point so that the other bits survive. For example,
			// 129 with Fire unchecked and Auto Submit checked gives 129 & ~128 = 1, then 1 | 512 =
			// 513.
			Int32 OPTIONS = parentModel.option_flags.Value;
			if ((bool)SsoOptionFireInputEvent.IsChecked)
			{
				OPTIONS |= FIRE_INPUT_EVENT;
			}
			else
			{
				OPTIONS &= ~FIRE_INPUT_EVENT;
			}
			if ((bool)SsoOptionInputAllMatchingElemensts.IsChecked)
			{
				OPTIONS |= INPUT_ALL_MATCHINT_ELEMENTS;
			}
			else
			{
				OPTIONS &= ~INPUT_ALL_MATCHINT_ELEMENTS;
			}
			if ((bool)SsoOptionExecNextActionWhenNotFound.IsChecked)
			{
				OPTIONS |= EXEC_NEXT_ACTION_WHEN_NOT_FOUND;
			}
			else
			{
				OPTIONS &= ~EXEC_NEXT_ACTION_WHEN_NOT_FOUND;
			}
			if ((bool)SsoOptionAutoSubmit.IsChecked)
			{
				OPTIONS |= SUBMIT_FORM_AUTOMATICALLY;
			}
			else
			{
				OPTIONS &= ~SUBMIT_FORM_AUTOMATICALLY;
			}
			parentModel.option_flags.Value = OPTIONS;

			// Setting DialogResult needs the window to have been opened with ShowDialog. The
			// caller's ShowDialog then returns true.
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// キャンセルボタンクリック
		/// </summary>
		private void OnClickCancelButton(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// ウィンドウドラッグ移動
		/// </summary>
		private void Mouse_OnDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is down, so the button state is checked
			// first. Double-clicks are ignored.
			if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
				this.DragMove();
		}

		/// <summary>
		/// 閉じるボタンクリック
		/// </summary>
		private void Button_OnClose(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// 最小化ボタンクリック
		/// </summary>
		private void Button_OnMinimize(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}
	}
}
