/*
 * Runs a modal dialog that lists parameters for editing, built from either web or app sign-on
 * parameter records. Callers wrap each record in a ParamItem and call DoModal, which sizes the
 * window and blocks. Afterwards they read GetResultData and ask each item IsChanged. Focus is set
 * on the first editable item once its text box loads, and stray focus is sent back there. The
 * custom button on an editable password field opens a password generator and writes its output
 * into the field.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static PwdMgrCsCore.Data.WebSsoData;
using PwdMgrSettings.Controls;
using PwdMgrSettings.Data;
using PwdMgrSettings.Themes;
using PwdMgrSettings.Properties;

namespace PwdMgrSettings
{
    /// <summary>
    /// ParamChangeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamChangeWindow : Window
    {
        private ShadowFrame shadowFrame;
        private MessageBoxResult result_;
        private int firstFocusIndex;
        private ParamTextBox firstParamCtl;

        /// <summary>
        /// Wraps exactly one of web_param or app_param; the other stays null. Value holds the
        /// edited text, read-only state comes from the record's permission, and IsHidePasswordOnce
        /// starts equal to IsPassword.
        /// </summary>
        public class ParamItem
        {
            public SsoSettings.Param web_param;
            public PwdMgrCsCore.Data.AppSsoData.Param app_param;

            public string Name { get;private set; }
            public string Value { get; set; }
            public bool IsPassword { get; private set; }
            public bool IsHidePasswordOnce { get; private set; }
            public bool IsReadOnly { get; private set; }
            public string CustomButtonSource1 { get; set; }
            public string CustomButtonSource1Help { get; set; }

            public ParamItem(SsoSettings.Param p)
            {
                web_param = p;
                Name = p.DisplayName();
                Value = p.value.GetText();
                IsPassword = p.encrypted;
                IsHidePasswordOnce = IsPassword;
                // A web parameter is editable only with ReadWrite permission.
                IsReadOnly = p.permission != PwdMgrCsCore.Data.WebSsoData.PARAM_PERMISSION.ReadWrite;
                SetPwdGeneratorIcon();
            }

            public ParamItem(PwdMgrCsCore.Data.AppSsoData.Param p)
            {
                app_param = p;
                Name = p.DisplayName();
                Value = p.value.GetText();
                IsPassword = p.encrypted;
                IsHidePasswordOnce = IsPassword;
                // An app parameter is editable only with CLIENT_READ permission.
                IsReadOnly = p.permission != PwdMgrCsCore.Data.AppSsoData.PARAM_PERMISSION.CLIENT_READ;
                SetPwdGeneratorIcon();
            }

            private void SetPwdGeneratorIcon()
            {
                // The generator icon and its help text appear only on editable password fields;
                // everything else gets empty strings.
                if (IsPassword && !IsReadOnly)
                {
                    CustomButtonSource1 = "/PwdMgrSettings;component/Resources/icon_setting_b.png";
                    CustomButtonSource1Help = Properties.Resources.RcStrButtonHelpStartPwdGenerator;
                }
                else
                {
                    CustomButtonSource1 = string.Empty;
                    CustomButtonSource1Help = string.Empty;
                }
            }

            /// <summary>
            /// Compares the edited Value with the stored record. When an item wraps neither record,
            /// it reports no change.
            /// </summary>
            public bool IsChanged()
            {
                if (web_param != null)
                {
                    //編集UI上、暗号化の値が取得できないため保存空か否かで変更を検知する
                    if (IsPassword && web_param.value.IsEmpty())
                    {
                        return !string.IsNullOrEmpty(Value);
                    }
                    else
                    {
                        // string.Compare is culture-sensitive and case-sensitive, so a change of
                        // letter case alone counts as a change. Two null values compare equal.
                        return string.Compare(web_param.value.GetText(), Value) != 0;
                    }
                }
                else if (app_param != null)
                {
                    //編集UI上、暗号化の値が取得できないため保存空か否かで変更を検知する
                    if (IsPassword && app_param.value.IsEmpty())
                    {
                        return !string.IsNullOrEmpty(Value);
                    }
                    else
                    {
                        return string.Compare(app_param.value.GetText(), Value) != 0;
                    }
                }
                // Reached only when the item wraps no record.
                return false;
            }
        }
                
        public List<ParamItem> PanelItems
        {
            get;
            set;
        }

        /// <summary>
        /// Height cap checked while sizing in DoModal; the last step may go past it by up to 50.
        /// </summary>
        public static int MAX_WINDOW_HEIGHT = 400;

        public static RoutedCommand CommandCancel = new RoutedCommand();

        public ParamChangeWindow()
        {
            PanelItems = new List<ParamItem>();
            InitializeComponent();
            shadowFrame = new ShadowFrame(this);
            ParamListView.ItemsSource = PanelItems;
            PanelSubTitle.Visibility = Visibility.Collapsed;

            if (CommandCancel.InputGestures.Count == 0)
            {
                CommandCancel.InputGestures.Add(new KeyGesture(Key.Escape));
            }
        }

        /// <summary>
        /// Clears PanelItems and refills it with the caller's own ParamItem objects, so edits land
        /// on the items the caller passed in.
        /// </summary>
        public MessageBoxResult DoModal(Window owner, string title, string subTitle, List<ParamItem> list)
        {
            Owner = owner;
            result_ = MessageBoxResult.Cancel;
            
            PanelTitle.Text = title;

            if (string.IsNullOrEmpty(subTitle))
            {
                PanelSubTitle.Visibility = Visibility.Collapsed;
            }
            else
            {
                PanelSubTitle.Visibility = Visibility.Visible;
                PanelSubTitle.Text = subTitle;
            }

            // Starts at 120 and adds 50 per item while below 400. For 3 items: 120→170→220→270.
            // For 6 or more: …→370→420, and it stops there.
            var to_hight = 120;
            PanelItems.Clear();
            // Stays -1 when every item is read-only, and then no field receives initial focus.
            firstFocusIndex = -1;
            foreach (var item in list)
            {
                if (firstFocusIndex == -1 && item.IsReadOnly == false)
                {
                    firstFocusIndex = PanelItems.Count;
                }
                PanelItems.Add(item);
                
                if (to_hight < MAX_WINDOW_HEIGHT)
                {
                    to_hight += 50;
                }
            }
            Height = to_hight;

            ShowDialog();

            return result_;
        }

        public List<ParamItem> GetResultData()
        {
            // Returns the same list instance the dialog edited, not a copy. It is meaningful only
            // after DoModal has returned.
            return PanelItems;
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            result_ = MessageBoxResult.OK;
            Close();
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            result_ = MessageBoxResult.Cancel;
            Close();

        }
        /// <summary>
        /// Runs as each parameter box loads. Only the box whose item sits at firstFocusIndex takes
        /// focus and is remembered for focus recovery.
        /// </summary>
        private void OnLoadedParamTextBox(object sender, RoutedEventArgs e)
        {
            var ctl = sender as ParamTextBox;
            if (ctl == null)
                return;

            var item = ctl.DataContext as ParamItem;
            if (item == null)
                return;

            // IndexOf finds the first matching entry, so if the same item object appears twice,
            // only its first position counts.
            if (PanelItems.IndexOf(item) != firstFocusIndex)
                return;

            ctl.SetFocus();
            firstParamCtl = ctl;
        }

        public void OnClickCustomButton1(object sender, RoutedEventArgs e)
        {
            // e.Source is the ParamTextBox that raised the custom button event. Read-only or
            // non-password items are ignored even if their button is clicked.
            var ctl = e.Source as ParamTextBox;
            if (ctl == null)
                return;

            var item = ctl.DataContext as ParamItem;
            if (item == null)
                return;

            if (!item.IsPassword || item.IsReadOnly)
                return;

            var generatorWindow = new RandPwdGeneratorWindow();
            generatorWindow.Owner = Application.Current.MainWindow;
            var ret = generatorWindow.ShowDialog();
            // Only an explicit false from the generator dialog cancels; otherwise its password
            // replaces the field text.
            if (ret == false)
                return;

            ctl.SetFocusTextBox();
            ctl.Text = generatorWindow.GetPassword();
        }

        /// <summary>
        /// キャンセルコマンド実行時、キャンセルボタンを押下する。
        /// </summary>
        private void CommandCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CancelButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void ParamListView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //予期せぬフォーカス外れを最初の入力欄へ戻す
            if (e.OriginalSource.GetType() == typeof(ContentControl) && firstParamCtl != null)
            {
                firstParamCtl.SetFocus();
                e.Handled = true;
            }
        }
    }
}
