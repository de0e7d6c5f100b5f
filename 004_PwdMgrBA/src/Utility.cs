/*
 * Static helpers for the bootstrapper. The registry helpers return null instead of throwing, and
 * both Model and the product check below rely on them. Other helpers detect conflicting installed
 * products, turn shell icons into WPF images, activate another running copy, look up entries under
 * RegisteredApplications and open http or https links.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using WIN = System.Windows;
using WINIP = System.Windows.Interop;

namespace PwdMgrBA
{
    class Utility
    {
        public enum InstallMode
        {
            NotFound = 0,
            Admin = 1,
            User = 2,
        }

        /// <summary>
        /// Bit tested in the install_pattern value by CheckExistingProducts.
        /// </summary>
        const int Mk2_SSO = 0x1;
        const string REG_APP_PATH = @"SOFTWARE\RegisteredApplications";

        public static object ReadRegValue(RegistryHive root, string subkey, string entry, bool win64 = true, bool match = true)
        {
            object val = null;
            // Any exception, such as denied access, is swallowed and the method returns null.
            try
            {
                RegistryKey hkey;
                // win64 chooses the registry view explicitly, so the result does not depend on
                // whether this process is 32-bit or 64-bit.
                if (win64)
                {
                    hkey = RegistryKey.OpenBaseKey(root, RegistryView.Registry64);
                }
                else
                {
                    hkey = RegistryKey.OpenBaseKey(root, RegistryView.Registry32);
                }
              
                val = ReadRegValue(hkey, subkey, entry, match);
                hkey.Close();
            }
            catch
            {
                //ignore
            }

            return val;
        }

        public static object ReadRegValue(RegistryKey root, string subkey, string entry, bool match)
        {
            object val = null;
            try
            {
                // The key is opened only for reading values; a missing subkey gives a null key and
                // therefore a null result.
                using (RegistryKey regkey = root.OpenSubKey(subkey, RegistryRights.QueryValues))
                {
                    if (regkey != null)
                    {
                        if (match)
                        {
                            val = regkey.GetValue(entry);
                        }
                        else
                        {
                            // With match false, entry acts as a prefix, and the first value name
                            // that starts with it wins, in the order GetValueNames returns them;
                            // for example, entry App finds App 3.1.
                            string[] names = regkey.GetValueNames();
                            foreach (var name in names)
                            {
                                // パスワードマネージャのバージョンに関係なくヒットさせるため
                                if (name.StartsWith(entry))
                                {
                                    val = regkey.GetValue(name);
                                    break;
                                }
                            }
                        }
                        regkey.Close();
                    }
                }
            }
            catch
            {
                //ignore
            }

            return val; // may null
        }

        /// <summary>
        /// Returns false as soon as any one of three registry markers of a conflicting product is
        /// found, and true when none is found.
        /// </summary>
        public static bool CheckExistingProducts()
        {
            string val;

            // smartOn for clientのMK2インストール版またはアップグレードされたもの
            val = (string)ReadRegValue(RegistryHive.LocalMachine, @"SOFTWARE\Talvora Systems K.K.\Talvora SmartOn", "install_pattern", true, true);
            if (val != null)
            {
                // install_pattern is stored as text and parsed. For example, "3" gives 3 & 1 = 1
                // and counts as a conflict, while "2" gives 0 and the next check runs. Text that
                // is not a number throws from int.Parse.
                if ((int.Parse(val) & Mk2_SSO) == Mk2_SSO)
                {
                    return false;
                }
            }

            // smartOn for client
            val = (string)ReadRegValue(RegistryHive.LocalMachine, @"SOFTWARE\Talvora Systems K.K.\SmartOn Client", "ClientVersion", true, true);
            // Any ClientVersion value counts as a conflict, whatever its text.
            if (val != null)
            {
                return false;
            }

            // smartOn for client MKIA required
            val = (string)ReadRegValue(RegistryHive.LocalMachine, @"SOFTWARE\Talvora Systems K.K.", "SmartOn Agent", true, true);
            if (val != null)
            {
                // Only this exact value text counts as a conflict; any other value falls through.
                if (val == "InfoTrace PLUS")
                {
                    return false;
                }
            }

            return true;
        }

        public static ImageSource GetShieldIcon()
        {
            WinAPI.SHSTOCKICONINFO iconStruct = new WinAPI.SHSTOCKICONINFO();
            // cbSize must be set before the call so the shell knows the size of the structure.
            iconStruct.cbSize = (UInt32)Marshal.SizeOf(iconStruct);

            WinAPI.SHGetStockIconInfo((uint)WinAPI.SHSTOCKICONID.SIID_SHIELD, WinAPI.SHGSI_ICON | WinAPI.SHGSI_SMALLICON, ref iconStruct);

            // The WPF bitmap is built from the icon handle before the native icon is destroyed on
            // the next line.
            var bms = WINIP.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.FromHandle(iconStruct.hIcon).Handle,
                                                                Int32Rect.Empty,
                                                                BitmapSizeOptions.FromEmptyOptions());
            WinAPI.DestroyIcon(iconStruct.hIcon);
            return bms;
        }

        public static bool WakeupWindow()
        {
            var myproc = Process.GetCurrentProcess();

            // Looks for another process with the same name whose main module path contains this
            // executable's name and lies under the user's local application data. It brings the
            // first match forward and returns SetForegroundWindow's result, or returns false when
            // no process matches.
            foreach (var proc in Process.GetProcessesByName(myproc.ProcessName))
            {
                try
                {
                    if (proc.Id != myproc.Id && // excepts my process
                        proc.MainModule.FileName.Contains(myproc.MainModule.ModuleName) &&
                        proc.MainModule.FileName.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)))
                    {
                        return WinAPI.SetForegroundWindow(proc.MainWindowHandle);
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // A process of another session or an elevated one cannot have its modules read; it is skipped.
                }
            }

            return false;
        }

        public static bool FindRegisteredApplications(string search, bool match, ref InstallMode mode)
        {
            // The current user's registration is checked first, so a per-user install wins over a
            // machine-wide one; mode keeps its old value when neither is found.
            if ((string)ReadRegValue(RegistryHive.CurrentUser, REG_APP_PATH, search, true, match) != null)
            {
                mode = InstallMode.User;
                return true;
            }
            else
            if ((string)ReadRegValue(RegistryHive.LocalMachine, REG_APP_PATH, search, true, match) != null)
            {
                mode = InstallMode.Admin;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static ImageSource GetIconData(string path, uint flags)
        {
            WinAPI.SHFILEINFO sfi = new WinAPI.SHFILEINFO();
            IntPtr hImg = WinAPI.SHGetFileInfo(path, 0, ref sfi, (uint)Marshal.SizeOf(sfi), flags);
            // SHGetFileInfo returns zero on failure, and then null is returned; flags choose which
            // icon is fetched.
            if (hImg != IntPtr.Zero)
            {
                var bms = WINIP.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.FromHandle(sfi.hIcon).Handle,
                                                                    Int32Rect.Empty,
                                                                    BitmapSizeOptions.FromEmptyOptions());
                WinAPI.DestroyIcon(sfi.hIcon);
                return bms;
            }
            else
            {
                return null;
            }
        }

        // ONLY http/https
        public static void OpenWebSite(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            try
            {
                Trace.WriteLine(url, "Open URL");

                // new Uri throws on a malformed or relative string, and that is caught and logged
                // just like an unsupported scheme, so nothing reaches the caller.
                var urlinfo = new Uri(url);
                if (string.Compare(urlinfo.Scheme, "https", true) == 0 ||
                    string.Compare(urlinfo.Scheme, "http", true) == 0)
                {
                    WinAPI.ShellExecute(IntPtr.Zero, "open", urlinfo.ToString(), null, null, WinAPI.ShowCommands.SW_SHOW);
                }
                else
                {
                    throw new Exception("Unsupported scheme");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
