/*
 * Shows a modal message dialog themed like the app, standing in for the standard message box: each
 * static helper makes a new window and calls DoModal or DoAutoCloseModal. Those set the text, icon
 * and visible buttons, and may start a timer that closes the window. Then they block in
 * ShowDialog. The click handlers write result_ before closing, and the caller gets that value.
 * result_ starts as Cancel, so closing by any other route (timer, close button, Escape) gives
 * Cancel. btn_ records which button layout was chosen, and the click handlers read it to pick the
 * result.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PwdMgrSettings.Data;
using PwdMgrSettings.Themes;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings
{
    /// <summary>
    /// MsgBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MsgBoxWindow : Window
    {
        private ShadowFrame shadowFrame;
        /// <summary>
        /// Result handed back to the caller. It is preset before each showing and overwritten by
        /// the button handlers.
        /// </summary>
        private MessageBoxResult result_;
        private MessageBoxButton btn_;

        /// <summary>
        /// Static command shared by every instance. The constructor adds the Escape gesture only
        /// when none exists yet, so creating many windows does not stack duplicate gestures.
        /// </summary>
        public static RoutedCommand CommandCancel = new RoutedCommand();

        public MsgBoxWindow()
        {
            InitializeComponent();
            shadowFrame = new ShadowFrame(this);

            if (CommandCancel.InputGestures.Count == 0)
            {
                CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            }
        }

        /// <summary>
        /// Blocks until the window closes. For OK, OKCancel and YesNo only Button1 is labelled;
        /// buttonLabel2 is used only for YesNoCancel. Any other button value leaves the button
        /// visibility as set in markup.
        /// </summary>
        public MessageBoxResult DoModal(Window owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, string buttonLabel1, string buttonLabel2, int timeout)
        {
            Owner = owner;
            result_ = MessageBoxResult.Cancel;

            btn_ = button;
            MessageText.Text = messageBoxText;
            ControlButtonArea.Visibility = Visibility.Visible;
            ButtonArea.Visibility = Visibility.Visible;
            // The full dialog with buttons is 180 high; the auto-close variant uses 140.
            Height = 180;

            if (btn_ == MessageBoxButton.OK)
            {
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;
                Button2.Visibility = Visibility.Collapsed;
                ButtonCancel.Visibility = Visibility.Collapsed;
            }
            else if (btn_ == MessageBoxButton.OKCancel)
            {
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;
                Button2.Visibility = Visibility.Collapsed;
                ButtonCancel.Visibility = Visibility.Visible;
            }
            else if (btn_ == MessageBoxButton.YesNo)
            {
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;
                Button2.Visibility = Visibility.Collapsed;
                ButtonCancel.Visibility = Visibility.Visible;
            }
            else if (btn_ == MessageBoxButton.YesNoCancel)
            {
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;
                Button2.Content = buttonLabel2;
                Button2.Visibility = Visibility.Visible;
                ButtonCancel.Visibility = Visibility.Visible;
            }

            MessageIcon.Source = StaticImages.GetIcon(icon);

            DispatcherTimer closeTimer = null;

            // A timeout of 0 or less means no timer, so the dialog waits for the user. With 5, the
            // window closes after 5 seconds and returns Cancel.
            if (timeout > 0)
            {
                closeTimer = new DispatcherTimer();
                // The TimeSpan(hours, minutes, seconds) form, so timeout is in whole seconds.
                closeTimer.Interval = new TimeSpan(0, 0, timeout);
                closeTimer.Tick += AutoCloseEvents;
                closeTimer.Start();
            }

            ShowDialog();

            // The timer is stopped once ShowDialog returns, so it cannot tick again after the
            // window has been closed by a button.
            if (closeTimer != null)
            {
                closeTimer.Stop();
                closeTimer = null;
            }

            return result_;
        }
        
        /// <summary>
        /// Button-free notification that always closes itself and always returns Cancel. There are
        /// no buttons to set any other result, though the close button in the title area can still
        /// close it early.
        /// </summary>
        public MessageBoxResult DoAutoCloseModal(Window owner, string messageBoxText, MessageBoxImage icon, int timeout)
        {
            Owner = owner;
            result_ = MessageBoxResult.Cancel;

            btn_ = MessageBoxButton.OK;
            MessageText.Text = messageBoxText;
            Button1.Visibility = Visibility.Collapsed;
            Button2.Visibility = Visibility.Collapsed;
            ButtonCancel.Visibility = Visibility.Collapsed;
            ControlButtonArea.Visibility = Visibility.Collapsed;
            ButtonArea.Visibility = Visibility.Collapsed;
            Height = 140;

            MessageIcon.Source = StaticImages.GetIcon(icon);

            var closeTimer = new DispatcherTimer();
            // A timeout of 0 or negative falls back to 3 seconds; for example, -1 gives 3 and 10
            // gives 10.
            closeTimer.Interval = new TimeSpan(0, 0, timeout > 0 ? timeout : 3);
            closeTimer.Tick += AutoCloseEvents;
            closeTimer.Start();

            ShowDialog();

            closeTimer.Stop();

            return result_;
        }

        private void AutoCloseEvents(object sender, EventArgs e)
        {
            // A timed close counts as Cancel even if the dialog only had an OK button.
            result_ = MessageBoxResult.Cancel;
            Close();
        }

        private void Mouse_OnDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single left click starts the drag; a double-click does not call DragMove.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Closes without changing result_, so the caller sees the preset Cancel.
        /// </summary>
        private void Button_OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_OnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnClickButton1(object sender, RoutedEventArgs e)
        {
            // For Yes/No layouts the first button means Yes; for OK and OKCancel it means OK.
            if (btn_ == MessageBoxButton.YesNo || btn_ == MessageBoxButton.YesNoCancel)
            {
                result_ = MessageBoxResult.Yes;
            }
            else
            {
                result_ = MessageBoxResult.OK;
            }
            Close();
        }

        private void OnClickButton2(object sender, RoutedEventArgs e)
        {
            // Button2 is shown only for YesNoCancel, so a click under any other layout is ignored
            // and the window stays open.
            if (btn_ == MessageBoxButton.YesNoCancel)
            {
                result_ = MessageBoxResult.No;
                Close();
            }
        }

        private void OnClickButtonCancel(object sender, RoutedEventArgs e)
        {
            // In the YesNo layout the cancel button stands for No; elsewhere it gives Cancel.
            if (btn_ == MessageBoxButton.YesNo)
            {
                result_ = MessageBoxResult.No;
            }
            else
            {
                result_ = MessageBoxResult.Cancel;
            }
            Close();
        }

        /// <summary>
        /// エラーメッセージを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <param name="messageBoxText">メッセージ文字列。</param>
        /// <param name="detail">補足メッセージ文字列。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ShowErrorMessage(Window owner, string messageBoxText, string detail = null, int timeout = 0)
        {
            var msgbox = new MsgBoxWindow();
            // A non-empty detail is joined below the message after a blank line.
            return msgbox.DoModal(
                owner,
                string.IsNullOrEmpty(detail) ? messageBoxText : messageBoxText + "\n\n" + detail,
                MessageBoxButton.OK,
                MessageBoxImage.Error,
                Properties.Resources.RcStrButtonOK,
                null,
                timeout
                );
            
        }

        /// <summary>
        /// MessageBox 同等の表示をしたメッセージダイアログを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <param name="messageBoxText">メッセージ文字列。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ShowMessageBox(Window owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, int timeout = 0)
        {
            var msgbox = new MsgBoxWindow();
            // Button1 always shows the OK label here, whatever button layout is passed.
            return msgbox.DoModal(owner, messageBoxText, button, icon, Properties.Resources.RcStrButtonOK, null, timeout);
        }

        /// <summary>
        /// 情報メッセージを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <param name="messageBoxText">メッセージ文字列。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ShowSimpleMessageBox(Window owner, string messageBoxText)
        {
            var msgbox = new MsgBoxWindow();
            return msgbox.DoModal(owner, messageBoxText, MessageBoxButton.OK, MessageBoxImage.None, Properties.Resources.RcStrButtonOK, null, 0);
        }

        /// <summary>
        /// 確認メッセージを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <param name="messageBoxText">メッセージ文字列。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ConfirmMessageBox(Window owner, string messageBoxText)
        {
            var msgbox = new MsgBoxWindow();
            return msgbox.DoModal(owner, messageBoxText, MessageBoxButton.OKCancel, MessageBoxImage.Warning, Properties.Resources.RcStrButtonOK, Properties.Resources.RcStrButtonCancel, 0);
        }

        /// <summary>
        /// シャットダウン時の保存確認メッセージを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ShowShutdownConfirmMessageBox(Window owner, int timeout = 0)
        {
            var msgbox = new MsgBoxWindow();
            // Button1 maps to Yes (save), Button2 to No (don't save) and the cancel button to
            // Cancel.
            return msgbox.DoModal(owner, Properties.Resources.RcStrMsgShutdownSaveConfirm, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, Properties.Resources.RcStrButtonSave, Properties.Resources.RcStrButtonNoSave, timeout);
        }

        /// <summary>
        /// 通知メッセージを表示する。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        /// <param name="messageBoxText">メッセージ文字列。</param>
        /// <param name="detail">補足メッセージ文字列。</param>
        /// <param name="icon">アイコン。</param>
        /// <param name="timeout">自動クローズのタイムアウト値(単位:秒[sec]。デフォルト3秒)。</param>
        /// <returns>ダイアログの戻り値。</returns>
        public static MessageBoxResult ShowAutoCloseMessage(Window owner, string messageBoxText, string detail, MessageBoxImage icon, int timeout)
        {
            var msgbox = new MsgBoxWindow();
            return msgbox.DoAutoCloseModal(owner, string.IsNullOrEmpty(detail) ? messageBoxText : messageBoxText + "\n\n" + detail, icon, timeout);
        }

        /// <summary>
        /// キャンセルコマンド実行時、キャンセルボタンが表示されていれば押下する。
        /// </summary>
        private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // In layouts without a cancel button, such as plain OK, Escape does nothing.
            if (ButtonCancel.Visibility != Visibility.Visible)
                return;

            // Raising Click on the button runs the same handler as a real press, so Escape gives
            // the same result as clicking cancel.
            ButtonCancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
    }
}
