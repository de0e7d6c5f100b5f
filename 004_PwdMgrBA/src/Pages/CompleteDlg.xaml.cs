/*
 * Final wizard page. The constructor picks the title and description from Model.Result, and only
 * Finish is enabled. The Loaded handler then sets the main window's Tarminate flag. For any action
 * other than uninstall, with InstallAuth at 1 and a result of 0 or 3010, it checks the stored
 * tenant value. If that value is empty or missing, it starts the logon tool from the install
 * folder with --reset-host.
 */
using System;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;

namespace PwdMgrBA.Pages
{
    public partial class CompleteDlg : System.Windows.Controls.Page
    {
        public CompleteDlg()
        {

            this.Resources.MergedDictionaries.Add(Localize.Language);
            this.Resources.MergedDictionaries.Add(SetStyle.SetStyles());

            this.DataContext = new PageProperties();
            (this.DataContext as PageProperties).CanFinish = true;

            Loaded += OnLoaded;
            InitializeComponent();

            this.FontFamily = new System.Windows.Media.FontFamily(Localize.GetStringResources("BaseFontFamiry"));
            this.FontSize = double.Parse(Localize.GetStringResources("BaseFontSize"));

            // 0 and 3010 both get the normal exit text and 1602 gets the user-exit text. Every
            // other code, negative ones included, falls to the fatal-error text.
            switch (PwdMgrBA.Model.Result)
            {
                case 0:
                case 3010:
                    page_title.Text = Localize.GetStringResources("ExitDlg_PageTitle");
                    page_description.Text = Localize.GetStringResources("ExitDlg_Description");
                    break;

                case 1602:
                    page_title.Text = Localize.GetStringResources("UserExitDlg_PageTitle");
                    page_description.Text = Localize.GetStringResources("UserExitDlg_Description");
                    break;

                default:
                    page_title.Text = Localize.GetStringResources("FatalErrorDlg_PageTitle");
                    page_description.Text = Localize.GetStringResources("FatalErrorDlg_Description");
                    break;
            }

            PwdMgrBA.mainWindow.Focus();
        }

        private void OnLoaded(object s, System.Windows.RoutedEventArgs e)
        {
            // Set before any test, so every path through this handler leaves Tarminate true,
            // including uninstalls and failed results.
            PwdMgrBA.mainWindow.Tarminate = true;

            if(PwdMgrBA.Model.Action != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall)
            {
                if(PwdMgrBA.Model.InstallAuth == 1)
                {
                    if(PwdMgrBA.Model.Result == 0 || PwdMgrBA.Model.Result == 3010)
                    {
                        string t = (string)Utility.ReadRegValue(RegistryHive.LocalMachine, "SOFTWARE\\Talvora Systems K.K.\\Talvora PasswordManager", "tenant", true, true);
                        if(string.IsNullOrEmpty(t))
                        {
                            string installpath = (string)Utility.ReadRegValue(RegistryHive.LocalMachine, "SOFTWARE\\Talvora Systems K.K.\\Talvora PasswordManager", "InstallPath", true, true);
                            if(installpath != null)
                            {
                                // The stored path is used as read, so X:\App becomes
                                // X:\App\Agent\PwdMgrLogonTool.exe.
                                installpath += "\\Agent\\PwdMgrLogonTool.exe";
                                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(installpath, "--reset-host");
                                // The tool is started and not waited on; the handler returns at
                                // once.
                                Process.Start(psi);
                                return;
                            }
                            // Reached only when InstallPath is null, so the path part of this log
                            // line is empty.
                            PwdMgrBA.Model.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "\tPwdMgrLogonTool.exe not found registry : path = " + installpath);
                            return;
                        }
                        PwdMgrBA.Model.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "\ttenant is not null");
                    }
                }
            }
        }
    }
}
