// Stands in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack, not
// served): the members 004's InstallDirDlgViewModel uses, which always picks a folder. The work goes to
// WPF's Microsoft.Win32.OpenFolderDialog, or on the .NET Framework (whose WPF has no folder dialog) to
// Windows Forms' FolderBrowserDialog.
using System.IO;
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

    public class CommonOpenFileDialog : System.IDisposable
    {
        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        /// <summary>The chosen folder, set when ShowDialog returns Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
#if NETFRAMEWORK
            // It has no title and no default: it shows Title as its description and opens at DefaultDirectory
            // when InitialDirectory does not exist. Its owner is the active window.
            var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title, SelectedPath = Directory.Exists(InitialDirectory) ? InitialDirectory : DefaultDirectory };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.SelectedPath;
#else
            var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory, DefaultDirectory = DefaultDirectory };
            if (dialog.ShowDialog(owner) != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FolderName;
#endif
            return CommonFileDialogResult.Ok;
        }

        /// <summary>The real dialog frees its native dialog here; this one holds nothing between calls.</summary>
        public void Dispose()
        {
        }
    }
}
