/*
 * Builds the JSON settings document that lists subtitle patterns. It holds ten resource strings,
 * the five JP ones and then the five EN ones, in this fixed order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Utilities;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    [DataContract]
    internal class Setting
    {
        [DataMember(Name = "patterns")]
        public string[]? patterns;

        public static string GetSettingJson()
        {
            Setting setting = new();

            List<string> list = new()
            {
                Properties.Resources.SubtitlePattern_01_JP,
                Properties.Resources.SubtitlePattern_02_JP,
                Properties.Resources.SubtitlePattern_03_JP,
                Properties.Resources.SubtitlePattern_04_JP,
                Properties.Resources.SubtitlePattern_05_JP,
                Properties.Resources.SubtitlePattern_01_EN,
                Properties.Resources.SubtitlePattern_02_EN,
                Properties.Resources.SubtitlePattern_03_EN,
                Properties.Resources.SubtitlePattern_04_EN,
                Properties.Resources.SubtitlePattern_05_EN,
            };
            setting.patterns = list.ToArray();

            // The array is serialized under the key "patterns", as named by the DataMember
            // attribute.
            return JsonHelper.Serialize(setting);
        }
    }
}
