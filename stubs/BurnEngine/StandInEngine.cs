// Stands in for WiX v3's Burn engine, the host program of a setup bundle, which cannot run here. It
// implements BootstrapperCore's IBootstrapperEngine as Burn does for a managed BA: variables, the log,
// and Detect/Plan/Apply, which post a request that the engine's thread answers with the BA's On*
// callbacks for the packages of a BootstrapperApplicationData.xml; Quit ends the engine's loop with an
// exit code. Packages are not really installed: Apply records their new states in a MachineState, and
// removes from it the related products that the apply replaced.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnStandIn
{
    public class StandInEngine : IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int ERROR_INSTALL_USEREXIT = unchecked((int)0x80070642);

        private class Package
        {
            public string Id;
            public string LogVariable;
            public PackageState State;
            public ActionState Execute;
        }

        private readonly List<Package> packages;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        private readonly BlockingCollection<Action> requests = new BlockingCollection<Action>();
        private readonly string logFolder;
        private LaunchAction planned;

        public MachineState Machine { get; }
        public IBootstrapperApplication Application { get; set; }
        public List<string> LogLines { get; } = new List<string>();
        public TextWriter LogWriter { get; set; }
        /// <summary>The code the BA passed to Quit; null until then.</summary>
        public int? ExitCode { get; private set; }

        /// <param name="bundleData">BootstrapperApplicationData.xml of the bundle.</param>
        /// <param name="logFolder">Where the packages' logs go (their log path variables name them).</param>
        public StandInEngine(string bundleData, MachineState machine, string logFolder)
        {
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            packages = XDocument.Load(bundleData).Root.Elements(ns + "WixPackageProperties")
                .Select(p => new Package { Id = (string)p.Attribute("Package"), LogVariable = (string)p.Attribute("LogPathVariable") })
                .ToList();
            Machine = machine;
            this.logFolder = logFolder;
        }

        /// <summary>
        /// A BOOTSTRAPPER_COMMAND as Burn hands it to the BA. Command has no public constructor, so its
        /// private fields are set by reflection.
        /// </summary>
        public static Command NewCommand(LaunchAction action, Display display, Restart restart, string commandLine)
        {
            object command = new Command();
            void Set(string field, object value) => typeof(Command).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
            Set("action", action);
            Set("display", display);
            Set("restart", restart);
            Set("wzCommandLine", commandLine);
            return (Command)command;
        }

        /// <summary>
        /// Burn's part after creating the BA: start it (BootstrapperCore runs Run on its own STA thread),
        /// answer its requests until Quit, then tell it to shut down. Returns the exit code.
        /// </summary>
        public int Run(IBootstrapperApplication application)
        {
            Application = application;
            application.OnStartup();
            ProcessRequests();
            Call(() =>
            {
                if (application.OnShutdown() == Result.Restart)
                {
                    Log(LogLevel.Standard, "The BA asks for a restart; the stand-in does not restart.");
                }
            });
            return ExitCode ?? 0;
        }

        /// <summary>Answers the posted requests in order until Quit.</summary>
        public void ProcessRequests()
        {
            foreach (var request in requests.GetConsumingEnumerable())
            {
                if (request == null)
                {
                    return;
                }
                request();
            }
        }

        // A BA callback that throws fails only itself, as a failed HRESULT does for Burn.
        private void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, "BA callback failed: " + e.GetBaseException().Message);
            }
        }

        public void Detect(IntPtr hwndParent)
        {
            requests.Add(() =>
            {
                var ba = Application;
                Call(() => ba.OnDetectBegin(Machine.BundleInstalled, packages.Count));
                foreach (var related in Machine.Related.Where(r => r.Package == null))
                {
                    // Each related bundle is reported as an upgrade, per-machine, with an empty
                    // tag and version 0, whatever the state file holds; Burn reports the relation
                    // type, tag, scope and version it reads from that bundle's registration.
                    Call(() => ba.OnDetectRelatedBundle(related.Id, RelationType.Upgrade, "", true, 0, related.Operation));
                }
                foreach (var package in packages)
                {
                    Call(() => ba.OnDetectPackageBegin(package.Id));
                    foreach (var related in Machine.Related.Where(r => r.Package == package.Id))
                    {
                        // Each related MSI product is reported as per-machine with version 0; Burn
                        // reports the installed product's real scope and version.
                        Call(() => ba.OnDetectRelatedMsiPackage(package.Id, related.Id, true, 0, related.Operation));
                    }
                    package.State = Machine.PresentPackages.Contains(package.Id) ? PackageState.Present : PackageState.Absent;
                    Call(() => ba.OnDetectPackageComplete(package.Id, 0, package.State));
                }
                Call(() => ba.OnDetectComplete(0));
            });
        }

        public void Plan(LaunchAction action)
        {
            requests.Add(() =>
            {
                var ba = Application;
                planned = action;
                Call(() => ba.OnPlanBegin(packages.Count));
                for (int i = 0; i < packages.Count; i++)
                {
                    var package = packages[i];
                    var requested = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                    Call(() => ba.OnPlanPackageBegin(package.Id, ref requested));
                    bool present = package.State == PackageState.Present;
                    package.Execute = requested == RequestState.Repair ? (present ? ActionState.Repair : ActionState.Install)
                                    : requested == RequestState.Present ? (present ? ActionState.None : ActionState.Install)
                                    : requested == RequestState.Absent || requested == RequestState.ForceAbsent ? (present ? ActionState.Uninstall : ActionState.None)
                                    : ActionState.None;
                    // Burn names each package's log while planning.
                    if (package.LogVariable != null)
                    {
                        SetString(package.LogVariable, Path.Combine(logFolder, string.Format("bundle_{0:000}_{1}.log", i, package.Id)));
                    }
                    var rollback = package.Execute == ActionState.Install ? ActionState.Uninstall : ActionState.None;
                    Call(() => ba.OnPlanPackageComplete(package.Id, 0, package.State, requested, package.Execute, rollback));
                }
                Call(() => ba.OnPlanComplete(0));
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            requests.Add(() =>
            {
                var ba = Application;
                int status = 0;
                Call(() => ba.OnApplyBegin());
                Call(() => ba.OnRegisterBegin());
                Call(() => ba.OnRegisterComplete(0));
                var work = packages.Where(p => p.Execute != ActionState.None).ToList();
                // No cache phase runs between registration and execution here, so the BA's
                // OnCacheBegin and OnCacheComplete are never raised, unlike Burn, which caches the
                // packages' payloads at this point.
                Call(() => ba.OnExecuteBegin(work.Count));
                for (int i = 0; i < work.Count && status == 0; i++)
                {
                    var package = work[i];
                    var answer = Result.Ok;
                    Call(() => answer = ba.OnExecutePackageBegin(package.Id, true));
                    if (answer == Result.Cancel)
                    {
                        status = ERROR_INSTALL_USEREXIT;
                        break;
                    }
                    bool remove = package.Execute == ActionState.Uninstall;
                    Machine.PresentPackages.Remove(package.Id);
                    if (!remove)
                    {
                        Machine.PresentPackages.Add(package.Id);
                        // The package's MSI removes the products it upgrades and updates in place the one it updates.
                        Machine.Related.RemoveAll(r => r.Package == package.Id && (r.Operation == RelatedOperation.MajorUpgrade || r.Operation == RelatedOperation.MinorUpdate));
                    }
                    package.State = remove ? PackageState.Absent : PackageState.Present;
                    Log(LogLevel.Standard, "Applied " + package.Id + ": " + package.Execute);
                    if (package.LogVariable != null)
                    {
                        File.AppendAllText(GetString(package.LogVariable), package.Execute + " " + package.Id + Environment.NewLine);
                    }
                    Call(() => ba.OnExecuteProgress(package.Id, 100, (i + 1) * 100 / work.Count));
                    Call(() => ba.OnExecutePackageComplete(package.Id, 0, ApplyRestart.None, 0));
                }
                Call(() => ba.OnExecuteComplete(status));
                if (status == 0)
                {
                    Machine.BundleInstalled = planned != LaunchAction.Uninstall;
                    // Burn uninstalls the older related bundles once this one is installed.
                    Machine.Related.RemoveAll(r => Machine.BundleInstalled && r.Package == null && r.Operation == RelatedOperation.MajorUpgrade);
                }
                Machine.Save();
                Call(() => ba.OnUnregisterBegin());
                Call(() => ba.OnUnregisterComplete(0));
                // Restart is always reported as None here; Burn reports RestartRequired or
                // RestartInitiated when an executed package needs a restart.
                Call(() => ba.OnApplyComplete(status, ApplyRestart.None));
            });
        }

        public void Quit(int dwExitCode)
        {
            Log(LogLevel.Standard, "Quit: exit code " + dwExitCode);
            ExitCode = dwExitCode;
            requests.Add(null);
        }

        public void Log(LogLevel level, string wzMessage)
        {
            string line = level + ": " + wzMessage;
            lock (LogLines)
            {
                LogLines.Add(line);
                LogWriter?.WriteLine(line);
            }
        }

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = packages.Count;
        }

        private bool TryGet(string name, out object value)
        {
            lock (variables)
            {
                return variables.TryGetValue(name, out value);
            }
        }

        private void Set(string name, object value)
        {
            lock (variables)
            {
                variables[name] = value;
            }
        }

        public string GetString(string name)
        {
            return TryGet(name, out var value) ? Convert.ToString(value) : null;
        }

        public void SetString(string name, string value)
        {
            Set(name, value);
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            if (!TryGet(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }
            return long.TryParse(Convert.ToString(value), out pllValue) ? 0 : E_INVALIDARG;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            Set(wzVariable, llValue);
        }

        // Copies the value with its terminating null into the caller's buffer of pcchValue characters.
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value = GetString(wzVariable);
            if (value == null)
            {
                return E_NOTFOUND;
            }
            if (wzValue == IntPtr.Zero || pcchValue < value.Length + 1)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            Set(wzVariable, Marshal.PtrToStringUni(wzValue));
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            if (!TryGet(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }
            pqwValue = Convert.ToInt64(value);
            return 0;
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            Set(wzVariable, qwValue);
        }

        public void CloseSplashScreen()
        {
        }

        // Not used by the BA.
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    }
}
