/*
 * Exercises the PIN encryption helpers and RSA key handling on AuthenticatorInstance, the split
 * between plain text and stored data in SsoParamValue, and Util's last-update text. Each test
 * builds its own disposable instances, so no state is shared between tests.
 */
using System;
using PwdMgrCsCore.Data;
using Xunit;
using static PwdMgrCsCore.Data.DesktopSsoDataCtrl.QRMessage;

namespace Security.Tests.PwdMgrCsCore
{
    public class DesktopSsoDataCtrlTests
    {
        [Fact]
        public void EasyAESDecryptsWhatItEncrypts()
        {
            using var device = new AuthenticatorInstance();
            // The same id "ap-1" and unix time 1700000000 go into both calls, so the round trip
            // only has to hold when these match.
            string data = Pin.EncryptionWithEasyAES(device, "ap-1", "123456", 1700000000);
            Assert.Equal("123456", Pin.DecryptionWithEasyAES(device, "ap-1", data, 1700000000));
            Assert.True(device.rsaKey.KeySize >= 2048);
        }

        /// <summary>
        /// Keys come back through Import from this class's own standard Base64 and from the
        /// URL-safe unpadded form.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RsaKeysSurviveExportAndImport(bool urlSafe)
        {
            // The URL-safe form drops trailing '=' padding and maps '+' to '-' and '/' to '_', so
            // each Import call must accept both alphabets.
            Func<string, string> form = s => urlSafe ? s.TrimEnd('=').Replace('+', '-').Replace('/', '_') : s;
            using var device = new AuthenticatorInstance();
            using var publicCopy = new AuthenticatorInstance();
            using var privateCopy = new AuthenticatorInstance();
            publicCopy.ImportRSAPublicKeyBase64(form(device.ExportRSAPublicKeyBase64()));
            privateCopy.ImportRSAPrivateKeyBase64(form(device.ExportRSAPrivateKeyBase64()));

            // Encrypting with the imported public copy and decrypting with the original proves the
            // public half came across intact; the next line does the reverse for the private copy.
            Assert.Equal("2468", Pin.Decryption(device, Pin.Encryption(publicCopy, "2468")));
            Assert.Equal("1357", Pin.Decryption(privateCopy, Pin.Encryption(device, "1357")));
            Assert.Equal(device.Key(), publicCopy.Key());
        }

        /// <summary>
        /// The encryption goes through Windows DPAPI; elsewhere it fails and the value is kept as
        /// plain text, which GetText still returns.
        /// </summary>
        [Fact]
        public void SsoParamValueWithEncryption()
        {
            var value = new SsoParamValue("p@ss", true);
            Assert.Equal("p@ss", value.GetText());
            Assert.Equal(!OperatingSystem.IsWindows(), value.GetData() == "p@ss");

            // Clearing the text with an empty string must make IsEmpty report true.
            value.SetText(string.Empty);
            Assert.True(value.IsEmpty());

            // Data passed with the flag set that was never encrypted still comes back unchanged
            // from GetText.
            value.CopyAsData("not encrypted", true);
            Assert.Equal("not encrypted", value.GetText());
        }

        [Theory]
        [InlineData(0L, "")]
        [InlineData(1700000000L, "Last updated: ")]
        public void LastUpdateString(long unixtime, string prefix)
        {
            string text = Util.GetLastUpdateString(unixtime);
            Assert.StartsWith(prefix, text);
            // The text is empty exactly when the time is 0; any other time gives text starting
            // with "Last updated: ".
            Assert.Equal(unixtime == 0, text.Length == 0);
        }
    }
}
