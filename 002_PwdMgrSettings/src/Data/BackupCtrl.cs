/*
 * Encrypts the personal settings JSON into a backup file and decrypts such a file back into the
 * settings, both with AES-256. The key and IV are recomputed from the password on every call, so a
 * backup can only be read back with the same password, tenant host and employee ID that wrote it.
 * Both public methods trace any exception and rethrow it.
 */
using System;
using PwdMgrSettings.Pages.SsoApp;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using WrapForCS;

namespace PwdMgrSettings.Data
{
    class BackupCtrl
    {
        /// <summary>
        /// Because the name is fixed, each backup into the same directory targets the same file and
        /// triggers the overwrite prompt.
        /// </summary>
        public const string BACKUP_FILE_NAME = "personal_apps_backup.dat";

        /// <summary>
        /// Prefixed to the encoded key material before hashing in CreateSha256Key.
        /// </summary>
        private static readonly byte[] SEED = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// 個人設定をバックアップする
        /// </summary>
        /// <param name="dir_path">バックアップファイル保存先のディレクトリパス</param>
        public static bool BackupPersonalSettings(Window owner, string dir_path, string pwd)
        {
            try
            {
                // バックアップファイルが存在していたら確認
                string backup_file_path = dir_path + @"\" + BACKUP_FILE_NAME;
                if (File.Exists(backup_file_path))
                {
                    string warning_msg = string.Format(Properties.Resources.RcStrWarningMsgBackupFileAlreadyExists, BACKUP_FILE_NAME);
                    MessageBoxResult res_confirm = MsgBoxWindow.ConfirmMessageBox(owner, warning_msg);
                    // Any answer other than OK cancels the backup: nothing is written and false is
                    // returned.
                    if (res_confirm != MessageBoxResult.OK)
                    {
                        return false;
                    }
                }

                // 個人設定のデータを取得する
                var instance = SettingsCtrl.GetInstance();
                string personal_json = instance.GetPersonalJsonData();

                byte[] encrypt;
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.Key = CreateSha256Key(pwd);
                    aes.IV = CreateIV(pwd);

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (MemoryStream mse = new MemoryStream())
                    {
                        using (var cse = new CryptoStream(mse, encryptor, CryptoStreamMode.Write))
                        {
                            using (var swe = new StreamWriter(cse))
                            {
                                swe.Write(personal_json);
                            }
                            // Read only after the StreamWriter is disposed, because disposing it
                            // closes the CryptoStream, which writes the final padded block;
                            // MemoryStream.ToArray still works on the closed stream.
                            encrypt = mse.ToArray();
                        }
                    }
                }

                File.WriteAllBytes(backup_file_path, encrypt);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, "BackupPersonalSettings");
                throw;
            }
            return true;
        }

        /// <summary>
        /// 個人設定をバックアップから復元する
        /// </summary>
        /// <param name="file_path">バックアップファイルのファイルパス</param>
        public static bool RestorePersonalSettings(string file_path, string pwd)
        {
            try
            {
                byte[] encrypt = File.ReadAllBytes(file_path);

                string decrypt;
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    // Derived exactly as in BackupPersonalSettings; a different password, tenant
                    // host or employee ID gives a different key.
                    aes.Key = CreateSha256Key(pwd);
                    aes.IV = CreateIV(pwd);

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream msd = new MemoryStream(encrypt))
                    {
                        using (var csd = new CryptoStream(msd, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srd = new StreamReader(csd))
                            {
                                try
                                {
                                    decrypt = srd.ReadToEnd();
                                }
                                catch (CryptographicException e)
                                {
                                    // A wrong key usually fails the padding check on the last
                                    // block here, and the error is turned into a user-facing
                                    // message about the password or environment.
                                    Trace.WriteLine(e.Message, "RestorePersonalSettings StreamReader.ReadToEnd");
                                    throw new Exception(Properties.Resources.RcStrMsgPersonalSettingsRestoreFailedPasswordOrEnvironment);
                                }
                            }
                        }
                    }
                }

                // A false result from saving the decrypted JSON is returned to the caller, not
                // thrown.
                bool res = SettingsCtrl.GetInstance().SavePersonalJsonData(decrypt);

                return res;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, "RestorePersonalSettings");
                throw;
            }
        }

        /// <summary>
        /// SHA256のKeyを生成する
        /// </summary>
        /// <param name="pwd">パスワード</param>
        /// <returns>生成したKey</returns>
        private static byte[] CreateSha256Key(string pwd)
        {
            StringBuilder sb = new StringBuilder();
            // The tenant host is written into sb and becomes the first part of the key material.
            OneGateCtrlWrap.GetTenantHost(sb);

            string empId = SettingsCtrl.GetInstance().EmployeeId;
            if (DebugCtrl.EnableUITest)
            {
                // UI test mode fixes the employee ID so keys do not depend on the signed-in user.
                empId = "1";
            }

            StringBuilder sb2 = new StringBuilder();
            sb2.Append(sb);
            // NUL separators keep the parts distinct: host "ab" with ID "c" gives "ab\0c", unlike
            // host "a" with ID "bc".
            sb2.Append("\0");
            sb2.Append(empId);
            sb2.Append("\0");
            sb2.Append(pwd);
            // Seedのbyte配列とEncodeした値の配列を合成する
            var encode = Encoding.UTF8.GetBytes(sb2.ToString());
            // The key material is SEED followed by the UTF-8 bytes, e.g. 8 + 20 = 28 bytes for a
            // 20-byte string; any length hashes to the 32 bytes a 256-bit key needs.
            byte[] key = new byte[SEED.Length + encode.Length];
            SEED.CopyTo(key, 0);
            encode.CopyTo(key, SEED.Length);
            // byte配列をHash化する
            return SHA256.Create().ComputeHash(key);
        }

        /// <summary>
        /// IV（Key2）を作る
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private static byte[] CreateIV(string pwd)
        {
            var encodedPwd = Encoding.UTF8.GetBytes(pwd);
            // MD5 gives 16 bytes, the AES block and IV size; the IV depends only on the password,
            // so restore recomputes it instead of storing it.
            byte[] md5 = MD5.Create().ComputeHash(encodedPwd);
            byte[] other = new byte[8];
            // Copies the new 8-byte array over bytes 8 to 15 of the digest, so only the first 8
            // digest bytes carry over into the IV.
            other.CopyTo(md5, 8);

            return md5;
        }
    }
}
