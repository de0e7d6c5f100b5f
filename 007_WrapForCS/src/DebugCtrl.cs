/*
 * Sets up debug switches and file tracing from an HKLM registry key, read through its 64-bit view.
 * InitDebugLogger clears the Trace listeners, then Initialize resets and reads the switches. When
 * OutputLog is at least 1, Initialize opens an appending UTF-8 log named after the process and
 * adds a listener that stamps each line with the local time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace WrapForCS
{
    public class DebugTraceListener : TextWriterTraceListener
    {
        public DebugTraceListener(TextWriter writer) : base(writer)
        {
        }

        /// <summary>
        /// Null or empty messages are dropped. The category overloads of Trace.WriteLine also end
        /// here, as "category: message".
        /// </summary>
        public override void WriteLine(string message)
        {
            if (String.IsNullOrEmpty(message))
            {
                return;
            }
            string text = DateTime.Now.ToString() + " " + message;
            base.WriteLine(text);
        }
    }

    /// <summary>
    /// Debug switches and the log of every program, read from one registry key. The log file is
    /// named after the running program.
    /// </summary>
    public static class DebugCtrl
    {
        public static bool OutputDebugLog;
        public static bool WebViewDebugMode;
        public static bool OutputDetailData;
        public static bool DebugDoNotCheckArguments;
        public static bool EnableUITest;
        public static bool DebugOfflineLogin;
        public static string TestUserName = string.Empty;

        /// <summary>
        /// The user data that UI test mode uses in place of the signed-in user's: the test user
        /// alone, with no licence or permission of its own.
        /// </summary>
        public static string GetDebugUserData()
        {
            return new System.Text.Json.Nodes.JsonObject { ["smarton_user_id"] = TestUserName }.ToJsonString();
        }

        private static bool GetSwitch(RegistryKey key, string name)
        {
            // This is true only for a DWORD value above zero; a missing value or one of another
            // type reads as false.
            return key.GetValue(name) is int value && value > 0;
        }

        public static void InitDebugLogger()
        {
            try
            {
                // With the default listener removed, Trace output goes nowhere unless Initialize
                // adds the file listener.
                Trace.Listeners.Clear();
                Initialize();
            }
            catch
            {
            }
        }

        private static bool Initialize()
        {
            // All switches start off, so an early return leaves every switch not yet read turned
            // off.
            OutputDebugLog = false;
            WebViewDebugMode = false;
            OutputDetailData = false;
            DebugDoNotCheckArguments = false;
            EnableUITest = false;
            DebugOfflineLogin = false;

            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var debugKey = localKey.OpenSubKey(@"SOFTWARE\Talvora Systems K.K.\Talvora PasswordManager\SSOLog", false))
                {
                    if (debugKey == null)
                    {
                        return false;
                    }
                    OutputDetailData = GetSwitch(debugKey, "OutputDetailData");
                    DebugDoNotCheckArguments = GetSwitch(debugKey, "DoNotCheckArguments");
                    EnableUITest = GetSwitch(debugKey, "EnableUITest");
                    DebugOfflineLogin = GetSwitch(debugKey, "DebugOfflineLogin");
                    TestUserName = debugKey.GetValue("TestUserName") as string ?? string.Empty;
                    // A missing or non-DWORD OutputLog throws here and lands in the outer catch
                    // with no log file, while the switches read above keep their values.
                    int outputLog = (int)debugKey.GetValue("OutputLog");
                    if (outputLog < 1)
                    {
                        return false;
                    }

                    string outputPath = String.Empty;
                    try
                    {
                        outputPath = (string)debugKey.GetValue("OutputLogDir");
                    }
                    catch
                    {
                    }
                    if (String.IsNullOrEmpty(outputPath))
                    {
                        // Without OutputLogDir, the system drive is the base. With OutputLogDir
                        // set to D:\Logs, a process named PwdMgrWebview2 writes to
                        // D:\Logs\DebugSSO\PwdMgrWebview2.log.
                        outputPath = System.Environment.GetEnvironmentVariable("SystemDrive");
                    }
                    outputPath = Path.Combine(outputPath, @"DebugSSO\" + Process.GetCurrentProcess().ProcessName + ".log");
                    // 上限以上のログは退避
                    try
                    {
                        // The limit defaults to 10 MiB (10485760 bytes). A larger file is moved to
                        // ".log.bak", replacing any older backup, and a fresh log begins; failures
                        // here are ignored and logging keeps appending.
                        int LogLimit = (int)debugKey.GetValue("OutputLogSize", 10 * 1024 * 1024);
                        if ((File.Exists(outputPath) == true) && ((new FileInfo(outputPath).Length) > LogLimit))
                        {
                            File.Move(outputPath, outputPath + ".bak", true);
                        }
                    }
                    catch
                    {
                    }

                    var encode = new UTF8Encoding();
                    // StreamWriter does not create folders, so a missing DebugSSO folder throws
                    // into the outer catch. AutoFlush writes each line at once, and the
                    // synchronized wrapper serializes writes from several threads.
                    var sw = new StreamWriter(outputPath, true, encode);
                    sw.AutoFlush = true;

                    var listener = new DebugTraceListener(TextWriter.Synchronized(sw));
                    Trace.Listeners.Add(listener);
                    OutputDebugLog = true;
                    // Bit 0x100 of OutputLog turns on WebView debug mode: 1 gives logging only,
                    // and 257 gives both.
                    WebViewDebugMode = ((outputLog & 256) > 0);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
