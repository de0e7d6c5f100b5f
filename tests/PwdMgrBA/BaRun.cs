using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BurnStandIn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PwdMgrBA;

namespace Security.Tests.BA
{
    /// <summary>
    /// The BA with its Model and ViewModel over the Burn stand-in, set up as Burn's BootstrapperCore does
    /// (Engine and Command have internal setters, hence reflection). The ViewModel's constructor also
    /// makes its WPF page list, which cannot load on Linux: only its InitEvents runs.
    /// </summary>
    sealed class BaRun : IDisposable
    {
        public string LogFolder { get; } = Path.Combine(Path.GetTempPath(), "ba-" + Guid.NewGuid().ToString("N"));
        public StandInEngine Engine { get; }
        public IBootstrapperApplication Ba { get; }
        public ViewModel ViewModel { get; }
        public Model Model => global::PwdMgrBA.PwdMgrBA.Model;

        public BaRun(MachineState machine, Display display = Display.Full, Restart restart = Restart.Prompt)
        {
            Directory.CreateDirectory(LogFolder);
            Engine = new StandInEngine(Path.Combine(AppContext.BaseDirectory, BundleXmlData.FileName), machine, LogFolder);
            var ba = new global::PwdMgrBA.PwdMgrBA();
            var engine = Activator.CreateInstance(typeof(Engine), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Engine }, null);
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(ba, engine);
            typeof(BootstrapperApplication).GetProperty("Command").SetValue(ba, StandInEngine.NewCommand(LaunchAction.Install, display, restart, null));
            Engine.Application = Ba = ba;
            global::PwdMgrBA.PwdMgrBA.Model = new Model(ba);
            ViewModel = (ViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ViewModel));
            typeof(ViewModel).GetMethod("InitEvents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ViewModel, null);
        }

        /// <summary>Posts the requests, then lets the engine answer them (and what they post) up to Quit.</summary>
        public void Answer(Action<StandInEngine> requests)
        {
            requests(Engine);
            Engine.Quit(0);
            Engine.ProcessRequests();
        }

        public void Dispose()
        {
            Directory.Delete(LogFolder, true);
        }
    }
}
