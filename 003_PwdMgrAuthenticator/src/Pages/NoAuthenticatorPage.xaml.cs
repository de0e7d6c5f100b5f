/*
 * Displays a page whose only behaviour is an error text line that starts empty and hidden and
 * appears when a caller passes a message to SetErrorMessage.
 */
using System.Windows;
using System.Windows.Controls;

using PwdMgrAuthenticator.Data;
using PwdMgrAuthenticator.Properties;

namespace PwdMgrAuthenticator.Pages
{
    public partial class NoAuthenticatorPage : Page
    {
        public NoAuthenticatorPage()
        {
            InitializeComponent();
            // The load and unload handlers are registered but have empty bodies.
            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);

            ErrorMessage.Text = string.Empty;
            ErrorMessage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ページ遷移が完了した時の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// ページ遷移前の処理.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void SetErrorMessage(string msg)
        {
            // Shows the line even for an empty message; nothing in this class hides it again.
            ErrorMessage.Visibility = Visibility.Visible;
            ErrorMessage.Text = msg;
        }
    }
}
