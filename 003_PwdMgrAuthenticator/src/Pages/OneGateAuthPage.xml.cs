/*
 * Runs a login page that asks for a OneGate user name and leaves the actual sign-in to whoever
 * subscribes to its events. On load it fills in the name from SettingsCtrl and enables OK only
 * while the name is non-empty. Pressing OK disables the button and raises OnOkEvent; the owner can
 * then read the name with GetOneGateUserName and report progress through SetStatusMessage and
 * SetErrorMessage. The switch-login-type control appears only when the settings allow temporary
 * passwords or deactivation codes. Using it saves the typed name to the settings before raising
 * OnChangeLoginType.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using PwdMgrAuthenticator.Data;
using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator.Pages
{
    public partial class OneGateAuthPage : Page
    {
        public delegate void OkEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// This page always passes true for the bool.
        /// </summary>
        public delegate void ChangeLoginTypeHandler(object sender, RoutedEventArgs e, bool ctrlcode);

        public event OkEventHandler OnOkEvent;
        public event ChangeLoginTypeHandler OnChangeLoginType;

        public OneGateAuthPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);

            // Both message areas start hidden and empty.
            SetStatusMessage(string.Empty);
            SetErrorMessage(string.Empty, string.Empty);
        }

        /// <summary>
        /// ページ遷移が完了した時の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Show OneGate authentication page.");
            // OK stays disabled until the stored name is in place and has been checked.
            OkButton.IsEnabled = false;

            var settings = SettingsCtrl.GetInstance();
            // Fills in the last saved name, including one saved by OnClickChangeLoginType before
            // the page was left.
            OneGateUserName.Text = settings.LastLoggedinOneGateUserId;
            OneGateUserName.Focus();

            OkButton.IsEnabled = IsEnabledOkButton();
            // Hidden rather than Collapsed, so the layout keeps the space for it.
            ChangeLoginType.Visibility = settings.EnableTempPassword || settings.EnableDeactiveCode ? Visibility.Visible : Visibility.Hidden;
            // The second argument of Trace.WriteLine is a category, so each line logs the value
            // followed by its label.
            Trace.WriteLine(settings.LastLoggedinOneGateUserId, " LastLoggedinOneGateUserId");
            Trace.WriteLine(settings.EnableTempPassword, " EnableTempPassword");
            Trace.WriteLine(settings.EnableDeactiveCode, " EnableDeactiveCode");
        }

        /// <summary>
        /// ページ遷移前の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void Init()
        {
            // Clears only the error area; the status message and the typed name are left as they
            // are.
            SetErrorMessage(string.Empty, string.Empty);
        }

        public string GetOneGateUserName()
        {
            return OneGateUserName.Text;
        }

        public void SetStatusMessage(string msg)
        {
            if(string.IsNullOrEmpty(msg))
            { 
                StatusMessage.Visibility = Visibility.Hidden;
                StatusMessage.Text = string.Empty;
            }
            else
            { 
                StatusMessage.Visibility = Visibility.Visible;
                StatusMessage.Text = msg;
            }
        }

        public void SetErrorMessage(string msg, string detail)
        {
            // An empty msg hides the detail line too, even when a detail is given.
            if (string.IsNullOrEmpty(msg))
            {
                ErrorMessage.Visibility = Visibility.Hidden;
                ErrorMessage.Text = string.Empty;

                DetailErrorMessage.Visibility = Visibility.Hidden;
                DetailErrorMessage.Text = string.Empty;
                DetailErrorMessage.ToolTip = string.Empty;
            }
            else
            {
                ErrorMessage.Visibility = Visibility.Visible;
                ErrorMessage.Text = msg;

                if (string.IsNullOrEmpty(detail))
                {
                    DetailErrorMessage.Visibility = Visibility.Hidden;
                    DetailErrorMessage.Text = string.Empty;
                    DetailErrorMessage.ToolTip = string.Empty;
                }
                else
                {
                    DetailErrorMessage.Visibility = Visibility.Visible;
                    DetailErrorMessage.Text = detail;
                    // The tooltip repeats the detail so the full text can be read on hover.
                    DetailErrorMessage.ToolTip = detail;
                }
            }
        }

        private bool IsEnabledOkButton()
        {
            // Any non-empty text counts, including text made only of spaces.
            return (OneGateUserName.Text.Length > 0);
        }

        private void OnChangeInput(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = IsEnabledOkButton();
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            if(OnOkEvent == null)
            { 
                // With no subscriber the click does nothing and OK stays enabled.
                return;
            }

            // Disabled before raising the event so repeated clicks cannot raise it again; only an
            // input change or a new load enables it again.
            OkButton.IsEnabled = false;
            OnOkEvent.Invoke(sender, e);
        }

        private void OnClickChangeLoginType(object sender, RoutedEventArgs e)
        {
            if(OnChangeLoginType == null)
            { 
                return;
            }
            // Saved so that Page_Loaded can restore the typed name when this page is shown again.
            SettingsCtrl.GetInstance().LastLoggedinOneGateUserId = OneGateUserName.Text;
            OnChangeLoginType(sender, e, true);
        }
    }
}
