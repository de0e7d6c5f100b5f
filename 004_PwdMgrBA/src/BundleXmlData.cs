using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PwdMgrBA
{
    /// <summary>
    /// The bundle and package properties from BootstrapperApplicationData.xml, which Burn writes beside
    /// the BA's assembly.
    /// </summary>
    public class BundleXmlData
    {
        public const string FileName = "BootstrapperApplicationData.xml";
        private static readonly XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public class Package
        {
            public string Id { get; set; }
            public string UpgradeCode { get; set; }
            /// <summary>Name of the engine variable that holds the package's log path.</summary>
            public string LogVariable { get; set; }
        }

        public class Bundle
        {
            public string Name { get; set; }
            public string UpgradeCode { get; set; }
            public List<Package> Packages { get; set; }
        }

        public Bundle Data { get; private set; }

        public BundleXmlData()
            : this(Path.Combine(Path.GetDirectoryName(typeof(BundleXmlData).Assembly.Location), FileName))
        {
        }

        public BundleXmlData(string path)
        {
            XElement root = XDocument.Load(path).Root;
            XElement bundle = root.Element(ns + "WixBundleProperties");
            Data = new Bundle
            {
                Name = (string)bundle?.Attribute("DisplayName"),
                UpgradeCode = (string)bundle?.Attribute("UpgradeCode"),
                Packages = root.Elements(ns + "WixPackageProperties").Select(p => new Package
                {
                    Id = (string)p.Attribute("Package"),
                    UpgradeCode = (string)p.Attribute("UpgradeCode"),
                    LogVariable = (string)p.Attribute("LogPathVariable"),
                }).ToList(),
            };
        }
    }
}
