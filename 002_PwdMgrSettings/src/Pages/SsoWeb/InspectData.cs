/*
 * Defines two data shapes that carry page-element information together with tab and extension
 * details. InspectData describes one element, with its tag, type, encryption flag and an array of
 * candidate selectors. InspectBrowserData instead carries a setting made of a list of actions,
 * each holding a value, a label and its own selectors. Both shapes use the same
 * InspectData.Message.Selector type, so selector labels are formatted the same way in either case.
 */
using System.Collections.Generic;

namespace PwdMgrSettings.Pages.SsoWeb
{
    public class InspectBrowserData
    {
        public int version { get; set; }
        public string message_type { get; set; }
        public string url { get; set; }
        public Message message { get; set; }
        public int tab_id { get; set; }
        public string title { get; set; }
        public string tab_url { get; set; }
        public string extension_version { get; set; }
        public string extension_id { get; set; }

        public class Message
        {
            public string favicon_url { get; set; }

            public Setting setting { get; set; }

            public class Setting
            {
                /// <summary>
                /// Starts as an empty list, so an object created without actions has zero entries
                /// rather than a null list.
                /// </summary>
                public List<Action> actions { get; set; } = [];
                public class Action
                {
                    public string tag { get; set; }
                    public string element_type { get; set; }
                    public bool encrypted { get; set; }
                    public string value { get; set; }
                    public string label { get; set; }
                    /// <summary>
                    /// Uses the Selector type from InspectData, so the display text of action
                    /// selectors follows the same Unique/Valid rule.
                    /// </summary>
                    public List<InspectData.Message.Selector> selectors { get; set; }
                }
            }
        }
    }

    public class InspectData
    {
        public int version { get; set; }
        public string message_type { get; set; }
        public string url { get; set; }
        public Message message { get; set; }
        public int tab_id { get; set; }
        public string title { get; set; }
        public string extension_version { get; set; }
        public string extension_id { get; set; }

        public class Message
        {
            public string tag { get; set; }
            public string element_type { get; set; }
            public bool encrypted { get; set; }
            public string favicon_url { get; set; }

            /// <summary>
            /// Unlike the actions list above, this array has no initializer and stays null until it
            /// is assigned.
            /// </summary>
            public Selector[] selectors { get; set; }

            public class Selector
            {
                 public string selector { get; set; }
                 public bool valid { get; set; }
                 public bool unique { get; set; }
                 public bool is_nth_child { get; set; }

                 /// <summary>
                 /// Builds a display label, with uniqueness checked before validity. For example,
                 /// unique=true and valid=false with selector "#id" gives "Unique: #id";
                 /// unique=false and valid=true gives "Valid: #id"; if neither flag is set, the
                 /// selector is returned unchanged, and that includes null.
                 /// </summary>
                 public string text
                 {
                     get
                     {
                         if (unique == true)
                         {
                             return "Unique: " + selector;
                         }
                         else if (valid == true)
                         {
                             return "Valid: " + selector;
                         }

                         return selector;
                     }
                 }
             }
        }
    }
}
