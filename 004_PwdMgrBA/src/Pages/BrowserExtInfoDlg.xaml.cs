/*
 * Wizard page that only shows information. It loads the localized strings and styles, allows Next
 * through its page properties and also enables the main window's next button directly, and opens
 * clicked links with Utility.OpenWebSite.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace PwdMgrBA.Pages
{
    public partial class BrowserExtInfoDlg : Page
    {
        public BrowserExtInfoDlg()
        {
            this.Resources.MergedDictionaries.Add(Localize.Language);
            this.Resources.MergedDictionaries.Add(SetStyle.SetStyles());

            DataContext = new PageProperties();
            (DataContext as PageProperties).CanNext = true;
            PwdMgrBA.mainWindow.next.IsEnabled = true;
            InitializeComponent();

            this.FontFamily = new System.Windows.Media.FontFamily(Localize.GetStringResources("BaseFontFamiry"));
            this.FontSize = double.Parse(Localize.GetStringResources("BaseFontSize"));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Utility.OpenWebSite(e.Uri.ToString());
            // Marking the event handled keeps the page's navigation host from also acting on the
            // link.
            e.Handled = true;
        }
    }
}
