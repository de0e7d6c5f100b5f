/*
 * Data-contract models for the JSON exchanged during window inspection: a result holding an SSO
 * definition or an error text. Most numeric and boolean members are stored as strings and exposed
 * as int or bool through InnerUtil. A null or unparsable string reads as 0 or false instead of
 * throwing. AppSso and its nested Setting and Param convert both ways to the core AppSsoData
 * types. The settings type decides whether a parameter is addressed by control id or by target
 * text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PwdMgrCsCore.Data;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    [DataContract]
    internal class InepectData
    {
        [DataMember(Name = "sso")]
        public AppSso? Sso;

        [DataMember(Name = "error")]
        public string? Error;
    }

    [DataContract]
    public class AppSso
    {
        [DataMember(Name = "id")]
        private string? id;
        /// <summary>
        /// Reading gives 0 for a missing or non-numeric id, for example a null id or "x1".
        /// </summary>
        public int Id
        {
            get
            {
                return InnerUtil.ParseToInt(id);
            }
            set
            {
                id = value.ToString().ToLower();
            }
        }

        [DataMember(Name = "enabled")]
        private string? enabled;
        public bool Enabled
        {
            get
            {
                return InnerUtil.ParseToBool(enabled);
            }
            // bool.ToString gives "True" or "False", which is lowered to "true" or "false" for the
            // JSON. bool.TryParse accepts either case when reading.
            set
            {
                enabled = value.ToString().ToLower();
            }
        }

        [DataMember(Name = "name")]
        public string? Name { get; set; }

        /// <summary>
        /// This Setting is nested in AppSso and is separate from the top-level
        /// WindowSearch.Setting.
        /// </summary>
        [DataContract]
        public class Setting
        {
            [DataMember(Name = "type")]
            private string? type;
            public int Type
            {
                get
                {
                    return InnerUtil.ParseToInt(type);
                }
                set
                {
                    type = value.ToString();
                }
            }
            
            [DataMember(Name = "title")]
            public string? Title { get; set; }

            [DataMember(Name = "subtitle")]
            public string? sub_title { get; set; }

			[DataMember(Name = "proc_name")]
			public string? proc_name { get; set; }

			[DataMember(Name = "condition")]
            private string? condition;
            public int Condition
            {
                get
                {
                    return InnerUtil.ParseToInt(condition);
                }
                set
                {
                    condition = value.ToString();
                }
            }

            /// <summary>
            /// Both int values are cast straight to the core enums, so a string that failed to
            /// parse becomes the enum value 0.
            /// </summary>
            public AppSsoData.SsoSettings ParseToAppSsoData()
            {
                return new AppSsoData.SsoSettings()
                {
                    type = (AppSsoData.SETTING_TYPE)Type,
                    condition = (AppSsoData.SETTIONG_CONDITION)Condition,
                    title = Title,
                    subtitle = sub_title,
                    proc_name = proc_name
				};
            }
            public static Setting FromAppSsoData(AppSsoData.SsoSettings data) {
                return new Setting()
                {
                    Type = (int)data.type,
                    Title = data.title,
                    sub_title = data.subtitle,
					proc_name = data.proc_name,
					Condition = (int)data.condition
                };
            }
        }
        [DataMember(Name = "settings")]
        public Setting? Settings { get; set; }

        /// <summary>
        /// Settings must be set before calling; a null value throws here. The settings are
        /// converted first because each parameter's conversion needs settings.type.
        /// </summary>
        public AppSsoData ParseToAppSsoData()
        {
            AppSsoData ssoData = new()
            {
                id = Id,
                enabled = Enabled,
                name = Name,
                settings = Settings!.ParseToAppSsoData()
            };

            foreach (var param in Params)
            {
                ssoData.param.Add(param.ParseToAppSsoData(ssoData.settings.type));
            }

            return ssoData;
        }

        public static AppSso FromAppSsoData(AppSsoData data)
        {
            AppSso sso = new()
            {
                Id = data.id,
                Enabled = data.enabled,
                Name = data.name,
                Settings = Setting.FromAppSsoData(data.settings),
                Params = new List<Param>()
            };

            foreach (var param in data.param)
            {
                sso.Params.Add(Param.FromAppSsoData(param, data.settings.type));
            }

            return sso;
        }

        [DataContract]
        public class Param
        {
            [DataMember(Name = "id")]
            private string? id;
            public int Id
            {
                get
                {
                    return InnerUtil.ParseToInt(id);
                }
                set
                {
                    id = value.ToString();
                }
            }

            [DataMember(Name = "ctrl_id")]
            private string? ctrl_id;
            public int CtrlId
            {
                get
                {
                    return InnerUtil.ParseToInt(ctrl_id);
                }
                set
                {
                    ctrl_id = value.ToString();
                }
            }

            [DataMember(Name = "target")]
            public string? Target { get; set; }
            [DataMember(Name = "value")]
            public string? Value { get; set; }

            [DataMember(Name = "action")]
            private string? action;
            public int Action
            {
                get
                {
                    return InnerUtil.ParseToInt(action);
                }
                set
                {
                    action = value.ToString();
                }
            }

            [DataMember(Name = "interval")]
            private string? interval;
            public int Interval
            {
                get
                {
                    return InnerUtil.ParseToInt(interval);
                }
                set
                {
                    interval = value.ToString();
                }
            }

            [DataMember(Name = "permission")]
            private string? permission;
            public int Permission
            {
                get
                {
                    return InnerUtil.ParseToInt(permission);
                }
                set
                {
                    permission = value.ToString().ToLower();
                }
            }

            [DataMember(Name = "encrypted")]
            private string? encrypted;
            public bool Encrypted
            {
                get
                {
                    return InnerUtil.ParseToBool(encrypted);
                }
                set
                {
                    encrypted = value.ToString().ToLower();
                }
            }

            [DataMember(Name = "description")]
            public string? Description { get; set; }

            public AppSsoData.Param ParseToAppSsoData(AppSsoData.SETTING_TYPE type)
            {

                AppSsoData.Param ssoParam = new()
                {
                    id = Id
                };

                // For CONTROL only ctrl_id is copied; for any other type only target is. The other
                // field keeps its default.
                if (type == AppSsoData.SETTING_TYPE.CONTROL)
                {
                    ssoParam.ctrl_id = CtrlId;
                }
                else
                {
                    ssoParam.target = Target;
                }
                ssoParam.action = Action;
                ssoParam.encrypted = Encrypted;
                // The value text is wrapped together with the Encrypted flag; Value itself is not
                // changed here.
                ssoParam.value = new SsoParamValue(Value, Encrypted);
                ssoParam.permission = (AppSsoData.PARAM_PERMISSION)Permission;
                ssoParam.interval = Interval;
                
                return ssoParam;
            }

            public static Param FromAppSsoData(AppSsoData.Param sso_param, AppSsoData.SETTING_TYPE type)
            {
                Param param = new() {
                    Id = sso_param.id
                };

                // For CONTROL, the core parameter's target text is read as the control id. For
                // example, "1001" gives 1001. Null, non-numeric or out-of-range text makes
                // int.Parse throw, and the catch stores 0.
                if (type == AppSsoData.SETTING_TYPE.CONTROL)
                {
                    try
                    {
                        param.CtrlId = int.Parse(sso_param.target!);
                    }
                    catch
                    {
                        param.CtrlId = 0;
                    }
                }
                else
                {
                    param.Target = sso_param.target;
                }
                param.Encrypted = sso_param.encrypted;
                param.Value = sso_param.value.GetText();
                param.Action = sso_param.action;
                param.Interval = sso_param.interval;
                param.Permission = (int)sso_param.permission;

                return param;
            }
        }

        /// <summary>
        /// Initialized empty, so a newly built AppSso converts with no parameters instead of
        /// failing on null.
        /// </summary>
        [DataMember(Name = "params")]
        public List<Param> Params { get; set; } = new List<Param>();
    }
}
