/*
 * Code-behind for a WPF page that switches between three displays: a progress indicator, an error
 * with a failure icon, and a warning with a different icon. Each Set method picks which of
 * ImagePanel and ProgressPanel is visible, then routes the texts through SetMessage, which shows
 * or hides ErrorInfoPanel. The constructor runs Clear after InitializeComponent, and Clear hides
 * all three panels, so the page stays blank until a Set method is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PwdMgrWebviewCore.Properties;

namespace PwdMgrWebviewCore
{
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Static, so every page instance shares one brush, and each construction replaces it;
        /// SetWarningMessage uses it to put back the normal text color after an error.
        /// </summary>
        static SolidColorBrush defaultBlush;

        public ProgressPage()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(Page_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(Page_Unloaded);
            Clear();
            defaultBlush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void SetProgress()
        {
            this.ImagePanel.Visibility = System.Windows.Visibility.Collapsed;
            this.ProgressPanel.Visibility = System.Windows.Visibility.Visible;
            SetMessage(string.Empty, string.Empty);
        }

        public void SetErrorMessage(string title, string message)
        {
            this.ImagePanel.Visibility = System.Windows.Visibility.Visible;
            this.ProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
            SetMessage(title, message);
            try
            {
                // The color is set before the image, so if the image fails to load the message
                // keeps its color; the catch only drops the icon.
                this.MessageSmall.Foreground = new SolidColorBrush(Color.FromRgb(198, 57, 95));
                this.ImagePanel.Source = new BitmapImage(new Uri("/PwdMgrWebviewCore;component/Resources/indicator_fail@2x.png", UriKind.Relative));
            }
            catch
            {
                this.ImagePanel.Source = null;
            }
        }

        public void SetWarningMessage(string title, string message)
        {
            this.ImagePanel.Visibility = System.Windows.Visibility.Visible;
            this.ProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
            SetMessage(title, message);
            try
            {
                this.MessageSmall.Foreground = defaultBlush;
                this.ImagePanel.Source = new BitmapImage(new Uri("/PwdMgrWebviewCore;component/Resources/indicator_nodevice@2x.png", UriKind.Relative));
            }
            catch
            {
                this.ImagePanel.Source = null;
            }
        }

        public void SetMessage(string title, string message)
        {
            // When both are empty the panel is hidden without clearing the texts, so text from an
            // earlier call stays in place, unseen. One non-empty value is enough to show both
            // lines, even if the other is blank.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(message))
            {
                this.ErrorInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            this.ErrorInfoPanel.Visibility = System.Windows.Visibility.Visible;
            this.MessageLarge.Text = title;
            this.MessageSmall.Text = message;
        }

        public void Clear()
        {
            this.MessageLarge.Text = string.Empty;
            this.MessageSmall.Text = string.Empty;
            this.ImagePanel.Visibility = System.Windows.Visibility.Collapsed;
            this.ProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.ErrorInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
