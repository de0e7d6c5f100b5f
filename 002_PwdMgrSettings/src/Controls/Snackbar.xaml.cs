/*
 * Shows short messages through a MaterialDesignThemes SnackbarMessageQueue, held in the Message
 * dependency property and created once per instance in the constructor. Each Show method first
 * sets ImgSource to the OK, warning or error icon path from StaticImages, then enqueues the text.
 */
using System.Windows;
using System.Windows.Controls;
using PwdMgrSettings.Data;

namespace PwdMgrSettings.Controls
{
    /// <summary>
    /// Interaction logic for Snackbar.xaml
    /// </summary>
    public partial class Snackbar : UserControl
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(MaterialDesignThemes.Wpf.SnackbarMessageQueue),
            typeof(Snackbar));

        public MaterialDesignThemes.Wpf.SnackbarMessageQueue Message {
            get => (MaterialDesignThemes.Wpf.SnackbarMessageQueue)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private string img_source = StaticImages.OkIconSource;
        /// <summary>
        /// A plain CLR property over a field that starts with the OK icon. Every Show call
        /// overwrites this single value before enqueueing.
        /// </summary>
        public string ImgSource {
            get => img_source;
            set => img_source = value;
        }

        public Snackbar() {
            InitializeComponent();
            Message = new MaterialDesignThemes.Wpf.SnackbarMessageQueue();
        }

        public void ShowMessage(string msg) {
            ImgSource = StaticImages.OkIconSource;
            Message.Enqueue(msg);
        }

        /// <summary>
        /// Warning and Error select their own icons; every other value, such as Information or
        /// None, uses the OK icon. Because Exclamation shares Warning's enum value, and Hand and
        /// Stop share Error's, those map the same way.
        /// </summary>
        public void ShowMessage(string msg, MessageBoxImage icon) {
            if(icon == MessageBoxImage.Warning) {
                ImgSource = StaticImages.WarningIconSource;
            }else if(icon == MessageBoxImage.Error) {
                ImgSource = StaticImages.ErrorIconSource;
            }
            else {
                ImgSource = StaticImages.OkIconSource;
            }
            Message.Enqueue(msg);
        }

        public void ShowWarningMessage(string msg) {
            ImgSource = StaticImages.WarningIconSource;
            Message.Enqueue(msg);
        }

        public void ShowErrorMessage(string msg) {
            ImgSource = StaticImages.ErrorIconSource;
            Message.Enqueue(msg);
        }
    }
}
