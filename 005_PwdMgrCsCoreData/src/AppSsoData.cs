using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace PwdMgrCsCore.Data
{
	/// <summary>
	/// App SSOデータクラス
	/// Managed entries are kept under "app_sso"; the personal Windows, mobile and Mac entries share
	/// "app_sso_personal" and are told apart by settings.type.
	/// </summary>
	public class AppSsoData
	{
		/// <summary>
		/// SSO設定クラス(対象ウィンドウの条件)
		/// </summary>
		public class SsoSettings
		{
			private static int TITLE_MAX_LENGTH = 256;
			private static int PROC_NAME_MAX_LENGTH = 256;

			/// <summary>
			/// 対象の種別
			/// </summary>
			public SETTING_TYPE type { get; set; }

			/// <summary>
			/// タイトルの一致条件
			/// </summary>
			public SETTIONG_CONDITION condition { get; set; }

			/// <summary>
			/// ウィンドウタイトル
			/// </summary>
			public string title { get; set; }

			/// <summary>
			/// ウィンドウサブタイトル
			/// </summary>
			public string subtitle { get; set; }

			/// <summary>
			/// プロセス名
			/// </summary>
			public string proc_name { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public SsoSettings()
			{
				this.Clear();
			}

			/// <summary>
			/// クリア
			/// </summary>
			public void Clear()
			{
				this.type	= SETTING_TYPE.WINDOW;
				this.condition	= SETTIONG_CONDITION.SAME;
				this.title	= string.Empty;
				this.subtitle	= string.Empty;
				this.proc_name	= string.Empty;
			}

			/// <summary>
			/// Jsonオブジェクトからセット
			/// </summary>
			internal bool FromJsonObj(JObject elm)
			{
				if((elm == null) || (elm.Type != JTokenType.Object)) {
					return false;
				}
				// Integers are cast straight to the enums.
				this.type	= (SETTING_TYPE)JsonDataCtrl.GetInt32(elm, "type", (int)SETTING_TYPE.WINDOW);
				this.condition	= (SETTIONG_CONDITION)JsonDataCtrl.GetInt32(elm, "condition", (int)SETTIONG_CONDITION.SAME);
				this.title	= JsonDataCtrl.GetString(elm, "title", string.Empty);
				this.subtitle	= JsonDataCtrl.GetString(elm, "subtitle", string.Empty);
				this.proc_name	= JsonDataCtrl.GetString(elm, "proc_name", string.Empty);
				return true;
			}

			/// <summary>
			/// Json形式のSSOデータに変換する
			/// </summary>
			internal JObject ToJsonObj()
			{
				return new JObject() {
					["type"]	= (int)this.type,
					["condition"]	= (int)this.condition,
					["title"]	= this.title,
					["subtitle"]	= this.subtitle,
					["proc_name"]	= this.proc_name,
				};
			}

			/// <summary>
			/// タイトルの入力値チェック
			/// </summary>
			/// <param name="value">入力値</param>
			/// <param name="allowEmpty">空を許可する(プロセス名がある場合)</param>
			public static bool IsTitleValid(string value, bool allowEmpty)
			{
				if(string.IsNullOrEmpty(value)) {
					return allowEmpty;
				}
				return value.Length <= TITLE_MAX_LENGTH;
			}

			/// <summary>
			/// サブタイトルの入力値チェック(空は可)
			/// </summary>
			public static bool IsSubTitleValid(string value)
			{
				return IsTitleValid(value, true);
			}

			/// <summary>
			/// プロセス名の入力値チェック
			/// </summary>
			/// <param name="value">入力値</param>
			/// <param name="forceCheck">true=空(空白のみを含む)を不可とする</param>
			public static bool IsProcNameValid(string value, bool forceCheck)
			{
				if(string.IsNullOrWhiteSpace(value) && forceCheck) {
					return false;
				}
				return string.IsNullOrEmpty(value) || (value.Length <= PROC_NAME_MAX_LENGTH);
			}
		}

		/// <summary>
		/// App SSO データ編集用Paramクラス(入力手順の1ステップ)
		/// </summary>
		public class Param
		{
			// Step types kept in action, in the order of the step-type list of the settings program
			// (input, user name, password, wait = 3).
			private const int ACTION_INPUT = 0;
			private const int ACTION_USERNAME = 1;
			private const int ACTION_PASSWORD = 2;

			/// <summary>
			/// ID
			/// </summary>
			public int id { get; set; }

			/// <summary>
			/// コントロールID(CONTROL種別)
			/// </summary>
			public int ctrl_id { get; set; }

			/// <summary>
			/// 操作対象
			/// </summary>
			public string target { get; set; }

			/// <summary>
			/// 値
			/// </summary>
			public SsoParamValue value { get; set; }

			/// <summary>
			/// 操作種別
			/// </summary>
			public int action { get; set; }

			/// <summary>
			/// インターバル時間(ms)
			/// </summary>
			public int interval { get; set; }

			/// <summary>
			/// 表示許可状態のタイプ
			/// </summary>
			public PARAM_PERMISSION permission { get; set; }

			/// <summary>
			/// 暗号化
			/// </summary>
			public bool encrypted { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public Param()
			{
				this.id		= 0;
				this.ctrl_id	= 0;
				this.target	= string.Empty;
				this.encrypted	= true;
				this.value	= new SsoParamValue(this.encrypted);
				this.action	= ACTION_INPUT;
				this.interval	= 0;
				this.permission	= PARAM_PERMISSION.CLIENT_READ;
			}

			/// <summary>
			/// クローン作成
			/// </summary>
			public Param Clone()
			{
				Param ret = (Param)this.MemberwiseClone();
				ret.value = this.value.Clone();
				return ret;
			}

			/// <summary>
			/// Jsonオブジェクト(Param)からセット
			/// </summary>
			internal bool FromJsonObj(JObject elm)
			{
				if((elm == null) || (elm.Type != JTokenType.Object)) {
					return false;
				}
				this.id		= JsonDataCtrl.GetInt32(elm, "id", 0);
				this.ctrl_id	= JsonDataCtrl.GetInt32(elm, "ctrl_id", 0);
				this.target	= JsonDataCtrl.GetString(elm, "target", string.Empty);
				// The encrypted flag is read before the value because the value is stored
				// according to it.
				this.encrypted	= JsonDataCtrl.GetBool(elm, "encrypted", true);
				this.value.CopyAsData(JsonDataCtrl.GetString(elm, "value", string.Empty), this.encrypted);
				this.action	= JsonDataCtrl.GetInt32(elm, "action", ACTION_INPUT);
				this.interval	= JsonDataCtrl.GetInt32(elm, "interval", 0);
				this.permission	= (PARAM_PERMISSION)JsonDataCtrl.GetInt32(elm, "permission", (int)PARAM_PERMISSION.CLIENT_READ);
				return true;
			}

			/// <summary>
			/// Json形式のSSOデータに変換する(Param)
			/// </summary>
			internal JObject ToJsonObj()
			{
				return new JObject() {
					["id"]		= this.id,
					["ctrl_id"]	= this.ctrl_id,
					["target"]	= this.target,
					["value"]	= this.value.GetData(),
					["action"]	= this.action,
					["interval"]	= this.interval,
					["permission"]	= (int)this.permission,
					["encrypted"]	= this.encrypted,
				};
			}

			/// <summary>
			/// UserNameであるか
			/// </summary>
			public bool IsParamUserName()
			{
				return this.action == ACTION_USERNAME;
			}

			/// <summary>
			/// UserPasswordであるか
			/// </summary>
			public bool IsParamUserPassword()
			{
				return this.action == ACTION_PASSWORD;
			}

			/// <summary>
			/// 表示名を取得
			/// </summary>
			public string DisplayName()
			{
				if(this.IsParamUserName()) {
					return SsoDef.SSO_PARAM_LABEL_USERNAME;
				}
				if(this.IsParamUserPassword()) {
					return SsoDef.SSO_PARAM_LABEL_USERPASSWORD;
				}
				return this.target;
			}

			/// <summary>
			/// 利用者名・パスワードのパラメータ生成(値は暗号化して保持)
			/// </summary>
			private static Param CreateParam(int action, string target, string value)
			{
				Param ret = new Param();
				ret.action	= action;
				ret.target	= target;
				ret.value	= new SsoParamValue(value, ret.encrypted);
				return ret;
			}

			/// <summary>
			/// モバイル用のパラメータ(UserName)生成
			/// </summary>
			public static Param CreateParamMobileUserName(string name)
			{
				return CreateParam(ACTION_USERNAME, SsoDef.SSO_PARAM_NAME_USERNAME, name);
			}

			/// <summary>
			/// モバイル用のパラメータ(Password)生成
			/// </summary>
			public static Param CreateParamMobileUserPassword(string password)
			{
				return CreateParam(ACTION_PASSWORD, SsoDef.SSO_PARAM_NAME_USERPASSWORD, password);
			}

			/// <summary>
			/// Mac用のパラメータ(UserName)生成(操作対象は検査または詳細設定で決まる)
			/// </summary>
			public static Param CreateParamMacUserName(string name)
			{
				return CreateParam(ACTION_USERNAME, string.Empty, name);
			}

			/// <summary>
			/// Mac用のパラメータ(Password)生成(操作対象は検査または詳細設定で決まる)
			/// </summary>
			public static Param CreateParamMacUserPassword(string password)
			{
				return CreateParam(ACTION_PASSWORD, string.Empty, password);
			}
		}

		/// <summary>
		/// 対象の種別
		/// </summary>
		public enum SETTING_TYPE
		{
			WINDOW = 0,
			EXTERNAL_APP = WINDOW,
			ADDRESS = 1,
			CONTROL = 2,
			BUILT_IN_RULE = 3,
			SSO_APP = BUILT_IN_RULE,
			MOBILE = 4,
			MAC_APP = 5,
			SSO_MAC_APP = MAC_APP,
		}

		/// <summary>
		/// タイトルの一致条件
		/// </summary>
		public enum SETTIONG_CONDITION
		{
			SAME = 0,
			INCLUDE = 1,
			CONTAIN = INCLUDE,
			PREFIX = 2,
		}

		/// <summary>
		/// Paramの許可状態
		/// </summary>
		public enum PARAM_PERMISSION
		{
			CLIENT_READ = 1,
			HIDE = 2,
			READ_ONLY = 3,
		}

		private static int NAME_MAX_LENGTH = 64;
		private static int DESCRIPTION_MAX_LENGTH = 256;

		/// <summary>
		/// 登録最大数
		/// </summary>
		public static int MAX_REG_COUNT = 300;

		public int id { get; set; }
		public bool enabled { get; set; }
		public string name { get; set; }
		public string description { get; set; }
		/// <summary>
		/// Kept frozen: the save serializes it on a worker thread, which cannot read an image the UI
		/// thread owns (a file picked in a page, or the unfrozen copy Clone makes).
		/// </summary>
		public BitmapImage icon_image
		{
			get { return this.iconImage; }
			set { this.iconImage = ((value != null) && !value.IsFrozen && value.CanFreeze) ? (BitmapImage)value.GetAsFrozen() : value; }
		}
		private BitmapImage iconImage;

		/// <summary>
		/// 最終更新時刻(UTC, Unix秒)
		/// </summary>
		public long last_update { get; set; }
		public SsoSettings settings { get; set; }
		public List<Param> param { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AppSsoData()
		{
			this.name		= string.Empty;
			this.description	= string.Empty;
			this.settings		= new SsoSettings();
			this.param		= new List<Param>();
		}

		/// <summary>
		/// クローン作成
		/// </summary>
		public AppSsoData Clone()
		{
			AppSsoData ret = (AppSsoData)this.MemberwiseClone();
			if(this.icon_image != null) {
				ret.icon_image = this.icon_image.Clone();
			}
			ret.settings = new SsoSettings() {
				type		= this.settings.type,
				condition	= this.settings.condition,
				title		= this.settings.title,
				subtitle	= this.settings.subtitle,
				proc_name	= this.settings.proc_name,
			};
			ret.param = new List<Param>();
			foreach(Param p in this.param) {
				ret.param.Add(p.Clone());
			}
			return ret;
		}

		/// <summary>
		/// Jsonオブジェクトからセット
		/// </summary>
		internal bool FromJsonObj(JObject elm)
		{
			if((elm == null) || (elm.Type != JTokenType.Object)) {
				return false;
			}
			this.id			= JsonDataCtrl.GetInt32(elm, "id", 0);
			this.enabled		= JsonDataCtrl.GetBool(elm, "enabled", false);
			this.name		= JsonDataCtrl.GetString(elm, "name", string.Empty);
			this.description	= JsonDataCtrl.GetString(elm, "description", string.Empty);
			// A bad icon string drops only the icon.
			try {
				this.icon_image	= JsonDataCtrl.JsonStringToBitmapImage(JsonDataCtrl.GetString(elm, "icon_image", string.Empty));
			} catch {
				this.icon_image	= null;
			}
			this.last_update	= JsonDataCtrl.GetInt64(elm, "last_update", 0);
			this.settings.FromJsonObj(elm["settings"] as JObject);
			JToken prms = elm["params"];
			if((prms != null) && (prms.Type == JTokenType.Array)) {
				foreach(JToken obj in prms) {
					Param p = new Param();
					if(p.FromJsonObj(obj as JObject)) {
						this.param.Add(p);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Json形式のSSOデータに変換する
		/// </summary>
		internal JObject ToJsonObj()
		{
			JObject ret = new JObject();
			ret["id"]		= this.id;
			ret["enabled"]		= this.enabled;
			ret["name"]		= this.name;
			ret["description"]	= this.description;
			try {
				ret["icon_image"]	= JsonDataCtrl.BitmapImageToJsonString(this.icon_image);
			} catch {
				ret["icon_image"]	= string.Empty;
			}
			ret["last_update"]	= this.last_update;
			ret["settings"]		= this.settings.ToJsonObj();
			JArray prms = new JArray();
			foreach(Param p in this.param) {
				prms.Add(p.ToJsonObj());
			}
			ret["params"]		= prms;
			return ret;
		}

		/// <summary>
		/// ユーザー名のパラメータを取得
		/// </summary>
		/// <returns>見つからない場合はnull</returns>
		public Param FindFirstParamUserName()
		{
			return this.param.Find(p => p.IsParamUserName());
		}

		/// <summary>
		/// パスワードのパラメータを取得
		/// </summary>
		/// <returns>見つからない場合はnull</returns>
		public Param FindFirstParamUserPassword()
		{
			return this.param.Find(p => p.IsParamUserPassword());
		}

		/// <summary>
		/// 配列のJsonデータをAppSsoDataに変換し、振り分け先のリストに追加する
		/// </summary>
		private static void JsonArrayToAppSsoData(JToken arr, Func<AppSsoData, List<AppSsoData>> listOf)
		{
			// Errors are swallowed, so the lists may be partly filled.
			try {
				if((arr != null) && (arr.Type == JTokenType.Array)) {
					foreach(JToken obj in arr) {
						AppSsoData ad = new AppSsoData();
						if(ad.FromJsonObj(obj as JObject)) {
							listOf(ad).Add(ad);
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// AppSsoDataリストをJsonの配列に変換する
		/// </summary>
		private static bool AppSsoDataToJsonArray(JObject sso, string key, params List<AppSsoData>[] lists)
		{
			try {
				JArray ads = new JArray();
				foreach(List<AppSsoData> list in lists) {
					foreach(AppSsoData ad in list) {
						ads.Add(ad.ToJsonObj());
					}
				}
				sso[key] = ads;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// SSO(app_sso)のJsonデータをAppSsoDataリストに変換する
		/// </summary>
		public static void SsoJsonObjToAppSsoDataList(JToken ssoObj, List<AppSsoData> list)
		{
			JsonArrayToAppSsoData(ssoObj["app_sso"], ad => list);
		}

		/// <summary>
		/// SSO(app_sso_personal)のJsonデータを種別ごとのAppSsoDataリストに変換する
		/// </summary>
		public static void SsoJsonObjToPersonalAppSsoDataList(JToken ssoObj, List<AppSsoData> win, List<AppSsoData> mobile, List<AppSsoData> mac)
		{
			JsonArrayToAppSsoData(ssoObj["app_sso_personal"], ad => {
				if(ad.settings.type == SETTING_TYPE.MOBILE) {
					return mobile;
				}
				if(ad.settings.type == SETTING_TYPE.MAC_APP) {
					return mac;
				}
				return win;
			});
		}

		/// <summary>
		/// AppSsoDataリストをSSO(app_sso)のJsonデータに変換する
		/// </summary>
		public static bool AppSsoDataListToSsoJsonObj(List<AppSsoData> list, JObject sso)
		{
			return AppSsoDataToJsonArray(sso, "app_sso", list);
		}

		/// <summary>
		/// 種別ごとのAppSsoDataリストをSSO(app_sso_personal)のJsonデータに変換する
		/// </summary>
		public static bool PersonalAppSsoDataListToSsoJsonObj(List<AppSsoData> win, List<AppSsoData> mobile, List<AppSsoData> mac, JObject sso)
		{
			return AppSsoDataToJsonArray(sso, "app_sso_personal", win, mobile, mac);
		}

		/// <summary>
		/// 名前の入力値チェック(1～64文字)
		/// </summary>
		public static bool IsNameValid(string value)
		{
			return !string.IsNullOrEmpty(value) && (value.Length <= NAME_MAX_LENGTH);
		}

		/// <summary>
		/// 説明の入力値チェック(空は可、256文字まで)
		/// </summary>
		public static bool IsDescriptionValid(string value)
		{
			return string.IsNullOrEmpty(value) || (value.Length <= DESCRIPTION_MAX_LENGTH);
		}
	}
}
