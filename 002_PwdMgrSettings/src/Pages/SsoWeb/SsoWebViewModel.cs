/*
 * Holds the editable state of one web single sign-on entry: url, name, description, icon, option
 * bits and an ordered collection of Param rows, each one step of a login form. Rows come in three
 * ways: ApplyFromJsonMessage builds them from an inspected browser page, AddCoreParam converts
 * stored core parameters, and AddEmptyParam adds a blank one. All three pass through AddParam,
 * which links the row to this model. The icon is kept as base64 text in icon_image, and a
 * subscription made in the constructor decodes it into icon_image_binary, so code only has to
 * write the text. Param.IsValid marks each failing field through an is_*_error property, and
 * ToCoreParam turns a row back into the core type.
 */
using PwdMgrCsCore;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Properties;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json.Serialization;

namespace PwdMgrSettings.Pages.SsoWeb
{
    public class SsoWebViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps each selectable action type to its localized display text; None has no entry in
        /// this map.
        /// </summary>
        public static Dictionary<SsoWebConstants.ACTION_TYPE, string> ActionTypeList { get; } = new()
        {
            { SsoWebConstants.ACTION_TYPE.Input, Resources.RcStrSsoAdvancedParamTypeInput },
            { SsoWebConstants.ACTION_TYPE.Button, Resources.RcStrSsoAdvancedParamTypeButton },
            { SsoWebConstants.ACTION_TYPE.Select, Resources.RcStrSsoAdvancedParamTypeSelect },
            { SsoWebConstants.ACTION_TYPE.Username, Resources.RcStrUserName },
            { SsoWebConstants.ACTION_TYPE.Password, Resources.RcStrUserPassword },
        };

        // ログインパラメータ
        public static Dictionary<SsoWebConstants.ACTION_TYPE, string> ValueButtonSourceList { get; } = new()
        {
            { SsoWebConstants.ACTION_TYPE.Username, @"/PwdMgrSettings;component/Resources/icon_list_b.png" },
            { SsoWebConstants.ACTION_TYPE.Password, @"/PwdMgrSettings;component/Resources/icon_setting_b.png" },
        };

        public event PropertyChangedEventHandler? PropertyChanged;

        public ReactiveProperty<string> url { get; set; } = new();
        public ReactiveProperty<string> name { get; set; } = new();
        public ReactiveProperty<string> description { get; set; } = new();
        public ReactiveProperty<string> icon_image { get; set; } = new();
        public ReactiveProperty<System.Windows.Media.Imaging.BitmapImage?> icon_image_binary { get; set; } = new();
        public ReactiveProperty<bool> sso_always { get; set; } = new();
        /// <summary>
        /// A bit set of WebSsoData.OPTION_FLAG values, changed through SetOptionFlags and tested
        /// through IsEnableOptionFlags.
        /// </summary>
        public ReactiveProperty<int> option_flags { get; set; } = new();
        public ReactiveCollection<Param> parameters { get; set; } = new();

        public SsoWebViewModel()
        {
            Clear();
            // Clear has just emptied the collection, so a new model starts with exactly one blank
            // row.
            AddEmptyParam();

            // Runs on each change of icon_image, and Reactive.Bindings also sends the current
            // value at subscribe time. An empty string clears the decoded image.
            icon_image.Subscribe(base64_value =>
            {
                if (string.IsNullOrEmpty(base64_value))
                {
                    icon_image_binary.Value = null;
                    return;
                }

                try
                {
                    var binary_image = Convert.FromBase64String(base64_value);
                    icon_image_binary.Value = ByteArrayToImage(binary_image);
                }
                catch (Exception)
                {
                    // Bad base64, or bytes that do not decode as an image, set the text back to
                    // empty. That runs this handler again through the empty branch, which sets
                    // icon_image_binary to null.
                    icon_image.Value = "";
                    return;
                }
            }).AddTo(Disposable);
        }

        /// <summary>
        /// Resets every field and removes all rows. Unlike the constructor, it does not add a blank
        /// row back.
        /// </summary>
        public void Clear()
        {
            ClearParams();
            url.Value = string.Empty;
            name.Value = string.Empty;
            description.Value = string.Empty;
            icon_image.Value = string.Empty;
            icon_image_binary.Value = null;
            sso_always.Value = false;
            // A cleared entry starts with bit 128 only.
            option_flags.Value = 128;
        }

        /// <summary>
        /// Returns true once the message's url, title and steps are in the model; false when the
        /// message is empty or cannot be read.
        /// </summary>
        public bool ApplyFromJsonMessage(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            try
            {
                var obj = PwdMgrSettings.Utilities.JsonHelper.Deserialize<InspectBrowserData>(json);
                // url, name and the icon are emptied before the new values go in. description,
                // sso_always and option_flags keep their earlier values.
                url.Value = string.Empty;
                name.Value = string.Empty;
                icon_image.Value = string.Empty;
                icon_image_binary.Value = null;

                url.Value = obj.url;
                name.Value = obj.title;
                // Existing rows are replaced by one row per action, in page order. SetInspectData
                // picks each row's action type from its element type.
                ClearParams();
                foreach (var action in obj.message.setting.actions)
                {
                    var param = new Param();
                    param.SetInspectData(action);
                    AddParam(param);
                }

                // パスワードの直前の項目が入力だったら、action_typeをユーザー名にする
                var is_find_password = false;
                // Walks the rows from last to first to find the Input row just before a password
                // and make it Username. With rows Input, Input, Password, the reversed walk meets
                // Password and sets the flag, then turns the second Input into Username and stops;
                // the first Input stays Input. Any row whose encrypted value is true sets the
                // flag, and only input elements overwrite that property's default of true, so
                // button and select rows set it as well. If the row just before is not Input, for
                // example Select, the walk stops and changes nothing.
                foreach (var elm in parameters.Reverse())
                {
                    if (elm.encrypted.Value)
                    {
                        is_find_password = true;
                        continue;
                    }

                    // ここに到達しているということは、まだパスワードフィールドが見つかっていない
                    if (!is_find_password)
                    {
                        continue;
                    }

                    // パスワードフィールドが見つかった直後のフィールド
                    if (elm.action_type.Value != SsoWebConstants.ACTION_TYPE.Input)
                    {
                        break;
                    }

                    if (elm.encrypted.Value)
                    {
                        break;
                    }

                    elm.action_type.Value = SsoWebConstants.ACTION_TYPE.Username;
                    break;
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one from a null member in the parsed message, is traced
                // and gives false. Rows replaced before the failure stay replaced.
                System.Diagnostics.Trace.WriteLine(e.Message, "SsoWebViewModel.ApplyFromJsonMessage");
                return false;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reports no SSL policy errors.
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate? certificate,
    System.Security.Cryptography.X509Certificates.X509Chain? chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Downloads the image through ToAsync and stores it as base64 in icon_image, whose
        /// subscription then decodes it. The method returns before the download ends, and failures
        /// are only traced.
        /// </summary>
        public void SetIconImageUrl(string url)
        {
            var action = new Action(() =>
            {
                // ServicePointManager holds this callback for the whole process, so until finally
                // sets it back to null it applies to every other request made in the meantime.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
                try
                {
                    using var web = new System.Net.WebClient();
                    var binary = web.DownloadData(url);
                    // This assignment runs off the calling thread, so the icon_image subscription
                    // and the BitmapImage creation run on that thread as well.
                    icon_image.Value = Convert.ToBase64String(binary);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("SetIconImageUrl Error: " + e.Message);
                }
                finally
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                }
            });
            action.ToAsync().Invoke();
        }

        private static System.Windows.Media.Imaging.BitmapImage? ByteArrayToImage(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            using (var stream = new System.IO.MemoryStream(bytes))
            {
                var img = new System.Windows.Media.Imaging.BitmapImage();
                img.BeginInit();

                // OnLoad reads all pixel data during EndInit, so the image still works after the
                // using block disposes the stream.
                img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                img.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
                img.StreamSource = stream;

                img.EndInit();
                // A frozen image is read-only and can be used from a thread other than the one
                // that built it, such as the UI thread after a background download.
                img.Freeze();

                return img;
            }
        }

        public void AddEmptyParam()
        {
            AddParam(new Param());
        }

        /// <summary>
        /// SetParent comes before Add, so a row is already linked to this model when the collection
        /// reports the new item.
        /// </summary>
        public void AddParam(Param param)
        {
            param.SetParent(this);
            parameters.Add(param);
        }

        public void AddCoreParam(PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param param)
        {
            var item = Param.FromCoreParam(param);
            item.SetParent(this);
            AddParam(item);
        }

        /// <summary>
        /// A new_index outside 0 to Count-1 makes the call do nothing. index itself is not checked
        /// here and goes straight to Move.
        /// </summary>
        public void MoveParam(int index, int new_index)
        {
            if (new_index < 0)
            {
                // error
                return;
            }

            if (parameters.Count <= new_index)
            {
                // error
                return;
            }

            parameters.Move(index, new_index);
        }

        public void RemoveParam(Param param)
        {
            parameters.Remove(param);
        }

        public void ClearParams()
        {
            parameters.Clear();
        }

        public bool HasParams()
        {
            if (parameters == null)
            {
                return false;
            }
            if (parameters.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first row, in collection order, whose value_type is the username type, or
        /// null when there is none.
        /// </summary>
        public Param? FindFirstUserNameParam()
        {
            if (parameters == null)
            {
                return null;
            }

            foreach (var param in parameters)
            {
                if (param.IsUsername())
                {
                    return param;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first row, in collection order, whose value_type is the password type, or
        /// null when there is none.
        /// </summary>
        public Param? FindFirstUserPasswordParam()
        {
            if (parameters == null)
            {
                return null;
            }

            foreach (var param in parameters)
            {
                if (param.IsPassword())
                {
                    return param;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries param_name_0, param_name_1 and so on, and returns the first name no row uses. With
        /// rows named param_name_0 and param_name_2 it returns param_name_1. The loop always ends,
        /// because the rows can hold only as many names as there are rows.
        /// </summary>
        public string GetDefaultParameterName()
        {
            var param_name = "param_name_";
            var param_index = 0;

            while (true)
            {
                var work = param_name + param_index.ToString();
                var result = parameters.All(x => x.name.Value != work);
                if (result)
                {
                    // 存在しない場合はデフォルトのパラメータ名で返す
                    return work;
                }

                param_index++;
            }
        }

        /// <summary>
        /// Calls IsValid on every row without stopping at the first failure, so the error flags of
        /// all rows are brought up to date for display.
        /// </summary>
        public bool IsParamsValid()
        {
            var result = true;

            foreach (var param in parameters)
            {
                var result1 = param.IsValid();
                if (result1 == false)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Example: starting from the cleared value 128, setting a flag whose value is 4 gives 132,
        /// and clearing it gives 128 again.
        /// </summary>
        public void SetOptionFlags(WebSsoData.OPTION_FLAG flag, bool b)
        {
            var option_flags_value = option_flags.Value;
            if (b)
            {
                option_flags_value |= (int)flag;
            }
            else
            {
                option_flags_value &= ~(int)flag;
            }
            option_flags.Value = option_flags_value;
        }

        public bool IsEnableOptionFlags(WebSsoData.OPTION_FLAG flag)
        {
            // Gives true when any bit of flag is set, so a flag made of several bits counts as on
            // when only one of them is set.
            return (option_flags.Value & (int)flag) != 0;
        }

        /// <summary>
        /// One login step: the element to act on (submit_selector), what to do with it
        /// (action_type) and the value to use, plus one error flag per field for the page to show.
        /// </summary>
        public class Param : ViewModelBase
        {
            /// <summary>
            /// Set by the constructor or SetParent. ApplyFromJsonMessage writes url and title to it
            /// only when it is set.
            /// </summary>
            private SsoWebViewModel? parent;

            public event PropertyChangedEventHandler? PropertyChanged;

            public ReactiveProperty<int> id { get; set; } = new();
            public ReactiveProperty<SsoWebConstants.ACTION_TYPE> action_type { get; set; } = new();
            public ReactiveProperty<string> label { get; set; } = new();
            public ReactiveProperty<string> name { get; set; } = new();
            public ReactiveProperty<string> value { get; set; } = new();
            public ReactiveProperty<string> value_type { get; set; } = new();
            /// <summary>
            /// Starts as true. SetInspectData overwrites it only for input elements.
            /// </summary>
            public ReactiveProperty<bool> encrypted { get; set; } = new(true);
            public PwdMgrCsCore.Data.WebSsoData.PARAM_PERMISSION  permission { get; set; }
            public ReactiveProperty<string> submit_selector { get; set; } = new();
            public ReactiveCollection<InspectData.Message.Selector> submit_selector_source { get; set; } = new();
            public ReactiveProperty<int> interval { get; set; } = new(0);

            public ReactiveProperty<bool> is_password { get; set; } = new(false);
            public ReactiveProperty<bool> is_value_enabled { get; set; } = new(true);
            public ReactiveProperty<string> value_button_source1 { get; set; } = new(string.Empty);

            //エラー表示
            public ReactiveProperty<bool> is_action_type_error { get; set; } = new(false);
            public ReactiveProperty<bool> is_label_error { get; set; } = new(false);
            public ReactiveProperty<bool> is_name_error { get; set; } = new(false);
            public ReactiveProperty<bool> is_value_error { get; set; } = new(false);
            public ReactiveProperty<bool> is_css_selector_error { get; set; } = new(false);

            public Param()
            {
                Init();
            }

            public Param(SsoWebViewModel viewmodel)
            {
                this.parent = viewmodel;
                Init();
            }

            /// <summary>
            /// Copies through a System.Text.Json serialize and deserialize, so only what that
            /// serializer writes for the public properties carries over. The private parent does
            /// not carry over, and Init is called again to subscribe the copy's action_type.
            /// </summary>
            public Param Clone()
            {
                var work = System.Text.Json.JsonSerializer.Serialize(this);
                var work1 = System.Text.Json.JsonSerializer.Deserialize<Param>(work);
                work1.Init();

                return work1;
            }

            public void Init()
            {
                // Skip(1) drops the value sent at subscribe time, so SubscribeActionType runs only
                // when action_type changes later, including when an object initializer sets it.
                action_type.Skip(1).Subscribe(x =>
                {
                    SubscribeActionType();
                }).AddTo(Disposable);
            }

            public void SetParent(SsoWebViewModel viewmodel)
            {
                this.parent = viewmodel;
            }

            /// <summary>
            /// Derives value_type, is_password, the value button image and is_value_enabled from
            /// the action type, looking it up in SsoWebConstants.ActionTypeList rather than in this
            /// model's display map. None leaves all four as they were.
            /// </summary>
            public void SubscribeActionType()
            {
                if (action_type.Value == SsoWebConstants.ACTION_TYPE.None)
                {
                    return;
                }

                value_type.Value = SsoWebConstants.ActionTypeList[action_type.Value].value_type;
                is_password.Value = IsPassword();
                value_button_source1.Value = GetValueButtonSource();
                // Button rows carry no value, so their value field is switched off.
                is_value_enabled.Value = action_type.Value != SsoWebConstants.ACTION_TYPE.Button;
            }

            /// <summary>
            /// Parses an InspectData message, copies url and title to the parent, replaces the
            /// selector choices and selects the first. An empty selector list throws at index 0;
            /// the exception is caught and traced, and the steps done before it stay done.
            /// </summary>
            public void ApplyFromJsonMessage(string message_json)
            {
                if (string.IsNullOrEmpty(message_json))
                {
                    return;
                }

                try
                {
                    var obj = PwdMgrSettings.Utilities.JsonHelper.Deserialize<InspectData>(message_json);
                    if (parent != null)
                    {
                        parent.url.Value = obj.url;
                        parent.name.Value = obj.title;
                    }
                    submit_selector_source.Clear();
                    foreach (var selector in obj.message.selectors)
                    {
                        submit_selector_source.Add(selector);
                    }
                    submit_selector.Value = submit_selector_source[0].selector;

                    // セレクタから名前を取得
                    if (string.IsNullOrEmpty(name.Value))
                    {
                        // A name that is already set is kept; only an empty one is filled from the
                        // selector.
                        name.Value = GetNameFromSelector();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message, "Param.ApplyFromJsonMessage");
                }
            }

            /// <summary>
            /// Builds the core form of this row. The core action type comes through
            /// SsoWebConstants.ActionTypeList, and encrypted goes both into SsoParamValue and into
            /// its own field.
            /// </summary>
            public PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param ToCoreParam()
            {
                var param = new PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param();

                param.id = id.Value;
                param.action_type = SsoWebConstants.ActionTypeList[action_type.Value].action_type;
                param.button_type = (PwdMgrCsCore.Data.WebSsoData.BUTTON_TYPE.CSSSelector);
                // Button actions always export Button; every other action exports CSSSelector.
                if (param.action_type == PwdMgrCsCore.Data.WebSsoData.ACTION_TYPE.Button)
                {
                    // ボタン: ログイン種別は常にenter
                    param.button_type = PwdMgrCsCore.Data.WebSsoData.BUTTON_TYPE.Button;
                }
                param.label = label.Value;
                param.name = name.Value;
                param.value = new PwdMgrCsCore.Data.SsoParamValue(value.Value, encrypted.Value);
                param.value_type = value_type.Value;
                param.encrypted = encrypted.Value;
                // The exported permission is always ReadWrite, whatever the row's permission property
                // holds.
                param.permission = PwdMgrCsCore.Data.WebSsoData.PARAM_PERMISSION.ReadWrite;
                param.submit_selector = submit_selector.Value;
                param.interval = interval.Value;

                return param;
            }

            public static Param FromCoreParam(PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param param)
            {
                // Param() has already run Init, so setting action_type here fires
                // SubscribeActionType, which derives value_type. value_type is not copied from the
                // core param, and the UI action type is rebuilt from both the core action type and
                // value_type.
                var item = new Param()
                {
                    id = { Value = param.id },
                    action_type = { Value = SsoWebConstants.GetActionType(param.action_type, param.value_type) },
                    label = { Value = param.label },
                    name = { Value = param.name },
                    value = { Value = param.value.GetText() },
                    encrypted = { Value = param.encrypted },
                    submit_selector = { Value = param.submit_selector },
                };
                // The one stored selector becomes the only entry in the selector choices.
                var selector = new InspectData.Message.Selector();
                selector.selector = param.submit_selector;
                item.submit_selector_source.Add(selector);
                item.interval.Value = param.interval;

                return item;
            }

            /// <summary>
            /// 画面にセットするときに使用
            /// </summary>
            /// <param name="action"></param>
            public bool SetInspectData(InspectBrowserData.Message.Setting.Action action)
            {
                // label
                this.label.Value = action.label;

                // Element types other than button, select and input leave action_type at None and
                // keep the other fields as they were.
                switch (action.element_type)
                {
                    case "button":
                        {
                            this.action_type.Value = SsoWebConstants.ACTION_TYPE.Button;
                            this.value.Value = string.Empty;
                            // Button rows are read-only here, but ToCoreParam does not read this
                            // property.
                            this.permission = WebSsoData.PARAM_PERMISSION.ReadOnly;
                        }
                        break;
                    case "select":
                        {
                            this.action_type.Value = SsoWebConstants.ACTION_TYPE.Select;
                        }
                        break;
                    case "input":
                        {
                            this.encrypted.Value = action.encrypted;
                            if (action.encrypted)
                            {
                                this.action_type.Value = SsoWebConstants.ACTION_TYPE.Password;
                            }
                            else
                            {
                                this.action_type.Value = SsoWebConstants.ACTION_TYPE.Input;
                            }
                        }
                        break;
                }

                // selectors[0] becomes the active selector, and every selector, that one included,
                // is added to the choices without clearing earlier ones. An empty list throws at
                // index 0.
                submit_selector.Value = action.selectors[0].selector;
                foreach (var selector in action.selectors)
                {
                    submit_selector_source.Add(selector);
                }

                // セレクタから名前を取得
                name.Value = GetNameFromSelector();

                return true;
            }

            /// <summary>
            /// Compares value_type, which SubscribeActionType derives from the action type.
            /// </summary>
            public bool IsUsername()
            {
                return value_type.Value == PwdMgrCsCore.Data.SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME;
            }

            public bool IsPassword()
            {
                return value_type.Value == PwdMgrCsCore.Data.SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD;
            }

            public string GetValueButtonSource()
            {
                if (!ValueButtonSourceList.ContainsKey(action_type.Value))
                {
                    return string.Empty;
                }

                return ValueButtonSourceList[action_type.Value];
            }

            public bool IsActionTypeSelected()
            {
                if (action_type.Value == SsoWebConstants.ACTION_TYPE.None)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Tries the label first, then the fixed username or password label chosen by
            /// value_type, then the name.
            /// </summary>
            public string GetDisplayName()
            {
                if (!string.IsNullOrEmpty(label.Value))
                {
                    return label.Value;
                }
                if (IsUsername())
                {
                    return PwdMgrCsCore.Data.SsoDef.SSO_PARAM_LABEL_USERNAME;
                }
                if (IsPassword())
                {
                    return PwdMgrCsCore.Data.SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
                }
                return name.Value;
            }

            /// <summary>
            /// Takes the text between name=' and the first '] anywhere in the first selector
            /// choice. For input[name='user'], name=' is at 6, so the name starts at 12, '] is at
            /// 16, the length is 4, and the result is user. The result is empty when name=' is
            /// missing or the closing mark does not come after the start.
            /// </summary>
            public string GetNameFromSelector()
            {
                var keyword1 = "name='";
                var keyword2 = "']";
                var val = submit_selector_source[0].selector;
                var index = val.IndexOf(keyword1);
                if (index == -1)
                {
                    return string.Empty;
                }

                var index1 = index + keyword1.Length;
                var length = val.IndexOf(keyword2) - index1;
                if (length > 0)
                {
                    return val.Substring(index1, length);
                }

                return string.Empty;
            }

            /// <summary>
            /// Runs all five checks even after one fails, so every error flag is set or cleared in
            /// the same pass.
            /// </summary>
            public bool IsValid()
            {
                var result = true;

                if (!IsActionTypeValid())
                {
                    result = false;
                }

                if (!IsLabelValid())
                {
                    result = false;
                }

                if (!IsNameValid())
                {
                    result = false;
                }

                if (!IsValueValid())
                {
                    result = false;
                }

                if (!IsSubmitSelectorValid())
                {
                    result = false;
                }

                return result;
            }

            public bool IsActionTypeValid()
            {
                var result = IsActionTypeSelected();
                is_action_type_error.Value = !result;
                return result;
            }

            public bool IsLabelValid()
            {
                var result = true;

                if (!PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param.IsLabelValid(label.Value))
                {
                    result = false;
                }

                is_label_error.Value = !result;
                return result;
            }

            public bool IsNameValid()
            {
                var result = true;

                if (!PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param.IsNameValid(name.Value))
                {
                    result = false;
                }

                is_name_error.Value = !result;
                return result;
            }

            public bool IsValueValid()
            {
                // Button rows pass at once and leave is_value_error as it was.
                if (action_type.Value == SsoWebConstants.ACTION_TYPE.Button)
                {
                    return true;
                }

                var result = true;

                if (!PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param.IsValueValid(value.Value))
                {
                    result = false;
                }

                is_value_error.Value = !result;
                return result;
            }

            public bool IsSubmitSelectorValid()
            {
                var result = true;

                if (!PwdMgrCsCore.Data.WebSsoData.SsoSettings.Param.IsSubmitSelectorValid(submit_selector.Value))
                {
                    result = false;
                }

                is_css_selector_error.Value = !result;
                return result;
            }
        }
    }
}
