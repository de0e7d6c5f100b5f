namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// Lenient parsers: null or unparsable input gives false or 0 instead of throwing.
    /// </summary>
    internal class InnerUtil
    {
        public static bool ParseToBool(string? value)
        {
            if (value == null)
            {
                return false;
            }

            // bool.TryParse ignores case, so both "True" and "true" give true; "1" gives false.
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }

            return false;
        }

        public static int ParseToInt(string? value)
        {
            if (value == null)
            {
                return 0;
            }

            if (int.TryParse(value, out int result))
            {
                return result;
            }

            return 0;
        }
    }
}
