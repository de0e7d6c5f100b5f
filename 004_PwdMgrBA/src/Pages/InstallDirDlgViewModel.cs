/*
 * Backs the install-folder box and its browse button. The path starts at
 * MainWindow.DefaultInstallRoot, and every change is copied to the main window and announced to
 * bindings.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;


namespace PwdMgrBA.Pages
{
	/// <summary>
	/// InstallDirDlgViewModel
	/// </summary>
	public class InstallDirDlgViewModel : PropertyNotifyBase
	{
		private string installDir;
		private ICommand changeCommand;

		/// <summary>
		/// Default constructor
		/// </summary>
		public InstallDirDlgViewModel()
		{
		}       
		/// <summary>
		/// インストールのフルパス
		/// </summary>
		public string InstallDir
		{
			get
            {
                // Until set, the getter caches the default root in the field without going through
                // the setter, so the main window is not written at that point.
                if (installDir == null)
                {
                    installDir = MainWindow.DefaultInstallRoot;
                }
				return installDir;
			}
            set
			{
				if (installDir != value)
				{
					installDir = value;
                    PwdMgrBA.mainWindow.InstallDir = value;
					OnPropertyChanged("InstallDir");
				}
			}
		}

		/// <summary>
		/// [...]ボタンのコマンド
		/// </summary>
		public ICommand ChangeCommand
		{
			get
			{
				if (changeCommand == null)
				{
					// Built on first use and reused; the command parameter is ignored.
					changeCommand = new RelayCommand((param) => this.GoChange());
				}
				return changeCommand;
			}
		}

		/// <summary>
		/// 「インストール先」[..]クリック時の処理
		/// </summary>
		public void GoChange()
		{
			CommonOpenFileDialog folderPicker = new CommonOpenFileDialog
			{
				IsFolderPicker = true,
				Title = Localize.GetStringResources("BrowseDlg_DlgTitle"),
				InitialDirectory = InstallDir,
				DefaultDirectory = System.Environment.ExpandEnvironmentVariables("%ProgramW6432%"),
			};

			// ダイアログを表示する
			if (folderPicker.ShowDialog(PwdMgrBA.mainWindow) == CommonFileDialogResult.Ok)
			{
				// A backslash is appended, so picking C:\Tools gives C:\Tools\. Assigning through
				// the setter updates the main window and the box.
				InstallDir = folderPicker.FileName + "\\";
			}
			folderPicker.Dispose();
		}
	}
}
