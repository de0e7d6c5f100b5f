using System;
using System.Collections.Generic;
using System.Linq;
using BurnStandIn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PwdMgrBA;
using Xunit;

namespace Security.Tests.BA
{
    // On Linux: BootstrapperCore's Command.GetCommandLineArgs calls shell32, so the Model sees no command
    // line; DetectComplete, PlanComplete and ApplyComplete name WPF's Dispatcher, so the runtime cannot
    // compile them (the stand-in logs their failure) and the action chosen at DetectComplete is not reached.
    public class PwdMgrBATests
    {
        /// <summary>
        /// These must equal the upgrade codes in the bundle data file beside the BA, since the
        /// cleaner parameters embed them.
        /// </summary>
        private const string ProductUpgradeCode = "{E2A61F0B-7C3D-4B85-9A14-6D8C0B3F5E72}";
        private const string BundleUpgradeCode = "{0C6A2F3E-8B4D-4E1A-A5C7-3D9F1B2E6A40}";

        [Fact]
        public void BundleXmlData_ReadsTheFileBesideTheBA()
        {
            var data = new BundleXmlData().Data;

            Assert.Equal("PasswordManager", data.Name);
            Assert.Equal(BundleUpgradeCode, data.UpgradeCode);
            // Packages keep the file's order, so index 2 is the product MSI; the cleaner packages
            // carry no upgrade code.
            Assert.Equal(new[] { "MsiCacheCleaner", "BundleCleaner", "PwdMgr_x64" }, data.Packages.Select(p => p.Id));
            Assert.Equal(ProductUpgradeCode, data.Packages[2].UpgradeCode);
            Assert.Equal("WixBundleLog_PwdMgr_x64", data.Packages[2].LogVariable);
            Assert.Null(data.Packages[0].UpgradeCode);
        }

        [Fact]
        public void Model_WithoutRegistryValues_LeavesAuthUnsetAndWebView2Absent()
        {
            // With a default MachineState, InstallAuth stays null and the WEBVIEW2 variable is
            // unset, so IsWebView2 is false.
            using var run = new BaRun(new MachineState());

            Assert.Null(run.Model.InstallAuth);
            Assert.False(run.Model.ExistProducts);
            Assert.False(run.Model.IsWebView2);
            Assert.Null(run.Engine.GetString("WEBVIEW2"));
        }

        /// <summary>
        /// Rows: an installed bundle with the product sets IsBundle; the product MSI alone sets
        /// MsiInstalled; a cleaner package alone sets nothing; a related Downgrade sets Downgrade
        /// with or without a package; MajorUpgrade or MinorUpdate sets Upgrade only when it names
        /// PwdMgr_x64.
        /// </summary>
        public static IEnumerable<object[]> Machines()
        {
            // machine, IsBundle, Downgrade, Upgrade, MsiInstalled
            yield return new object[] { new MachineState(), false, false, false, false };
            yield return new object[] { new MachineState { BundleInstalled = true, PresentPackages = { "PwdMgr_x64" } }, true, false, false, false };
            yield return new object[] { new MachineState { PresentPackages = { "PwdMgr_x64" } }, false, false, false, true };
            yield return new object[] { new MachineState { PresentPackages = { "MsiCacheCleaner" } }, false, false, false, false };
            yield return new object[] { Related(null, RelatedOperation.Downgrade), false, true, false, false };
            yield return new object[] { Related("PwdMgr_x64", RelatedOperation.Downgrade), false, true, false, false };
            yield return new object[] { Related("PwdMgr_x64", RelatedOperation.MajorUpgrade), false, false, true, false };
            yield return new object[] { Related("PwdMgr_x64", RelatedOperation.MinorUpdate), false, false, true, false };
            yield return new object[] { Related(null, RelatedOperation.MajorUpgrade), false, false, false, false };
        }

        /// <summary>
        /// Builds a machine with a single related product under a fixed id, optionally tied to a
        /// package.
        /// </summary>
        private static MachineState Related(string package, RelatedOperation operation)
        {
            return new MachineState { Related = { new RelatedProduct { Id = "{11111111-2222-3333-4444-555555555555}", Package = package, Operation = operation } } };
        }

        [Theory]
        [MemberData(nameof(Machines))]
        public void Detect_RecordsWhatTheEngineFinds(MachineState machine, bool isBundle, bool downgrade, bool upgrade, bool msiInstalled)
        {
            using var run = new BaRun(machine);

            // Answer posts Detect, then Quit, and processes the queue, so the detect callbacks
            // have run before the asserts.
            run.Answer(e => e.Detect(IntPtr.Zero));

            Assert.Equal(isBundle, run.ViewModel.IsBundle);
            Assert.Equal(downgrade, run.ViewModel.Downgrade);
            Assert.Equal(upgrade, run.ViewModel.Upgrade);
            Assert.Equal(msiInstalled, run.ViewModel.MsiInstalled);
        }

        /// <summary>
        /// Rows: a bare machine installs the product with no cleaners; the product MSI without its
        /// bundle is repaired and both cleaners are prepared; a major upgrade installs with only
        /// the bundle cleaner; an installed bundle applies nothing.
        /// </summary>
        public static IEnumerable<object[]> Plans()
        {
            // machine, applied product action, MSI cache cleaner runs, bundle cleaner runs
            yield return new object[] { new MachineState(), ActionState.Install, false, false };
            yield return new object[] { new MachineState { PresentPackages = { "PwdMgr_x64" } }, ActionState.Repair, true, true };
            yield return new object[] { Related("PwdMgr_x64", RelatedOperation.MajorUpgrade), ActionState.Install, false, true };
            yield return new object[] { new MachineState { BundleInstalled = true, PresentPackages = { "PwdMgr_x64" } }, ActionState.None, false, false };
        }

        [Theory]
        [MemberData(nameof(Plans))]
        public void Install_RepairsAProductMsiWithoutBundle_AndPreparesTheCleaners(MachineState machine, ActionState product, bool msiCleaner, bool bundleCleaner)
        {
            using var run = new BaRun(machine);

            run.Answer(e => { e.Detect(IntPtr.Zero); e.Plan(LaunchAction.Install); e.Apply(IntPtr.Zero); });

            // For the ActionState.None row, the log must not hold an Applied line for the product.
            Assert.Equal(product != ActionState.None, run.Engine.LogLines.Contains("Standard: Applied PwdMgr_x64: " + product));
            string msiLog = run.Engine.GetString("WixBundleLog_MsiCacheCleaner");
            string bundleLog = run.Engine.GetString("WixBundleLog_BundleCleaner");
            // Each cleaner parameter embeds an upgrade code and, quoted, the log path held in that
            // cleaner's log variable; the variable stays null when the cleaner is not prepared.
            Assert.Equal(msiCleaner ? $"/u {ProductUpgradeCode} /l \"{msiLog}\"" : null, run.Engine.GetString("MSI_CACHE_CLEANER_PARAM"));
            Assert.Equal(bundleCleaner ? $"/u {BundleUpgradeCode} /p \"PasswordManager\" /l \"{bundleLog}\"" : null, run.Engine.GetString("BUNDLE_CLEANER_PARAM"));
        }

        [Fact]
        public void Install_AfterAnUpgradeAndAnUninstall_IsNoUpgrade()
        {
            var machine = Related("PwdMgr_x64", RelatedOperation.MajorUpgrade);
            // Every run here gets the same MachineState instance; after an install and an
            // uninstall, the last run expects no upgrade and no bundle cleaner, unlike the fresh
            // MajorUpgrade machine in Machines and Plans.
            foreach (var action in new[] { LaunchAction.Install, LaunchAction.Uninstall })
            {
                using var done = new BaRun(machine);
                done.Answer(e => { e.Detect(IntPtr.Zero); e.Plan(action); e.Apply(IntPtr.Zero); });
            }

            using var run = new BaRun(machine);
            run.Answer(e => { e.Detect(IntPtr.Zero); e.Plan(LaunchAction.Install); });

            Assert.False(run.ViewModel.Upgrade);
            Assert.Null(run.Engine.GetString("BUNDLE_CLEANER_PARAM"));
        }

        /// <summary>
        /// Rows: Prompt restarts only when a restart was requested, Always restarts on result 0
        /// without a request, Never ignores a request, and result 1603 with Always gives None.
        /// </summary>
        [Theory]
        [InlineData(Restart.Prompt, 0, false, Result.None)]
        [InlineData(Restart.Prompt, 3010, true, Result.Restart)]
        [InlineData(Restart.Always, 0, false, Result.Restart)]
        [InlineData(Restart.Never, 3010, true, Result.None)]
        [InlineData(Restart.Always, 1603, false, Result.None)]
        public void Shutdown_AsksForARestartOnlyAfterASetupThatWasNotCanceledOrFailed(Restart restart, int result, bool restartRequired, Result expected)
        {
            using var run = new BaRun(new MachineState(), Display.None, restart);
            run.Model.Result = result;
            run.Model.RestartRequest = restartRequired;

            Assert.Equal(expected, run.Ba.OnShutdown());
        }

        [Fact]
        public void FilesInUse_AreIgnoredSoTheSetupGoesOn()
        {
            using var run = new BaRun(new MachineState());

            // A files-in-use callback is answered with Ignore, so apply does not stop for running
            // files.
            Assert.Equal(Result.Ignore, run.Ba.OnExecuteFilesInUse("PwdMgr_x64", 1, new[] { @"C:\Program Files\PasswordManager\PwdMgr.exe" }));
        }
    }
}
