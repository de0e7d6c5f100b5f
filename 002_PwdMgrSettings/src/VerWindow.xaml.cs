using System.Reflection;
using System.Windows;
using PwdMgrSettings.Data;

namespace PwdMgrSettings
{
    /// <summary>
    /// The program's version, the privacy policy and the licences of the libraries it uses.
    /// </summary>
    public partial class VerWindow : Window
    {
        private readonly Themes.ShadowFrame shadowFrame;

        public VerWindow()
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void OnClickPrivacyPolicy(object sender, RoutedEventArgs e)
        {
            ProcessCtrl.OpenWebSite(Properties.Resources.RcStrPrivacyPolicyUrl);
        }

        private void OnClickOSLibrary(object sender, RoutedEventArgs e)
        {
            var window = new OSLibraryWindow { Owner = this };
            window.ShowDialog();
        }
    }
}
