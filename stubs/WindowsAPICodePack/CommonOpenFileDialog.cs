// Stands in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack, not
// served): the members 004's InstallDirDlgViewModel uses, handing the work to WPF's
// Microsoft.Win32.OpenFolderDialog (or OpenFileDialog when IsFolderPicker is false).
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        /// <summary>The chosen folder (or file), set when ShowDialog returns Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            CommonItemDialog dialog = IsFolderPicker ? new OpenFolderDialog() : new OpenFileDialog();
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            dialog.DefaultDirectory = DefaultDirectory;
            if (dialog.ShowDialog(owner) != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
