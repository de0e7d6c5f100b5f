/*
 * Holds an ordered, observable list of advanced SSO parameter view models, which callers add to,
 * reorder, remove from and clear. IsParamsValid checks every parameter against a setting type and
 * records whether all failures were of the "error only target" kind. ValueTypeList pairs action
 * types with resource strings for display.
 */
using System.Collections.Generic;
using PwdMgrCsCore.Data;

namespace PwdMgrSettings.Pages.SsoApp;

public class SsoAppAdvancedViewModel : ViewModelBase
{
    public Dictionary<int, string> ActionList { get; set; }
    public AppSsoData.SETTING_TYPE SettingType { get; set; }
    public Reactive.Bindings.ReactiveCollection<SsoAppAdvancedParamViewModel> Params { get; set; } = new Reactive.Bindings.ReactiveCollection<SsoAppAdvancedParamViewModel>();
    /// <summary>
    /// Set by IsParamsValid: true only when some parameter failed and every failing parameter
    /// reported IsErrorOnlyTarget.
    /// </summary>
    public bool IsErrorOnlyTarget = false;

    public SsoAppAdvancedViewModel() : base()
    {
    }

    public SsoAppAdvancedViewModel(AppSsoData.SETTING_TYPE settingType) : base()
    {
        SettingType = settingType;
    }

    public void AddParam(SsoAppAdvancedParamViewModel param)
    {
        Params.Add(param);
    }

    public void AddEmptyParam()
    {
        // The new parameter takes the current SettingType, which stays at the enum default when
        // the parameterless constructor was used.
        AddParam(new SsoAppAdvancedParamViewModel(SettingType));
    }

    public Reactive.Bindings.ReactiveCollection<SsoAppAdvancedParamViewModel> GetParams()
    {
        return Params;
    }

    public int GetParamIndex(SsoAppAdvancedParamViewModel param)
    {
        return Params.IndexOf(param);
    }

    /// <summary>
    /// Only new_index is range-checked: with 3 params, a new_index of 3 or -1 returns false and
    /// leaves the list unchanged.
    /// </summary>
    public bool MoveParam(int index, int new_index)
    {
        if (new_index < 0)
        {
            return false;
        }
        if (new_index >= Params.Count)
        {
            return false;
        }
        Params.Move(index, new_index);
        return true;
    }

    public void RemoveParam(SsoAppAdvancedParamViewModel param)
    {
        Params.Remove(param);
    }

    public void ClearParams()
    {
        Params.Clear();
    }

    /// <summary>
    /// Every parameter is checked, with no early exit. With two failures, one error-only and one
    /// not, the result is false and IsErrorOnlyTarget is false. An empty list returns true.
    /// </summary>
    public bool IsParamsValid(AppSsoData.SETTING_TYPE type)
    {
        IsErrorOnlyTarget = true;
        bool ret = true;
        foreach (SsoAppAdvancedParamViewModel param in GetParams())
        {
            if (!param.IsValid(type))
            {
                if (!param.IsErrorOnlyTarget)
                {
                    IsErrorOnlyTarget = false;
                }
                ret = false;
            }
        }
        if (ret == true)
        {
            IsErrorOnlyTarget = false;
        }
        return ret;
    }

    /// <summary>
    /// Static, so one dictionary is shared by all instances.
    /// </summary>
    public static Dictionary<SsoAppAdvancedParamViewModel.ACTION_TYPE, string> ValueTypeList { get; } = new Dictionary<SsoAppAdvancedParamViewModel.ACTION_TYPE, string>
    {
        { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_INPUT, PwdMgrSettings.Properties.Resources.RcStrSsoAdvancedParamTypeInput },
        { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_USRNAME, PwdMgrSettings.Properties.Resources.RcStrUserName },
        { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_PASSWORD, PwdMgrSettings.Properties.Resources.RcStrUserPassword },
        { SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_WAIT, PwdMgrSettings.Properties.Resources.RcStrSsoAdvancedParamTypeWait }
    };
}
