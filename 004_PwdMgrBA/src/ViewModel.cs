/*
 * Drives the Burn engine through detection, planning and applying by handling its events and
 * storing outcomes on PwdMgrBA.Model. The detect handlers record whether this bundle, a related
 * bundle or MSI, or a product package installed on its own is present. DetectComplete turns those
 * flags into Model.Action and starts planning itself in the display modes other than Full and
 * Passive. The plan handlers change the request for an already installed package and build the
 * command lines of two cleaner packages. Outside Full display, PlanComplete calls Apply and
 * ApplyComplete stores the result and ends the dispatcher, after which Shutdown decides whether to
 * restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace PwdMgrBA
{
    public class ViewModel : PropertyNotifyBase
    {
        public bool IsBundle { get; private set; }
        /// <summary>
        /// Downgrade is set when a related bundle or MSI reports a downgrade operation; Upgrade is
        /// set for a major upgrade or minor update.
        /// </summary>
        public bool Downgrade { get; private set; }
        public bool Upgrade { get; private set; }
        public bool MsiInstalled { get; private set; }

        /// <summary>
        /// Id of the product package found installed outside the bundle; it is matched during
        /// planning and used to look up that package's upgrade code.
        /// </summary>
        private string target_msi { get; set; } = "";

        public NavigationService navi;
        public IList<Page> pages = new List<Page>();

        public ViewModel()
        {
            InitEvents();
        }

        void InitEvents()
        {
            PwdMgrBA.Model.Bootstrapper.DetectBegin += new EventHandler<DetectBeginEventArgs>(DetectBegin);
            PwdMgrBA.Model.Bootstrapper.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(DetectRelatedBundle);
            PwdMgrBA.Model.Bootstrapper.DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>(DetectRelatedMsiPackage);
            PwdMgrBA.Model.Bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(DetectPackageComplete);
            PwdMgrBA.Model.Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(DetectComplete);
            PwdMgrBA.Model.Bootstrapper.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(PlanPackageBegin);
            PwdMgrBA.Model.Bootstrapper.PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(PlanPackageComplete);
            // In Full display these two handlers are not attached, so this class neither applies
            // nor shuts down after planning in that mode.
            if (PwdMgrBA.Model.Command.Display != Display.Full)
            {
                PwdMgrBA.Model.Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(PlanComplete);
                PwdMgrBA.Model.Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(ApplyComplete);
            }
            // デフォルトだとファイルが使用中の場合失敗するためインストール継続
            PwdMgrBA.Model.Bootstrapper.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(ExecuteFilesInUse);
            PwdMgrBA.Model.Bootstrapper.Shutdown += new EventHandler<ShutdownEventArgs>(Shutdown);
        }

        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // e.Installed tells whether this bundle itself is registered; every later !IsBundle
            // branch treats the run as a first bundle install.
            IsBundle = e.Installed;
        }

        void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            if (e.Operation == RelatedOperation.Downgrade)
            {
                Downgrade = true;
            }
        }

        private void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Operations other than these three leave the flags unchanged.
            if (e.Operation == RelatedOperation.Downgrade)
            {
                Downgrade = true;
            }
            else if (e.Operation == RelatedOperation.MajorUpgrade)
            {
                Upgrade = true;
            }
            else if (e.Operation == RelatedOperation.MinorUpdate)
            {
                Upgrade = true;
            }

            PwdMgrBA.Model.Engine.Log(LogLevel.Verbose, "\tOperation = " + e.Operation.ToString());
        }

        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // This matches only while this bundle is not installed, so it marks a product MSI that
            // was installed on its own; if several packages match, the last one detected is kept.
            if (!IsBundle && e.State == PackageState.Present && e.PackageId.StartsWith("PwdMgr_x"))
            {
                MsiInstalled = true;
                target_msi = e.PackageId;
            }
        }

        void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // A nonzero detect status sets 1603 and ends the dispatcher without planning.
            if (e.Status != 0)
            {
                PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_INSTALL_FAILURE;
                PwdMgrBA.Model.Engine.Log(LogLevel.Error, string.Format("\tFailure DetectComplete: status = {0}", e.Status));
                PwdMgrBA.Dispatcher.InvokeShutdown();
                return;
            }

            if (!IsBundle)
            {
                // In Full display a downgrade only records 1638 and logs it; Action is not set,
                // and no plan is started below.
                if (Downgrade)
                {
                    PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_PRODUCT_VERSION;
                    PwdMgrBA.Model.Engine.Log(LogLevel.Error, "\tDowngrade not support.");
                    if (PwdMgrBA.Model.Command.Display != Display.Full)
                    {
                        PwdMgrBA.Model.Engine.Log(LogLevel.Error, Localize.GetStringResources("Msg_Competing_with_existing_products"));
                        PwdMgrBA.Dispatcher.InvokeShutdown();
                        return;
                    }
                }
                else
                {
                    // The conflict stop applies only to silent-style runs that are neither an
                    // upgrade nor over an existing MSI, when a conflicting product exists and the
                    // auth setting is 1; in every other case the install goes ahead.
                    if (PwdMgrBA.Model.Command.Display != Display.Full && !Upgrade && !MsiInstalled && PwdMgrBA.Model.ExistProducts)
                    {
                        if (PwdMgrBA.Model.InstallAuth == 1)
                        {
                            PwdMgrBA.Model.Engine.Log(LogLevel.Error, Localize.GetStringResources("Msg_Competing_with_existing_products"));
                            PwdMgrBA.Dispatcher.InvokeShutdown();
                            return;
                        }
                    }

                    PwdMgrBA.Model.Action = LaunchAction.Install;
                }
            }
            else
            {
                // With this bundle installed, only an explicit uninstall command uninstalls, and
                // any other requested action becomes a repair.
                if (PwdMgrBA.Model.Command.Action == LaunchAction.Uninstall)
                {
                    PwdMgrBA.Model.Action = LaunchAction.Uninstall;
                }
                else
                {
                    PwdMgrBA.Model.Action = LaunchAction.Repair;
                }
            }
            PwdMgrBA.Model.Engine.Log(LogLevel.Verbose, "\tDetectComplete Model.Action: " + PwdMgrBA.Model.Action.ToString());

            // Plan is started here only when the display is neither Full nor Passive.
            if (PwdMgrBA.Model.Command.Display != Display.Full && PwdMgrBA.Model.Command.Display != Display.Passive)
            {
                PwdMgrBA.Model.Engine.Plan(PwdMgrBA.Model.Action);
            }
        }

        void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // 2.7.3以前からのアップグレード
            if (!IsBundle && MsiInstalled && !Upgrade && e.State == RequestState.Present && e.PackageId == target_msi)
            {
                e.State = RequestState.Repair;
                PwdMgrBA.Model.Engine.Log(LogLevel.Verbose, "\tChange the request to reconfigure the package.");
            }
        }

        void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            if (!IsBundle)
            {
                // Runs only for a same-version reinstall. It builds MSI_CACHE_CLEANER_PARAM from
                // the detected product's upgrade code, for example /u {code} /l "C:\x.log", and
                // drops the /l part when the cleaner's log variable is empty.
                if (e.PackageId == "MsiCacheCleaner" && MsiInstalled && !Upgrade)
                {
                    PwdMgrBA.Model.Engine.Log(LogLevel.Verbose, "\tSame msi version reinstall preparation.");
                    var upgradeCode = PwdMgrBA.Model.xmlData.Data.Packages.Where(p => (p.Id == target_msi)).FirstOrDefault().UpgradeCode;
                    // 配布パスを取得
                    string logPath;
                    var id = PwdMgrBA.Model.xmlData.Data.Packages.Where(p => (p.Id == e.PackageId)).FirstOrDefault().LogVariable;
                    logPath = PwdMgrBA.Model.Engine.StringVariables[id];
                    // クリーンナップツールの引数を作成
                    string param = string.Format("/u {0}", upgradeCode);
                    if (logPath.Length > 0)
                    {
                        param += string.Format(" /l \"{0}\"", logPath);
                    }
                    PwdMgrBA.Model.Engine.StringVariables["MSI_CACHE_CLEANER_PARAM"] = param;
                }

                if (e.PackageId == "BundleCleaner")
                {
                    // Runs when a product MSI installed on its own or an upgrade was detected. The
                    // parameters come from the bundle's own upgrade code and name, giving /u key
                    // /p "name" with an optional /l log path.
                    if (MsiInstalled || Upgrade)
                    {
                        var key = PwdMgrBA.Model.xmlData.Data.UpgradeCode;
                        string logPath;
                        var id = PwdMgrBA.Model.xmlData.Data.Packages.Where(p => (p.Id == e.PackageId)).FirstOrDefault().LogVariable;
                        logPath = PwdMgrBA.Model.Engine.StringVariables[id];
                        var tag = PwdMgrBA.Model.xmlData.Data.Name;
                        string param = string.Format("/u {0} /p \"{1}\"", key, tag);
                        if (logPath.Length > 0)
                        {
                            param += string.Format(" /l \"{0}\"", logPath);
                        }
                        PwdMgrBA.Model.Engine.StringVariables["BUNDLE_CLEANER_PARAM"] = param;
                    }
                }
            }
        }

        void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status != 0)
            {
                PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_INSTALL_FAILURE;
                PwdMgrBA.Model.Engine.Log(LogLevel.Error, string.Format("\tFailure PlanComplete: status = {0}", e.Status));
                PwdMgrBA.Dispatcher.InvokeShutdown();
                return;
            }

            // IntPtr.Zero passes no parent window to Apply.
            PwdMgrBA.Model.Engine.Apply(IntPtr.Zero);
        }

        void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // A required restart replaces the apply status with 3010 even when the status was
            // nonzero; the failure is still logged from e.Status.
            PwdMgrBA.Model.Result = e.Status;
            if (e.Restart == ApplyRestart.RestartRequired)
            {
                PwdMgrBA.Model.RestartRequest = true;
                PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_SUCCESS_REBOOT_REQUIRED;
            }

            if (e.Status != 0)
            {
                PwdMgrBA.Model.Engine.Log(LogLevel.Error, string.Format("\tFailure ApplyComplete: status = {0}", e.Status));
            }
            PwdMgrBA.Dispatcher.InvokeShutdown();
        }

        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // 使用中のファイルがある場合は中断せずに続行する
            e.Result = Result.Ignore;
        }

        void Shutdown(object sender, ShutdownEventArgs e)
        {
            // A failure code of 1603 or a user exit of 1602 suppresses any restart, even when the
            // command asks for Restart.Always.
            if (PwdMgrBA.Model.Result == (int)Model.MsiResult.ERROR_INSTALL_FAILURE || PwdMgrBA.Model.Result == (int)Model.MsiResult.ERROR_INSTALL_USEREXIT)
            {
                // インストール失敗・キャンセルが確定しているのでレベルは適用しない
                return;
            }

            PwdMgrBA.Model.Engine.Log(LogLevel.Verbose, "\tPwdMgrBA.Model.Command = " + PwdMgrBA.Model.Command.Restart.ToString());
            if (PwdMgrBA.Model.Command.Restart == Restart.Never)
            {
                return;
            }

            // Always forces a restart, and any other restart mode restarts only when apply asked
            // for one; otherwise e.Result keeps the engine's value.
            if (PwdMgrBA.Model.Command.Restart == Restart.Always || PwdMgrBA.Model.RestartRequest == true)
            {
                e.Result = Result.Restart;
            }
        }
    }
}
