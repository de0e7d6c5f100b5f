namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// Lenient parsers: null or unparsable input gives false or 0 instead of throwing. Also a
    /// timer stop that returns only once a tick already running has finished.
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

        public static void DisposeAndWait(System.Threading.Timer? timer)
        {
            if (timer == null)
            {
                return;
            }

            using (var done = new System.Threading.ManualResetEvent(false))
            {
                timer.Dispose(done);
                done.WaitOne();
            }
        }
    }
}
