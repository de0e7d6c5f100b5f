/*
 * Builds a new application single-sign-on entry of the MAC_APP type from a form page. The form
 * holds a window title, subtitle, process name, match condition, icon and a list of parameters,
 * and the user-name and password parameters bound to two text fields are mirrored there. InitPage
 * resets every field and creates the two default parameters that this mirroring relies on, so it
 * must run before each use. MergeUserNameOrPwdParam writes the typed text back into those
 * parameter objects just before the advanced dialog opens or OK is pressed. OK then validates,
 * clones the parameters into a new AppSsoData and hands it to OnCreateEvent subscribers through
 * e.Source.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

using PwdMgrCsCore.Data;
using static PwdMgrCsCore.Data.AppSsoData;

namespace PwdMgrSettings.Pages.SsoApp;

/// <summary>
/// SsoMacAppPageNew.xaml の相互作用ロジック
/// </summary>
public partial class SsoMacAppPageNew : PageFunction<string>
{
	public delegate void CreateEventHandler(object sender, RoutedEventArgs e);
	public event CreateEventHandler? OnCreateEvent = null;

	public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
	public event CancelEventHandler? OnCancelEvent = null;

	/// <summary>
	/// Stays null unless the user picks a file; OK stores this value as icon_image, so a null here
	/// saves the entry with no custom icon.
	/// </summary>
	BitmapImage? iconImage = null;
	/// <summary>
	/// Icon taken from the XAML at construction, so InitPage can put the placeholder back after a
	/// custom image was chosen.
	/// </summary>
	ImageSource defaultIcon;

	/// <summary>
	/// Working parameter list shared with the advanced dialog, which edits it in place;
	/// usernameParam and passwordParam point to items inside it and are compared by reference.
	/// </summary>
	private ObservableCollection<Param> ssoParams = new ObservableCollection<Param>();

	/// <summary>
	/// Set by text changes, icon choice, condition change or an accepted advanced dialog, and
	/// cleared only by InitPage; callers read it to learn whether the form holds unsaved input.
	/// </summary>
	public bool IsEdited = false;

	private nint _selectedWindow = 0;
	private WindowSearch.AppSso? inspectAppSso = null; // 他の匡体で特定ウインドウから取得した設定を反映する
	private Param? usernameParam = null;
	private Param? passwordParam = null;
	
	public SsoMacAppPageNew()
	{
		InitializeComponent();

		this.Loaded += Page_Loaded;
		this.Unloaded += Page_Unloaded;

		defaultIcon = this.SsoIconImage.Source;

		// パラメタボタンの設定
		SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
		SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;

		SsoParamConditionPrefix.IsChecked = true;
	}

	void Page_Loaded(Object sender, RoutedEventArgs e)
	{
		var settings = Data.SettingsCtrl.GetInstance();
		// Offline the whole page is hidden, so no entry can be created.
		if (settings.IsOfflineLoggedIn) // オフラインの場合
		{
			this.Visibility = Visibility.Hidden;
		}
	}

	void Page_Unloaded(Object sender, RoutedEventArgs e)
	{

	}

	public void InitPage(bool  enableCancel, bool notFocus = false)
	{
		// Fresh empty parameters each time, so values from a previous entry do not carry over;
		// they are added to ssoParams below and shown in the two fields.
		usernameParam = Param.CreateParamMacUserName(string.Empty);
		passwordParam = Param.CreateParamMacUserPassword(string.Empty);

		CancelButton.IsEnabled = enableCancel;
		CancelButton.Visibility = enableCancel ? Visibility.Visible : Visibility.Hidden;

		// ウインドウ固有のアイコン
		SsoIconImage.Source = defaultIcon;

		SsoName.Text = string.Empty;
		SsoComment.Text = string.Empty;
		iconImage = null;
		SsoParamTitle.Text = string.Empty;
		SsoParamSubTitle.Text = string.Empty;
		SsoParamProcName.Text = string.Empty;

		this.ssoParams.Clear();
		this.ssoParams.Add(this.usernameParam);
		this.ssoParams.Add(this.passwordParam);
		this.SetUserNameParam(this.usernameParam);
		this.SetUserPasswordParam(this.passwordParam);

		// バリデーションをクリア
		SsoName.IsErrorStyle = false;
		SsoParamTitle.IsErrorStyle = false;
		SsoParamSubTitle.IsErrorStyle = false;
		SsoParamProcName.IsErrorStyle = false;
		SsoComment.IsErrorStyle = false;

		this.WarnValidationError.Visibility = Visibility.Hidden;

		this.inspectAppSso = null;

		// Back to the default condition; its Checked handler sets the labels again.
		SsoParamConditionPrefix.IsChecked = true;

		this.IsEdited = false;

		// notFocus lets a caller reset the form without moving keyboard focus to the name field.
		if (!notFocus)
		{
			this.SsoName.SetFocus();
		}
	}

	private void OnChangedTextBox(object sender, RoutedEventArgs e)
	{
		this.IsEdited = true;
	}

	// アイコン画像を指定する
	private void OnClickIconImage(object sender, RoutedEventArgs e)
	{
		var dlg = new Microsoft.Win32.OpenFileDialog();
		dlg.Title = Properties.Resources.RcStrImageSelectionDlgTitle;
		dlg.DefaultExt = ".png";
		dlg.Filter = Properties.Resources.RcStrImageSelectionDlgExt;

		// A cancelled or closed dialog yields null, which is treated as false.
		bool result = dlg.ShowDialog() ?? false;
		if (result != true) return;

		// If the file cannot be loaded as an image, the assignment never happens and the previous
		// icon and iconImage stay as they were.
		try
		{
			this.iconImage = new BitmapImage(new Uri(dlg.FileName));
			this.ChangeIconImage(this.iconImage);
		}
		catch
		{

		}
	}


	private void ChangeIconImage(BitmapImage image)
	{
		if (image == null) return;

		this.SsoIconImage.Source = image;
		this.SsoIconImage.Opacity = 1.0;
		this.IsEdited = true;
	}

	// [ ok ] ボタン
	private void OnClickOkButton(object sender, RoutedEventArgs e)
	{
		// With no subscriber nothing would receive the result, so validation is not even run.
		if (OnCreateEvent == null) return;

		if (!IsValid()) return; // 入力チェックエラーがあったら抜ける

		var newSso = new PwdMgrCsCore.Data.AppSsoData();
		newSso.enabled = true;
		newSso.name = this.SsoName.Text;
		newSso.description = SsoComment.Text;
		newSso.icon_image = iconImage;

		newSso.settings.type = SETTING_TYPE.MAC_APP;
		// The radio group maps to the condition: Include gives INCLUDE, Prefix gives PREFIX, and
		// any other state, the Same option, gives SAME.
		if( this.SsoParamConditionInclude.IsChecked == true)
		{
			newSso.settings.condition = SETTIONG_CONDITION.INCLUDE;
		}
		else if( this.SsoParamConditionPrefix.IsChecked == true)
        {
			newSso.settings.condition = SETTIONG_CONDITION.PREFIX;
		}
		else
        {
			newSso.settings.condition = SETTIONG_CONDITION.SAME;
		}

		newSso.settings.title = SsoParamTitle.Text;
		newSso.settings.subtitle = SsoParamSubTitle.Text;
		newSso.settings.proc_name = SsoParamProcName.Text;

		// Each parameter first takes the current text of its mirror field, then a clone goes into
		// the new entry, so later edits on this page do not change the created data.
		foreach (var p in ssoParams)
		{
			// 明示的に指定されている場合
			this.MergeUserNameOrPwdParam(p);
			newSso.param.Add(p.Clone());
		}

		// Timestamp in Unix seconds.
		newSso.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();

        SsoAppListItem createdItem = new SsoAppListItem(newSso);

        // The subscriber receives the created item as e.Source rather than through a return value.
        e.Source = createdItem;

		OnCreateEvent(sender, e);
	}

	// [cancel] ボタン
	private void OnClickCancelButton(object sender, RoutedEventArgs e)
	{
		if (OnCancelEvent == null) return;

		OnCancelEvent(sender, e);

	}
	private void OnClickConditionRadio(object sender, RoutedEventArgs e)
	{
		this.IsEdited = true;

		// Labels read like "<window title> (<condition> )", telling the user how the title and
		// subtitle will be matched.
		if( SsoParamConditionInclude.IsChecked == true)
        {
			this.SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
			this.SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
		}

		else if (this.SsoParamConditionPrefix.IsChecked == true)
		{
			this.SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
			this.SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
		}
		else
        {
			this.SsoParamTitle.ParamLabel = Properties.Resources.RcStrSsoWindowTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionSame + " )";
			this.SsoParamSubTitle.ParamLabel = Properties.Resources.RcStrSsoWindowSubTitle + " (" + Properties.Resources.RcStrSsoAppParamConditionSame + " )";
		}
	}

	/// <summary>
	/// Pushes the field text into the parameters so the dialog starts from what the user typed,
	/// lets the dialog edit ssoParams in place, and after it is accepted rebinds the two mirror
	/// fields; only a false dialog result stops here.
	/// </summary>
	private void OnClickOpenAdvancedViewButton(object sender, RoutedEventArgs e)
	{
		// 共通ポップアップウインドウを開く
		foreach (var p in ssoParams)
		{
			// 明示的に指定されている場合
			this.MergeUserNameOrPwdParam(p);
		}

        var ssoType = SETTING_TYPE.MAC_APP;

		var window = new SsoMacAppAdvancedView();
		window.Init(this.ssoParams);
		window.Owner = MainWindow.GetWindow();
		var result = window.ShowDialog();

		if (result == false)
		{
			return;
		}

		IsEdited = true;

		// The dialog may have removed, reordered or replaced parameters, so the mirrors are found
		// again: the first user-name and the first password parameter become the targets, and a
		// missing one hides its field through SetUserNameParam or SetUserPasswordParam.
		this.usernameParam = null;
		this.passwordParam = null;
		if( this.inspectAppSso != null)
        {
			// Settings from a window inspected elsewhere are rebuilt from scratch to match the
			// edited list, each converted with the MAC_APP type.
			this.inspectAppSso.Params.Clear();
        }

		foreach (var p in ssoParams)
		{
			if (this.usernameParam == null && p.IsParamUserName())
			{
				usernameParam = p;
			}
			else if (this.passwordParam == null && p.IsParamUserPassword())
			{
				this.passwordParam = p;
			}

			// [ others ] 選択されているアプリの設定 部にもセットする
			if (this.inspectAppSso != null)
			{
				this.inspectAppSso.Params.Add(WindowSearch.AppSso.Param.FromAppSsoData(p, ssoType));
			}
		}

		this.SetUserNameParam(usernameParam);
		this.SetUserPasswordParam(passwordParam);
	}


	// パラメータのユーザ名の選択ボタン
	private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
	{
		var window = new UserListWindow(UserListWindow.Type.SsoApp);
		window.Owner = Application.Current.MainWindow;

		// The list window is shown only when it holds at least one user, and it is closed in every
		// case.
		if (window.Count > 0)
		{
			// ユーザリストも空だったら非表示
			var result = window.ShowDialog() ?? false;
			if (result == true)
			{
				// Choosing a user fills both fields, the password along with the name.
				this.SsoParamUserName.Text = window.SelectedUserName;
				this.SsoParamUserPassword.Text = window.SelectedPassword;
			}
		}
		window.Close();
	}

	// パラメータのパスワードの設定ボタン
	private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
	{
		var window = new RandPwdGeneratorWindow();
		window.Owner = Application.Current.MainWindow;

		var result = window.ShowDialog();
		// Only an explicit false keeps the current password.
		if (result == false) return;

		this.SsoParamUserPassword.Text = window.GetPassword();
	}

	// 共通設定 > パラメータ のユーザネーム、パスワードを結合
	private void MergeUserNameOrPwdParam(Param param)
    {
		// Compares by reference, so only the two parameters bound to the fields are updated and
		// any other parameter is left alone; the value is rewritten only when the text differs.
		if( this.usernameParam != null && this.usernameParam == param)
        {
			if (string.Compare(this.SsoParamUserName.Text, param.value.GetText()) != 0)
			{
				param.value.SetText(this.SsoParamUserName.Text);
			}
		}
		else if (this.passwordParam != null && this.passwordParam == param)
		{
			if (string.Compare(this.SsoParamUserPassword.Text, param.value.GetText()) != 0)
			{
				param.value.SetText(this.SsoParamUserPassword.Text);
			}
		}
	}
	/// <summary>
	/// A null parameter empties and hides the field so that no text is entered for a parameter that
	/// does not exist.
	/// </summary>
	private void SetUserNameParam(Param? p)
	{
		if( p == null)
        {
			this.SsoParamUserName.Text = string.Empty;
			this.SsoParamUserName.Visibility = Visibility.Hidden;
			return;
        }

		this.SsoParamUserName.Text = p.value.GetText();
		this.SsoParamUserName.Visibility = Visibility.Visible;
	}
	private void SetUserPasswordParam(Param? p)
	{
		if (p == null)
		{
			this.SsoParamUserPassword.Text = string.Empty;
			this.SsoParamUserPassword.Visibility = Visibility.Hidden;
			return;
		}

		this.SsoParamUserPassword.Text = p.value.GetText();
		this.SsoParamUserPassword.Visibility = Visibility.Visible;
	}

	// 入力値が正しいかをチェックする
	private bool IsValid()
	{
		//  入力値チェック
		bool isValid = true;

		// 表示名
		if (AppSsoData.IsNameValid(this.SsoName.Text))
		{
			// Every check runs even after a failure, so each bad field is marked at once; isValid
			// only collects the outcome.
			SsoName.IsErrorStyle = false;
		}
		else
		{
			SsoName.IsErrorStyle = true;
			isValid = false;
		}

		// プロセス名
		if (!string.IsNullOrEmpty(this.SsoParamProcName.Text))
		{
			// With a process name given, the title may be empty (IsTitleValid gets true); with no
			// process name the title is required and checked with false.
			if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsProcNameValid(this.SsoParamProcName.Text, false))   // わざわざ入力しているのでスペースを消さない
			{
				SsoParamProcName.IsErrorStyle = false;
			}
			else
			{
				SsoParamProcName.IsErrorStyle = true;
				isValid = false;
			}

			// プロセス名が空でない場合はウインドウタイトルは空でも良い
			if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsTitleValid(this.SsoParamTitle.Text, true))
			{
				SsoParamTitle.IsErrorStyle = false;
			}
			else
			{
				SsoParamTitle.IsErrorStyle = true;
				isValid = false;
			}
		}
		else
		{
			if (string.IsNullOrEmpty(this.SsoParamTitle.Text))  // どちらも空はダメ
			{
				// Both empty: the error mark goes on the process-name field, and the title mark is
				// cleared.
				SsoParamProcName.IsErrorStyle = true;
				SsoParamTitle.IsErrorStyle = false;
				isValid = false;
			}
			else
			{
				if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsTitleValid(this.SsoParamTitle.Text, false))
				{
					SsoParamProcName.IsErrorStyle = false;
					SsoParamTitle.IsErrorStyle = false;
				}
				else
				{
					SsoParamProcName.IsErrorStyle = false;
					SsoParamTitle.IsErrorStyle = true;
					isValid = false;
				}
			}
		}

		// ウインドウサブタイトル
		if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsSubTitleValid(SsoParamSubTitle.Text))
		{
			SsoParamSubTitle.IsErrorStyle = false;
		}
		else
		{
			SsoParamSubTitle.IsErrorStyle = true;
			isValid = false;
		}



		// 説明
		if (AppSsoData.IsDescriptionValid(this.SsoComment.Text))
		{
			SsoComment.IsErrorStyle = false;
		}
		else
		{
			SsoComment.IsErrorStyle = true;
			isValid = false;
		}


		// The single warning line reflects the combined result of all checks.
		if (isValid)
		{
			// エラーメッセージを消去
			this.WarnValidationError.Visibility = Visibility.Hidden;
		}
		else
		{
			// エラーメッセージを表示
			this.WarnValidationError.Visibility = Visibility.Visible;
		}

		return isValid;
	}
}
