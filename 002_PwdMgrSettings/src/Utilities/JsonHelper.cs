using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PwdMgrSettings.Utilities
{
    /// <summary>
    /// JSON of the [DataContract] types exchanged with the native helpers.
    /// </summary>
    public static class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
