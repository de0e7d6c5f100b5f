/*
 * Formats a Unix timestamp in seconds as a display string, returning an empty string when there is
 * no value or the value cannot be converted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PwdMgrCsCore.Properties;
using WrapForCS;

namespace PwdMgrCsCore.Data
{
    public static class Util
    {
        // -----------------------------------------------------------------------------------------
        //   最終更新日時を表示用文字列に変換
        // -----------------------------------------------------------------------------------------
        public static string GetLastUpdateString(long unixtime)
        {
            try
            {
                if (unixtime == 0)
                {   // 値が無い場合は空文字を返す(項目を空欄にするため)
                    return string.Empty;
                }

                // Seconds are converted to the machine's local time and shown after a resource
                // prefix. A value outside the range DateTimeOffset accepts throws here, and the
                // catch then returns an empty string.
                DateTime date = DateTimeOffset.FromUnixTimeSeconds(unixtime).LocalDateTime;
                return Resources.ResStrLastUpdatePrefix + date.ToString("yyyy/MM/dd HH:mm");

            }
            catch
            {
                return string.Empty;
            }

        }
    }
}
