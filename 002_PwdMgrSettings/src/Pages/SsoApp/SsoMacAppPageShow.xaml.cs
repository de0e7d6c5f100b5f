/*
 * Shows one saved application single-sign-on entry read-only, with copy buttons for the user name
 * and password and a toggle that enables or disables the entry. The item arrives either through
 * InitPage before the page loads or as navigation ExtraData, and InitParameters then renders it.
 * Unloading drops the item, so it must be supplied again for every visit. Edit and delete go to
 * subscribers without data, while the toggle writes into the shared item and hands it on through
 * e.Source.
 */
using PwdMgrCsCore.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace PwdMgrSettings.Pages.SsoApp;

/// <summary>
/// SsoMacAppPageShow.xaml の相互作用ロジック
/// </summary>
public partial class SsoMacAppPageShow : PageFunction<string>
{
    public delegate void DeleteEventHandler(object sender, RoutedEventArgs e);    // 削除
	public event DeleteEventHandler? OnDeleteEvent = null;

    public delegate void EditEventHandler(object sender, RoutedEventArgs e);      // 編集
	public event EditEventHandler? OnEditEvent = null;

    public delegate void UpdateItemEventHandler(object sender, RoutedEventArgs e);        // アイテムの変更
	public event UpdateItemEventHandler? OnUpdateItemEvent = null;

    /// <summary>
    /// The item shown and changed by the toggle; it is the same object the caller passed, so
    /// changes made here are visible to the caller.
    /// </summary>
    private SsoAppListItem? selectedItem = null;

    public SsoMacAppPageShow()
	{
		InitializeComponent();

		this.Loaded += Page_Loaded;
		this.Unloaded += Page_Unloaded;

	}

	void Page_Loaded(Object sender, RoutedEventArgs e)
    {
		// Removed first so that a page loaded again registers the handler only once; the
		// ExtraData passed on navigation replaces any item set through InitPage.
		this.NavigationService.LoadCompleted -= NavigationService_LoadCompleted;
		this.NavigationService.LoadCompleted += NavigationService_LoadCompleted;
		this.InitParameters(this.selectedItem);
	}

	void Page_Unloaded(Object sender, RoutedEventArgs e)
    {
        // Cleared so a later load shows nothing stale unless a new item is supplied.
        this.selectedItem = null;
    }

	private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
	{
		if (e.Content != this)
		{
			return;
		}
		// A missing or wrongly typed ExtraData keeps the item set through InitPage.
		this.selectedItem = e.ExtraData as SsoAppListItem ?? this.selectedItem;
		this.InitParameters(this.selectedItem);
	}

	public void InitPage(SsoAppListItem item)
	{
		this.selectedItem = item;
	}

	private void InitParameters(SsoAppListItem? item)
    {
		var settings = Data.SettingsCtrl.GetInstance();
		// Offline, the edit area is hidden; the rest of the view still fills in.
		if (settings.IsOfflineLoggedIn) // オフラインの場合
		{
            EditButtonArea.Visibility = Visibility.Hidden;
        }

		// Without an item the fields keep whatever they showed before.
		if (item == null)
		{
			return;
		}

		SsoName.Text = item.ssoData.name;
		SsoName.ToolTip = item.ssoData.name;
		SsoEnableSetting.IsChecked = item.ssoData.enabled;
		SsoComment.Text = item.ssoData.description;

		// 設定
		SsoParamProcName.Text = item.ssoData.settings.proc_name;
		// An empty process name or title hides its field instead of showing a blank.
		if( string.IsNullOrEmpty(item.ssoData.settings.proc_name))
        {
			SsoParamProcName.Visibility = Visibility.Hidden;
        }
        else
        {
			SsoParamProcName.Visibility = Visibility.Visible;
		}
		SsoParamTitle.Text = item.ssoData.settings.title;
		if (string.IsNullOrEmpty(item.ssoData.settings.title))
		{
			SsoParamTitle.Visibility = Visibility.Hidden;
		}
		else
		{
			SsoParamTitle.Visibility = Visibility.Visible;
		}

		//userName
		var usernameParam = item.ssoData.FindFirstParamUserName();
		if( usernameParam == null)
        {
			this.SsoParamUserNameGrid.Visibility = Visibility.Hidden;
			this.SsoParamUserName.ParamLabel = Properties.Resources.RcStrUserName;
			this.SsoParamUserName.Text = string.Empty;
        }
        else
        {
			this.SsoParamUserNameGrid.Visibility = Visibility.Visible;
			this.SsoParamUserName.ParamLabel = usernameParam.DisplayName();
			this.SsoParamUserName.Text = usernameParam.value.GetText();
		}

        //userPassword
        var userPasswordParam = item.ssoData.FindFirstParamUserPassword();
		// The password starts masked each time an item is shown.
		this.SsoParamUserPassword.IsPasswordVisible = false;
        if (userPasswordParam == null)
		{
			this.SsoParamUserPasswordGrid.Visibility = Visibility.Hidden;
			this.SsoParamUserPassword.ParamLabel = Properties.Resources.RcStrUserPassword;
			this.SsoParamUserPassword.Text = string.Empty;
		}
		else
		{
			this.SsoParamUserPasswordGrid.Visibility = Visibility.Visible;
			this.SsoParamUserPassword.ParamLabel = userPasswordParam.DisplayName();
			this.SsoParamUserPassword.Text = userPasswordParam.value.GetText();
		}

		// アイコン
		if (item.ssoData.icon_image == null)
		{
			// With no stored icon, the default image from SsoAppListItem is used.
			this.SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(false);
		}
		else
		{
			this.SsoIconImage.Source = item.ssoData.icon_image;
		}

		// 最終変更日時
		this.LastUpdated.Text = PwdMgrCsCore.Data.Util.GetLastUpdateString(item.ssoData.last_update);

	}

	// [editボタン] を押したときの処理
	private void OnClickEditButton(object sender, RoutedEventArgs e)
	{
		if (OnEditEvent == null) return;

		OnEditEvent(sender, e);
	}

	// [deleteボタン] を押したときの処理
	private void OnClickDeleteButton(object sender, RoutedEventArgs e)
	{
		if (OnDeleteEvent == null) return;

		OnDeleteEvent(sender, e);
	}

	// 有効、無効を切り替えるトグルボタンを押したとき
	private void OnClickSsoEnableSetting(object sender, RoutedEventArgs e)
	{
		// Needs both an item to change and a subscriber to receive it; otherwise the toggle moves
		// only on screen.
		if (this.selectedItem == null) return;
		if (OnUpdateItemEvent == null) return;

		// Changes the item in place, stamps Unix seconds and calls UpdateData before passing the
		// item as e.Source.
		this.selectedItem.ssoData.enabled = (bool)SsoEnableSetting.IsChecked!;
		this.selectedItem.ssoData.last_update = DateTimeOffset.Now.ToUnixTimeSeconds();
		this.selectedItem.UpdateData();
		e.Source = this.selectedItem;

		OnUpdateItemEvent(sender, e);
	}

	// 「ユーザー名をコピーします」-> テキストボックスのユーザ名をクリップボードに保存
	private void OnClickDownCopyUserNameToClipboard(object sender, RoutedEventArgs e)
    {
        var str = this.SsoParamUserName.Text;

		// A failed clipboard write is ignored, and the snackbar message appears only after a
		// successful copy.
		try
		{
			Clipboard.SetText(str);
			MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyUserName);
		}
		catch
		{

		}
	}

	// 「パスワードをコピーします」-> テキストボックスのパスワードをクリップボードに保存
	private void OnClickDownCopyPasswordToClipboard(object sender, RoutedEventArgs e)
	{
		var str = this.SsoParamUserPassword.Text;

		// Same handling as the user-name copy: failures are ignored and the message appears only
		// on success.
		try
		{
			Clipboard.SetText(str);
			MainWindow.GetSnackbar().ShowMessage(Properties.Resources.RcStrCopyPassword);
		}
		catch
		{

		}
	}

	// 外部からトグルボタンを切り替える用
	public void ToggleSsoEnableSetting(object sender, RoutedEventArgs e)
    {
        // Flips the checkbox and then runs the same path as a click, so the item and subscriber
        // conditions above apply.
        this.SsoEnableSetting.IsChecked = !this.SsoEnableSetting.IsChecked;
        OnClickSsoEnableSetting(sender, e);
    }
}
