/*
 * Drives an edit page for one single sign-on entry that targets a desktop application window.
 * InitPage loads a clone of the item's data into the form and into ssoParams, and picks out the
 * first user-name and password parameters for two dedicated text fields. Picking a window or
 * changing the type runs a native inspection, and ReadInspectAppSso refills the form from its
 * result. A System.Threading.Timer keeps outlining the target control in that window. OK writes
 * the form into a fresh clone, folds the two text fields back into their parameters, and raises
 * OnEditEvent.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace PwdMgrSettings.Pages.SsoApp
{
	public partial class SsoWinAppPageEdit : System.Windows.Navigation.PageFunction<string>
	{
		/// <summary>
		/// Raised only by OnClickOkButton, after the item has been updated; e.Source is set to that
		/// SsoAppListItem.
		/// </summary>
		public delegate void EditEventHandler(object sender, RoutedEventArgs e);
		/// <summary>
		/// Raised by OnClickCancelButton with the click's own arguments; nothing happens when no
		/// handler is attached.
		/// </summary>
		public delegate void CancelEventHandler(object sender, RoutedEventArgs e);
		public event EditEventHandler? OnEditEvent;
		public event CancelEventHandler? OnCancelEvent;

		private object lockobj = new object();
		/// <summary>
		/// The list item being edited. Page_Unloaded sets it to null, and after that
		/// OnClickOkButton returns without doing anything.
		/// </summary>
		private SsoAppListItem? selectedItem;
		/// <summary>
		/// When null, ChangeIconImage shows the default icon. OnClickOkButton stores this value
		/// into icon_image as it is, null included.
		/// </summary>
		private BitmapImage? iconImage;
		/// <summary>
		/// Working parameter list. Its order matters: drawTimer_Tick passes a parameter's position
		/// in this list as the index of the rectangle to draw.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<PwdMgrCsCore.Data.AppSsoData.Param> ssoParams = new System.Collections.ObjectModel.ObservableCollection<PwdMgrCsCore.Data.AppSsoData.Param>();
		/// <summary>
		/// Target window cached by drawTimer_Tick. It is looked up again only when IsWindow reports
		/// that the handle is no longer a window.
		/// </summary>
		private nint currentHWnd = System.IntPtr.Zero;
		/// <summary>
		/// Window chosen in OnClickSelectionButton or found again in OnChangedSsoParamType; zero
		/// means none. Type changes inspect this window again.
		/// </summary>
		private nint _selectedWindow;
		/// <summary>
		/// Type of the last inspection; -1 means nothing has been inspected yet.
		/// OnChangedSsoParamType uses it to skip repeated inspections and to restore the selection
		/// when no window is found.
		/// </summary>
		private int _previousType = -1;
		/// <summary>
		/// Cached result of CreateInspectData or of a native inspection. The draw timer serializes
		/// it on every tick; setting it to null makes CreateInspectData rebuild it from the form.
		/// </summary>
		private WindowSearch.AppSso? inspectAppSso;
		private System.Threading.Timer? drawTimer;
		/// <summary>
		/// previousParam holds the parameter drawn on the last tick, so a change of currentParam
		/// can clear the old rectangles first.
		/// </summary>
		private PwdMgrCsCore.Data.AppSsoData.Param? currentParam;
		private PwdMgrCsCore.Data.AppSsoData.Param? previousParam;
		/// <summary>
		/// These are references to entries in ssoParams, and MergeUserNameOrPwdParam matches
		/// against them by reference.
		/// </summary>
		private PwdMgrCsCore.Data.AppSsoData.Param? usernameParam;
		private PwdMgrCsCore.Data.AppSsoData.Param? passwordParam;

		public SsoWinAppPageEdit()
		{
			InitializeComponent();
			Loaded += Page_Loaded;
			Unloaded += Page_Unloaded;
			// The first button on each of the two fields opens a user picker and a password
			// generator.
			SsoParamUserName.OnClickButton1Event += OnClickParamUserNameSelectionButton;
			SsoParamUserPassword.OnClickButton1Event += OnClickParamUserPasswordSettingsButton;
			// The type combo box is filled here, so SelectedValue stays null until something
			// selects a type.
			SsoParamType.ItemsSource = SsoAppConstants.TypeList;
			SsoParamConditionInclude.IsChecked = true;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			selectedItem = null;
			StopDrawTimer();
		}

		/// <summary>
		/// Resets the page for another item. Every field whose value carries over between items is
		/// cleared here before any control is set.
		/// </summary>
		public void InitPage(SsoAppListItem item)
		{
			System.Diagnostics.Trace.WriteLine("InitPage", "SsoWinAppPageEdit");
			usernameParam = null;
			passwordParam = null;

			selectedItem = item;
			var clone = item.ssoData.Clone();
			SsoName.Text = clone.name;
			SsoComment.Text = clone.description;
			iconImage = clone.icon_image;

			var settings = clone.settings;
			// Set SelectWindow and InspectAppSso (before the type, whose change handler reads them)
			_selectedWindow = System.IntPtr.Zero;
			_previousType = -1;
			inspectAppSso = null;
			SsoParamType.SelectedValue = settings.type;
			SsoParamTitle.Text = settings.title;
			if (IsSubtitleEnabled())
			{
				SsoParamSubTitle.Text = settings.subtitle;
			}
			else
			{
				SsoParamSubTitle.Text = string.Empty;
			}
			SsoParamProcName.Text = settings.proc_name;
			// Any condition other than INCLUDE or PREFIX is shown as SAME.
			if (settings.condition == PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.INCLUDE)
			{
				SsoParamConditionInclude.IsChecked = true;
			}
			else if (settings.condition == PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.PREFIX)
			{
				SsoParamConditionPrefix.IsChecked = true;
			}
			else
			{
				SsoParamConditionSame.IsChecked = true;
			}

			ssoParams.Clear();
			// Only the first match of each kind gets a dedicated field. For example, with [user1,
			// pwd, user2], user1 and pwd get the fields, while user2 stays in the list and is
			// edited only in the advanced view.
			foreach (var p in clone.param)
			{
				ssoParams.Add(p);
				if (usernameParam == null && p.IsParamUserName())
				{
					usernameParam = p;
				}
				else if (passwordParam == null && p.IsParamUserPassword())
				{
					passwordParam = p;
				}
			}

            ChangeIconImage(iconImage);
			SetUserNameParam(usernameParam);
			SetUserPasswordParam(passwordParam);

            // Removes error styles left over from a failed OK on the previous item.
            SsoName.IsErrorStyle = false;
            SsoParamTitle.IsErrorStyle = false;
            SsoParamSubTitle.IsErrorStyle = false;
            SsoParamProcName.IsErrorStyle = false;
            SsoComment.IsErrorStyle = false;
            WarnValidationError.Visibility = Visibility.Collapsed;

			// Builds from the controls just filled, so the draw timer has data to work from right
			// away.
			inspectAppSso = CreateInspectData();

			StartDrawTimer();
			SsoName.SetFocus();
        }

        /// <summary>
        /// Returns quietly if the dialog is cancelled or the image fails to load. In both cases
        /// iconImage keeps its previous value, because the assignment inside the try does not
        /// happen.
        /// </summary>
        private void OnClickIconImage(object sender, RoutedEventArgs e)
		{
			var open = new Microsoft.Win32.OpenFileDialog();
			open.Title = PwdMgrSettings.Properties.Resources.RcStrImageSelectionDlgTitle;
			open.DefaultExt = ".png";
			open.Filter = PwdMgrSettings.Properties.Resources.RcStrImageSelectionDlgExt;
			if (open.ShowDialog() != true)
			{
				return;
			}
			try
			{
				this.iconImage = new BitmapImage(new System.Uri(open.FileName));
                ChangeIconImage(this.iconImage);
            }
			catch
			{
				return;
			}

		}

		private void ChangeIconImage(BitmapImage? image)
		{
			if (image == null)
			{
				SsoIconImage.Source = SsoAppListItem.GetDefaultIconImage(false);
			}
			else
			{
				SsoIconImage.Source = image;
			}
		}

		/// <summary>
		/// Returns the cached inspectAppSso if there is one; otherwise builds one from the current
		/// form and returns it without caching it. Returns null if building it throws.
		/// </summary>
		private WindowSearch.AppSso? CreateInspectData()
		{
			if (inspectAppSso != null)
			{
				return inspectAppSso;
			}
            try
            {
                var ssoData = new PwdMgrCsCore.Data.AppSsoData();
                ssoData.name = SsoName.Text;
                object? value = SsoParamType.SelectedValue;
                // With no type selected, the data falls back to WINDOW, the same default
                // OnClickOkButton uses.
                if (value == null)
                {
                    value = PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE.WINDOW;
                }
                ssoData.settings.type = (PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)value;
                ssoData.settings.title = SsoParamTitle.Text;
                if (IsSubtitleEnabled())
                {
                    ssoData.settings.subtitle = SsoParamSubTitle.Text;
                }
                ssoData.settings.proc_name = SsoParamProcName.Text;
                if (SsoParamConditionInclude.IsChecked!.Value)
                {
                    ssoData.settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.INCLUDE;
                }
                else if (SsoParamConditionPrefix.IsChecked!.Value)
                {
                    ssoData.settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.PREFIX;
                }
                else
                {
                    ssoData.settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.SAME;
                }

                foreach (var item in ssoParams)
                {
					// Writes the user-name and password field text into those parameters in
					// ssoParams before they are cloned, so the built data carries the typed
					// values.
					MergeUserNameOrPwdParam(item);
                    ssoData.param.Add(item.Clone());
                }
                return WindowSearch.AppSso.FromAppSsoData(ssoData);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "CreateInspectData");
            }
            return null;
        }

        /// <summary>
        /// Does nothing, and leaves the invalid fields marked, if no handler is attached, no item
        /// is loaded or IsValid fails.
        /// </summary>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
		{
			if (OnEditEvent == null)
				return;
			if (selectedItem == null)
				return;
			if (!IsValid())
			{
				return;
            }

            var item = selectedItem;
			// Starts from a clone of the stored data, so properties that this page does not edit
			// keep their values.
			var ssoData = item.ssoData.Clone();
			ssoData.name = SsoName.Text;
			ssoData.description = SsoComment.Text;
			ssoData.icon_image = iconImage;
			var settings = ssoData.settings;
			object? value = SsoParamType.SelectedValue;
			if (value == null)
			{
				value = PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE.WINDOW;
			}
			settings.type = (PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)value;
			settings.title = SsoParamTitle.Text;
			if (IsSubtitleEnabled())
			{
				settings.subtitle = SsoParamSubTitle.Text;
			}
			else
			{
				// For the WINDOW type the subtitle is saved empty, whatever the hidden field
				// contains.
				settings.subtitle = string.Empty;
			}
			settings.proc_name = SsoParamProcName.Text;
			if (SsoParamConditionInclude.IsChecked!.Value)
			{
				settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.INCLUDE;
			}
			else if (SsoParamConditionPrefix.IsChecked!.Value)
			{
				settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.PREFIX;
			}
			else
			{
				settings.condition = PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.SAME;
			}

			// The parameter list is rebuilt from ssoParams after the two text fields have been
			// merged, so typed user names and passwords are included.
			ssoData.param.Clear();
			foreach (var param in ssoParams)
			{
				MergeUserNameOrPwdParam(param);
				ssoData.param.Add(param.Clone());
			}
			// Records the edit time as Unix seconds.
			ssoData.last_update = System.DateTimeOffset.Now.ToUnixTimeSeconds();
			item.Set(ssoData);

			// The handler receives the updated item through e.Source.
			e.Source = item;
			OnEditEvent(sender, e);
		}

		private void OnClickCancelButton(object sender, RoutedEventArgs e)
		{
			if (OnCancelEvent == null)
				return;
			OnCancelEvent(sender, e);
		}

		/// <summary>
		/// Appends the chosen condition's resource text in parentheses to both the title and
		/// subtitle labels. The condition is checked in the same Include, Prefix, then Same order
		/// as elsewhere.
		/// </summary>
		private void OnClickConditionRadio(object sender, RoutedEventArgs e)
		{
			if (SsoParamConditionInclude.IsChecked!.Value)
			{
				SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
				SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionInclude + " )";
			}
			else if (SsoParamConditionPrefix.IsChecked!.Value)
			{
				SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
				SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionPrefix + " )";
			}
			else
			{
				SsoParamTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionSame + " )";
				SsoParamSubTitle.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrSsoWindowSubTitle + " (" + PwdMgrSettings.Properties.Resources.RcStrSsoAppParamConditionSame + " )";
			}
		}

		private void OnClickOpenAdvancedViewButton(object sender, RoutedEventArgs e)
		{
			// Merges first so the advanced view sees the current text of the user-name and
			// password fields.
			foreach (var item in ssoParams)
			{
				MergeUserNameOrPwdParam(item);
			}
			var type = (PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)SsoParamType.SelectedValue;

			SsoAppAdvancedView dlg = new SsoAppAdvancedView();
			dlg.Init(ssoParams, type, CreateInspectData(), _selectedWindow);
			dlg.Owner = MainWindow.GetWindow();
			// If the dialog returns false, nothing is read back.
			if (dlg.ShowDialog() == false)
			{
				return;
			}

			// After the dialog, both dedicated fields are chosen again by scanning ssoParams.
			usernameParam = null;
			passwordParam = null;

			if (inspectAppSso != null)
			{
				// inspectAppSso.Params is rebuilt in ssoParams order, so the index drawTimer_Tick
				// takes from ssoParams points at the matching inspected parameter.
				inspectAppSso.Params.Clear();
			}
			foreach (var item in ssoParams)
			{
				if (usernameParam == null && item.IsParamUserName())
				{
					usernameParam = item;
				}
				else if (passwordParam == null && item.IsParamUserPassword())
				{
					passwordParam = item;
				}
				inspectAppSso?.Params.Add(WindowSearch.AppSso.Param.FromAppSsoData(item, type));
			}
			SetUserNameParam(usernameParam);
			SetUserPasswordParam(passwordParam);
		}

		private void OnClickParamUserNameSelectionButton(object sender, RoutedEventArgs e)
		{
			var list = new UserListWindow(UserListWindow.Type.SsoApp);
			list.Owner = System.Windows.Application.Current.MainWindow;
			// The dialog is shown only if the list has entries. On accept it fills both the
			// user-name and the password field, and it is closed in every case.
			if (list.Count > 0)
			{
				if (list.ShowDialog() ?? false)
				{
					SsoParamUserName.Text = list.SelectedUserName!;
					SsoParamUserPassword.Text = list.SelectedPassword!;
				}
			}
			list.Close();
		}

		private void OnClickParamUserPasswordSettingsButton(object sender, RoutedEventArgs e)
		{
			var gen = new RandPwdGeneratorWindow();
			gen.Owner = System.Windows.Application.Current.MainWindow;
			// Only an explicit false cancels; otherwise the generated password replaces the field
			// text.
			if (gen.ShowDialog() == false)
			{
				return;
			}

			SsoParamUserPassword.Text = gen.GetPassword();
		}

		/// <summary>
		/// Minimizes the main window so the user can pick another application's window, inspects
		/// that window natively, and refills the form. The finally block runs on every path,
		/// including cancel and errors: it restores the window state, closes the wait view,
		/// restarts drawing and brings this page's window to the front.
		/// </summary>
		private void OnClickSelectionButton(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("OnClickSelectionButton", "SsoWinAppPageEdit");
			WindowState mainWindowState = MainWindow.GetWindowState();
			var wait = new WindowSearch.WaitView();
			wait.Owner = MainWindow.GetWindow();
            // Stopping the timer clears the drawn rectangles while the user is picking a window.
            StopDrawTimer();
            
			try
			{
				MainWindow.SetWindowState(WindowState.Minimized);
				var view = new WindowSearch.WindowSearchView(false, PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE.WINDOW);
				if (view.ShowDialog() == false)
				{
					return;
				}
				_selectedWindow = view.TargetHwnd;
				MainWindow.SetWindowState(mainWindowState);
				wait.Show();
				var startTime = System.DateTime.Now;
				string ret = WindowSearch.Natives.InspectApplication(view.TargetHwnd, WindowSearch.Setting.GetSettingJson());
				// Keeps the wait view up for at least about 500 ms. For example, a 120 ms
				// inspection is followed by a full 500 ms sleep on the UI thread, not by the
				// remaining 380 ms.
				if (System.DateTime.Now - startTime < System.TimeSpan.FromMilliseconds(500))
				{
					System.Threading.Thread.Sleep(500);
				}
				if (string.IsNullOrEmpty(ret))
				{
					return;
				}
                try
                {
                    var inspectData = Utilities.JsonHelper.Deserialize<WindowSearch.InepectData>(ret);
                    if (inspectData.Sso != null)
                    {
                        // The inspected data replaces the cache, so drawing and later type changes
                        // work against the inspected window's structure.
                        inspectAppSso = inspectData.Sso;
                        ReadInspectAppSso(inspectData.Sso);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(inspectData.Error, "WindowSearch.InepectData");
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message, "OnClickSelectionButton");
                    return;
                }
            }
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message, "OnClickSelectionButton");
				return;
			}
			finally
			{
				MainWindow.SetWindowState(mainWindowState);
				// An exception thrown while closing the wait view is ignored.
				try
				{
					wait.Close();
				}
				catch
				{
				}
                StartDrawTimer();
				MoveTop();
			}
		}

		/// <summary>
		/// Updates subtitle visibility on every change, then inspects the selected window again for
		/// the new type. It skips inspection during initial loading (no window and -1) and when the
		/// type equals the last inspected type.
		/// </summary>
		private void OnChangedSsoParamType(object sender, SelectionChangedEventArgs e)
		{
            System.Diagnostics.Trace.WriteLine("OnChangedSsoParamType", "SsoWinAppPageEdit");
            var wait = new WindowSearch.WaitView();
            wait.Owner = MainWindow.GetWindow();
            int type = (int)SsoParamType.SelectedValue;
            if (IsSubtitleEnabled())
            {
                SsoParamSubTitleArea.Visibility = Visibility.Visible;
            }
            else
            {
                SsoParamSubTitleArea.Visibility = Visibility.Collapsed;
            }
            if (_selectedWindow == System.IntPtr.Zero && _previousType == -1)
            {
                return;
            }
            if (_previousType == type)
            {
                return;
            }

            try
            {
                wait.Show();
                // If the stored handle is no longer a window, a target is searched for using the
                // current form data as JSON.
                if (!WindowSearch.NativesUser32.IsWindow(_selectedWindow))
                {
                    try
                    {
                        string json = Utilities.JsonHelper.Serialize<WindowSearch.AppSso>(CreateInspectData()!);
                        _selectedWindow = WindowSearch.Natives.FindAutoInputTargetWindow(json);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message, "SelectedWindow");
                        _selectedWindow = IntPtr.Zero;
                    }
                }
                if (_selectedWindow == System.IntPtr.Zero)
                {
                    wait.Close();
                    // Setting the old type back triggers this handler again. That call sees the
                    // type equal to _previousType and returns after setting subtitle visibility,
                    // so no loop occurs. The finally block closes the wait view a second time.
                    SsoParamType.SelectedValue = (PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)_previousType;
                    MsgBoxWindow.ShowErrorMessage(Window.GetWindow(this), Properties.Resources.RsStrErrorMsgWindowNotFound, null, 0);
                    return;
                }
                var startTime = System.DateTime.Now;
                // Same 500 ms minimum as in OnClickSelectionButton, but the inspection is limited
                // to the newly selected type.
                string ret = WindowSearch.Natives.InspectApplicationByType(_selectedWindow, WindowSearch.Setting.GetSettingJson(), type);
                if (System.DateTime.Now - startTime < System.TimeSpan.FromMilliseconds(500))
                {
                    System.Threading.Thread.Sleep(500);
                }
                if (string.IsNullOrEmpty(ret))
                {
                    return;
                }
                try
                {
                    var inspectData = Utilities.JsonHelper.Deserialize<WindowSearch.InepectData>(ret);
                    if (inspectData.Sso != null)
                    {
                        inspectAppSso = inspectData.Sso;
                        ReadInspectAppSso(inspectData.Sso);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(inspectData.Error, "WindowSearch.InepectData");
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
			}
			finally
			{
				try
				{
					wait.Close();
				}
				catch
				{
				}
				MoveTop();
			}
		}

		/// <summary>
		/// Fires immediately and then every 500 ms; each start stops a running timer and creates a
		/// new one.
		/// </summary>
		private void StartDrawTimer()
		{
			StopDrawTimer();
			TimerCallback tm = new TimerCallback(drawTimer_Tick);
			// Due time 0 and period 500 ms. The callbacks run on thread-pool threads, not on the
			// UI thread.
			drawTimer = new System.Threading.Timer(tm, null, 0, 500);
		}

        /// <summary>
        /// Rectangles are cleared only when a timer existed, so calling this twice is harmless.
        /// </summary>
        private void StopDrawTimer()
        {
            if (drawTimer != null)
            {
                drawTimer.Dispose();
                drawTimer = null;
                WindowSearch.Natives.ClearRectangles();
            }
        }

        /// <summary>
        /// Draws nothing until inspection data exists.
        /// </summary>
        private void drawTimer_Tick(Object? sender)
        {
            if (inspectAppSso == null)
                return;
            // Reads currentParam once, so the whole tick works with a single value.
            var param = currentParam;
            
            if (param != null)
            {
                // When the chosen parameter changes, the old outline is cleared before the new one
                // is drawn.
                if (previousParam != param)
                {
                    WindowSearch.Natives.ClearRectangles();
                }
                previousParam = param;
                var json = Utilities.JsonHelper.Serialize<WindowSearch.AppSso>(inspectAppSso);
                // Reuses the cached handle while it is still a window; otherwise searches for a
                // target using the same JSON.
                if (!WindowSearch.NativesUser32.IsWindow(currentHWnd))
                {
                    currentHWnd = WindowSearch.Natives.FindAutoInputTargetWindow(json);
                }
                if (currentHWnd != System.IntPtr.Zero)
                {
                    // The index is the parameter's position in ssoParams, or -1 if it is not in
                    // the list.
                    int index = ssoParams.IndexOf(param);
                    WindowSearch.Natives.DrawTargetRectangle(json, currentHWnd, index);
                }
            }
            else
            {
                // Clears only on the change from some parameter to none, not on every idle tick.
                if (previousParam != null)
                {
                    WindowSearch.Natives.ClearRectangles();
                    previousParam = null;
                }
            }

        }

		private void MoveTop()
		{
			// Returns when the page is not yet hosted in a window, because there is then no handle
			// to bring forward.
			var source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
			if (source == null)
			{
				return;
			}
			var hWnd = source.Handle;
			WindowSearch.Natives.MoveToForeground(hWnd);
		}

		/// <summary>
		/// Fills the form from inspection results and replaces all of ssoParams. The subtitle and
		/// name fields are left unchanged.
		/// </summary>
		private void ReadInspectAppSso(WindowSearch.AppSso inspectData)
		{
			if (inspectData == null)
			{
				return;
			}
			usernameParam = null;
			passwordParam = null;
			_previousType = inspectData.Settings.Type;
			var settings = inspectData.Settings.ParseToAppSsoData();
			SsoParamType.SelectedValue = settings.type;
			SsoParamProcName.Text = settings.proc_name;
			SsoParamTitle.Text = settings.title;
			if (settings.condition == PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.INCLUDE)
			{
				SsoParamConditionInclude.IsChecked = true;
			}
			else if (settings.condition == PwdMgrCsCore.Data.AppSsoData.SETTIONG_CONDITION.PREFIX)
			{
				SsoParamConditionPrefix.IsChecked = true;
			}
			else
			{
				SsoParamConditionSame.IsChecked = true;
			}
			ssoParams.Clear();

			foreach (var param in inspectData.Params)
			{
				// Each parameter is parsed against the type that is now selected, then marked
				// encrypted and given a cloned value.
				var item = param.ParseToAppSsoData((PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)SsoParamType.SelectedValue);
				item.encrypted = true;
				item.value = item.value.Clone();
				ssoParams.Add(item);
				// Same first-match rule as InitPage for the two dedicated fields.
				if (usernameParam == null && item.IsParamUserName())
				{
					usernameParam = item;
				}
				else if (passwordParam == null && item.IsParamUserPassword())
				{
					passwordParam = item;
				}
			}
			SetUserNameParam(usernameParam);
			SetUserPasswordParam(passwordParam);
		}

		/// <summary>
		/// Copies the user-name or password field text into the parameter only when that parameter
		/// is the referenced one and its text differs. Any other parameter is left unchanged.
		/// </summary>
		private void MergeUserNameOrPwdParam(PwdMgrCsCore.Data.AppSsoData.Param param)
		{
			if (usernameParam != null && usernameParam == param)
			{
				if (string.Compare(SsoParamUserName.Text, param.value.GetText()) == 0)
				{
					// NOP
				}
				else
				{
					param.value.SetText(SsoParamUserName.Text);
				}
			}
			else
			if (passwordParam != null && passwordParam == param)
			{
				if (string.Compare(SsoParamUserPassword.Text, param.value.GetText()) == 0)
				{
					// NOP
				}
				else
				{
					param.value.SetText(SsoParamUserPassword.Text);
				}
			}
		}

		/// <summary>
		/// With no parameter, the field is reset to the default label and empty text and hidden.
		/// Otherwise it shows the parameter's display name and value.
		/// </summary>
		private void SetUserNameParam(PwdMgrCsCore.Data.AppSsoData.Param? p)
		{
			if (p == null)
			{
				SsoParamUserName.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrUserName;
				SsoParamUserName.Text = string.Empty;
				SsoParamUserName.Visibility = Visibility.Collapsed;
			}
			else
			{
				SsoParamUserName.ParamLabel = p.DisplayName();
				SsoParamUserName.Text = p.value.GetText();
				SsoParamUserName.Visibility = Visibility.Visible;
			}
		}

		private void SetUserPasswordParam(PwdMgrCsCore.Data.AppSsoData.Param? p)
		{
			if (p == null)
			{
				SsoParamUserPassword.ParamLabel = PwdMgrSettings.Properties.Resources.RcStrUserPassword;
				SsoParamUserPassword.Text = string.Empty;
				SsoParamUserPassword.Visibility = Visibility.Collapsed;
			}
			else
			{
				SsoParamUserPassword.ParamLabel = p.DisplayName();
				SsoParamUserPassword.Text = p.value.GetText();
				SsoParamUserPassword.Visibility = Visibility.Visible;
			}
        }

        /// <summary>
        /// True only when a type is selected and it is not WINDOW.
        /// </summary>
        private bool IsSubtitleEnabled()
        {
            if (SsoParamType.SelectedValue == null)
                return false;
            if ((PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE)SsoParamType.SelectedValue == PwdMgrCsCore.Data.AppSsoData.SETTING_TYPE.WINDOW)
                return false;
            return true;
        }



        /// <summary>
        /// Checks every field instead of stopping at the first failure, so all invalid fields are
        /// marked together and the warning shows once.
        /// </summary>
        private bool IsValid()
        {
			var isValid = true;
			if (PwdMgrCsCore.Data.AppSsoData.IsNameValid(SsoName.Text))
			{
				SsoName.IsErrorStyle = false;
			}
			else
			{
				SsoName.IsErrorStyle = true;
				isValid = false;
			}
			// Whether the title is valid depends on whether a process name has been entered.
			if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsTitleValid(SsoParamTitle.Text, (!string.IsNullOrEmpty(SsoParamProcName.Text))))
			{
				SsoParamTitle.IsErrorStyle = false;
			}
			else
			{
				SsoParamTitle.IsErrorStyle = true;
				isValid = false;
			}
			if (SsoParamType.SelectedValue != null)
			{
				SsoParamType.Style = (Style)Resources["StyleParamComboBox"];
			}
			else
			{
				SsoParamType.Style = (Style)Resources["StyleParamComboBoxError"];
				isValid = false;
			}
			// The subtitle is validated only for types that show it.
			if (IsSubtitleEnabled())
			{
				if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsSubTitleValid(SsoParamSubTitle.Text))
				{
					SsoParamSubTitle.IsErrorStyle = false;
				}
				else
				{
					SsoParamSubTitle.IsErrorStyle = true;
					isValid = false;
				}
			}
			if (PwdMgrCsCore.Data.AppSsoData.SsoSettings.IsProcNameValid(SsoParamProcName.Text, true))
			{
				SsoParamProcName.IsErrorStyle = false;
			}
			else
			{
				SsoParamProcName.IsErrorStyle = true;
				isValid = false;
			}
			if (PwdMgrCsCore.Data.AppSsoData.IsDescriptionValid(SsoComment.Text))
			{
				SsoComment.IsErrorStyle = false;
			}
			else
			{
				SsoComment.IsErrorStyle = true;
				isValid = false;
			}

			if (isValid)
			{
				WarnValidationError.Visibility = Visibility.Collapsed;
			}
			else
			{
				WarnValidationError.Visibility = Visibility.Visible;
			}
			return isValid;
		}

		/// <summary>
		/// Minimizes the main window while a text search runs for the current type. On accept, the
		/// found text becomes the subtitle. The finally block restores and activates the main
		/// window and restarts drawing on every path.
		/// </summary>
		private void OnClickGetSubTitleButton(object sender, RoutedEventArgs e)
		{
			WindowState mainWindowState = MainWindow.GetWindowState();
            StopDrawTimer();

            try
            {
                MainWindow.SetWindowState(WindowState.Minimized);

                var view = new WindowSearch.TextSearchView((int)SsoParamType.SelectedValue);
                if (view.ShowDialog() == false)
                {
                    return;
                }
                SsoParamSubTitle.Text = view.searchText;
            }
			finally
			{
				MainWindow.SetWindowState(mainWindowState);
				MainWindow.ActivateWindow();
                StartDrawTimer();
            }
		}

		private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Marking Tab as handled in the preview stage keeps it from reaching the item, so it
			// does not move focus away from it.
			if (e.Key == Key.Tab)
			{
				e.Handled = true;
			}
		}
	}
}
