/*
 * Holds installer state for the bootstrapper and copies selected values into Burn engine
 * variables. The constructor reads command-line arguments into properties and engine variables,
 * and reads the auth setting from the registry when no argument gave it. It also records whether a
 * conflicting product exists and sets WEBVIEW2 when its registry key is found. The ViewModel
 * handlers later write Result, RestartRequest and Action here and read them back.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using WIN = System.Windows;

namespace PwdMgrBA
{
    public class Model
    {
        /// <summary>
        /// These are engine variable names, and the same text is searched for inside each
        /// command-line argument in the constructor.
        /// </summary>
        private const string InstallDirVariable = "INSTALLDIR";
        private const string TenantVariable = "TENANT";
        private const string InstallAuthVariable = "INSTALL_AUTH";
        private const string CheckIDVariable = "CHECK_ID";
        private const string CloningVariable = "CLONING";
        private const string ModuleJsonVariable = "MODULE_JSON";
        private const string WebView2Variable = "WEBVIEW2";

        /// <summary>
        /// Holds an MsiResult code or an apply status; the ViewModel's Shutdown handler reads it to
        /// decide on a restart.
        /// </summary>
        public int Result { get; set; }
        public bool RestartRequest { get; set; }
        public LaunchAction Action { get; set; }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public bool ExistProducts { get; private set; }

        private string installDir;
        public bool DisableMutex { get; private set; }
        private int? installAuth;
        private bool? isWebView2;

        public BundleXmlData xmlData { get; private set; }

        public Command Command { get { return Bootstrapper.Command; } }

        public Engine Engine { get { return Bootstrapper.Engine; } }

        public string InstallDir
        {
            get { return installDir; }
            set
            {
                // The engine variable is written only when the value actually changes.
                if (installDir != value)
                {
                    installDir = value;
                    Engine.StringVariables[InstallDirVariable] = value;
                }
            }
        }

        public int? InstallAuth
        {
            get { return installAuth; }
            set
            {
                // On int?, null compares equal to null, so a registry fallback that finds nothing
                // leaves the engine variable untouched.
                if (installAuth != value)
                {
                    installAuth = value;
                    Engine.NumericVariables[InstallAuthVariable] = value.Value;
                }
            }
        }

        public bool? IsWebView2
        {
            get
            {
                // The registry is read once and the result cached; the 32-bit view is used (win64
                // false), and only the presence of the pv value counts, not its content.
                if (isWebView2 == null)
                {
                    string val = (string)Utility.ReadRegValue(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", false);
                    isWebView2 = (val != null);
                }

                return isWebView2;
            }
        }

        /// <summary>
        /// Windows Installer return codes, used as the bootstrapper's Result values.
        /// </summary>
        public enum MsiResult
        {
            ERROR_SUCCESS = 0,
            ERROR_INSTALL_USEREXIT = 1602,
            ERROR_INSTALL_FAILURE = 1603,
            ERROR_INSTALL_ALREADY_RUNNING = 1618,
            ERROR_PRODUCT_VERSION = 1638,
            ERROR_SUCCESS_REBOOT_REQUIRED = 3010,
        }

        public Model(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
            xmlData = new BundleXmlData();
            // コマンドライン引数を展開
            foreach (var arg in Command.GetCommandLineArgs())
            {
                // DISABLE_MUTEX must match the whole argument; every other argument is treated as
                // a NAME=value pair.
                if (arg.ToString() == "DISABLE_MUTEX")
                {
                    DisableMutex = true;
                }
                else if (!arg.EndsWith("="))
                {
                    // Arguments ending in = carry no value and are skipped. Matching uses Contains
                    // in this order, so an argument naming two variables goes to the first one.
                    // The value is everything after the first =, so INSTALLDIR=C:\A=1 gives
                    // C:\A=1. An argument with no = becomes its own value, because IndexOf returns
                    // -1.
                    if (arg.Contains(InstallDirVariable))
                    {
                        InstallDir = arg.Substring(arg.IndexOf("=") + 1);
                    }
                    else if (arg.Contains(InstallAuthVariable))
                    {
                        // int.Parse and long.Parse throw on text that is not a number, and nothing
                        // in this constructor catches that.
                        InstallAuth = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains(TenantVariable))
                    {
                        Engine.StringVariables[TenantVariable] = arg.Substring(arg.IndexOf("=") + 1);
                    }
                    else if (arg.Contains(CheckIDVariable))
                    {
                        Engine.NumericVariables[CheckIDVariable] = long.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains(CloningVariable))
                    {
                        Engine.NumericVariables[CloningVariable] = long.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains(ModuleJsonVariable))
                    {
                        Engine.StringVariables[ModuleJsonVariable] = arg.Substring(arg.IndexOf("=") + 1);
                    }
                }
            }

            // The registry is checked only when no INSTALL_AUTH argument was given; a stored DWORD
            // unboxes to int, and a missing value leaves InstallAuth null.
            if (InstallAuth == null)
            {
                InstallAuth = (int?)Utility.ReadRegValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Talvora Systems K.K.\Talvora PasswordManager", "auth_enabled");
            }

            // 競合する製品の確認
            if (Utility.CheckExistingProducts() == false)
            {
                // 競合あり
                ExistProducts = true;
            }

            // GetValueOrDefault treats an unset result as false, so WEBVIEW2 is written only when
            // the key exists.
            if (IsWebView2.GetValueOrDefault())
            {
                Engine.StringVariables[WebView2Variable] = "1";
            }
        }
    }
}
