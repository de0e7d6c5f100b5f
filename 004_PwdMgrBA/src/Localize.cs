using System.Collections;
using System.Globalization;
using System.Resources;
using System.Windows;

namespace PwdMgrBA
{
    /// <summary>
    /// The setup's texts (Properties/Localize.resx). GetStringResources needs no WPF Application, so quiet
    /// runs can use it; Language holds the same texts as a ResourceDictionary for the pages.
    /// </summary>
    public static class Localize
    {
        private static readonly ResourceManager texts = new ResourceManager("PwdMgrBA.Properties.Localize", typeof(Localize).Assembly);
        private static ResourceDictionary language;

        public static string GetStringResources(string key)
        {
            return texts.GetString(key);
        }

        public static ResourceDictionary Language
        {
            get
            {
                if (language == null)
                {
                    language = new ResourceDictionary();
                    foreach (DictionaryEntry entry in texts.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                    {
                        language[entry.Key] = entry.Value;
                    }
                }
                return language;
            }
        }
    }
}
