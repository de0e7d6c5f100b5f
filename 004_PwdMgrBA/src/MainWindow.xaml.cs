using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PwdMgrBA.Pages;

namespace PwdMgrBA
{
    /// <summary>
    /// The wizard of a full-UI run. Install: CustomizeDlg, InstallDirDlg, then plan and apply,
    /// BrowserExtInfoDlg after a success, CompleteDlg. Repair and uninstall plan and apply at once.
    /// Closing the window shuts the dispatcher down, which ends PwdMgrBA.Run.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ViewModel viewModel;
        private int page;
        private bool detected;
        private bool applying;
        private bool applied;
        private IntPtr hwnd;

        /// <summary>Set once CompleteDlg is shown: the window may then close.</summary>
        public bool Tarminate { get; set; }

        public int InstallAuth
        {
            get { return PwdMgrBA.Model.InstallAuth ?? 0; }
            set { PwdMgrBA.Model.InstallAuth = value; }
        }

        public string InstallDir
        {
            get { return PwdMgrBA.Model.InstallDir; }
            set { PwdMgrBA.Model.InstallDir = value; }
        }

        /// <summary>The bundle's INSTALLDIR (its default or the command line's), else Program Files.</summary>
        public static string DefaultInstallRoot
        {
            get
            {
                var variables = PwdMgrBA.Model.Engine.StringVariables;
                return variables.Contains("INSTALLDIR") ? variables["INSTALLDIR"] : Environment.ExpandEnvironmentVariables("%ProgramW6432%\\");
            }
        }

        public MainWindow(ViewModel viewModel)
        {
            this.viewModel = viewModel;
            Resources.MergedDictionaries.Add(Localize.Language);
            Resources.MergedDictionaries.Add(SetStyle.SetStyles());
            InitializeComponent();
            Title = Localize.GetStringResources("WindowTitle");
            viewModel.navi = frame.NavigationService;
            // Wired here: in XAML the root's events would name the class PwdMgrBA.PwdMgrBA hides.
            Closing += OnClosing;
            Closed += OnClosed;

            var ba = PwdMgrBA.Model.Bootstrapper;
            ba.DetectComplete += (s, e) => Dispatcher.BeginInvoke(new Action(OnDetected));
            ba.PlanComplete += OnPlanComplete;
            ba.ApplyComplete += OnApplyComplete;
            // Detection may have finished before this window subscribed (the engine runs it on its own thread):
            // checked once the dispatcher runs, when the ViewModel's handler has set the action.
            Dispatcher.BeginInvoke(new Action(OnDetected));
        }

        // A detection that has not ended yet (no action, no error result) calls again when it ends.
        private void OnDetected()
        {
            if (detected || (PwdMgrBA.Model.Action == LaunchAction.Unknown && PwdMgrBA.Model.Result == 0))
            {
                return;
            }
            detected = true;
            // A refused downgrade leaves an error result and no action.
            if (PwdMgrBA.Model.Result != 0)
            {
                ShowComplete();
            }
            else if (PwdMgrBA.Model.Action == LaunchAction.Install)
            {
                viewModel.pages.Add(new CustomizeDlg());
                viewModel.pages.Add(new InstallDirDlg());
                // The last input page starts the installation instead of going on.
                var last = (PageProperties)viewModel.pages[1].DataContext;
                last.CanAction = true;
                last.CanNext = false;
                viewModel.navi.Navigate(viewModel.pages[0]);
            }
            else
            {
                StartApply();
            }
        }

        private void StartApply()
        {
            applying = true;
            hwnd = new WindowInteropHelper(this).Handle;
            viewModel.navi.Navigate(new ProgressBar { IsIndeterminate = true, Height = 16, Margin = new Thickness(16) });
            PwdMgrBA.Model.Engine.Plan(PwdMgrBA.Model.Action);
        }

        // Called on the engine's thread.
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status == 0)
            {
                PwdMgrBA.Model.Engine.Apply(hwnd);
                return;
            }
            PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_INSTALL_FAILURE;
            Dispatcher.BeginInvoke(new Action(ShowComplete));
        }

        // Called on the engine's thread. A required restart makes the result 3010.
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            PwdMgrBA.Model.RestartRequest = e.Restart == ApplyRestart.RestartRequired;
            PwdMgrBA.Model.Result = PwdMgrBA.Model.RestartRequest ? (int)Model.MsiResult.ERROR_SUCCESS_REBOOT_REQUIRED : e.Status;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                applying = false;
                applied = true;
                bool succeeded = PwdMgrBA.Model.Result == 0 || PwdMgrBA.Model.RestartRequest;
                if (succeeded && PwdMgrBA.Model.Action == LaunchAction.Install)
                {
                    viewModel.pages.Add(new BrowserExtInfoDlg());
                    page = viewModel.pages.Count - 1;
                    viewModel.navi.Navigate(viewModel.pages[page]);
                }
                else
                {
                    ShowComplete();
                }
            }));
        }

        private void ShowComplete()
        {
            viewModel.pages.Add(new CompleteDlg());
            page = viewModel.pages.Count - 1;
            viewModel.navi.Navigate(viewModel.pages[page]);
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            if (page > 0)
            {
                viewModel.navi.Navigate(viewModel.pages[--page]);
            }
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            if (viewModel.pages[page] is BrowserExtInfoDlg)
            {
                ShowComplete();
            }
            else
            {
                viewModel.navi.Navigate(viewModel.pages[++page]);
            }
        }

        private void OnInstall(object sender, RoutedEventArgs e)
        {
            StartApply();
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            PwdMgrBA.Model.Result = (int)Model.MsiResult.ERROR_INSTALL_USEREXIT;
            // A detection that completes after a cancel opens no wizard.
            detected = true;
            ShowComplete();
        }

        // Before CompleteDlg, closing means cancel; while applying it is refused; after the apply it
        // goes on to CompleteDlg with the apply's result.
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!Tarminate)
            {
                e.Cancel = true;
                if (applied)
                {
                    ShowComplete();
                }
                else if (!applying)
                {
                    OnCancel(sender, null);
                }
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            PwdMgrBA.Dispatcher.InvokeShutdown();
        }
    }
}
