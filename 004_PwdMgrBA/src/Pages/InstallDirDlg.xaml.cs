/*
 * Install-folder page. It allows Back, Next and Cancel and shares one InstallDirDlgViewModel
 * between the path box and the browse button.
 */
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;

namespace PwdMgrBA.Pages
{
	/// <summary>
	/// InstallDirDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class InstallDirDlg : Page
	{
        private InstallDirDlgViewModel ViewModel;

        /// <summary>
        /// Default Ctor
        /// </summary>
        public InstallDirDlg()
        {
            this.ViewModel = new InstallDirDlgViewModel();
            this.DataContext = new PageProperties();
            this.Resources.MergedDictionaries.Add(Localize.Language);
            this.Resources.MergedDictionaries.Add(SetStyle.SetStyles());
            (this.DataContext as PageProperties).CanBack = true;
            (this.DataContext as PageProperties).CanNext = true;
            (this.DataContext as PageProperties).CanCancel = true;
            InitializeComponent();
            this.FontFamily = new System.Windows.Media.FontFamily(Localize.GetStringResources("BaseFontFamiry"));
            this.FontSize = double.Parse(Localize.GetStringResources("BaseFontSize"));
            // The page's DataContext stays PageProperties for the wizard buttons, so both controls
            // get the view model directly. Sharing it lets a folder picked with the button appear
            // in the box.
            this.installdir.DataContext = this.ViewModel;
            this.change.DataContext = this.ViewModel;
		}
	}
}
