/*
 * Shows a custom modal message box that works like the standard MessageBox. A caller creates a
 * window, and DoModal or DoAutoCloseModal sets the text, the icon and the visible buttons, may
 * start a DispatcherTimer, then waits in ShowDialog until the window closes. The button handlers,
 * the close button and the timer tick all write the shared result_ field and then close the
 * window. The Do method returns that field once ShowDialog returns. btn_ records which button set
 * was asked for, so the handlers can turn the same buttons into OK, Yes, No or Cancel. The static
 * Show methods are the usual entry points and choose the labels and the button set.
 */
using System.Windows;
using System.Windows.Input;

using Button = System.Windows.Controls.Button;

using PwdMgrAuthenticator.Data;
using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator
{
    /// <summary>
    /// MsgBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MsgBoxWindow : Window
    {
        /// <summary>
        /// The answer handed back to the caller. Each Do method resets it to Cancel, so closing
        /// with the title close button or by timeout reports Cancel.
        /// </summary>
        private MessageBoxResult result_;
        /// <summary>
        /// The requested button set; the click handlers read it to decide which result a press
        /// means.
        /// </summary>
        private MessageBoxButton btn_;

        public MsgBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up and shows the dialog and waits until it closes. timeout is in seconds, and zero
        /// or less means no auto close. buttonLabel2 is used only for YesNoCancel.
        /// </summary>
        public MessageBoxResult DoModal(Window owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, string buttonLabel1, string buttonLabel2, int timeout)
        {
            this.Owner = owner;
            result_ = MessageBoxResult.Cancel;
            btn_ = button;
            MessageText.Text = messageBoxText;

            // show area
            ButtonArea.Visibility = Visibility.Visible;
            // Taller than the 140 used by DoAutoCloseModal because the button row is visible here.
            this.Height = 180;

            // set button labels
            if (btn_ == MessageBoxButton.OK)
            {
                // OK
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;

                // OK offers a single button, so both the second button and Cancel stay hidden.
                Button2.Visibility = Visibility.Hidden;

                ButtonCancel.Visibility = Visibility.Hidden;
            }
            else if (btn_ == MessageBoxButton.OKCancel)
            {
                // OK Cancel
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;

                Button2.Visibility = Visibility.Hidden;

                // OKCancel uses Button1 plus the Cancel button, and pressing Cancel yields Cancel.
                ButtonCancel.Visibility = Visibility.Visible;
            }
            else if (btn_ == MessageBoxButton.YesNo)
            {
                // YES NO
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;

                // YesNo also hides Button2; the Cancel button stands in for No, because
                // OnClickButtonCancel maps it to No for this set.
                Button2.Visibility = Visibility.Hidden;

                ButtonCancel.Visibility = Visibility.Visible;
            }
            else if (btn_ == MessageBoxButton.YesNoCancel)
            {
                // YES NO CANCEL
                Button1.Content = buttonLabel1;
                Button1.Visibility = Visibility.Visible;

                // Only YesNoCancel shows the second button, which OnClickButton2 turns into No.
                Button2.Content = buttonLabel2;
                Button2.Visibility = Visibility.Visible;

                ButtonCancel.Visibility = Visibility.Visible;
            }
            MessageIcon.Source = StaticImages.GetIcon(icon);

            System.Windows.Threading.DispatcherTimer timer = null;
            if (timeout > 0)
            {
                timer = new System.Windows.Threading.DispatcherTimer();
                // TimeSpan(0, 0, timeout) means hours, minutes, seconds, so timeout 30 waits 30
                // seconds before AutoCloseEvents closes the dialog with Cancel.
                timer.Interval = new System.TimeSpan(0, 0, timeout);
                timer.Tick += new System.EventHandler(AutoCloseEvents);
                timer.Start();
            }

            // Waits here until a click handler, the close button or the timer calls Close.
            this.ShowDialog();

            if (timer != null)
            {
                // Stops the timer once the dialog is gone so a later tick cannot call Close again.
                timer.Stop();
                timer = null;
            }

            return result_;
        }

        /// <summary>
        /// auto close only modal
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="messageBoxText"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public MessageBoxResult DoAutoCloseModal(Window owner, string messageBoxText, MessageBoxImage icon, int timeout)
        {
            this.Owner = owner;
            result_ = MessageBoxResult.Cancel;
            // btn_ is given OK so it has a defined value. With every button hidden no click
            // handler can run, so the returned result is Cancel.
            btn_ = MessageBoxButton.OK;
            MessageText.Text = messageBoxText;

            // hide button and buttons area
            Button1.Visibility = Visibility.Hidden;
            Button2.Visibility = Visibility.Hidden;
            ButtonCancel.Visibility = Visibility.Hidden;
            ButtonArea.Visibility = Visibility.Hidden;
            // Shorter than the 180 in DoModal because the button row is hidden.
            this.Height = 140;

            MessageIcon.Source = StaticImages.GetIcon(icon);

            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            // Unlike DoModal, this always closes by itself: a timeout of 0 or -1 still closes
            // after 3 seconds.
            timer.Interval = new System.TimeSpan(0, 0, (timeout > 0) ? timeout : 3); // default 3 sec
            timer.Tick += new System.EventHandler(AutoCloseEvents);
            timer.Start();

            this.ShowDialog();

            timer.Stop();

            return result_;
        }

        /// <summary>
        /// 自動クローズ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoCloseEvents(object sender, System.EventArgs e)
        {
            // Tick handler shared by both Do methods; a timeout is always reported as Cancel.
            result_ = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Mouseイベントエリア
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mouse_OnDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only on a single left click, since DragMove needs the left button
            // held down; ClickCount 1 leaves double clicks out.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// クローズボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_OnClose(object sender, RoutedEventArgs e)
        {
            // Leaves result_ at the Cancel set by the Do method.
            this.Close();
        }

        /// <summary>
        /// 最小化ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_OnMinimize(object sender, RoutedEventArgs e)
        {
            // The dialog only minimizes; ShowDialog keeps waiting until the window is closed.
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// OK / YES
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickButton1(object sender, RoutedEventArgs e)
        {
            // Button1 means Yes for the YesNo and YesNoCancel sets and OK for OK and OKCancel.
            if (btn_ == MessageBoxButton.YesNo || btn_ == MessageBoxButton.YesNoCancel)
            {
                result_ = MessageBoxResult.Yes;
            }
            else
            {
                result_ = MessageBoxResult.OK;
            }
            this.Close();
        }

        /// <summary>
        /// NO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickButton2(object sender, RoutedEventArgs e)
        {
            // Ignored unless the set is YesNoCancel, the only set where Button2 is visible.
            if (btn_ == MessageBoxButton.YesNoCancel)
            {
                result_ = MessageBoxResult.No;
                this.Close();
            }
        }

        /// <summary>
        /// CANCEL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickButtonCancel(object sender, RoutedEventArgs e)
        {
            // In a YesNo set the Cancel button is the No answer; in OKCancel and YesNoCancel it
            // stays Cancel.
            if (btn_ == MessageBoxButton.YesNo)
            {
                result_ = MessageBoxResult.No;
            }
            else
            {
                result_ = MessageBoxResult.Cancel;
            }
            this.Close();
        }

        public static MessageBoxResult ShowErrorMessage(Window owner, string messageBoxText, string detail = null, int timeout = 0)
        {
            MsgBoxWindow msgbox = new();
            // Appends detail after a blank line when present, so "Login failed" and "timeout"
            // become "Login failed\n\ntimeout". Shows one OK button, and with timeout 0 there is
            // no auto close.
            return msgbox.DoModal(owner,
                                  string.IsNullOrEmpty(detail) ? messageBoxText : messageBoxText + "\n\n" + detail,
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Error,
                                  Properties.Resources.RcStrButtonOK,
                                  null,
                                  timeout);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, int timeout = 0)
        {
            MsgBoxWindow msgbox = new();
            // YesNoCancel shows Button2 as well, so its first two buttons read Yes and No.
            bool yesNoCancel = (button == MessageBoxButton.YesNoCancel);
            // Other sets get the OK label on Button1 and no second label; for YesNo the Cancel
            // button still returns No.
            return msgbox.DoModal(owner,
                                  messageBoxText,
                                  button,
                                  icon,
                                  yesNoCancel ? Properties.Resources.RcStrButtonYes : Properties.Resources.RcStrButtonOK,
                                  yesNoCancel ? Properties.Resources.RcStrButtonNo : null,
                                  timeout);
        }

        public static MessageBoxResult ShowDeactivationCodeConfirmMessageBox(Window owner, int timeout = 30)
        {
            MsgBoxWindow msgbox = new();
            // Asks a YesNo question: Button1 returns Yes and the Cancel button returns No. After
            // the default 30 seconds the dialog closes and returns Cancel.
            return msgbox.DoModal(owner,
                                  Properties.Resources.RcStrMsgDeactivationCodeFound,
                                  MessageBoxButton.YesNo,
                                  MessageBoxImage.Question,
                                  Properties.Resources.RcStrButtonOK,
                                  null,
                                  timeout);
        }

        public static MessageBoxResult ShowAutoCloseMessage(Window owner, string messageBoxText, string detail, MessageBoxImage icon, int timeout)
        {
            MsgBoxWindow msgbox = new();
            // Joins the detail the same way as ShowErrorMessage but shows no buttons through
            // DoAutoCloseModal, so it returns Cancel once the timer or the close button ends it.
            return msgbox.DoAutoCloseModal(owner,
                                           string.IsNullOrEmpty(detail) ? messageBoxText : messageBoxText + "\n\n" + detail,
                                           icon,
                                           timeout);
        }
    }
}
