using PwdMgrCsCore.Data;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Linq;

namespace PwdMgrSettings.Pages.SsoApp
{
    /// <summary>
    /// One step of an app entry in the advanced views.
    /// </summary>
    public class SsoAppAdvancedParamViewModel : ViewModelBase
    {
        /// <summary>
        /// Step types; the numbers are those AppSsoData.Param keeps in action.
        /// </summary>
        public enum ACTION_TYPE
        {
            TYPE_INPUT = 0,
            TYPE_USRNAME = 1,
            TYPE_PASSWORD = 2,
            TYPE_WAIT = 3,
        }

        public const string VALUE_BUTTON_SOURCE_USERNAME = @"/PwdMgrSettings;component/Resources/icon_list_b.png";
        public const string VALUE_BUTTON_SOURCE_PASSWORD = @"/PwdMgrSettings;component/Resources/icon_setting_b.png";

        private AppSsoData.SETTING_TYPE settingType;
        private int id;
        private AppSsoData.PARAM_PERMISSION permission = AppSsoData.PARAM_PERMISSION.CLIENT_READ;

        public ReactiveProperty<ACTION_TYPE> ActionType { get; set; } = new(ACTION_TYPE.TYPE_INPUT);
        public ReactiveProperty<string> Target { get; set; } = new(string.Empty);
        public ReactiveProperty<string> Value { get; set; } = new(string.Empty);
        public ReactiveProperty<int> Interval { get; set; } = new(0);
        public ReactiveProperty<bool> Encrypted { get; set; } = new(true);

        public ReactiveProperty<bool> IsValueButtonVisible { get; set; } = new(false);
        public ReactiveProperty<string> ValueButtonSource1 { get; set; } = new(string.Empty);

        /// <summary>
        /// Set by IsValid: true when the step's only error is its target.
        /// </summary>
        public bool IsErrorOnlyTarget = false;

        public SsoAppAdvancedParamViewModel(AppSsoData.SETTING_TYPE settingType)
        {
            this.settingType = settingType;
            // The user-list and generator buttons follow the step type.
            ActionType.Subscribe(x =>
            {
                IsValueButtonVisible.Value = IsUsernameParam() || IsPasswordParam();
                ValueButtonSource1.Value = IsUsernameParam() ? VALUE_BUTTON_SOURCE_USERNAME
                    : IsPasswordParam() ? VALUE_BUTTON_SOURCE_PASSWORD : string.Empty;
            }).AddTo(Disposable);
        }

        public static SsoAppAdvancedParamViewModel FromCoreParam(AppSsoData.Param param, AppSsoData.SETTING_TYPE settingType)
        {
            var item = new SsoAppAdvancedParamViewModel(settingType)
            {
                id = param.id,
                permission = param.permission,
            };
            item.ActionType.Value = (ACTION_TYPE)param.action;
            item.Target.Value = settingType == AppSsoData.SETTING_TYPE.CONTROL ? param.ctrl_id.ToString() : param.target;
            item.Value.Value = param.value.GetText();
            item.Interval.Value = param.interval;
            item.Encrypted.Value = param.encrypted;
            return item;
        }

        /// <summary>
        /// Takes the field picked on screen: its target, and its step type unless the step already
        /// has a user name or password type.
        /// </summary>
        public void SetInspectData(WindowSearch.AppSso.Param param, AppSsoData.SETTING_TYPE type)
        {
            Target.Value = type == AppSsoData.SETTING_TYPE.CONTROL ? param.CtrlId.ToString() : param.Target ?? string.Empty;
            if (ActionType.Value == ACTION_TYPE.TYPE_INPUT || ActionType.Value == ACTION_TYPE.TYPE_WAIT)
            {
                ActionType.Value = (ACTION_TYPE)param.Action;
            }
        }

        public bool IsUsernameParam()
        {
            return ActionType.Value == ACTION_TYPE.TYPE_USRNAME;
        }

        public bool IsPasswordParam()
        {
            return ActionType.Value == ACTION_TYPE.TYPE_PASSWORD;
        }

        /// <summary>
        /// Windows entries address a field (target); built-in rules and controls by its number.
        /// Mac and mobile steps have no target.
        /// </summary>
        private static bool NeedsTarget(AppSsoData.SETTING_TYPE type)
        {
            return type != AppSsoData.SETTING_TYPE.MAC_APP && type != AppSsoData.SETTING_TYPE.MOBILE;
        }

        private static bool NeedsNumberTarget(AppSsoData.SETTING_TYPE type)
        {
            return type == AppSsoData.SETTING_TYPE.BUILT_IN_RULE || type == AppSsoData.SETTING_TYPE.CONTROL;
        }

        /// <summary>
        /// The step type must be one the view offers (Mac steps have no plain input), a wait needs
        /// a positive interval, and every other step on Windows needs a target (a number for
        /// built-in rules and controls).
        /// </summary>
        public bool IsValid(AppSsoData.SETTING_TYPE type)
        {
            bool actionTypeError = !Enum.IsDefined(ActionType.Value)
                || (type == AppSsoData.SETTING_TYPE.MAC_APP && ActionType.Value == ACTION_TYPE.TYPE_INPUT);
            bool intervalError = ActionType.Value == ACTION_TYPE.TYPE_WAIT && Interval.Value <= 0;

            bool targetValid = true;
            if (ActionType.Value != ACTION_TYPE.TYPE_WAIT && NeedsTarget(type))
            {
                string target = (Target.Value ?? string.Empty).Trim();
                targetValid = target.Length > 0 && (!NeedsNumberTarget(type) || int.TryParse(target, out _));
            }

            IsErrorOnlyTarget = !targetValid && !actionTypeError && !intervalError;
            return !actionTypeError && !intervalError && targetValid;
        }

        /// <summary>
        /// A wait keeps only its interval; other steps keep no interval and a trimmed target.
        /// </summary>
        public void NormalizeParamForSave()
        {
            if (ActionType.Value == ACTION_TYPE.TYPE_WAIT)
            {
                Target.Value = string.Empty;
                Value.Value = string.Empty;
                return;
            }
            Interval.Value = 0;
            Target.Value = (Target.Value ?? string.Empty).Trim();
        }

        public AppSsoData.Param ToCoreParam(AppSsoData.SETTING_TYPE type)
        {
            var param = new AppSsoData.Param
            {
                id = id,
                action = (int)ActionType.Value,
                target = Target.Value ?? string.Empty,
                interval = Interval.Value,
                permission = permission,
                encrypted = Encrypted.Value,
            };
            if (type == AppSsoData.SETTING_TYPE.CONTROL && int.TryParse(param.target, out int ctrlId))
            {
                param.ctrl_id = ctrlId;
            }
            param.value = new SsoParamValue(Value.Value, param.encrypted);
            return param;
        }
    }
}
