using System.Windows;
using System.Windows.Documents;
using PwdMgrSettings.Data;

namespace PwdMgrSettings
{
    /// <summary>
    /// Links to the browser extensions that the web sign-on needs.
    /// </summary>
    public partial class EnvWindow : Window
    {
        private readonly Themes.ShadowFrame shadowFrame;

        public EnvWindow()
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
        }

        private void OnClickLink(object sender, RoutedEventArgs e)
        {
            ProcessCtrl.OpenWebSite((string)((Hyperlink)sender).Tag);
        }
    }
}
