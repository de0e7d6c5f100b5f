using System;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace PwdMgrBA
{
    /// <summary>
    /// The progress window of a passive run: it plans the action that detection chose, and the
    /// ViewModel goes on to apply and shut down.
    /// </summary>
    public partial class PassiveWindow : Window
    {
        private bool planned;

        public PassiveWindow(ViewModel viewModel)
        {
            Resources.MergedDictionaries.Add(Localize.Language);
            Resources.MergedDictionaries.Add(SetStyle.SetStyles());
            InitializeComponent();
            Title = Localize.GetStringResources("WindowTitle");

            var ba = PwdMgrBA.Model.Bootstrapper;
            ba.DetectComplete += (s, e) => Dispatcher.BeginInvoke(new Action(Plan));
            ba.ExecuteProgress += (s, e) => Dispatcher.BeginInvoke(new Action(() => progress.Value = e.OverallPercentage));
            // Detection may have finished before this window subscribed (the engine runs it on its own thread).
            Dispatcher.BeginInvoke(new Action(Plan));
        }

        // A refused detection leaves the action Unknown; the ViewModel has then shut down already.
        private void Plan()
        {
            if (planned || PwdMgrBA.Model.Action == LaunchAction.Unknown)
            {
                return;
            }
            planned = true;
            PwdMgrBA.Model.Engine.Plan(PwdMgrBA.Model.Action);
        }
    }
}
