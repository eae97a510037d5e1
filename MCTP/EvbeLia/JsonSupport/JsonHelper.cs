/*
 * Converts objects to and from JSON text with Newtonsoft.Json. On any exception from it, the same
 * call retries with DataContractJsonSerializer over an in-memory stream. Serialize falls back to
 * SerializeToBytes and decodes the bytes as UTF-8, while Deserialize encodes the text as UTF-8
 * before reading it.
 */
namespace EvbeLia.JsonSupport
{
    using System.Runtime.Serialization.Json;

    public static class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            }
            catch
            {
                /* 在不靠別人的情況下，讓它自己解析。 */
                byte[] bytes = SerializeToBytes(obj);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
        }

        public static byte[] SerializeToBytes<T>(T obj)
        {
            byte[] buffer = new byte[0];
            // Null input yields an empty array rather than JSON text.
            if (obj == null)
                return buffer;

            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new System.IO.MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                buffer = stream.ToArray();
            }

            return buffer;
        }

        public static T Deserialize<T>(string json)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                /* 在不靠別人的情況下，讓它自己解析。 */
                var serializer = new DataContractJsonSerializer(typeof(T));
                var bytes = System.Text.Encoding.UTF8.GetBytes(json);

                using (var stream = new System.IO.MemoryStream(bytes))
                {
                    var result = serializer.ReadObject(stream);
                    return (T)result;
                }
            }
        }
    }
}
