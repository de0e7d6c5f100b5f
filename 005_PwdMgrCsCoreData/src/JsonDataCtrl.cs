/*
 * Reads typed values out of Newtonsoft JObjects with a fallback default, and converts WPF bitmap
 * images to and from base64 text for storage in JSON. Every getter swallows exceptions, so a
 * missing key, a null object or a value that will not convert all yield the caller's default. The
 * image methods mirror each other: BitmapImageToJsonString encodes to PNG and then to base64, and
 * JsonStringToBitmapImage decodes base64 and loads the bytes into a frozen image.
 */
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using System.IO;
using System;

namespace PwdMgrCsCore.Data
{
    public static class JsonDataCtrl
    {
        /// <summary>
        /// A null elm makes ContainsKey throw, which the catch turns into false.
        /// </summary>
        public static bool HasJsonField(JObject elm, string name)
        {
            try
            {
                if (elm.ContainsKey(name))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static int GetInt32(JObject elm, string name, int default_value)
        {
            try
            {
                // GetValue returns null for an absent key, which falls through to default_value. A
                // present value that cannot convert to int throws and also yields the default; the
                // other typed getters follow the same pattern.
                JToken value = elm.GetValue(name);
                if (value != null)
                {
                    return value.Value<int>();
                }
            }
            catch { }
            return default_value;
        }

        public static long GetInt64(JObject elm, string name, long default_value = 0)
        {
            try
            {
                JToken value = elm.GetValue(name);
                if (value != null)
                {
                    return value.Value<long>();
                }
            }
            catch { }
            return default_value;
        }

        public static string GetString(JObject elm, string name, string default_value = "")
        {
            try
            {
                JToken value = elm.GetValue(name);
                if (value != null)
                {
                    return value.Value<string>();
                }
            }
            catch { }
            return default_value;
        }

        public static bool GetBool(JObject elm, string name, bool default_value = false)
        {
            try
            {
                JToken value = elm.GetValue(name);
                if (value != null)
                {
                    return value.Value<bool>();
                }
            }
            catch { }
            return default_value;
        }

        public static DateTime GetDateTime(JObject elm, string name, long default_unixtime_value)
        {
            try
            {
                JToken value = elm.GetValue(name);
                if (value != null)
                {
                    // The stored value is Unix seconds converted to local time. For example, 86400
                    // becomes midnight of 2 January 1970 UTC, shown in the machine's time zone.
                    DateTimeOffset tmp = DateTimeOffset.FromUnixTimeSeconds(value.Value<long>());
                    return tmp.LocalDateTime;
                }
                // A default of 0 maps to a DateTime of zero ticks, 1 January of year 1, instead of
                // the Unix epoch in 1970.
                if (default_unixtime_value == 0)
                {
                    return new DateTime(0);
                }
                else
                {
                    DateTimeOffset tmp = DateTimeOffset.FromUnixTimeSeconds(default_unixtime_value);
                    return tmp.LocalDateTime;
                }
            }
            catch { }
            // This is reached when the value is outside the range FromUnixTimeSeconds accepts,
            // cannot convert to long, or elm is null; the same default rule then applies.
            if (default_unixtime_value == 0)
            {
                return new DateTime(0);
            }
            else
            {
                DateTimeOffset tmp = DateTimeOffset.FromUnixTimeSeconds(default_unixtime_value);
                return tmp.LocalDateTime;
            }
        }
        public static BitmapImage JsonStringToBitmapImage(string data)
        {
            // Null or empty input gives null, not an empty image.
            if (data == null || data == string.Empty)
            {
                return null;
            }
            try
            {
                using MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
                BitmapImage image = new BitmapImage();
                image.BeginInit();

                image.StreamSource = ms;
                // OnLoad decodes the whole stream during EndInit, which is what allows the using
                // declaration to dispose the MemoryStream once the method returns.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;

                image.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                image.Freeze();
                return image;
            }
            catch
            {
                // Invalid base64 or bytes that do not decode as an image give null.
                return null;
            }
        }
        public static string BitmapImageToJsonString(BitmapImage image)
        {
            if (image == null)
            {
                return string.Empty;
            }
            try
            {
                byte[] btyeArray = null;
                // Output is always PNG, whatever format the image was first loaded from, so a JPEG
                // comes back as PNG bytes.
                BitmapEncoder encoder = new PngBitmapEncoder();
                var outputFrame = BitmapFrame.Create(image);
                encoder.Frames.Add(outputFrame);

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    btyeArray = ms.ToArray();
                }

                return Convert.ToBase64String(btyeArray);
            }
            catch
            {
                // Any encoding failure gives an empty string, the same value returned for a null
                // image.
                return string.Empty;
            }
        }
    }
}
