/*
 * Feature-selection page. Choosing a tree item shows its localized description. The authentication
 * check box is bound to a CustomizeDlgViewModel whose setter copies each change to the main
 * window. The box is seeded from Model.InstallAuth on first load, and clicks or Space on its label
 * or tree item toggle it. The auth item is hidden, a notice is shown and InstallAuth is forced to
 * 0 when Utility.CheckExistingProducts returns false. The WebView2 item and its warning are hidden
 * when IsWebView2 is true.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace PwdMgrBA.Pages
{
	/// <summary>
	/// CustomizeDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class CustomizeDlg : Page
	{
        private CustomizeDlgViewModel viewModel;

		public CustomizeDlg()
		{
            viewModel = new CustomizeDlgViewModel();
            this.DataContext = new PageProperties();
            this.Resources.MergedDictionaries.Add(Localize.Language);
            this.Resources.MergedDictionaries.Add(SetStyle.SetStyles());
            (this.DataContext as PageProperties).CanBack = true;
            (this.DataContext as PageProperties).CanNext = true;
            (this.DataContext as PageProperties).CanCancel = true;
            // The named controls used below are assigned inside InitializeComponent and are null
            // before this call.
            InitializeComponent();
            Loaded += OnLoaded;
            this.FontFamily = new System.Windows.Media.FontFamily(Localize.GetStringResources("BaseFontFamiry"));
            this.FontSize = double.Parse(Localize.GetStringResources("BaseFontSize"));
            feature_tree.SelectedItemChanged += FeatureTree_OnViewSelectedItemChanged;
            // Only the check box uses the view model; the page keeps PageProperties as its
            // DataContext for the navigation buttons.
            check_auth.DataContext = viewModel;
            // The label and the tree item toggle the same value, so clicking or pressing Space on
            // either acts like using the box itself.
            label_auth.KeyUp += this.CheckAuth_OnKeyUp;
            label_auth.MouseDown += this.CheckAuth_OnMouseDown;
            auth_feature.KeyUp += this.CheckAuth_OnKeyUp;
            auth_feature.MouseDown += this.CheckAuth_OnMouseDown;
            if (!Utility.CheckExistingProducts())
            {
                attention.Visibility = System.Windows.Visibility.Visible;
                auth_feature.Visibility = System.Windows.Visibility.Collapsed;
                if (PwdMgrBA.Model.InstallAuth == 1)
                {
                    // This runs before Loaded, so OnLoaded then sees 0 and leaves the box
                    // unchecked.
                    PwdMgrBA.Model.InstallAuth = 0;
                }
            }
            // IsWebView2 is nullable, and null counts as false, which leaves the WebView2 item
            // shown.
            if (PwdMgrBA.Model.IsWebView2 ?? false)
            {
                WebView2.Visibility = System.Windows.Visibility.Collapsed;
                WebView2_Warn.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pageが描画された時のイベント
        /// </summary>
        /// <param name="sender">Pageインスタンス</param>
        /// <param name="e">描画時のイベントデータ</param>
        void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // 1 means checked and any other value means unchecked. Assigning false to a fresh view
            // model changes nothing, because its setter skips equal values. So the main window is
            // written here only when the model holds 1.
            if(PwdMgrBA.Model.InstallAuth == 1)
            {
                viewModel.InstallAuth = true;
            }
            else
            {
                viewModel.InstallAuth = false;
            }

            /// remove event
            Loaded -= OnLoaded;
        }
        private void CheckAuth_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                viewModel.InstallAuth = !viewModel.InstallAuth;
            }
        }

        private void CheckAuth_OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.Space)
            {
                viewModel.InstallAuth = !viewModel.InstallAuth;
            }
        }

		/// <summary>
		/// Itemが変更された時のイベント
		/// </summary>
		/// <param name="sender">Viewインスタンス</param>
		/// <param name="e">変更時のイベントデータ</param>
		private void FeatureTree_OnViewSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
		{
			// Items are matched by control name; a name not listed leaves the previous description
			// in place.
			System.Windows.Controls.TreeViewItem targetItem =  ((System.Windows.Controls.TreeView)sender).SelectedItem as System.Windows.Controls.TreeViewItem;

            if (targetItem.Name == "dotNet")
            {
                this.feature_description.Text = Localize.GetStringResources("CustomizeDlg_ItemDescription_dotNet");
            }
			if (targetItem.Name == "VCRT")
			{
				this.feature_description.Text = Localize.GetStringResources("CustomizeDlg_ItemDescription_VCRT");
			}
			if (targetItem.Name == "common_feature")
			{
				this.feature_description.Text = Localize.GetStringResources("CustomizeDlg_ItemDescription_CommonFeature");
			}
            if (targetItem.Name == "auth_feature")
			{
                this.feature_description.Text = Localize.GetStringResources("CustomizeDlg_ItemDescription_AuthFeature");
            }
            if(targetItem.Name == "WebView2")
            {
                this.feature_description.Text = Localize.GetStringResources("CustomizeDlg_ItemDescription_WebView2");
            }
		}

        private void WebView2_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            WebView2.Focus();
        }
    }
}
