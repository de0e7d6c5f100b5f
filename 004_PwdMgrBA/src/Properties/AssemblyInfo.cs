using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's BootstrapperCore reads this attribute to find the class to create.
[assembly: BootstrapperApplication(typeof(PwdMgrBA.PwdMgrBA))]
