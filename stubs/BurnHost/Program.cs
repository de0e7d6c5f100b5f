// Example that does Burn's part for 004_PwdMgrBA (Burn, WiX v3's bundle engine, is the host program
// that cannot run here). As Burn does, it creates the BA through BootstrapperCore's public
// BootstrapperApplicationFactory, which reads the wix.bootstrapper/host section of BurnHost.dll.config
// (004's BootstrapperCore.config, which the bundle ships), loads the assembly it names, creates the
// class that the assembly's BootstrapperApplication attribute names, and hands it the engine (the
// stand-in of stubs/BurnEngine) and the command. Command has no public constructor:
// StandInEngine.NewCommand sets its fields by reflection. Then it starts the BA (its Run goes on an STA
// thread) and answers it until Quit.
//
// Usage (Windows): BurnHost [/install|/repair|/uninstall] [/quiet|/passive] [/norestart|/forcerestart] [NAME=value ...]
// The machine's state is kept in machine.json beside this program; the engine's log goes to the console.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var restart = Restart.Prompt;
            var commandLine = new List<string>();
            foreach (var arg in args)
            {
                switch (arg.ToLowerInvariant())
                {
                    case "/install": action = LaunchAction.Install; break;
                    case "/repair": action = LaunchAction.Repair; break;
                    case "/uninstall": action = LaunchAction.Uninstall; break;
                    case "/quiet": display = Display.None; break;
                    case "/passive": display = Display.Passive; break;
                    case "/norestart": restart = Restart.Never; break;
                    case "/forcerestart": restart = Restart.Always; break;
                    // Quoted as CommandLineToArgvW reads it: trailing backslashes doubled so the closing quote stays one.
                    default: commandLine.Add(arg.Contains(' ') ? "\"" + arg + new string('\\', arg.Length - arg.TrimEnd('\\').Length) + "\"" : arg); break;
                }
            }

            string dir = AppContext.BaseDirectory;
            var engine = new StandInEngine(Path.Combine(dir, "BootstrapperApplicationData.xml"), MachineState.Load(Path.Combine(dir, "machine.json")), Path.GetTempPath())
            {
                LogWriter = Console.Out,
            };
            var command = StandInEngine.NewCommand(action, display, restart, string.Join(" ", commandLine));
            var application = new BootstrapperApplicationFactory().Create(engine, ref command);
            int exitCode = engine.Run(application);
            Console.WriteLine("Exit code: " + exitCode);
            return exitCode;
        }
    }
}
