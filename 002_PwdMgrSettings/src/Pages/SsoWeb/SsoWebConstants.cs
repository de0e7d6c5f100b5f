/*
 * Maps each of the editor's row types to a pair made of a native WebSsoData action type and a
 * value-type string, and separately to a display label. Username and Password are both native
 * Input rows, told apart only by their value type. Input, Button and Select carry an empty value
 * type. GetActionType reverses the first map. The None member has no entry in either table.
 */
using PwdMgrCsCore.Data;
using System.Collections.Generic;

namespace PwdMgrSettings.Pages.SsoWeb
{
	/// <summary>
	/// IDとパスワード配置エディタ定数
	/// </summary>
	public class SsoWebConstants
	{
		/// <summary>
		/// None is not a key here, so looking up None throws KeyNotFoundException. For that reason
		/// callers check for None before using this table.
		/// </summary>
		public static Dictionary<ACTION_TYPE, ActionTypeParam> ActionTypeList { get; } = new Dictionary<ACTION_TYPE, ActionTypeParam>()
		{
			{ ACTION_TYPE.Input , new ActionTypeParam(WebSsoData.ACTION_TYPE.Input, string.Empty) },
			{ ACTION_TYPE.Button, new ActionTypeParam(WebSsoData.ACTION_TYPE.Button, string.Empty) },
			{ ACTION_TYPE.Select, new ActionTypeParam(WebSsoData.ACTION_TYPE.Select, string.Empty) },
			{ ACTION_TYPE.Username, new ActionTypeParam(WebSsoData.ACTION_TYPE.Input, SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME) },
			{ ACTION_TYPE.Password, new ActionTypeParam(WebSsoData.ACTION_TYPE.Input, SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD) },
		};

		/// <summary>
		/// The first three labels are fixed English text. Username and Password take their labels
		/// from the application's resources.
		/// </summary>
		public static Dictionary<ACTION_TYPE, string> ActionTypeDisplayList { get; } = new Dictionary<ACTION_TYPE, string>()
		{
			{ ACTION_TYPE.Input , "Input" },
			{ ACTION_TYPE.Button, "Button" },
			{ ACTION_TYPE.Select, "Selector" },
			{ ACTION_TYPE.Username, PwdMgrSettings.Properties.Resources.RcStrUserName },
			{ ACTION_TYPE.Password, PwdMgrSettings.Properties.Resources.RcStrUserPassword },
		};

		/// <summary>
		/// 動作タイプとバリュータイプを指定して入力データ用の動作タイプを取得
		/// </summary>
		public static ACTION_TYPE GetActionType(WebSsoData.ACTION_TYPE action_type, string value_type)
		{
			// Returns the first entry whose action type and value type both match. For example,
			// Input with the password value type gives Password, and Input with an empty string
			// gives Input.
			foreach (KeyValuePair<ACTION_TYPE, ActionTypeParam> item in ActionTypeList)
			{
				if (action_type != item.Value.action_type)
				{
					continue;
				}
				if (value_type != item.Value.value_type)
				{
					continue;
				}
				return item.Key;
			}
			// When nothing matches, for example Button with a non-empty value type, the result
			// falls back to Input.
			return ACTION_TYPE.Input;
		}
		
		public enum ACTION_TYPE
		{
			/// <summary>
			/// The default 0: no type chosen yet for a new row.
			/// </summary>
			None = 0,
			/// <summary>
			/// Input is set to 1 explicitly, so Button through Password follow as 2 through 5 and
			/// None keeps 0.
			/// </summary>
			Input = 1,
			Button,
			Select,
			Username,
			Password
		}

		public class ActionTypeParam
		{
			public WebSsoData.ACTION_TYPE action_type { get; set; }
			public string value_type { get; set; }

			public ActionTypeParam(WebSsoData.ACTION_TYPE _action_type, string _value_type)
			{
				action_type = _action_type;
				value_type = _value_type;
			}
		}
	}
}
