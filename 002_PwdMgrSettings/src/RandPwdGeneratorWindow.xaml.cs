/*
 * Builds a random password and rebuilds it whenever a setting changes, so the text shown always
 * matches the current choices. Letters are always used, and numbers and symbols are added when
 * their boxes are checked.
 */
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace PwdMgrSettings
{
    /// <summary>
    /// Makes a random password of the chosen length from letters and, when chosen, numbers and
    /// symbols. ShowDialog returns true when the user takes it; GetPassword gives it.
    /// </summary>
    public partial class RandPwdGeneratorWindow : Window
    {
        private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string NUMBERS = "0123456789";
        private const int DEFAULT_LENGTH = 16;
        private const string SYMBOLS = "!#$%&()*+-./:;<=>?@[]^_{|}~";

        private readonly Themes.ShadowFrame shadowFrame;

        public RandPwdGeneratorWindow()
        {
            InitializeComponent();
            shadowFrame = new Themes.ShadowFrame(this);
            LengthValue.Value = DEFAULT_LENGTH;
            Generate();
        }

        public string GetPassword()
        {
            return PasswordText.Text;
        }

        private void Generate()
        {
            // Letters are always included, so the set is never empty: 52 letters, plus 10 digits
            // and 27 symbols when checked, up to 89 characters.
            string chars = LETTERS + (UseNumber.IsChecked == true ? NUMBERS : string.Empty) + (UseSymbol.IsChecked == true ? SYMBOLS : string.Empty);
            var password = new StringBuilder();
            // A length of zero gives an empty password.
            for (int i = 0; i < LengthValue.Value; i++)
            {
                // GetInt32 draws uniformly from zero up to but not including the length using a
                // cryptographic generator, so each character is equally likely.
                password.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            }
            PasswordText.Text = password.ToString();
        }

        /// <summary>
        /// Each change throws away the previous password and makes a new one.
        /// </summary>
        private void OnChangeSettings(object sender, RoutedEventArgs e)
        {
            Generate();
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
