/*
 * Provides the cryptography and compression helpers for QR message payloads. AuthenticatorInstance
 * holds an RSA key pair with an identifier and a nickname, and can import and export its keys as
 * text. Pin uses that key in three paired schemes, where each encrypt method has a matching
 * decrypt method that needs the same inputs: direct RSA-OAEP, AES with an RSA-wrapped session key,
 * and AES with a key and IV derived from the apid, the public key and an expiration value.
 * GzipCtrl separately turns UTF-8 text into GZip bytes or Base64 and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using WrapForCS;


namespace PwdMgrCsCore.Data
{
    public class DesktopSsoDataCtrl
    {
        public DesktopSsoDataCtrl()
        {
        }

        #region QR code encryption/decryption message class

        public class QRMessage
        {
            public QRMessage()
            {
            }

            // Authenticator instance
            public class AuthenticatorInstance : IDisposable
            {
                /// <summary>
                /// This value is read when each instance's rsaKey field is initialised, so changing
                /// it affects only instances created afterwards.
                /// </summary>
                public static int KEY_SIZE = 2048;

                public string apid { get; set; }
                public string nickname { get; set; }

                /// <summary>
                /// Each new instance starts with its own freshly generated key pair until one of
                /// the Import methods replaces it. Dispose releases this provider.
                /// </summary>
                public RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(KEY_SIZE);

                public AuthenticatorInstance() : base()
                {
                    apid = string.Empty;
                }

                public string Name
                {
                    get
                    {
                        // A null nickname is reported as an empty string, so sorting and display
                        // never have to deal with null.
                        if (nickname == null)
                        {
                            return string.Empty;
                        }
                        return nickname;
                    }
                }

                // For Sort
                public int CompareTo(AuthenticatorInstance comparePart)
                {
                    // A null argument returns 1, which orders this instance after null, so nulls
                    // sort first. Otherwise names are compared without regard to case.
                    if (comparePart == null)
                    {
                        return 1;
                    }
                    return string.Compare(Name, comparePart.Name, true);
                }

                public string ExportRSAPrivateKeyBase64()
                {
                    // Exports the PKCS#1 RSAPrivateKey form, which holds the full key pair, and it
                    // is encoded as standard Base64.
                    byte[] array = rsaKey.ExportRSAPrivateKey();
                    return Convert.ToBase64String(array);
                }
                public void ImportRSAPrivateKeyBase64(string base64)
                {
                    // The text is passed through Base64url.Decode rather than
                    // Convert.FromBase64String before import. The key length read by the import is
                    // discarded.
                    byte[] array = Base64url.Decode(base64);
                    rsaKey.ImportRSAPrivateKey(array, out int _);
                }
                public string ExportRSAPublicKeyBase64()
                {
                    // Exports the PKCS#1 RSAPublicKey form. The EasyAES methods hash these same
                    // bytes, so both sides must hold the same public key.
                    byte[] array = rsaKey.ExportRSAPublicKey();
                    return Convert.ToBase64String(array);
                }
                public void ImportRSAPublicKeyBase64(string base64)
                {
                    byte[] array = Base64url.Decode(base64);
                    rsaKey.ImportRSAPublicKey(array, out int _);
                }
                public byte[] Key()
                {
                    // The false argument exports only the public part of the key as a CSP blob.
                    return rsaKey.ExportCspBlob(false);
                }
                public void Dispose()
                {
                    rsaKey.Dispose();
                }
            }

            // PIN encryption/decryption data class
            public class Pin
            {
                public static string Encryption(AuthenticatorInstance instance, string pin)
                {
                    // The true argument selects OAEP padding. With a 2048-bit key and SHA-1 OAEP,
                    // the PIN can be at most 256 - 42 = 214 UTF-8 bytes.
                    var buffer = instance.rsaKey.Encrypt(Encoding.UTF8.GetBytes(pin), true);
                    string string64 = Convert.ToBase64String(buffer);
                    return string64;
                }

                public static string EncryptionWithAES(AuthenticatorInstance instance, string data, ref string base64iv, ref string base64sk)
                {
                    using (Aes aes = Aes.Create())
                    {
                        // If the caller passes no IV, the random IV created by Aes.Create is used
                        // and returned through base64iv. Otherwise the caller's IV is reused.
                        if (string.IsNullOrEmpty(base64iv))
                        {
                            base64iv = Convert.ToBase64String(aes.IV);
                        }
                        else
                        {
                            aes.IV = Convert.FromBase64String(base64iv);
                        }

                        // The random AES session key is wrapped with RSA-OAEP under the instance
                        // key and returned through base64sk. The ciphertext, base64iv and base64sk
                        // must all reach DecryptionWithAES together.
                        var RSAFormatter = new RSAOAEPKeyExchangeFormatter(instance.rsaKey);
                        var rgbEncryptedSessionKey = RSAFormatter.CreateKeyExchange(aes.Key, typeof(Aes));
                        base64sk = Convert.ToBase64String(rgbEncryptedSessionKey);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cryptStream = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                byte[] plaindata = System.Text.Encoding.UTF8.GetBytes(data);
                                cryptStream.Write(plaindata, 0, plaindata.Length);
                                // Close flushes the final padded block into ms before ToArray is
                                // called; without it the last block would be missing. For example,
                                // a 4-byte PIN pads to 16 bytes and becomes 24 Base64 characters.
                                cryptStream.Close();
                                string base64 = Convert.ToBase64String(ms.ToArray());
                                return base64;
                            }
                        }
                    }
                }

                public static string EncryptionWithEasyAES(AuthenticatorInstance instance, string apid, string pin, long expiration)
                {
                    using (Aes aes = Aes.Create())
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            // The IV is the 16-byte MD5 hash of the decimal text of expiration,
                            // which matches the AES block size. The same expiration value must be
                            // given to DecryptionWithEasyAES.
                            aes.IV = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(expiration.ToString()));
                        }
                        using (SHA256 sha256 = SHA256.Create())
                        {
                            // The key is SHA-256 over the UTF-8 apid bytes followed by the public
                            // key bytes. That gives 32 bytes, an AES-256 key. For example, a
                            // 2-byte apid and a 270-byte public key are hashed as 272 bytes. No
                            // key is transmitted, and either side holding the public key can
                            // derive it.
                            byte[] key1 = System.Text.Encoding.UTF8.GetBytes(apid);
                            byte[] key2 = instance.rsaKey.ExportRSAPublicKey();
                            int index = key1.Length;
                            Array.Resize(ref key1, index + key2.Length);
                            key2.CopyTo(key1, index);
                            aes.Key = sha256.ComputeHash(key1);
                        }

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cryptStream = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                byte[] plaindata = System.Text.Encoding.UTF8.GetBytes(pin);
                                cryptStream.Write(plaindata, 0, plaindata.Length);
                                cryptStream.Close();
                                string base64 = Convert.ToBase64String(ms.ToArray());
                                return base64;
                            }
                        }
                    }
                }

                public static string Decryption(AuthenticatorInstance instance, string base64EncryptedPin)
                {
                    // Needs the private key of the pair that encrypted the PIN; the call fails
                    // with only a public key or with a different key.
                    var buffer = instance.rsaKey.Decrypt(Convert.FromBase64String(base64EncryptedPin), true);
                    return Encoding.UTF8.GetString(buffer);
                }

                public static string DecryptionWithAES(AuthenticatorInstance instance, string base64EncryptedData, string base64iv, string base64sk)
                {
                    // All three Base64 inputs are decoded before any key work, so malformed text
                    // fails here first.
                    var iv = Convert.FromBase64String(base64iv);
                    var sk = Convert.FromBase64String(base64sk);
                    var encrypted = Convert.FromBase64String(base64EncryptedData);

                    using (Aes aes = Aes.Create())
                    {
                        aes.IV = iv;
                        var RSADeformatter = new RSAOAEPKeyExchangeDeformatter(instance.rsaKey);
                        // Unwrapping the session key needs the private key that matches the public
                        // key used in EncryptionWithAES.
                        aes.Key = RSADeformatter.DecryptKeyExchange(sk);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cryptStream = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                            {
                                cryptStream.Write(encrypted, 0, encrypted.Length);
                                // Close processes the last block and strips the padding. A wrong
                                // key or IV usually fails at this point rather than returning
                                // text.
                                cryptStream.Close();
                                string string64 = Encoding.UTF8.GetString(ms.ToArray());
                                return string64;
                            }
                        }
                    }
                }

                public static string DecryptionWithEasyAES(AuthenticatorInstance instance, string apid, string base64EncryptedData, long expiration)
                {
                    using (Aes aes = Aes.Create())
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            // Rebuilds the IV and key exactly as EncryptionWithEasyAES does, so
                            // apid, expiration and the public key must all match the values used
                            // to encrypt.
                            aes.IV = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(expiration.ToString()));
                        }
                        using (SHA256 sha256 = SHA256.Create())
                        {
                            byte[] key1 = System.Text.Encoding.UTF8.GetBytes(apid);
                            byte[] key2 = instance.rsaKey.ExportRSAPublicKey();
                            int index = key1.Length;
                            Array.Resize(ref key1, index + key2.Length);
                            key2.CopyTo(key1, index);
                            aes.Key = sha256.ComputeHash(key1);
                        }

                        byte[] encrypted = Convert.FromBase64String(base64EncryptedData);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cryptStream = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                            {
                                cryptStream.Write(encrypted, 0, encrypted.Length);
                                cryptStream.Close();
                                string string64 = Encoding.UTF8.GetString(ms.ToArray());
                                return string64;
                            }
                        }
                    }
                }
            }
        }

        #endregion


        #region GZIP

        public class GzipCtrl
        {
            public static byte[] Compress(string text)
            {
                byte[] buffer = Encoding.UTF8.GetBytes(text);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                    {
                        // The GZipStream is disposed before ms.ToArray so that the GZip trailer is
                        // written. Empty text still yields a complete GZip stream of empty
                        // content.
                        zip.Write(buffer, 0, buffer.Length);
                    }

                    return ms.ToArray();
                }
            }

            public static string Uncompress(byte[] data)
            {
                byte[] buffer = new byte[1024];

                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    {
                        // Reads the decompressed output in 1024-byte chunks until Read returns 0,
                        // so output of any length is collected in ms.
                        while (true)
                        {
                            int length = zip.Read(buffer, 0, buffer.Length);
                            if (length == 0)
                            {
                                break;
                            }

                            ms.Write(buffer, 0, length);
                        }
                    }

                    byte[] byteArray = ms.ToArray();
                    // The bytes are decoded as UTF-8, matching the encoding used in Compress.
                    return Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                }
            }

            public static string CompressToBase64(string text)
            {
                // Output from this method round-trips through UncompressFromBase64 back to the
                // original text.
                return Convert.ToBase64String(Compress(text));
            }

            public static string UncompressFromBase64(string data)
            {
                return Uncompress(Convert.FromBase64String(data));
            }
        }

        #endregion
    }
}
