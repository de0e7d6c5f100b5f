/*
 * Lets the user pick a backup file and enter its password, confirms that the current personal
 * settings will be replaced, and then has BackupCtrl restore them. The file box starts at the
 * backup name inside the last output folder, where the backup window writes. A missing file is
 * reported before the user is asked to confirm, and any exception during the restore is shown as
 * an error message.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using PwdMgrSettings.Data;

namespace PwdMgrSettings
{
    /// <summary>
    /// Reads a backup file with its password and replaces the personal settings with it.
    /// ShowDialog returns true when they have been restored.
    /// </summary>
    public partial class PersonalAppRestoreWindow : Window
    {
        private readonly Themes.ShadowFrame shadowFrame;

        public PersonalAppRestoreWindow()
        {
            InitializeComponent();
            // Combining the last output folder with the fixed backup name points at the file a
            // backup there would have written.
            BackupFile.Text = Path.Combine(SettingsCtrl.GetInstance().GetCurrentOutputDir(), BackupCtrl.BACKUP_FILE_NAME);
            Owner = Application.Current.MainWindow;
            shadowFrame = new Themes.ShadowFrame(this);
        }

        /// <summary>
        /// OK needs a password and a file.
        /// </summary>
        private void OnChangePassword(object sender, RoutedEventArgs e)
        {
            // Evaluated when the password text changes.
            OkButton.IsEnabled = RestorePassword.Text.Length > 0 && BackupFile.Text.Length > 0;
        }

        private void OnClickSelectFile(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = Properties.Resources.RcStrBackupFileSelectionDlgTitle,
                Filter = Properties.Resources.RcStrBackupFileSelectionDlgExt,
                FileName = BackupFile.Text,
            };
            if (dialog.ShowDialog(this) == true)
            {
                BackupFile.Text = dialog.FileName;
            }
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // File.Exists is also false for paths that cannot be accessed, which are then reported
            // as missing.
            if (!File.Exists(BackupFile.Text))
            {
                MsgBoxWindow.ShowErrorMessage(this, Properties.Resources.RcStrErrorMsgNoFileExists, BackupFile.Text);
                return;
            }
            // Nothing is restored unless the user answers OK to the warning.
            if (MsgBoxWindow.ConfirmMessageBox(this, Properties.Resources.RcStrWarningMsgRestorePersonalSettings) != MessageBoxResult.OK)
            {
                return;
            }
            try
            {
                // On false the window stays open so the user can try another password or file.
                if (BackupCtrl.RestorePersonalSettings(BackupFile.Text, RestorePassword.Text))
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MsgBoxWindow.ShowErrorMessage(this, Properties.Resources.RcStrMsgPersonalSettingsRestoreFailed, ex.Message);
            }
        }
    }
}
