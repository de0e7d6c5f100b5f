using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using WrapForCS;

namespace PwdMgrSettings
{
    /// <summary>
    /// Signs the user in to OneGate again when asked (AUTH_AND_SAVE), then saves the user data
    /// again. ShowDialog returns true when the save has succeeded.
    /// </summary>
    public partial class ReAuthWindow : Window
    {
        public enum CMD_TYPE
        {
            UNKNOWN = 0,
            AUTH_AND_SAVE,
            SAVE_ONLY,
        }

        /// <summary>
        /// How long the OneGate sign-in may take, in milliseconds.
        /// </summary>
        private const uint FORCE_AUTH_TIMEOUT = 5 * 60 * 1000;

        private readonly Themes.ShadowFrame shadowFrame;
        private readonly CMD_TYPE cmd;

        public ReAuthWindow(CMD_TYPE cmd)
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
            this.cmd = cmd;
            Loaded += Window_OnLoaded;
        }

        private async void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            bool result = false;
            try
            {
                if (cmd == CMD_TYPE.AUTH_AND_SAVE)
                {
                    StatusText.Text = Properties.Resources.RcStrStatusReAuthentication;
                    if (!await Task.Run(() => OneGateCtrlWrap.ForceAuth(FORCE_AUTH_TIMEOUT, true)))
                    {
                        throw new Exception(Properties.Resources.RcStrErrorMsgFailedToAuth);
                    }
                }
                if (cmd != CMD_TYPE.UNKNOWN)
                {
                    StatusText.Text = Properties.Resources.RcStrStatusSaving;
                    // After an upload error the save sends every category again; what was stored is read again.
                    await Task.Run(() =>
                    {
                        SettingsCtrl.GetInstance().SaveOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ALL);
                        SettingsCtrl.GetInstance().LoadOneGateUserData(UserSettingsCtrl.DATA_CATEGORY.ALL);
                    });
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "ReAuthWindow");
            }
            DialogResult = result;
        }
    }
}
