/*
 * Lets the user pick an output folder and enter a password, then has BackupCtrl write the
 * encrypted personal settings there. The folder chosen is remembered as the current output
 * directory only after a backup succeeds.
 */
using System;
using System.IO;
using System.Windows;
using PwdMgrSettings.Data;

namespace PwdMgrSettings
{
    /// <summary>
    /// Writes the personal settings, encrypted with the password entered, to the backup file in
    /// the chosen folder. ShowDialog returns true when the file has been written.
    /// </summary>
    public partial class PersonalAppBackupWindow : Window
    {
        private readonly Themes.ShadowFrame shadowFrame;

        public PersonalAppBackupWindow()
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
            Owner = Application.Current.MainWindow;
            OutputDir.Text = SettingsCtrl.GetInstance().GetCurrentOutputDir();
        }

        private void OnChangePassword(object sender, RoutedEventArgs e)
        {
            // OK is enabled only when a password has been entered.
            OkButton.IsEnabled = BackupPassword.Text.Length > 0;
        }

        private void OnClickSelectFolder(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = Properties.Resources.RcStrSelectionOutputDirTitle,
                InitialDirectory = OutputDir.Text,
            };
            // A cancelled folder dialog leaves the current folder text unchanged.
            if (dialog.ShowDialog(this) == true)
            {
                OutputDir.Text = dialog.FolderName;
            }
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            try
            {
                string dir = OutputDir.Text;
                // Creates missing folders, parents included, and does nothing if the folder
                // exists; an invalid path throws and is reported below.
                Directory.CreateDirectory(dir);
                // On false the window stays open and no folder is remembered.
                if (!BackupCtrl.BackupPersonalSettings(this, dir, BackupPassword.Text))
                {
                    return;
                }
                SettingsCtrl.GetInstance().CurrentOutputDir = dir;
                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MsgBoxWindow.ShowErrorMessage(this, Properties.Resources.RcStrMsgPersonalSettingsBackupFailed, ex.Message);
            }
        }
    }
}
