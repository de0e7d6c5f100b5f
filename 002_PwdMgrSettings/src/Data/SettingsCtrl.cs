/*
 * Keeps one shared settings controller for the tool. A lazily created Instance tracks the
 * signed-in user, the login mode and the feature switches, and holds one UserDataObj with web, app
 * and desktop sign-on entries. CheckOneGateStatus polls the native wrapper and reports changes as
 * a SESSION_STATUS. LoadOneGateUserData fills the shared object by category on the UI dispatcher,
 * the Get/Set pairs copy lists between it and page list items, and SaveOneGateUserData writes
 * filtered categories back. ErrorStatus keeps a bit set of upload, connection, session and
 * shutdown errors that loads, saves and status checks set and clear, and most data access locks on
 * the data object itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Pages.SsoApp;
using PwdMgrSettings.Pages.SsoOs;
using PwdMgrSettings.Pages.SsoWeb;
using WrapForCS;

namespace PwdMgrSettings.Data
{
  public static class SettingsCtrl
  {
    /// <summary>
    /// The first call builds the Instance, whose constructor clears all state. Every later call
    /// returns that same object.
    /// </summary>
    public static SettingsCtrl.Instance GetInstance()
    {
      if (SettingsCtrl.instance_ == null)
      {
        SettingsCtrl.instance_ = new SettingsCtrl.Instance();
      }
      return SettingsCtrl.instance_;
    }

    public static string GetDefaultOutputDirPath()
    {
      // Builds Documents\<OWN_PROJECT_NAME>\PwdMgrSettings by joining the two names with a
      // backslash before Path.Combine adds them under the Documents folder.
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), SettingsCtrl.OWN_PROJECT_NAME + "\\" + SettingsCtrl.OWN_TOOL_NAME);
    }

    private static SettingsCtrl.Instance instance_;

    private static string OWN_PROJECT_NAME = "Talvora OneGate";

    private static string OWN_TOOL_NAME = "PwdMgrSettings";

    public class Instance
    {
      /// <summary>
      /// The data object must exist before Clear runs, because Clear locks on it and a lock on a
      /// null reference throws.
      /// </summary>
      public Instance()
      {
        this.userDataObj = new UserSettingsCtrl.UserDataObj();
        this.Clear();
      }

      /// <summary>
      /// Returns a SESSION_STATUS and updates the login fields. Several outcomes depend on fields
      /// kept from earlier calls (OneGateUserName, UserInfoLastUpdated, IsOfflineLoggedIn, the
      /// retry counter), so the result depends on call history and not only on the wrapper's
      /// answer.
      /// </summary>
      public SettingsCtrl.Instance.SESSION_STATUS CheckOneGateStatus()
      {
        // UI test mode never calls the wrapper. It always reports LOGGED_IN with the debug user.
        if (DebugCtrl.EnableUITest)
        {
          this.IsLoggedIn = true;
          this.IsOfflineLoggedIn = DebugCtrl.DebugOfflineLogin;
          this.IsDesktopSsoLoggedIn = false;
          this.OneGateUserName = DebugCtrl.TestUserName;
          return SettingsCtrl.Instance.SESSION_STATUS.LOGGED_IN;
        }
        try
        {
          StringBuilder stringBuilder = new StringBuilder();
          // The wrapper fills the builder with the user's JSON. A false return is treated as no
          // authenticated user.
          if (!OneGateCtrlWrap.GetAuthenticatedUserInfo(stringBuilder))
          {
            Trace.WriteLine(this.OneGateUserName, "Logged out. Old OneGate user");
            // Up to three failures in a row return RETRY_CHECK before a logout is reported. With
            // counts 0, 1 and 2 the result is RETRY_CHECK; at 3 the counter resets and LOGGED_OUT
            // is returned. The counter is reset only here, so failures separated by successful
            // checks still add up.
            if (this.status_check_retry_count < SettingsCtrl.Instance.MAX_STATUS_CHECK_RETRY_COUNT)
            {
              Trace.WriteLine(" Try again.");
              this.status_check_retry_count++;
              return SettingsCtrl.Instance.SESSION_STATUS.RETRY_CHECK;
            }
            this.status_check_retry_count = 0;
            this.IsLoggedIn = false;
            this.IsOfflineLoggedIn = false;
            this.IsDesktopSsoLoggedIn = false;
            this.OneGateUserName = string.Empty;
            return SettingsCtrl.Instance.SESSION_STATUS.LOGGED_OUT;
          }
          else
          {
            this.IsLoggedIn = true;
            UserSettingsCtrl.UserDataObj userDataObj = new UserSettingsCtrl.UserDataObj();
            if (!userDataObj.FromJsonString(stringBuilder.ToString()))
            {
              // This throw is caught below, which turns a parse failure into LOGGED_OUT.
              throw new Exception("Failed to parse user information");
            }
            // The login-mode change is measured before the field is overwritten. It is only
            // reported if the timestamp check further down also finds new data.
            bool flag = this.IsOfflineLoggedIn != userDataObj.is_offline_login;
            this.IsOfflineLoggedIn = userDataObj.is_offline_login;
            this.IsDesktopSsoLoggedIn = userDataObj.is_desktop_sso;
            // An empty name means no user has been adopted since Clear, a logout or a user change.
            // This user is taken over and control falls through to the invalid-session check.
            if (string.IsNullOrEmpty(this.OneGateUserName))
            {
              Trace.WriteLine(userDataObj.user_info.username, "OneGate user");
              Trace.WriteLine(userDataObj.user_info.employee_id, "Employee ID");
              this.WriteDebugStatus();
              this.OneGateUserName = userDataObj.user_info.username;
              this.EmployeeId = userDataObj.user_info.employee_id;
              this.UserInfoLastUpdated = userDataObj.last_updated;
              Trace.WriteLine(this.UserInfoLastUpdated.ToString(), "User information updated");
            }
            else
            {
              // The comparison ignores case. On a different user the name and employee ID are
              // emptied, so the next call adopts the new user as a first check. The offline and
              // desktop flags have already been updated to the new user's values.
              if (string.Compare(this.OneGateUserName, userDataObj.user_info.username, true) != 0)
              {
                Trace.WriteLine(this.OneGateUserName, "Old OneGate user");
                Trace.WriteLine(userDataObj.user_info.username, "New OneGate user");
                Trace.WriteLine("Different OneGate user is logged in.");
                this.WriteDebugStatus();
                this.IsLoggedIn = false;
                this.OneGateUserName = string.Empty;
                this.EmployeeId = string.Empty;
                return SettingsCtrl.Instance.SESSION_STATUS.CHANGE_USER;
              }
              // A changed timestamp returns before the invalid-session check. If the timestamp is
              // unchanged, a login-mode change alone still ends in LOGGED_IN.
              if (this.UserInfoLastUpdated != userDataObj.last_updated)
              {
                this.UserInfoLastUpdated = userDataObj.last_updated;
                Trace.WriteLine(userDataObj.user_info.username, "OneGate user");
                Trace.WriteLine(userDataObj.user_info.employee_id, "Employee ID");
                Trace.WriteLine(this.UserInfoLastUpdated.ToString(), "User information updated");
                Trace.WriteLine(flag, "Change login method");
                this.WriteDebugStatus();
                if (flag)
                {
                  return SettingsCtrl.Instance.SESSION_STATUS.CHANGE_LOGIN_METHOD;
                }
                return SettingsCtrl.Instance.SESSION_STATUS.DATA_UPDATED;
              }
            }

            // This runs only when neither a user change nor a data update was reported. It sets
            // the session bit, which ClearUploadError removes again.
            if (userDataObj.is_invalid_session)
            {
              this.ErrorStatus.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError, true);
              return SettingsCtrl.Instance.SESSION_STATUS.INVALID_SESSION;
            }
            return SettingsCtrl.Instance.SESSION_STATUS.LOGGED_IN;
          }
        }
        catch (Exception ex)
        {
          // Any exception, including a JSON parse failure, lands here and ends in LOGGED_OUT.
          // Unlike the wrapper-failure path, this leaves the retry counter and the offline and
          // desktop flags as they were.
          Trace.WriteLine("OneGate user verification failed." + ex.Message);
        }
        this.IsLoggedIn = false;
        this.OneGateUserName = string.Empty;
        return SettingsCtrl.Instance.SESSION_STATUS.LOGGED_OUT;
      }

      /// <summary>
      /// Reads the flag under the same lock that load and the list setters use.
      /// </summary>
      public bool HasSecureStorageError()
      {
        lock (this.userDataObj)
        {
          return this.userDataObj.has_secure_storage_error;
        }
      }

      private void WriteDebugStatus()
      {
        Trace.WriteLine(this.IsOfflineLoggedIn, " Is offline logged in");
        Trace.WriteLine(this.IsDesktopSsoLoggedIn, " Is desktop sso logged in");
      }

      /// <summary>
      /// Sets the three feature switches from the loaded user_info. SaveOneGateUserData later uses
      /// them to mask categories. Desktop sign-on is enabled only when the user flag is set and the
      /// desktop component is installed.
      /// </summary>
      private void ChangeUILayout()
      {
        bool enable_desktop_sso = DesktopSsoCtrlWrap.IsDesktopSsoInstalled();

        this.EnableAutofillSso = this.userDataObj.user_info.enable_autofill_sso;
        this.EnableDesktopSso = (this.userDataObj.user_info.enable_desktop_sso && enable_desktop_sso);
        this.EnablePersonalSso = this.userDataObj.user_info.enable_personal_sso;

        Trace.WriteLine(this.EnableAutofillSso, "EnableAutofillSso");
        Trace.WriteLine(this.EnableDesktopSso, "EnableDesktopSso");
        Trace.WriteLine(this.userDataObj.user_info.enable_desktop_sso, " DesktopSsoLicense");
        Trace.WriteLine(enable_desktop_sso, " IsDesktopSsoInstalled");
        Trace.WriteLine(this.EnablePersonalSso, "EnablePersonalSso");
      }

      /// <summary>
      /// Does nothing unless CheckOneGateStatus has already adopted a user name. Data is fetched on
      /// the calling thread, then applied on the UI thread through a synchronous Dispatcher.Invoke.
      /// A secure-storage failure is held back until the loaded data has been applied, and is then
      /// rethrown.
      /// </summary>
      public void LoadOneGateUserData(UserSettingsCtrl.DATA_CATEGORY category)
      {
        if (string.IsNullOrEmpty(this.OneGateUserName))
        {
          return;
        }
        try
        {
          UserSettingsCtrl.UserDataObj _user_data = null;

          if (DebugCtrl.EnableUITest)
          {
            // The lock is held while waiting on the dispatcher. In test mode the category is
            // ignored: the first load parses the debug JSON, and later loads swap in a clone of
            // the current object.
            lock (this.userDataObj)
            {
              System.Windows.Application.Current.Dispatcher.Invoke(() => {
                if (this.userDataObj.IsEmpty())
                {
                  _user_data = new UserSettingsCtrl.UserDataObj();
                  _user_data.FromJsonString(DebugCtrl.GetDebugUserData());

                  this.userDataObj = _user_data;

                  this.IsOfflineLoggedIn = DebugCtrl.DebugOfflineLogin;
                  this.IsDesktopSsoLoggedIn = false;
                }
                else
                {
                  this.userDataObj = this.userDataObj.Clone();
                }
                this.ChangeUILayout();
              });
            }
            return;
          }

          var keyObj = new UserSettingsCtrl.KeyObj();
          keyObj.onegate_user = this.OneGateUserName;

          var reqObj = new UserSettingsCtrl.RequestObj();
          // Each requested flag adds one category name to the request. Unset flags add nothing, so
          // a NONE category sends an empty list.
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO))
          {
            reqObj.category.Add("web_sso");
          }
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO))
          {
            reqObj.category.Add("app_sso");
          }
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO))
          {
            reqObj.category.Add("web_sso_personal");
          }
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO))
          {
            reqObj.category.Add("app_sso_personal");
          }
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_OS_SSO))
          {
            reqObj.category.Add("os_sso");
          }
          if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO))
          {
            reqObj.category.Add("os_sso_personal");
          }

          Trace.WriteLine("Loading OneGate user information...");

          UserSettingsCtrl.SecureStorageException secure_storage_exception = null;
          try
          {
            // A SecureStorageException is recorded instead of propagated, so the rest of the load
            // still updates the UI and the flags.
            UserSettingsCtrl.LoadUserData(keyObj, reqObj, out _user_data);
          }
          catch (UserSettingsCtrl.SecureStorageException e)
          {
            secure_storage_exception = e;
            Trace.WriteLine(e.ResultInfo.ToString(), " Failed to read the secure data.");
          }

          // Invoke blocks until the UI thread has run the block, so the fields below are read only
          // after the data has been swapped.
          System.Windows.Application.Current.Dispatcher.Invoke(() => {
            lock (this.userDataObj)
            {
              // HasFlag(ALL) is true only when every bit of ALL is present in category. In that
              // case the whole data object is replaced, and later locks use the new object.
              if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ALL))
              {
                this.userDataObj.Clear();

                this.userDataObj = _user_data;

                this.OneGateUserName = _user_data.user_info.username;
                this.UserInfoLastUpdated = _user_data.last_updated;
              }
              else
              {
                // In a partial load, only the requested lists are moved into the existing object
                // and all other lists keep their current contents.
                _user_data.CopyBaseInfo(this.userDataObj);
                this.OneGateUserName = _user_data.user_info.username;
                this.UserInfoLastUpdated = _user_data.last_updated;

                // Lists are assigned by reference from the freshly loaded object, not copied item
                // by item.
                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO))
                {
                  this.userDataObj.web_sso_data = _user_data.web_sso_data;
                }

                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO))
                {
                  this.userDataObj.app_sso_data = _user_data.app_sso_data;
                }

                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_OS_SSO))
                {
                  this.userDataObj.os_sso_data = _user_data.os_sso_data;
                }

                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO))
                {
                  this.userDataObj.web_sso_personal_data = _user_data.web_sso_personal_data;
                }

                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO))
                {
                  // The personal app category covers three platform lists, so all three are taken
                  // together.
                  this.userDataObj.app_sso_win_personal_data = _user_data.app_sso_win_personal_data;
                  this.userDataObj.app_sso_mobile_personal_data = _user_data.app_sso_mobile_personal_data;
                  this.userDataObj.app_sso_mac_personal_data = _user_data.app_sso_mac_personal_data;
                }

                if (category.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO))
                {
                  this.userDataObj.os_sso_personal_data = _user_data.os_sso_personal_data;
                }
              }

              this.ChangeUILayout();
            }
          });

          // These flags are set after the UI update, so ChangeUILayout inside the dispatcher block
          // ran with the previous values.
          this.IsOfflineLoggedIn = _user_data.is_offline_login;
          this.IsDesktopSsoLoggedIn = _user_data.is_desktop_sso;

          Trace.WriteLine("OneGate user information has been loaded.");

          if (DebugCtrl.OutputDetailData)
          {
            lock (this.userDataObj)
            {
              Trace.WriteLine(this.userDataObj.ToJsonString(category, false), "[Detail] Loaded Data");
              Trace.WriteLine(" - Data end -");
            }
          }

          // A successful load clears the upload, connection and session bits. The session bit is
          // set again if the loaded data marks the session invalid.
          ErrorStatus.ClearUploadError();
          if (_user_data.is_invalid_session)
          {
            ErrorStatus.SetError(ErrorStatus.ERR_STATUS_FLAG.SessionError, true);
          }

          MainWindow.SetMainWindowStatus();

          // Rethrown only after state, error bits and window status are updated, so the caller
          // sees the error while the UI already shows the loaded data.
          if (secure_storage_exception != null)
          {
            throw secure_storage_exception;
          }
        }
        catch(UserSettingsCtrl.SecureStorageException ex)
        {
          Trace.WriteLine(ex.Message);
          throw ex;
        }
        catch (Exception ex)
        {
          Trace.WriteLine(ex.Message);
          throw ex;
        }
      }

      /// <summary>
      /// Filters the requested categories, uploads the shared data under lock, and records the
      /// outcome in ErrorStatus. Failures are rethrown after the window status is refreshed.
      /// </summary>
      public void SaveOneGateUserData(UserSettingsCtrl.DATA_CATEGORY category)
      {
        try
        {
          Trace.WriteLine("Saving OneGate user information...");

          // Offline sessions never upload. The snack exception carries the resource message for
          // the caller to show.
          if (this.IsOfflineLoggedIn)
          {
            Trace.WriteLine(" The save has been interrupted because it is an offline login status.");
            throw new SnackErrorException(Properties.Resources.RcStrStatusMsgOfflineLogin);
          }

          UserSettingsCtrl.DATA_CATEGORY category_bk = category;

          // After an earlier failed upload, every category is resent, not just the one asked for.
          if (this.ErrorStatus.HasUploadError())
          {
            category_bk = UserSettingsCtrl.DATA_CATEGORY.ALL;
          }

          // Disabled features remove their categories. For example, ALL with EnablePersonalSso
          // false and the other two switches true leaves ONEGATE_WEB_SSO, ONEGATE_APP_SSO and
          // ONEGATE_OS_SSO.
          if (!this.EnablePersonalSso)
          {
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO;
          }

          if (!this.EnableDesktopSso)
          {
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.ONEGATE_OS_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO;
          }

          // When autofill is off, only ONEGATE_OS_SSO and PERSONAL_OS_SSO can survive. With
          // desktop sign-on also off, nothing remains and the save returns early.
          if (!this.EnableAutofillSso)
          {
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO;
            category_bk &= ~UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
          }

          if (DebugCtrl.OutputDebugLog)
          {
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_WEB_SSO))
            {
              Trace.WriteLine(" web_sso");
            }
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_APP_SSO))
            {
              Trace.WriteLine(" app_sso");
            }
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.ONEGATE_OS_SSO))
            {
              Trace.WriteLine(" desktop_sso");
            }
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO))
            {
              Trace.WriteLine(" personal_web_sso");
            }
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO))
            {
              Trace.WriteLine(" personal_app_sso");
            }
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO))
            {
              Trace.WriteLine(" personal_desktop_sso");
            }
          }

          // A category left with nothing to send returns without error and leaves the error bits
          // unchanged.
          if (!UserSettingsCtrl.IsValidCategory(category_bk))
          {
            Trace.WriteLine("Category is empty.");
            return;
          }

          var keyObj = new UserSettingsCtrl.KeyObj();
          keyObj.onegate_user = this.OneGateUserName;

          if (DebugCtrl.OutputDetailData)
          {
            lock (this.userDataObj)
            {
              Trace.WriteLine(this.userDataObj.ToJsonString(category_bk, true), "[Detail] Saving Data");
              Trace.WriteLine(" - Data end -");
            }
          }

          // UI test mode acts as a successful save: it clears the upload bits and refreshes the
          // window, but uploads nothing.
          if (DebugCtrl.EnableUITest)
          {
            Trace.WriteLine("The save has been interrupted because it is UI test mode.");
            this.ErrorStatus.ClearUploadError();
            MainWindow.SetMainWindowStatus();
            return;
          }

          // This check only logs; the save goes on regardless.
          if (this.userDataObj.has_secure_storage_error)
          {
            if (category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO) ||
                category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO) ||
                category_bk.HasFlag(UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO))
            {
              Trace.WriteLine(" The secret of secure storage is different.");
            }
          }

          UserSettingsCtrl.SaveResult result;
          Trace.WriteLine(" Update OneGate user information...");

          // The lock keeps the list setters from changing the data while it is being serialized
          // for upload.
          lock (this.userDataObj)
          {
            result = UserSettingsCtrl.SaveUserData(keyObj, this.userDataObj, category_bk);
          }

          Trace.WriteLine(result, "  ");
          if (result.Result)
          {
            Trace.WriteLine("OneGate user information has been saved.");

            this.ErrorStatus.ClearUploadError();
            MainWindow.SetMainWindowStatus();

            return;
          }

          // The upload bit is always set on failure, which makes the next save send ALL. A
          // connection or session bit is added from the result. The thrown message is
          // result.ErrMsg.
          this.ErrorStatus.SetError(ErrorStatus.ERR_STATUS_FLAG.UploadToOneGateError, true);
          if (result.ErrIsConnectionFailed)
          {
            this.ErrorStatus.SetError(ErrorStatus.ERR_STATUS_FLAG.ConnectionError, true);
          }
          else if (result.ErrIsInvalidSession)
          {
            this.ErrorStatus.SetError(ErrorStatus.ERR_STATUS_FLAG.SessionError, true);
          }

          throw new Exception(result.ErrMsg);
        }
        catch (SnackErrorException ex)
        {
          Trace.WriteLine(ex.Message);
          MainWindow.SetMainWindowStatus();
          throw ex;
        }
        catch (Exception ex)
        {
          Trace.WriteLine(ex.Message);
          MainWindow.SetMainWindowStatus();
          throw ex;
        }

      }

      /// <summary>
      /// Returns a new list of wrappers around the stored entries, or an empty list when there is
      /// no data object. Editing the returned list does not change the stored list.
      /// </summary>
      public void GetOneGateSsoWebData(out List<SsoWebListItem> items)
      {
        items = new List<SsoWebListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.web_sso_data)
          {
            items.Add(new SsoWebListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces the stored list with the ssoData of each item, in the given order. An empty list
      /// clears it.
      /// </summary>
      public void SetOneGateSsoWebData(List<SsoWebListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.web_sso_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.web_sso_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Same pattern as the web getter, applied to the personal web list.
      /// </summary>
      public void GetSsoWebPersonalData(out List<SsoWebListItem> items)
      {
        items = new List<SsoWebListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach(var item in this.userDataObj.web_sso_personal_data)
          {
            items.Add(new SsoWebListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces the personal web list with each item's ssoData, in order.
      /// </summary>
      public void SetSsoWebPersonalData(List<SsoWebListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.web_sso_personal_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.web_sso_personal_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Wraps each organisation app entry in a new SsoAppListItem.
      /// </summary>
      public void GetOneGateSsoAppData(out List<SsoAppListItem> items)
      {
        items = new List<SsoAppListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.app_sso_data)
          {
            items.Add(new SsoAppListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces the organisation app list with each item's ssoData.
      /// </summary>
      public void SetOneGateSsoAppData(List<SsoAppListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.app_sso_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.app_sso_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Concatenates the Windows entries, then the mobile entries. The Mac personal list is not
      /// included.
      /// </summary>
      public void GetSsoAllAppPersonalData(out List<SsoAppListItem> items)
      {
        items = new List<SsoAppListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.app_sso_win_personal_data)
          {
            items.Add(new SsoAppListItem(item));
          }
          foreach (var item in this.userDataObj.app_sso_mobile_personal_data)
          {
            items.Add(new SsoAppListItem(item));
          }
        }
      }

      /// <summary>
      /// Wraps only the Windows personal app entries.
      /// </summary>
      public void GetSsoWinAppPersonalData(out List<SsoAppListItem> items)
      {
        items = new List<SsoAppListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.app_sso_win_personal_data)
          {
            items.Add(new SsoAppListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces only the Windows personal app list, leaving the mobile and Mac lists unchanged.
      /// </summary>
      public void SetSsoWinAppPersonalData(List<SsoAppListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.app_sso_win_personal_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.app_sso_win_personal_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Wraps only the mobile personal app entries.
      /// </summary>
      public void GetSsoMobileAppPersonalData(out List<SsoAppListItem> items)
      {
        items = new List<SsoAppListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.app_sso_mobile_personal_data)
          {
            items.Add(new SsoAppListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces only the mobile personal app list.
      /// </summary>
      public void SetSsoMobileAppPersonalData(List<SsoAppListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.app_sso_mobile_personal_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.app_sso_mobile_personal_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Wraps only the Mac personal app entries.
      /// </summary>
      public void GetSsoMacAppPersonalData(out List<SsoAppListItem> items)
      {
        items = new List<SsoAppListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.app_sso_mac_personal_data)
          {
            items.Add(new SsoAppListItem(item));
          }
        }
      }

      /// <summary>
      /// Replaces only the Mac personal app list.
      /// </summary>
      public void SetSsoMacAppPersonalData(List<SsoAppListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.app_sso_mac_personal_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.app_sso_mac_personal_data.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Desktop data is a container object, and its entries come from its accounts list.
      /// </summary>
      public void GetOneGateSsoDesktopData(out List<SsoOsListItem> items)
      {
        items = new List<SsoOsListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.os_sso_data.accounts)
          {
            items.Add(new SsoOsListItem(item));
          }
        }
      }

      /// <summary>
      /// Clears the whole desktop container, not just its accounts list, then adds back the
      /// accounts from the items.
      /// </summary>
      public void SetOneGateSsoDesktopData(List<SsoOsListItem> items)
      {
        lock (this.userDataObj)
        {
          this.userDataObj.os_sso_data.Clear();

          foreach (var item in items)
          {
            this.userDataObj.os_sso_data.accounts.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Wraps each personal desktop account from the container's accounts list.
      /// </summary>
      public void GetSsoDesktopPersonalData(out List<SsoOsListItem> items)
      {
        items = new List<SsoOsListItem>();

        if (this.userDataObj == null)
        {
          return;
        }

        lock (this.userDataObj)
        {
          foreach (var item in this.userDataObj.os_sso_personal_data.accounts)
          {
            items.Add(new SsoOsListItem(item));
          }
        }
      }

      /// <summary>
      /// Logs each item's name and ID and the stored account's username and ID before adding the
      /// account.
      /// </summary>
      public void SetSsoDesktopPersonalData(List<SsoOsListItem> items)
      {
        Trace.WriteLine("SetSsoDesktopPersonalData");

        lock (this.userDataObj)
        {
          this.userDataObj.os_sso_personal_data.Clear();

          foreach (var item in items)
          {
            Trace.WriteLine(item.Name, item.Id);
            Trace.WriteLine(item.ssoData.username, item.ssoData.id.ToString());

            this.userDataObj.os_sso_personal_data.accounts.Add(item.ssoData);
          }
        }
      }

      /// <summary>
      /// Returns true when the personal desktop container finds an account matching username under
      /// the excludeName rule. Returns false when there is no data object.
      /// </summary>
      public bool FindSsoDesktopPersonalData(string username, string excludeName)
      {
        if (this.userDataObj == null)
        {
          return false;
        }

        lock (this.userDataObj)
        {
          var result = this.userDataObj.os_sso_personal_data.FindMatchAccountWithExcludeName(username, excludeName);
          return result != null;
        }
      }

      /// <summary>
      /// Personal web and app data are always exported. Desktop data is added only when
      /// EnableDesktopSso is set. This method reads without taking the lock.
      /// </summary>
      public string GetPersonalJsonData()
      {
        UserSettingsCtrl.DATA_CATEGORY category = UserSettingsCtrl.DATA_CATEGORY.NONE;
        category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO;
        category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
        if (this.EnableDesktopSso)
        {
          category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO;
        }

        return this.userDataObj.ToJsonString(category, false);
      }

      /// <summary>
      /// JObject.Parse throws on malformed JSON before any list is cleared. After that, each
      /// personal list is emptied and refilled from the JSON, then saved. Save exceptions
      /// propagate, so a true result only means no exception was thrown. Because the save masks
      /// categories by the feature switches, local lists can be replaced even when nothing is
      /// uploaded.
      /// </summary>
      public bool SavePersonalJsonData(string json)
      {
        JObject jobject = JObject.Parse(json);

        UserSettingsCtrl.DATA_CATEGORY category = UserSettingsCtrl.DATA_CATEGORY.NONE;

        {
          this.userDataObj.web_sso_personal_data.Clear();
          WebSsoData.SsoJsonObjToPersonalWebSsoDataList(jobject, this.userDataObj.web_sso_personal_data);
          category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_WEB_SSO;
        }

        {
          this.userDataObj.app_sso_win_personal_data.Clear();
          this.userDataObj.app_sso_mobile_personal_data.Clear();
          this.userDataObj.app_sso_mac_personal_data.Clear();
          AppSsoData.SsoJsonObjToPersonalAppSsoDataList(jobject,
            this.userDataObj.app_sso_win_personal_data,
            this.userDataObj.app_sso_mobile_personal_data,
            this.userDataObj.app_sso_mac_personal_data);
          category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_APP_SSO;
        }

        if (this.EnableDesktopSso)
        {
          this.userDataObj.os_sso_personal_data.Clear();
          OsAccountData.SsoJsonObjToPersonalOsSsoData(jobject, this.userDataObj.os_sso_personal_data);
          category |= UserSettingsCtrl.DATA_CATEGORY.PERSONAL_OS_SSO;
        }

        this.SaveOneGateUserData(category);

        return true;
      }

      /// <summary>
      /// Falls back to the default Documents path only while the value equals string.Empty. Clear
      /// does not reset it, so a chosen directory lasts across user changes.
      /// </summary>
      public string GetCurrentOutputDir()
      {
        if (this.CurrentOutputDir == string.Empty)
        {
          this.CurrentOutputDir = GetDefaultOutputDirPath();
        }
        return this.CurrentOutputDir;
      }

      /// <summary>
      /// Empties the data object in place and resets the session and feature fields. EmployeeId,
      /// CurrentOutputDir and the retry counter are not reset.
      /// </summary>
      public void Clear()
      {
        lock (this.userDataObj)
        {
          this.userDataObj.Clear();
        }

        this.OneGateUserName = string.Empty;
        this.WinUserName = string.Empty;
        this.WinUserSid = string.Empty;
        this.IsLoggedIn = false;
        this.IsOfflineLoggedIn = false;
        this.IsDesktopSsoLoggedIn = false;
        this.EnableAutofillSso = false;
        this.EnableDesktopSso = false;
        this.EnablePersonalSso = false;
        this.UserInfoLastUpdated = new DateTime(0);
        this.ErrorStatus.Clear();
      }

      /// <summary>
      /// Clears state first, then records the Windows identity. Any failure reading it leaves both
      /// fields empty.
      /// </summary>
      public void InitAppData()
      {
        this.Clear();

        try
        {
          WindowsIdentity current = WindowsIdentity.GetCurrent();
          this.WinUserName = current.Name;
          this.WinUserSid = current.User.Value;
        }
        catch
        {
          this.WinUserName = string.Empty;
          this.WinUserSid = string.Empty;
        }

        Trace.WriteLine(this.WinUserName, "Windows username");
        Trace.WriteLine(this.WinUserSid, "Windows user SID");
      }


      /// <summary>
      /// Empty means no user has been adopted yet. CheckOneGateStatus and LoadOneGateUserData
      /// branch on this.
      /// </summary>
      public string OneGateUserName { get; set; }
      public string WinUserName     { get; set; }
      public string WinUserSid      { get; set; }
      public bool IsLoggedIn        { get; set; }
      public bool IsOfflineLoggedIn { get; set; }
      public bool IsDesktopSsoLoggedIn { get; set; }
      public bool EnableAutofillSso {get; set; }
      public bool EnableDesktopSso  { get; set; }
      public bool EnablePersonalSso { get; set; }
      /// <summary>
      /// Compared with each status response to detect changed user data. Clear sets it to tick 0.
      /// </summary>
      public DateTime UserInfoLastUpdated { get; set; }
      public string EmployeeId      { get; set; }
      /// <summary>
      /// Empty until first asked for, when GetCurrentOutputDir fills in the default path.
      /// </summary>
      public string CurrentOutputDir { get; set; } = string.Empty;
      public SettingsCtrl.ErrorStatus ErrorStatus { get; set; } = new SettingsCtrl.ErrorStatus();

      /// <summary>
      /// The one shared data object, also used as the lock. A full load replaces it, so a later
      /// lock is taken on the new instance.
      /// </summary>
      private UserSettingsCtrl.UserDataObj userDataObj;

      private static int MAX_STATUS_CHECK_RETRY_COUNT = 3;
      /// <summary>
      /// Counts consecutive failed status checks, up to the limit above.
      /// </summary>
      private int status_check_retry_count;

      /// <summary>
      /// CheckOneGateStatus returns every member except UNKNOWN.
      /// </summary>
      public enum SESSION_STATUS
      {
        UNKNOWN = 0,
        LOGGED_IN,
        LOGGED_OUT,
        CHANGE_USER,
        DATA_UPDATED,
        RETRY_CHECK,
        CHANGE_LOGIN_METHOD,
        INVALID_SESSION
      }
    }

    /// <summary>
    /// Stores errors as bits in an int, so any mix of flags can be active at once.
    /// </summary>
    public class ErrorStatus
    {
      public int status { get; private set; }

      public ErrorStatus()
      {
        this.status = 0;
      }

      public void Clear()
      {
        this.status = 0;
      }

      /// <summary>
      /// Sets or clears one bit without touching the others. Starting from 0, setting
      /// UploadToOneGateError (1) and SessionError (4) gives 5, and clearing SessionError then
      /// leaves 1.
      /// </summary>
      public void SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG flag, bool enabled)
      {
        if (enabled)
        {
          this.status |= (int)flag;
          return;
        }
        this.status &= ~(int)flag;
      }

      public bool HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG flag)
      {
        return (this.status & (int)flag) != 0;
      }

      public bool HasUploadError()
      {
        return this.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.UploadToOneGateError);
      }

      /// <summary>
      /// Clears bits 1, 2 and 4 but keeps ForceShutdown. A status of 23 (1+2+4+16) becomes 16.
      /// </summary>
      public void ClearUploadError()
      {
        this.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.UploadToOneGateError, false);
        this.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.ConnectionError, false);
        this.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.SessionError, false);
      }

      public bool HasForceShutdown()
      {
        return this.HasError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.ForceShutdown);
      }

      public void SetForceShutdown()
      {
        this.SetError(SettingsCtrl.ErrorStatus.ERR_STATUS_FLAG.ForceShutdown, true);
      }

      /// <summary>
      /// The values are distinct bits so they can be combined; no member uses the value 8.
      /// </summary>
      [Flags]
      public enum ERR_STATUS_FLAG : uint
      {
        None = 0U,
        UploadToOneGateError = 1U,
        ConnectionError = 2U,
        SessionError = 4U,
        ForceShutdown = 16U
      }
    }
 }
}
