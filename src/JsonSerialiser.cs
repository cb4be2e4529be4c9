/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 in both
 * directions, so text written by ToJson for a type T reads back through FromJson for the same T.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Turns data-contract objects into JSON text and back with DataContractJsonSerializer.
    /// </summary>
    public static class JsonSerialiser
    {
        public static string ToJson<T>(T data)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                // ToArray copies every byte written to the stream, whatever the stream's current
                // position, and the bytes are decoded with the same UTF-8 encoding that FromJson
                // uses to encode them.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
