// Part of the stand-in for WiX v3's Burn engine: what Burn would find installed on the machine (its
// registration, the packages' states, related bundles and MSI products), kept in a JSON file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnStandIn
{
    public class RelatedProduct
    {
        /// <summary>Bundle id or MSI product code.</summary>
        public string Id { get; set; }
        /// <summary>The bundle's package the MSI product relates to; null for a related bundle.</summary>
        public string Package { get; set; }
        /// <summary>What Burn would report, from comparing versions: Downgrade, MajorUpgrade, ...</summary>
        public RelatedOperation Operation { get; set; }
    }

    public class MachineState
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>This bundle is registered (installed).</summary>
        public bool BundleInstalled { get; set; }
        public List<string> PresentPackages { get; set; } = new List<string>();
        public List<RelatedProduct> Related { get; set; } = new List<RelatedProduct>();

        /// <summary>The file the state is saved to after Apply; null keeps it in memory.</summary>
        [JsonIgnore]
        public string Path { get; set; }

        public static MachineState Load(string path)
        {
            var state = File.Exists(path) ? JsonSerializer.Deserialize<MachineState>(File.ReadAllText(path), options) : new MachineState();
            state.Path = path;
            return state;
        }

        public void Save()
        {
            if (Path != null)
            {
                File.WriteAllText(Path, JsonSerializer.Serialize(this, options));
            }
        }
    }
}
