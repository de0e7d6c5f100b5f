using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;

namespace WrapForCS
{
    /// <summary>
    /// Hands results back to the process that started this one.
    /// </summary>
    public class ExecCtrlWrap
    {
        private const int PIPE_CONNECT_TIMEOUT_MS = 5000;

        /// <summary>
        /// Writes the JSON to the named pipe that the parent listens on (its name is the id it
        /// passed on the command line). True only when the whole text was written; never throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ResponseToParentProcess(string id, string json)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            try
            {
                using (var pipe = new NamedPipeClientStream(".", id, PipeDirection.Out))
                {
                    pipe.Connect(PIPE_CONNECT_TIMEOUT_MS);
                    var bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
