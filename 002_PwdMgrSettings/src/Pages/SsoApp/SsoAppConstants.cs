using System.Collections.Generic;
using PwdMgrCsCore.Data;

namespace PwdMgrSettings.Pages.SsoApp
{
    public static class SsoAppConstants
    {
        /// <summary>
        /// Application types offered for a Windows entry: a Windows application (Win32 controls,
        /// no subtitle), an application read through UI Automation, and the Windows security
        /// dialog (a built-in rule whose steps are numbered fields).
        /// </summary>
        public static Dictionary<AppSsoData.SETTING_TYPE, string> TypeList { get; } = new()
        {
            { AppSsoData.SETTING_TYPE.WINDOW, Properties.Resources.RcStrSsoAppTypeWinApp },
            { AppSsoData.SETTING_TYPE.ADDRESS, Properties.Resources.RcStrSsoAppTypeUIAutomation },
            { AppSsoData.SETTING_TYPE.BUILT_IN_RULE, Properties.Resources.RcStrSsoAppTypeWinSecDlg },
        };
    }
}
