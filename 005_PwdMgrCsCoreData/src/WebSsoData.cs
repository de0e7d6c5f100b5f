/*
 * Holds one web single-sign-on entry and converts it to and from Newtonsoft JSON objects. The
 * entry has a site URL, name, icon and description, plus sets of form or basic-auth parameters,
 * where each parameter describes one page element to fill or click. WebSsoData owns one basic-auth
 * SsoSettings, one primary form SsoSettings, a list of further form SsoSettings and a
 * PersonalSettings. Loading routes each element of a "settings" array into those slots by type,
 * and saving writes them back in the order basic, form, extra forms. Every class keeps its
 * defaults in Clear, which its constructor calls after allocating the child objects Clear touches.
 * The status and menu helpers walk the parameters to decide what an editor can offer and whether
 * an entry can work as stored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace PwdMgrCsCore.Data
{
	/// <summary>
	/// Web SSOデータクラス
	/// </summary>
	public class WebSsoData
	{
		/// <summary>
		/// 個人設定クラス
		/// </summary>
		public class PersonalSettings
		{
			/// <summary>
			/// SSOパラメータ未保存
			/// </summary>
			public bool never_saved_sso_params { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public PersonalSettings()
			{
				// Defaults live only in Clear, so construction and later resets give the same
				// state: the flag starts false.
				this.Clear();
			}

			/// <summary>
			/// クローン作成
			/// </summary>
			/// <returns>クローン</returns>
			public PersonalSettings Clone()
			{
				// The only state is a bool, so the shallow member-wise copy is already a full,
				// independent copy.
				return (PersonalSettings)this.MemberwiseClone();
			}

			/// <summary>
			/// クリア
			/// </summary>
			public void Clear()
			{
				never_saved_sso_params = false;
			}

			/// <summary>
			/// JsonオブジェクトからWeb SSO データ(個人設定用)をセットする
			/// </summary>
			/// <param name="elm">Jsonオブジェクト</param>
			/// <returns>成功ならtrue、失敗ならfalse</returns>
			public bool FromJsonObj(JObject elm)
			{
				// A null token returns false without touching the current flag;
				// WebSsoData.FromJsonObj relies on this when the personal_settings key is absent,
				// leaving the cleared value false.
				if((elm == null) || (elm.Type != JTokenType.Object)) {
					return false;
				}

				try {
					//SSOパラメータを保存していない
					never_saved_sso_params = JsonDataCtrl.GetBool(elm, "never_saved_sso_params", false);

					return true;
				} catch {
					// Any exception from the read is reported as false rather than propagated.
					return false;
				}
			}

			/// <summary>
			/// Json形式のSSOデータに変換する(個人設定用)
			/// </summary>
			/// <returns>Json形式SSOデータ</returns>
			public JObject ToJsonObj()
			{
				// The key name matches the one FromJsonObj reads, so output of this method loads
				// back unchanged.
				JObject ret = new JObject();

				//SSOパラメータを保存していない
				ret["never_saved_sso_params"] = never_saved_sso_params;

				return ret;
			}
		}

		/// <summary>
		/// SSO設定クラス
		/// </summary>
		public class SsoSettings
		{
			/// <summary>
			/// IDでパラメータを探す
			/// </summary>
			/// <param name="id">パラメータID</param>
			/// <returns>見つかったパラメータ、見つからない場合はnull</returns>
			public SsoSettings.Param FindParam(int id)
			{
				// Linear scan in list order; if several parameters share an id, the first one
				// wins, and an empty list gives null.
				foreach(SsoSettings.Param param in this.param) {
					if(param.id == id) {
						return param;
					}
				}
				return null;
			}

			/// <summary>
			/// FormSettingでユーザーネームのパラメータを探す
			/// </summary>
			/// <returns>見つかったパラメータ、見つからない場合はnull</returns>
			public SsoSettings.Param FindFirstParamUserName()
			{
				// Matching depends on the set's type: for BasicAuth a parameter counts by its
				// name, for every other type by its value_type, so the same parameter can match in
				// one set and not in another.
				foreach(SsoSettings.Param param in this.param) {
					if(this.type == SSO_TYPE.BasicAuth) {
						if(!param.IsParamBasicAuthUserName()) {
							continue;
						}
					} else {
						if(!param.IsParamUserName()) {
							continue;
						}
					}
					return param;
				}
				return null;
			}

			/// <summary>
			/// FormSettingでパスワードのパラメータを探す
			/// </summary>
			/// <returns>見つかったパラメータ、見つからない場合はnull</returns>
			public SsoSettings.Param FindFirstParamUserPassword()
			{
				// Same rule as the user-name search: BasicAuth matches by name, other types by
				// value_type; the first match in list order is returned.
				foreach(SsoSettings.Param param in this.param) {
					if(this.type == SSO_TYPE.BasicAuth) {
						if(!param.IsParamBasicAuthUserPassword()) {
							continue;
						}
					} else {
						if(!param.IsParamUserPassword()) {
							continue;
						}
					}
					return param;
				}
				return null;
			}

			/// <summary>
			/// FormSettingで編集可能なパスワードのパラメータを探す
			/// </summary>
			/// <returns>見つかったパラメータ、見つからない場合はnull</returns>
			public SsoSettings.Param FindFirstEditableParamUserPassword()
			{
				// Editability is tested before the password check, so a read-only or hidden
				// password, or one whose action is Button, is skipped even when it is the only
				// password.
				foreach(SsoSettings.Param param in this.param) {
					if(param.IsEditable()) {
						if(this.type == SSO_TYPE.BasicAuth) {
							if(!param.IsParamBasicAuthUserPassword()) {
								continue;
							}
						} else {
							if(!param.IsParamUserPassword()) {
								continue;
							}
						}
						return param;
					}
				}
				return null;
			}

			/// <summary>
			/// 全てのパラメータが隠蔽されているか
			/// </summary>
			/// <returns>全て隠蔽されている、それ以外=false</returns>
			public bool IsAllHideParams()
			{
				// An empty list returns true, since no parameter breaks the rule;
				// WebSsoData.FromJsonObj calls this first, so an empty set is already dropped by
				// this test.
				foreach(SsoSettings.Param param in this.param) {
					if(param.permission != PARAM_PERMISSION.Hide) {
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// SSO設定のデフォルト値を作成
			/// </summary>
			/// <returns>作成したSSO設定</returns>
			public static SsoSettings CreateDefaultFormSettings()
			{
				// Unlike Clear, which sets InputForm and leaves enabled false, the default form
				// set is enabled, uses InputSimpleForm and gets a fresh GUID string as its group
				// id, so each call yields a distinct id.
				SsoSettings formSetting = new SsoSettings() {
					enabled		= true,
					param_set_id	= Guid.NewGuid().ToString(),
					param_set_name	= string.Empty,
					type		= SSO_TYPE.InputSimpleForm,
					always		= false,
					option_flags	= 0,
				};

				// The set starts with no parameters; callers add them, for example through the
				// Param factory methods.
				formSetting.param.Clear();

				return formSetting;
			}

			/// <summary>
			/// Web SSO データ編集用Paramクラス
			/// </summary>
			public class Param
			{
				/// <summary>
				/// ラベル最大文字数
				/// </summary>
				public static int LABEL_MAX_LENGTH = 256;

				/// <summary>
				/// 名前最大文字数
				/// </summary>
				public static int NAME_MAX_LENGTH = 256;

				/// <summary>
				/// サブミットセレクタ最大文字数
				/// </summary>
				public static int SUBMIT_SELECTOR_MAX_LENGTH = 256;

				/// <summary>
				/// インターバル最大値
				/// </summary>
				public static int INTERVAL_MAX_VALUE = 99999;

				/// <summary>
				/// パラメーター値最大文字数
				/// </summary>
				public static int VALUE_MAX_LENGTH = 256;

				/// <summary>
				/// ID
				/// </summary>
				public int id { get; set; }

				/// <summary>
				/// 操作パターン
				/// </summary>
				public ACTION_TYPE action_type { get; set; }

				/// <summary>
				/// ボタン種別
				/// </summary>
				public BUTTON_TYPE button_type { get; set; }

				/// <summary>
				/// ラベル
				/// </summary>
				public string label { get; set; }

				/// <summary>
				/// 名前
				/// </summary>
				public string name { get; set; }

				/// <summary>
				/// 値
				/// </summary>
				public SsoParamValue value { get; set; }

				/// <summary>
				/// デフォルト値
				/// </summary>
				public SsoParamValue default_value { get; set; }

				/// <summary>
				/// テスト値
				/// </summary>
				public SsoParamValue test_value { get; set; }

				/// <summary>
				/// 値のタイプ
				/// </summary>
				public string value_type { get; set; }

				/// <summary>
				/// 暗号化
				/// </summary>
				public bool encrypted { get; set; }

				/// <summary>
				/// 表示許可状態のタイプ
				/// </summary>
				public PARAM_PERMISSION permission { get; set; }

				/// <summary>
				/// サブミットセレクタ
				/// </summary>
				public string submit_selector { get; set; }

				/// <summary>
				/// インターバル時間(ms)
				/// </summary>
				public int interval { get; set; }

				/// <summary>
				/// コンストラクタ
				/// </summary>
				public Param()
				{
					// Clear sets every field, including three new value objects, so a new Param
					// never holds null values.
					this.Clear();
				}

				/// <summary>
				/// クローン作成
				/// </summary>
				/// <returns>クローン</returns>
				public SsoSettings.Param Clone()
				{
					// MemberwiseClone copies the scalar and string fields; the three value objects
					// are then cloned separately so that editing a clone's values leaves the
					// original's values unchanged.
					SsoSettings.Param ret = (SsoSettings.Param)this.MemberwiseClone();
					ret.value		= this.value.Clone();
					ret.default_value	= this.default_value.Clone();
					ret.test_value		= this.test_value.Clone();
					return ret;
				}

				/// <summary>
				/// クリア
				/// </summary>
				public void Clear()
				{
					id		= 0;
					action_type	= ACTION_TYPE.Input;
					button_type	= BUTTON_TYPE.CSSSelector;
					label		= string.Empty;
					name		= string.Empty;
					// encrypted is set before the value objects because each one is built with
					// this flag; swapping the order would build them with the previous flag.
					encrypted	= true;
					value		= new SsoParamValue(this.encrypted);
					default_value	= new SsoParamValue(this.encrypted);
					test_value	= new SsoParamValue(this.encrypted);
					value_type	= string.Empty;
					// These defaults give a visible, writable Input parameter with a CSS-selector
					// button type, so a cleared Param passes IsEditable.
					permission	= PARAM_PERMISSION.ReadWrite;
					submit_selector	= string.Empty;
					interval	= 0;
				}

				/// <summary>
				/// Jsonオブジェクト(Param)からWeb SSO データ(パラメータ)をセットする
				/// </summary>
				/// <param name="elm">Jsonオブジェクト</param>
				/// <returns>成功ならtrue、失敗ならfalse</returns>
				public bool FromJsonObj(JObject elm)
				{
					// Returns false on null or non-object input without changing any field.
					if((elm == null) || (elm.Type != JTokenType.Object)) {
						return false;
					}

					try {
						id		= JsonDataCtrl.GetInt32(elm, "id", 0);
						// The fallback for action_type is 0, which is Input; button_type instead
						// falls back to CSSSelector and permission to ReadWrite, matching Clear.
						action_type	= (ACTION_TYPE)JsonDataCtrl.GetInt32(elm, "action_type", 0);
						button_type	= (BUTTON_TYPE)JsonDataCtrl.GetInt32(elm, "button_type", (int)BUTTON_TYPE.CSSSelector);
						label		= JsonDataCtrl.GetString(elm, "label", string.Empty);
						name		= JsonDataCtrl.GetString(elm, "name", string.Empty);

						// The encrypted flag is read before the three values because CopyAsData
						// receives it, so each stored string is handled according to the flag
						// loaded from the same JSON object.
						this.encrypted	= JsonDataCtrl.GetBool(elm, "encrypted", true);

						// Values are copied into the existing objects created by Clear rather than
						// replaced, so this method needs those objects to be non-null.
						this.value.CopyAsData(JsonDataCtrl.GetString(elm, "value", string.Empty), this.encrypted);
						this.default_value.CopyAsData(JsonDataCtrl.GetString(elm, "default_value", string.Empty), this.encrypted);
						this.test_value.CopyAsData(JsonDataCtrl.GetString(elm, "test_value", string.Empty), this.encrypted);

						value_type	= JsonDataCtrl.GetString(elm, "value_type", string.Empty);
						permission	= (PARAM_PERMISSION)JsonDataCtrl.GetInt32(elm, "permission", (int)PARAM_PERMISSION.ReadWrite);
						submit_selector	= JsonDataCtrl.GetString(elm, "submit_selector", string.Empty);
						interval	= JsonDataCtrl.GetInt32(elm, "interval", 0);

						return true;
					} catch {
						// A thrown exception returns false, but fields assigned before it keep
						// their new values, so a failed load can leave a partly updated Param.
						return false;
					}
				}

				/// <summary>
				/// Json形式のSSOデータに変換する(Param)
				/// </summary>
				/// <returns>Json形式SSOデータ</returns>
				public JObject ToJsonObj()
				{
					// Enums are stored as their int values and values through GetData, which
					// mirrors the GetInt32 casts and CopyAsData calls in FromJsonObj.
					JObject ret = new JObject() {
						["id"]			= this.id,
						["action_type"]		= (int)this.action_type,
						["button_type"]		= (int)this.button_type,
						["label"]		= this.label,
						["name"]		= this.name,
						["value"]		= this.value.GetData(),
						["default_value"]	= this.default_value.GetData(),
						["test_value"]		= this.test_value.GetData(),
						["value_type"]		= this.value_type,
						["encrypted"]		= this.encrypted,
						["permission"]		= (int)this.permission,
						["submit_selector"]	= this.submit_selector,
						["interval"]		= this.interval,
					};
					return ret;
				}

				/// <summary>
				/// UserNameであるか
				/// </summary>
				/// <returns>true=UserName</returns>
				public bool IsParamUserName()
				{
					// Form sets identify the user-name field by value_type, unlike BasicAuth sets,
					// which go by name.
					return (this.value_type == SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME) ? true : false;
				}

				/// <summary>
				/// UserPasswordであるか
				/// </summary>
				/// <returns>true=UserPassword</returns>
				public bool IsParamUserPassword()
				{
					return (this.value_type == SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD) ? true : false;
				}

				/// <summary>
				/// BasicAuthのUserNameであるか
				/// </summary>
				/// <returns>true=UserName</returns>
				public bool IsParamBasicAuthUserName()
				{
					// string.Compare here is case-sensitive and culture-aware; the parameter
					// matches only when the result is 0.
					return string.Compare(this.name, SsoDef.SSO_PARAM_NAME_BASIC_USERNAME) == 0;
				}

				/// <summary>
				/// BasicAuthのUserPasswordであるか
				/// </summary>
				/// <returns>true=UserPassword</returns>
				public bool IsParamBasicAuthUserPassword()
				{
					return string.Compare(this.name, SsoDef.SSO_PARAM_NAME_BASIC_USERPASSWORD) == 0;
				}

				/// <summary>
				/// 表示名を取得
				/// </summary>
				/// <returns>表示名</returns>
				public string DisplayName()
				{
					// Priority: a non-empty label wins; otherwise user-name and password
					// parameters get the fixed SsoDef labels; anything else shows its name. For
					// example a parameter with an empty label and the password value_type shows
					// SSO_PARAM_LABEL_USERPASSWORD whatever its name is.
					if(!string.IsNullOrEmpty(this.label)) {
						return this.label;
					}
					if(this.IsParamUserName()) {
						return SsoDef.SSO_PARAM_LABEL_USERNAME;
					}
					if(this.IsParamUserPassword()) {
						return SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
					}
					return this.name;
				}

				/// <summary>
				/// デバッグ用の表示名を取得
				/// </summary>
				/// <returns>表示名</returns>
				public string DebugName()
				{
					// Returns only the name when there is no label, else both; name "login" with
					// label "Login ID" gives "login (Login ID)".
					if(string.IsNullOrEmpty(this.label)) {
						return this.name;
					}
					return this.name + " (" + this.label + ")";
				}

				/// <summary>
				/// 編集可能なパラメータであるか
				/// </summary>
				/// <returns>編集可能=true</returns>
				public bool IsEditable()
				{
					// Only ReadWrite counts, so Hide and ReadOnly parameters are never editable.
					if(this.permission != PARAM_PERMISSION.ReadWrite) {
						return false;
					}

					// Button actions are clicks with no user-supplied value, so only Input and
					// Select can be edited.
					if((this.action_type != ACTION_TYPE.Input) && (this.action_type != ACTION_TYPE.Select)) {
						return false;
					}

					return true;
				}

				/// <summary>
				/// 自動入力可能なパラメータであるか
				/// </summary>
				/// <returns>自動入力可能=true</returns>
				public bool IsAutoFillAction()
				{
					// Same action test as IsEditable but without the permission check;
					// GetParamStatus uses it to spot non-editable inputs that lack a value.
					return (this.action_type == ACTION_TYPE.Input) || (this.action_type == ACTION_TYPE.Select);
				}

				/// <summary>
				/// シンプルなパラメータであるか
				/// </summary>
				/// <returns>シンプルなパラメータ=true</returns>
				public bool IsSimpleParameter()
				{
					// A simple parameter must be an Input with the InputButton button type, named
					// as the form user name or password with the matching value_type, and have no
					// submit selector; the password must also be encrypted. Any other name makes
					// it non-simple.
					if(this.action_type != ACTION_TYPE.Input) {
						return false;
					}

					if(this.button_type != BUTTON_TYPE.InputButton) {
						return false;
					}

					// string.Compare returns 0 on equality, so each != 0 here means a mismatch.
					if(string.Compare(this.name, SsoDef.SSO_PARAM_NAME_USERNAME) == 0) {
						if(string.Compare(this.value_type, SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME) != 0) {
							return false;
						}
					} else if(string.Compare(this.name, SsoDef.SSO_PARAM_NAME_USERPASSWORD) == 0) {
						if(!this.encrypted) {
							return false;
						}
						if(string.Compare(this.value_type, SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD) != 0) {
							return false;
						}
					} else {
						return false;
					}

					// Any submit selector disqualifies the parameter, even when every other test
					// passed.
					if(!string.IsNullOrEmpty(this.submit_selector)) {
						return false;
					}

					return true;
				}

				/// <summary>
				/// SSOフォーム用のパラメータ(UserName)生成
				/// </summary>
				/// <param name="name">ユーザー名</param>
				/// <returns>生成したパラメータ</returns>
				public static SsoSettings.Param CreateParamUserName(string name)
				{
					// Starts from a cleared Param, so default_value and test_value stay as the
					// empty objects from Clear and interval stays 0; only the listed fields are
					// overwritten.
					SsoSettings.Param ret = new SsoSettings.Param();
					ret.id			= 0;
					ret.action_type		= ACTION_TYPE.Input;
					ret.button_type		= BUTTON_TYPE.InputButton;
					ret.label		= SsoDef.SSO_PARAM_LABEL_USERNAME;
					ret.name		= SsoDef.SSO_PARAM_NAME_USERNAME;
					ret.encrypted		= true;
					// A new value object is built with the encrypted flag set just above,
					// replacing the empty one from Clear.
					ret.value		= new SsoParamValue(name, ret.encrypted);
					ret.value_type		= SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME;
					ret.permission		= PARAM_PERMISSION.ReadWrite;
					ret.submit_selector	= string.Empty;
					return ret;
				}

				/// <summary>
				/// SSOフォーム用のパラメータ(Password)生成
				/// </summary>
				/// <param name="password">パスワード</param>
				/// <returns>生成したパラメータ</returns>
				public static SsoSettings.Param CreateParamUserPassword(string password)
				{
					// Same shape as CreateParamUserName with the password name, label and
					// value_type; the result satisfies IsSimpleParameter because it is encrypted
					// and has no submit selector.
					SsoSettings.Param ret = new SsoSettings.Param();
					ret.id			= 0;
					ret.action_type		= ACTION_TYPE.Input;
					ret.button_type		= BUTTON_TYPE.InputButton;
					ret.label		= SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
					ret.name		= SsoDef.SSO_PARAM_NAME_USERPASSWORD;
					ret.encrypted		= true;
					ret.value		= new SsoParamValue(password, ret.encrypted);
					ret.value_type		= SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD;
					ret.permission		= PARAM_PERMISSION.ReadWrite;
					ret.submit_selector	= string.Empty;
					return ret;
				}

				/// <summary>
				/// 基本認証用のパラメータ(UserName)生成
				/// </summary>
				/// <param name="name">ユーザー名</param>
				/// <returns>生成したパラメータ</returns>
				public static SsoSettings.Param CreateBasicParamUserName(string name)
				{
					// Basic-auth variant: only the name differs from the form factory, and that
					// name is what IsParamBasicAuthUserName and FindFirstParamUserName match in
					// BasicAuth sets.
					SsoSettings.Param ret = new SsoSettings.Param();
					ret.id			= 0;
					ret.action_type		= ACTION_TYPE.Input;
					ret.button_type		= BUTTON_TYPE.InputButton;
					ret.label		= SsoDef.SSO_PARAM_LABEL_USERNAME;
					ret.name		= SsoDef.SSO_PARAM_NAME_BASIC_USERNAME;
					ret.encrypted		= true;
					ret.value		= new SsoParamValue(name, ret.encrypted);
					ret.value_type		= SsoDef.SSO_PARAM_VALUE_TYPE_USERNAME;
					ret.permission		= PARAM_PERMISSION.ReadWrite;
					ret.submit_selector	= string.Empty;
					return ret;
				}

				/// <summary>
				/// 基本認証用のパラメータ(Password)生成
				/// </summary>
				/// <param name="password">パスワード</param>
				/// <returns>生成したパラメータ</returns>
				public static SsoSettings.Param CreateBasicParamUserPassword(string password)
				{
					// Basic-auth password variant; its name is what IsParamBasicAuthUserPassword
					// looks for, while value_type still marks it as a password for
					// value_type-based checks.
					SsoSettings.Param ret = new SsoSettings.Param();
					ret.id			= 0;
					ret.action_type		= ACTION_TYPE.Input;
					ret.button_type		= BUTTON_TYPE.InputButton;
					ret.label		= SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
					ret.name		= SsoDef.SSO_PARAM_NAME_BASIC_USERPASSWORD;
					ret.encrypted		= true;
					ret.value		= new SsoParamValue(password, ret.encrypted);
					ret.value_type		= SsoDef.SSO_PARAM_VALUE_TYPE_USERPASSWORD;
					ret.permission		= PARAM_PERMISSION.ReadWrite;
					ret.submit_selector	= string.Empty;
					return ret;
				}

				/// <summary>
				/// 入力値チェック
				/// </summary>
				/// <param name="checkCssSelector">CSSセレクタチェック</param>
				/// <returns>チェック結果</returns>
				public bool IsValid(bool checkCssSelector = true)
				{
					// Checks run in order and stop at the first failure: label, name, value text,
					// submit selector, interval.
					if(!SsoSettings.Param.IsLabelValid(this.label)) {
						return false;
					}
					if(!SsoSettings.Param.IsNameValid(this.name)) {
						return false;
					}
					// The value is checked through GetText, so an empty value fails here and
					// IsValid is false for any parameter without a value.
					if(!SsoSettings.Param.IsValueValid(value.GetText())) {
						return false;
					}

					// An empty selector passes only when checkCssSelector is false; for example
					// IsValid(false) accepts a parameter with no selector while IsValid() rejects
					// it.
					if(string.IsNullOrEmpty(submit_selector)) {
						//空の場合はチェックするか
						if(checkCssSelector) {
							return false;
						}
					} else {
						// A non-empty selector is always length-checked, whichever way
						// checkCssSelector is set.
						if(!SsoSettings.Param.IsSubmitSelectorValid(submit_selector)) {
							return false;
						}
					}

					if(!this.IsIntervalValid(interval)) {
						return false;
					}

					return true;
				}

				/// <summary>
				/// ラベルの入力値チェック
				/// </summary>
				/// <param name="value">入力値</param>
				/// <returns>チェック結果</returns>
				public static bool IsLabelValid(string value)
				{
					// The label is optional: null or empty is valid, otherwise at most
					// LABEL_MAX_LENGTH characters, so 256 passes and 257 fails.
					if(string.IsNullOrEmpty(value)) {
						return true;
					}

					if(value.Length > SsoSettings.Param.LABEL_MAX_LENGTH) {
						return false;
					}
					return true;
				}

				/// <summary>
				/// 名前の入力値チェック
				/// </summary>
				/// <param name="value">入力値</param>
				/// <returns>チェック結果</returns>
				public static bool IsNameValid(string value)
				{
					// Unlike the label, a name is required; the upper bound is NAME_MAX_LENGTH of
					// this class, not the one of WebSsoData.
					if(string.IsNullOrEmpty(value)) {
						return false;
					}

					if(value.Length > SsoSettings.Param.NAME_MAX_LENGTH) {
						return false;
					}
					return true;
				}

				/// <summary>
				/// 値の入力値チェック
				/// </summary>
				/// <param name="value">入力値</param>
				/// <returns>チェック結果</returns>
				public static bool IsValueValid(string value)
				{
					// A value is required and limited to VALUE_MAX_LENGTH characters of the text
					// passed in.
					if(string.IsNullOrEmpty(value)) {
						return false;
					}

					if(value.Length > SsoSettings.Param.VALUE_MAX_LENGTH) {
						return false;
					}
					return true;
				}

				/// <summary>
				/// サブミットセレクタの入力値チェック
				/// </summary>
				/// <param name="value">入力値</param>
				/// <returns>チェック結果</returns>
				public static bool IsSubmitSelectorValid(string value)
				{
					// Null or empty fails here; IsValid handles the optional empty case itself
					// before calling this.
					if(string.IsNullOrEmpty(value)) {
						return false;
					}

					if(value.Length > SsoSettings.Param.SUBMIT_SELECTOR_MAX_LENGTH) {
						return false;
					}
					return true;
				}

				/// <summary>
				/// インターバル入力値チェック
				/// </summary>
				/// <param name="value">入力値</param>
				/// <returns>チェック結果</returns>
				public bool IsIntervalValid(int value)
				{
					// Accepts 0 to INTERVAL_MAX_VALUE inclusive, so 0 and 99999 pass while -1 and
					// 100000 fail; the instance state is not used.
					if(value < 0) {
						return false;
					}
					if(value > SsoSettings.Param.INTERVAL_MAX_VALUE) {
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// SSO設定の有効状態
			/// </summary>
			public bool enabled { get; set; }

			/// <summary>
			/// パラメータGROUP ID
			/// </summary>
			public string param_set_id { get; set; }

			/// <summary>
			/// パラメータGROUP名
			/// </summary>
			public string param_set_name { get; set; }

			/// <summary>
			/// 処理タイプ(フォーム処理：基本認証処理)
			/// </summary>
			public SSO_TYPE type { get; set; }

			/// <summary>
			/// SSO設定のパラメータ
			/// </summary>
			public List<Param> param { get; set; }

			/// <summary>
			/// 常にパラメータを適用するか
			/// </summary>
			public bool always { get; set; }

			/// <summary>
			/// オプション情報
			/// </summary>
			public int option_flags { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public SsoSettings()
			{
				// The list is created before Clear because Clear empties it; calling Clear first
				// would hit a null list.
				this.param = new List<SsoSettings.Param>();
				this.Clear();
			}

			/// <summary>
			/// クローン作成
			/// </summary>
			/// <returns>クローン</returns>
			public SsoSettings Clone()
			{
				// MemberwiseClone copies scalars and strings; a new list with cloned parameters
				// replaces the shared reference, so edits to the clone's parameters leave this set
				// unchanged.
				SsoSettings ret	= (SsoSettings)this.MemberwiseClone();
				ret.param	= new List<Param>();

				foreach(SsoSettings.Param param in this.param) {
					ret.param.Add(param.Clone());
				}

				return ret;
			}

			/// <summary>
			/// クリア
			/// </summary>
			public void Clear()
			{
				// Clear empties the existing list in place instead of replacing it, so any outside
				// reference to that list sees the cleared contents.
				this.enabled = false;
				this.param_set_id	= string.Empty;
				this.param_set_name	= string.Empty;
				// The cleared type is InputForm, not the InputSimpleForm that
				// CreateDefaultFormSettings uses.
				this.type		= SSO_TYPE.InputForm;
				this.param.Clear();
				this.always		= false;
				this.option_flags	= 0;
			}

			/// <summary>
			/// SSO設定が有効であるか
			/// </summary>
			/// <returns>有効=true</returns>
			public bool IsEnabled()
			{
				return this.enabled;
			}

			/// <summary>
			/// SSO設定にパラメータが無いか
			/// </summary>
			/// <returns>無い=true</returns>
			public bool IsEmpty()
			{
				// Empty means no parameters; enabled and the group fields are not considered.
				return this.param.Count == 0;
			}

			/// <summary>
			/// SSO設定がベーシック認証であるか
			/// </summary>
			/// <returns>ベーシック認証=true</returns>
			public bool IsBasicAuth()
			{
				return this.type == SSO_TYPE.BasicAuth;
			}

			/// <summary>
			/// パラメータの編集状態を取得
			/// </summary>
			/// <param name="isPersonalSettings">個人設定フラグ</param>
			/// <returns>編集状態</returns>
			public EDIT_PARAM_STATUS GetParamStatus(bool isPersonalSettings)
			{
				// An empty set returns IsEmpty before anything else, even when disabled;
				// WebSsoData.GetParamStatus treats this value as an absent basic set.
				if(this.IsEmpty()) {
					return EDIT_PARAM_STATUS.IsEmpty;
				}

				// In personal settings a disabled set stops here; otherwise a disabled set is
				// still scanned so a more specific status can be returned.
				if(isPersonalSettings && !this.IsEnabled()) {
					return EDIT_PARAM_STATUS.IsDisabled;
				}

				// Flags set during the scan: canWork if some parameter has a value or is editable,
				// hasEditable if any is editable, needUpdate for an editable non-password without
				// a value, needChangePwd for an editable password without a value, hasHiddenEmpty
				// for a non-editable Input or Select without a value.
				bool needUpdate		= false;
				bool needChangePwd	= false;
				bool canWork		= false;
				bool hasEditable	= false;
				bool hasHiddenEmpty	= false;
				foreach(SsoSettings.Param param in this.param) {
					// A non-editable parameter with a value can run as stored; a non-editable
					// Button with no value sets neither flag.
					if(!param.IsEditable()) {
						if(!param.value.IsEmpty()) {
							canWork = true;
						} else if(param.IsAutoFillAction()) {
							//値の無い編集不能な入力
							hasHiddenEmpty = true;
						}
					} else {
						canWork = true;
						hasEditable = true;
						if(param.value.IsEmpty()) {
							// Both the form and basic-auth password checks are used because
							// value_type and name mark passwords differently.
							if(!param.IsParamUserPassword() && !param.IsParamBasicAuthUserPassword()) {
								needUpdate = true;
							} else {
								needChangePwd = true;
							}
						}
					}
				}

				// Checks run from worst to best. A non-editable input with no value wins over
				// everything, since the user cannot fill it; an empty ReadOnly Input beside an
				// empty editable user name gives CanNotWorkAndHidden, not NeedToUpdate.
				if(hasHiddenEmpty) {
					return EDIT_PARAM_STATUS.CanNotWorkAndHidden;
				}

				if(needUpdate) {
					return EDIT_PARAM_STATUS.NeedToUpdate;
				}

				// Reached when every parameter is a non-editable action without a value, such as a
				// set holding only Button parameters with empty values.
				if(!canWork) {
					return EDIT_PARAM_STATUS.IsDisabled;
				}

				// A missing password ranks below a missing non-password value, so a set lacking
				// both returns NeedToUpdate above.
				if(needChangePwd) {
					return EDIT_PARAM_STATUS.NeedToChangePwd;
				}

				// The set could run but is switched off: with no editable parameter the user
				// cannot change anything, giving IsDisabled; with one it gives
				// CanNotWorkAndHidden.
				if(!hasEditable && !this.IsEnabled()) {
					return EDIT_PARAM_STATUS.IsDisabled;
				}

				if(!this.IsEnabled()) {
					return EDIT_PARAM_STATUS.CanNotWorkAndHidden;
				}

				return EDIT_PARAM_STATUS.Default;
			}

			/// <summary>
			/// 編集可能なパスワードのパラメータがあるか
			/// </summary>
			/// <returns>あり=true</returns>
			public bool HasEditablePasswordParam()
			{
				// Returns true at the first parameter that is both editable and a form or
				// basic-auth password.
				if(this.IsEmpty()) {
					return false;
				}

				foreach(SsoSettings.Param param in this.param) {
					if(param.IsEditable()) {
						if(param.IsParamUserPassword() || param.IsParamBasicAuthUserPassword()) {
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// 編集可能なパラメータがあるか
			/// </summary>
			/// <returns>あり=true</returns>
			public bool HasEditableParams()
			{
				if(this.IsEmpty()) {
					return false;
				}

				// editableCnt counts editable passwords and hiddenCnt counts non-editable
				// ReadOnly, unencrypted non-password parameters; any editable non-password returns
				// true at once.
				int editableCnt = 0;
				int hiddenCnt = 0;
				foreach(SsoSettings.Param param in this.param) {
					if(!param.IsEditable()) {
						if((param.permission == PARAM_PERMISSION.ReadOnly) && !param.encrypted && !param.IsParamUserPassword() && !param.IsParamBasicAuthUserPassword()) {
							hiddenCnt++;
						}
						continue;
					}

					if(!param.IsParamUserPassword() && !param.IsParamBasicAuthUserPassword()) {
						return true;
					}
					editableCnt++;
				}

				//2つ以上のパスワードがある
				if(editableCnt > 1) {
					// For example two editable passwords give editableCnt 2 and return true here.
					return true;
				}

				//隠蔽があるパスワード1つ
				if((editableCnt > 0) && (hiddenCnt > 0)) {
					return true;
				}

				// A single editable password with nothing else to show ends here; one editable
				// password plus one ReadOnly plain user name returns true at the check above
				// instead.
				return false;
			}

			/// <summary>
			/// SSO設定の編集が可能な一覧
			/// </summary>
			/// <param name="editableParams">編集可能なパラメータ</param>
			public void GetEditMenuParams(out List<SsoSettings.Param> editableParams)
			{
				// The out list is always created, so callers get an empty list rather than null
				// when nothing is editable.
				editableParams = new List<SsoSettings.Param>();

				// The list stays empty unless HasEditableParams is true, so a set whose only
				// editable item is one password shows no parameter menu.
				if(!this.HasEditableParams()) {
					return;
				}

				// Past that gate, every parameter that is neither Hide nor an encrypted ReadOnly
				// one is listed, so ReadOnly plain values and ReadWrite Button parameters appear
				// too.
				foreach(SsoSettings.Param param in this.param) {
					//非表示はパス
					if(param.permission == PARAM_PERMISSION.Hide) {
						continue;
					}

					//操作不要のパスワードもパス
					if((param.permission == PARAM_PERMISSION.ReadOnly) && param.encrypted) {
						continue;
					}

					editableParams.Add(param);
				}
			}

			/// <summary>
			/// Jsonオブジェクトからセット
			/// </summary>
			/// <param name="elm">Jsonオブジェクト</param>
			/// <returns>成功ならtrue、失敗ならfalse</returns>
			public bool FromJsonObj(JObject elm)
			{
				// Returns false on null or non-object input and leaves the set unchanged.
				if((elm == null) || (elm.Type != JTokenType.Object)) {
					return false;
				}

				try {
					this.enabled		= JsonDataCtrl.GetBool(elm, "enabled", false);
					this.param_set_id	= JsonDataCtrl.GetString(elm, "param_set_id", string.Empty);
					this.param_set_name	= JsonDataCtrl.GetString(elm, "param_set_name", string.Empty);
					// The fallback 0 is InputForm; the int is cast to the enum without a range
					// check.
					this.type		= (SSO_TYPE)JsonDataCtrl.GetInt32(elm, "type", 0);
					this.always		= JsonDataCtrl.GetBool(elm, "always", false);
					this.option_flags	= JsonDataCtrl.GetInt32(elm, "option_flags", 0);

					// Old parameters are removed before loading, so loading replaces rather than
					// merges.
					this.param.Clear();
					JToken prms = elm["params"];
					if((prms != null) && (prms.Type == JTokenType.Array)) {
						// Each array element is cast to JObject; an element of another kind
						// throws, the catch returns false, and parameters read before it stay in
						// the list. Elements whose own load returns false are skipped.
						foreach(JObject obj in (JArray)prms) {
							Param param = new Param();
							if(param.FromJsonObj(obj)) {
								this.param.Add(param);
							}
						}
					}
					return true;
				} catch {
					return false;
				}
			}

			/// <summary>
			/// Json形式のSSOデータに変換する
			/// </summary>
			/// <returns>Json形式SSOデータ</returns>
			public JObject ToJsonObj()
			{
				JObject ret = new JObject();

				ret["enabled"]		= this.enabled;
				ret["param_set_id"]	= this.param_set_id;
				ret["param_set_name"]	= this.param_set_name;
				ret["type"]		= (int)this.type;

				ret["always"]		= this.always;
				ret["option_flags"]	= this.option_flags;

				JArray prms = new JArray();
				foreach(Param param in this.param) {
					prms.Add(param.ToJsonObj());
				}
				// The list is written under the key params, which is the key FromJsonObj reads,
				// though the property is named param.
				ret["params"]		= prms;

				return ret;
			}
		}

		/// <summary>
		/// 設定を許可するオプションフラグ
		/// </summary>
		public enum OPTION_FLAG : uint
		{
			/// <summary>
			/// 指定なし
			/// </summary>
			None = 0,

			/// <summary>
			/// 右クリックメニューの有効化指示(extension only)
			/// </summary>
			EnableContextmenu = (1 << 4),

			/// <summary>
			/// 複数指定時の同一要素への適用
			/// </summary>
			ApplySameElements = (1 << 5),

			/// <summary>
			/// SendInputEventを使用した入力ボタン押下有オプション
			/// </summary>
			SendInputEvent = (1 << 7),

			/// <summary>
			/// 要素が見つからないときは次のAction処理を実行する
			/// </summary>
			ExecNextActionWhenNotFound = (1 << 8),

			/// <summary>
			/// 自動送信フォーム
			/// </summary>
			AutoSubmit = (1 << 9),
		}

		/// <summary>
		/// Paramの許可状態
		/// </summary>
		public enum PARAM_PERMISSION
		{
			/// <summary>
			/// 読み取り書き込み
			/// </summary>
			ReadWrite = 1,

			/// <summary>
			/// 隠蔽
			/// </summary>
			Hide = 2,

			/// <summary>
			/// 読み取りのみ
			/// </summary>
			ReadOnly = 3,
		}

		/// <summary>
		/// Paramの操作種別
		/// </summary>
		public enum ACTION_TYPE
		{
			/// <summary>
			/// 入力
			/// </summary>
			Input = 0,

			/// <summary>
			/// クリック
			/// </summary>
			Button = 1,

			/// <summary>
			/// 選択
			/// </summary>
			Select = 2,
		}

		/// <summary>
		/// Paramのボタン種別
		/// </summary>
		public enum BUTTON_TYPE
		{
			/// <summary>
			/// input button
			/// </summary>
			InputButton = 0,

			/// <summary>
			/// input img
			/// </summary>
			InputImg = 1,

			/// <summary>
			/// img
			/// </summary>
			Img = 2,

			/// <summary>
			/// anchor
			/// </summary>
			Anchor = 3,

			/// <summary>
			/// button
			/// </summary>
			Button = 4,

			/// <summary>
			/// css selector
			/// </summary>
			CSSSelector = 5,
		}

		/// <summary>
		/// SSO設定の編集パラメータ状態
		/// </summary>
		public enum EDIT_PARAM_STATUS
		{
			/// <summary>
			/// デフォルト状態で操作可能
			/// </summary>
			Default,

			/// <summary>
			/// 一部入力が必要
			/// </summary>
			NeedToUpdate,

			/// <summary>
			/// 無効状態
			/// </summary>
			IsDisabled,

			/// <summary>
			/// パラメータが空
			/// </summary>
			IsEmpty,

			/// <summary>
			/// パスワードの入力が必要
			/// </summary>
			NeedToChangePwd,

			/// <summary>
			/// デフォルトの状態で、1つ以上操作可能
			/// </summary>
			DefaultAtLeastOneWorks,

			/// <summary>
			/// 動作不可
			/// </summary>
			CanNotWorkAndHidden,
		}

		/// <summary>
		/// SSO設定の処理タイプ
		/// </summary>
		public enum SSO_TYPE
		{
			/// <summary>
			/// フォーム処理
			/// </summary>
			InputForm = 0,

			/// <summary>
			/// 基本認証処理
			/// </summary>
			BasicAuth = 1,

			/// <summary>
			/// シンプルフォーム
			/// </summary>
			InputSimpleForm = 3,
		}

		/// <summary>
		/// 名前最大文字数
		/// </summary>
		public static int NAME_MAX_LENGTH = 64;

		/// <summary>
		/// 説明最大文字数
		/// </summary>
		public static int DESCRIPTION_MAX_LENGTH = 256;

		/// <summary>
		/// 登録最大数
		/// </summary>
		public static int MAX_REG_COUNT = 300;

		/// <summary>
		/// 一意な番号
		/// </summary>
		public int id { get; set; }

		/// <summary>
		/// 一意idの情報
		/// </summary>
		public string uuid { get; set; }

		/// <summary>
		/// ドメインURL
		/// </summary>
		public string url { get; set; }

		/// <summary>
		/// 名前
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// アイコン画像
		/// </summary>
		public BitmapImage icon_image { get; set; }

		/// <summary>
		/// 説明
		/// </summary>
		public string description { get; set; }

		/// <summary>
		/// formでのパスワードと操作対象パラメータ名
		/// </summary>
		public SsoSettings form_settings { get; set; }

		/// <summary>
		/// formでの2つ目以降のパスワードと操作対象パラメータ名
		/// </summary>
		public List<SsoSettings> form_second_setting_list { get; set; }

		/// <summary>
		/// baseでのパスワードと操作対象パラメータ名
		/// </summary>
		public SsoSettings basic_settings { get; set; }

		/// <summary>
		/// 最終更新時刻(UTC)
		/// </summary>
		public Int64 last_update { get; set; }

		/// <summary>
		/// 個人設定のWeb SSO設定
		/// </summary>
		public PersonalSettings personal_settings { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WebSsoData()
		{
			// Child objects are built before Clear, which calls Clear on each of them and would
			// fail on null.
			this.form_settings		= new SsoSettings();
			this.form_second_setting_list	= new List<SsoSettings>();
			this.basic_settings		= new SsoSettings();
			this.personal_settings		= new PersonalSettings();
			this.Clear();
		}

		/// <summary>
		/// クローン作成
		/// </summary>
		/// <returns>クローン</returns>
		public WebSsoData Clone()
		{
			// MemberwiseClone copies the id, strings and timestamp; the icon and every settings
			// object are then cloned so the copy does not share them.
			WebSsoData ret			= (WebSsoData)this.MemberwiseClone();
			if(this.icon_image != null) {
				// A null icon stays null in the copy.
				ret.icon_image	= this.icon_image.Clone();
			}
			ret.form_settings			= this.form_settings.Clone();

			ret.form_second_setting_list	= new List<SsoSettings>();
			foreach(SsoSettings item in this.form_second_setting_list) {
				ret.form_second_setting_list.Add(item.Clone());
			}
			ret.basic_settings			= this.basic_settings.Clone();
			ret.personal_settings		= this.personal_settings.Clone();
			return ret;
		}

		/// <summary>
		/// Web SSO データをクリア
		/// </summary>
		public void Clear()
		{
			this.id			= 0;
			// Every Clear issues a new GUID, so a cleared entry no longer carries its old uuid.
			this.uuid		= Guid.NewGuid().ToString();
			this.url		= string.Empty;
			this.icon_image		= null;
			this.description	= string.Empty;
			this.name		= string.Empty;
			this.form_settings.Clear();
			// The extra form sets are removed from the list, not cleared one by one.
			this.form_second_setting_list.Clear();
			this.basic_settings.Clear();
			this.last_update	= 0;
			this.personal_settings.Clear();
		}

		/// <summary>
		/// Jsonオブジェクトからセット
		/// </summary>
		/// <param name="elm">Jsonオブジェクト</param>
		/// <param name="excludeEmptyParamsOrAllHideParams">パラメータが空、または全て隠蔽なら取り込まない場合はtrue</param>
		/// <returns>成功ならtrue、失敗ならfalse</returns>
		public bool FromJsonObj(JObject elm, bool excludeEmptyParamsOrAllHideParams)
		{
			// Clearing first means even a null or non-object argument leaves the entry reset, with
			// a new uuid, before false is returned.
			this.Clear();
			if((elm == null) || (elm.Type != JTokenType.Object)) {
				return false;
			}

			this.id			= JsonDataCtrl.GetInt32(elm, "id", 0);
			// The fallback passed here is a fresh GUID, so an entry stored without a uuid gets a
			// different identity on each load.
			this.uuid		= JsonDataCtrl.GetString(elm, "uuid", Guid.NewGuid().ToString());
			this.url		= JsonDataCtrl.GetString(elm, "url", string.Empty);
			this.name		= JsonDataCtrl.GetString(elm, "name", string.Empty);
			try {
				// A bad icon string leaves icon_image null instead of failing the whole load.
				this.icon_image		= JsonDataCtrl.JsonStringToBitmapImage(JsonDataCtrl.GetString(elm, "icon_image", string.Empty));
			} catch {
				this.icon_image		= null;
			}
			this.description	= JsonDataCtrl.GetString(elm, "description", string.Empty);
			this.last_update	= JsonDataCtrl.GetInt64(elm, "last_update", 0);

			try {
				// If settings is missing, reading its Type throws and the catch leaves every slot
				// as cleared; an element that is not an object ends the loop the same way, keeping
				// what was routed so far.
				JToken settings	= elm["settings"];
				if(settings.Type == JTokenType.Array) {
					foreach(JObject obj in (JArray)settings) {
						SsoSettings sso = new SsoSettings();
						if(sso.FromJsonObj(obj)) {
							// With the flag set, sets that are empty or whose parameters are all
							// hidden are skipped; an empty set is already caught by
							// IsAllHideParams, which returns true for it.
							if(excludeEmptyParamsOrAllHideParams) {
								if(sso.IsAllHideParams()) {
									continue;
								}
								if(sso.IsEmpty()) {
									continue;
								}
							}

							// Only the first BasicAuth set with parameters is kept; later ones are
							// dropped while basic_settings is non-empty. When the flag is false, a
							// stored set with no parameters still counts as empty and is replaced
							// by the next BasicAuth set.
							if(sso.IsBasicAuth()) {
								if(this.basic_settings.IsEmpty()) {
									this.basic_settings = sso;
								}
							} else {
								// Form-type sets fill form_settings first and go to
								// form_second_setting_list after that; three form sets with
								// parameters give one primary and two extra sets, in array order.
								if(this.form_settings.IsEmpty()) {
									this.form_settings = sso;
								} else {
									this.form_second_setting_list.Add(sso);
								}
							}
						}
					}
				}
			} catch {
			}

			// With the flag set an entry needs a basic or primary form set with parameters;
			// otherwise false is returned before personal settings are read.
			if(excludeEmptyParamsOrAllHideParams) {
				//空、もしくは全て隠蔽するパラメータのみならfalse
				if(this.basic_settings.IsEmpty() && this.form_settings.IsEmpty()) {
					return false;
				}
			}

			// A missing personal_settings key gives null, which PersonalSettings.FromJsonObj
			// rejects, leaving the flag at its cleared false; its result does not change the
			// return value.
			this.personal_settings.FromJsonObj((JObject)elm["personal_settings"]);
			return true;
		}

		/// <summary>
		/// Json形式のSSOデータに変換する
		/// </summary>
		/// <returns>Json形式SSOデータ</returns>
		public JObject ToJsonObj()
		{
			JObject ret = new JObject();

			ret["id"]		= this.id;
			ret["uuid"]		= this.uuid;
			ret["url"]		= this.url;
			ret["name"]		= this.name;
			try {
				// An icon that cannot be converted is written as an empty string, so saving does
				// not fail on it.
				ret["icon_image"]	= JsonDataCtrl.BitmapImageToJsonString(this.icon_image);
			} catch {
				ret["icon_image"]	= string.Empty;
			}
			ret["description"]	= this.description;
			ret["last_update"]	= this.last_update;

			ret["personal_settings"]	= this.personal_settings.ToJsonObj();

			JArray settings = new JArray() {
			};
			// Sets are written basic first, then primary form, then extra forms, with empty basic
			// and form sets left out; on reload FromJsonObj routes them back into the same slots.
			if(!this.basic_settings.IsEmpty()) {
				settings.Add(this.basic_settings.ToJsonObj());
			}
			if(!this.form_settings.IsEmpty()) {
				settings.Add(this.form_settings.ToJsonObj());
			}
			// Extra form sets are written even when they have no parameters.
			foreach(SsoSettings item in this.form_second_setting_list) {
				settings.Add(item.ToJsonObj());
			}

			ret["settings"]		= settings;

			return ret;
		}

		/// <summary>
		/// ドメインURLをセットする
		/// </summary>
		/// <param name="data">ドメインURL</param>
		public void SetUrl(string data)
		{
			if(data.StartsWith("http://") || data.StartsWith("https://") || data.StartsWith("//")) {
				this.url = data;
			} else {
				this.url = "//" + data;
			}
		}

		/// <summary>
		/// SSO設定は無いか
		/// </summary>
		/// <returns>無い場合はtrue</returns>
		public bool IsEmpty()
		{
			// Only basic_settings and form_settings count; extra form sets do not make the entry
			// non-empty.
			if(!this.basic_settings.IsEmpty()) {
				return false;
			}
			if(!this.form_settings.IsEmpty()) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// SSO設定が有効であるか
		/// </summary>
		/// <returns>有効=true</returns>
		public bool IsEnabled()
		{
			// A set counts only if it has parameters and is enabled, so an enabled set with no
			// parameters does not make the entry enabled.
			if(!this.basic_settings.IsEmpty() && this.basic_settings.IsEnabled()) {
				return true;
			}
			if(!this.form_settings.IsEmpty() && this.form_settings.IsEnabled()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// SSO設定のベーシックが有効であるか
		/// </summary>
		/// <returns>有効=true</returns>
		public bool IsBasicEnabled()
		{
			if(!this.basic_settings.IsEmpty() && this.basic_settings.IsEnabled()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// SSO設定のフォームが有効であるか
		/// </summary>
		/// <returns>有効=true</returns>
		public bool IsFormEnabled()
		{
			if(!this.form_settings.IsEmpty() && this.form_settings.IsEnabled()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// SSO設定の有効を設定する
		/// </summary>
		/// <param name="enable">true=有効</param>
		public void SetEnabled(bool enable)
		{
			// Empty sets keep their flag; the extra form sets follow form_settings and change only
			// when the primary form set has parameters.
			if(!this.basic_settings.IsEmpty()) {
				this.basic_settings.enabled = enable;
			}
			if(!this.form_settings.IsEmpty()) {
				this.form_settings.enabled = enable;
				foreach(SsoSettings item in this.form_second_setting_list) {
					item.enabled = enable;
				}

			}
		}

		/// <summary>
		/// パラメータの編集状態を取得
		/// </summary>
		/// <param name="isPersonalSettings">個人設定フラグ</param>
		/// <returns>編集状態</returns>
		public EDIT_PARAM_STATUS GetParamStatus(bool isPersonalSettings)
		{
			// Same entry checks as SsoSettings.GetParamStatus, but over all sets of the entry.
			if(this.IsEmpty()) {
				return EDIT_PARAM_STATUS.IsEmpty;
			}

			if(isPersonalSettings && !this.IsEnabled()) {
				return EDIT_PARAM_STATUS.IsDisabled;
			}

			EDIT_PARAM_STATUS basicParamStatus = this.basic_settings.GetParamStatus(isPersonalSettings);
			EDIT_PARAM_STATUS formParamStatus = this.form_settings.GetParamStatus(isPersonalSettings);

			// Without a primary form set the basic set's status is returned as is, and extra form
			// sets are not looked at.
			if(formParamStatus == EDIT_PARAM_STATUS.IsEmpty) {
				return basicParamStatus;
			}

			// Each set's status goes into one counter; IsDisabled, IsEmpty and any other value go
			// to cntDisabled, so an extra form set with no parameters counts as disabled.
			var cnt			= 0;
			var cntDefault		= 0;
			var cntUpdate		= 0;
			var cntChangePwd	= 0;
			var cntHidden		= 0;
			var cntDisabled		= 0;
			cnt++;
			if(formParamStatus == EDIT_PARAM_STATUS.Default) {
				cntDefault++;
			} else if(formParamStatus == EDIT_PARAM_STATUS.NeedToUpdate) {
				cntUpdate++;
			} else if(formParamStatus == EDIT_PARAM_STATUS.NeedToChangePwd) {
				cntChangePwd++;
			} else if(formParamStatus == EDIT_PARAM_STATUS.CanNotWorkAndHidden) {
				cntHidden++;
			} else {
				cntDisabled++;
			}

			foreach(SsoSettings item in this.form_second_setting_list) {
				cnt++;
				EDIT_PARAM_STATUS paramStatus = item.GetParamStatus(isPersonalSettings);
				if(paramStatus == EDIT_PARAM_STATUS.Default) {
					cntDefault++;
				} else if(paramStatus == EDIT_PARAM_STATUS.NeedToUpdate) {
					cntUpdate++;
				} else if(paramStatus == EDIT_PARAM_STATUS.NeedToChangePwd) {
					cntChangePwd++;
				} else if(paramStatus == EDIT_PARAM_STATUS.CanNotWorkAndHidden) {
					cntHidden++;
				} else {
					cntDisabled++;
				}
			}

			// An empty basic set is left out of cnt, so it neither helps nor hurts the result.
			if(basicParamStatus != EDIT_PARAM_STATUS.IsEmpty) {
				cnt++;
				if(basicParamStatus == EDIT_PARAM_STATUS.Default) {
					cntDefault++;
				} else if(basicParamStatus == EDIT_PARAM_STATUS.NeedToUpdate) {
					cntUpdate++;
				} else if(basicParamStatus == EDIT_PARAM_STATUS.NeedToChangePwd) {
					cntChangePwd++;
				} else if(basicParamStatus == EDIT_PARAM_STATUS.CanNotWorkAndHidden) {
					cntHidden++;
				} else {
					cntDisabled++;
				}
			}

			// Decision order: all Default gives Default; any Default gives DefaultAtLeastOneWorks;
			// all NeedToChangePwd gives NeedToChangePwd; then any NeedToUpdate, then any disabled,
			// else CanNotWorkAndHidden. Form Default plus one extra set NeedToUpdate gives cnt 2,
			// cntDefault 1 and DefaultAtLeastOneWorks.
			if(cnt == cntDefault) {
				//すべてデフォルト状態
				return EDIT_PARAM_STATUS.Default;
			}

			//一部でもデフォルト状態
			if(cntDefault > 0) {
				return EDIT_PARAM_STATUS.DefaultAtLeastOneWorks;
			}

			// A mix such as one NeedToChangePwd and one NeedToUpdate fails this test and returns
			// NeedToUpdate below.
			if(cnt == cntChangePwd) {
				//すべてパスワード入力が必要
				return EDIT_PARAM_STATUS.NeedToChangePwd;
			}

			if(cntUpdate > 0) {
				//パスワード以外の入力が必要
				return EDIT_PARAM_STATUS.NeedToUpdate;
			}

			//無効1つでも入っている
			if(cntDisabled > 0) {
				return EDIT_PARAM_STATUS.IsDisabled;
			}

			//隠蔽、または使用不能
			return EDIT_PARAM_STATUS.CanNotWorkAndHidden;
		}

		/// <summary>
		/// 編集ダイアログで編集が可能な一覧
		/// </summary>
		/// <param name="editablePwd">編集可能なパスワード</param>
		/// <param name="editableParams">編集可能なパラメータ</param>
		public void GetMenuSettings(out List<SsoSettings> editablePwd, out List<SsoSettings> editableParams)
		{
			// Both lists are always created; a set can appear in both when it has an editable
			// password and also passes HasEditableParams.
			editablePwd	= new List<SsoSettings>();
			editableParams	= new List<SsoSettings>();

			// Extra form sets are considered only when the primary form set has parameters.
			if(!this.form_settings.IsEmpty()) {
				if(this.form_settings.HasEditablePasswordParam()) {
					editablePwd.Add(this.form_settings);
				}
				if(this.form_settings.HasEditableParams()) {
					editableParams.Add(this.form_settings);
				}

				foreach(SsoSettings item in this.form_second_setting_list) {
					if(item.HasEditablePasswordParam()) {
						editablePwd.Add(item);
					}
					if(item.HasEditableParams()) {
						editableParams.Add(item);
					}
				}
			}

			// Form sets are sorted by param_set_name with string.CompareTo, which is
			// culture-aware; List.Sort is not stable, so sets with equal names may change order.
			editablePwd.Sort((a, b) => a.param_set_name.CompareTo(b.param_set_name));
			editableParams.Sort((a, b) => a.param_set_name.CompareTo(b.param_set_name));

			// The basic set is inserted after sorting, at index 0, so it always comes first in
			// each list where it appears.
			if(!this.basic_settings.IsEmpty()) {
				if(this.basic_settings.HasEditablePasswordParam()) {
					editablePwd.Insert(0, this.basic_settings);
				}
				if(this.basic_settings.HasEditableParams()) {
					editableParams.Insert(0, this.basic_settings);
				}
			}
		}

		/// <summary>
		/// ユーザー名のパラメータを取得
		/// </summary>
		/// <returns>取得できる場合はパラメータ情報、見つからない場合はnull</returns>
		public SsoSettings.Param FindFirstParamUserName()
		{
			// When a basic set with parameters exists, only it is searched, by name; a miss
			// returns null without looking at the form set. Extra form sets are never searched.
			if(!this.basic_settings.IsEmpty()) {
				foreach(SsoSettings.Param param in this.basic_settings.param) {
					if(param.IsParamBasicAuthUserName()) {
						return param;
					}
				}
				return null;
			} else {
				foreach(SsoSettings.Param param in this.form_settings.param) {
					if(param.IsParamUserName()) {
						return param;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// パスワードのパラメータを取得
		/// </summary>
		/// <returns>取得できる場合はパラメータ情報、見つからない場合はnull</returns>
		public SsoSettings.Param FindFirstParamUserPassword()
		{
			// Same split as FindFirstParamUserName: the basic set by name when it has parameters,
			// else the primary form set by value_type.
			if(!this.basic_settings.IsEmpty()) {
				foreach(SsoSettings.Param param in this.basic_settings.param) {
					if(param.IsParamBasicAuthUserPassword()) {
						return param;
					}
				}
				return null;
			} else {
				foreach(SsoSettings.Param param in this.form_settings.param) {
					if(param.IsParamUserPassword()) {
						return param;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 開く対象のドメインURLを取得
		/// </summary>
		/// <returns>開く対象のドメインURL</returns>
		public string GetOpenUrl()
		{
			//ドメインURLが無い場合は空を返す
			if(string.IsNullOrEmpty(this.url)) {
				return string.Empty;
			}

			//URLがスラッシュで始まるか
			if(!this.url.StartsWith("//")) {
				return this.url;
			}

			//スラッシュ始まりの場合はhttpsで返却
			return "https:" + this.url;
		}

		/// <summary>
		/// SSO(web_sso)のJsonデータをWebSsoDataリストに変換する
		/// </summary>
		/// <param name="ssoObj">変換するJsonオブジェクト</param>
		/// <param name="list">変換したWebSsoDataリスト</param>
		public static void SsoJsonObjToWebSsoDataList(JToken ssoObj, List<WebSsoData> list)
		{
			// Appends to the given list without clearing it. The flag true drops entries with no
			// usable basic or form set. Any exception, such as a non-object element, ends the loop
			// silently, keeping entries added before it.
			try {
				JToken wssArr = ssoObj["web_sso"];
				if((wssArr != null) && (wssArr.Type == JTokenType.Array)) {
					foreach(JObject obj in wssArr) {
						WebSsoData wd = new WebSsoData();
						if(wd.FromJsonObj(obj, true)) {
							list.Add(wd);
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// WebSsoDataリストをSSO(web_sso)のJsonデータに変換する
		/// </summary>
		/// <param name="list">変換するWebSsoDataリスト</param>
		/// <param name="sso">変換したJsonデータ</param>
		/// <returns>成功ならtrue、失敗ならfalse</returns>
		public static bool WebSsoDataListToSsoJsonObj(List<WebSsoData> list, JObject sso)
		{
			try {
				JArray wsds = new JArray();
				foreach(WebSsoData wd in list) {
					wsds.Add(wd.ToJsonObj());
				}
				// Replaces any existing web_sso value in the target object with the new array;
				// entries are written in list order.
				sso["web_sso"] = wsds;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// SSO(web_sso_personal)のJsonデータをWebSsoDataリストに変換する
		/// </summary>
		/// <param name="ssoObj">変換するJsonオブジェクト</param>
		/// <param name="list">変換したWebSsoDataリスト</param>
		public static void SsoJsonObjToPersonalWebSsoDataList(JToken ssoObj, List<WebSsoData> list)
		{
			try {
				// Same as the shared list reader but for web_sso_personal and with the flag false,
				// so personal entries are kept even when empty or fully hidden.
				JToken wssArr = ssoObj["web_sso_personal"];
				if((wssArr != null) && (wssArr.Type == JTokenType.Array)) {
					foreach(JObject obj in wssArr) {
						WebSsoData wd = new WebSsoData();
						if(wd.FromJsonObj(obj, false)) {
							list.Add(wd);
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// WebSsoDataリストをSSO(web_sso_personal)のJsonデータに変換する
		/// </summary>
		/// <param name="list">変換するWebSsoDataリスト</param>
		/// <param name="sso">変換したJsonデータ</param>
		/// <returns>成功ならtrue、失敗ならfalse</returns>
		public static bool PersonalWebSsoDataListToSsoJsonObj(List<WebSsoData> list, JObject sso)
		{
			try {
				JArray wsds = new JArray();
				foreach(WebSsoData wd in list) {
					wsds.Add(wd.ToJsonObj());
				}
				// Sets only the web_sso_personal key of the target object.
				sso["web_sso_personal"] = wsds;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// 名前の入力値チェック
		/// </summary>
		/// <param name="value">入力値</param>
		/// <returns>チェック結果</returns>
		public static bool IsNameValid(string value)
		{
			// Entry names are required and limited to WebSsoData.NAME_MAX_LENGTH, 64 characters,
			// tighter than the 256 allowed for parameter names.
			if(string.IsNullOrEmpty(value)) {
				return false;
			}

			if(value.Length > WebSsoData.NAME_MAX_LENGTH) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// 説明の入力値チェック
		/// </summary>
		/// <param name="value">入力値</param>
		/// <returns>チェック結果</returns>
		public static bool IsDescriptionValid(string value)
		{
			// The description is optional; 256 characters pass, 257 fail.
			if(string.IsNullOrEmpty(value)) {
				return true;
			}

			if(value.Length > WebSsoData.DESCRIPTION_MAX_LENGTH) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// URLの入力値チェック
		/// </summary>
		/// <param name="value">入力値</param>
		/// <returns>チェック結果</returns>
		public static bool IsUrlValid(string value)
		{
			try {
				// Validity is decided only by whether constructing a WebURL throws; the object is
				// not kept.
				WebURL url = new WebURL(value);
			} catch {
				return false;
			}
			return true;
		}
	}
}
