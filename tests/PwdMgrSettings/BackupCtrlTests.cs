using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using PwdMgrSettings.Data;
using Xunit;

namespace Security.Tests.PwdMgrSettings
{
    public class BackupCtrlTests
    {
        /// <summary>
        /// What BackupPersonalSettings writes: the JSON, AES-encrypted with the key and IV that
        /// BackupCtrl derives from the tenant, the employee ID and the password. (That method names
        /// a WPF window, so it cannot run here.)
        /// </summary>
        private static byte[] Backup(string json, string pwd)
        {
            byte[] Derive(string name) => (byte[])typeof(BackupCtrl).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { pwd });
            using var aes = Aes.Create();
            aes.Key = Derive("CreateSha256Key");
            return aes.EncryptCbc(Encoding.UTF8.GetBytes(json), Derive("CreateIV"));
        }

        [Fact]
        public void Restore_TakesTheBackupOnlyWithItsPassword()
        {
            using var stub = new StubFolder();
            stub.Write("core.json", new JObject { ["tenant"] = "tenant.example" });
            var settings = SettingsCtrl.GetInstance();
            settings.Clear();
            settings.EnableDesktopSso = true;
            settings.EmployeeId = "e1";
            string file = Path.Combine(stub.Dir, BackupCtrl.BACKUP_FILE_NAME);
            var personal = new JObject { ["os_sso_personal"] = new JObject { ["win"] = new JArray(new JObject { ["username"] = "carol" }) } };
            File.WriteAllBytes(file, Backup(personal.ToString(), "secret"));

            var wrong = Assert.ThrowsAny<Exception>(() => BackupCtrl.RestorePersonalSettings(file, "wrong"));
            Assert.Equal(global::PwdMgrSettings.Properties.Resources.RcStrMsgPersonalSettingsRestoreFailedPasswordOrEnvironment, wrong.Message);
            Assert.False(settings.FindSsoDesktopPersonalData("carol", string.Empty));

            // The restore replaces the personal lists, then saves; on Linux the save stops at its
            // main-window status update (WPF), after the lists are in place.
            Assert.Throws<FileNotFoundException>(() => BackupCtrl.RestorePersonalSettings(file, "secret"));
            Assert.True(settings.FindSsoDesktopPersonalData("carol", string.Empty));
        }
    }
}
