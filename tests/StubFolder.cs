/*
 * Gives each test its own temporary folder and points the ONEGATE_STUB_DIR environment variable at
 * it, so the code under test reads the JSON files written there. The variable is process-wide, so
 * the assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A fresh state folder for the OneGate stand-in, set as ONEGATE_STUB_DIR for one test.
    /// </summary>
    public sealed class StubFolder : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "onegate-" + Guid.NewGuid().ToString("N"));

        public StubFolder()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("ONEGATE_STUB_DIR", Dir);
        }

        public void Write(string name, JObject obj)
        {
            var path = Path.Combine(Dir, name);
            // Creates subfolders named in the path, such as "users/".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, obj.ToString());
        }

        public JObject Read(string name)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(Dir, name)));
        }

        public void Dispose()
        {
            // Clears the variable, then deletes the folder and everything in it.
            Environment.SetEnvironmentVariable("ONEGATE_STUB_DIR", null);
            Directory.Delete(Dir, true);
        }
    }
}
