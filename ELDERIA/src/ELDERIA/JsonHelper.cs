/*
 * Turns JSON text into objects and objects back into JSON text, both ways through UTF-8 bytes held
 * in a memory stream.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ELDERIA
{
    /// <summary>
    /// JSON through DataContractJsonSerializer, so the classes read and written are the ones marked
    /// [DataContract] with [DataMember] names. Bad input throws SerializationException.
    /// </summary>
    public static class JsonHelper
    {
        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static T Deserialize<T>(TextReader reader)
        {
            // Reads the rest of the reader into one string; the reader stays open for the caller.
            return Deserialize<T>(reader.ReadToEnd());
        }

        public static void Serialize(object value, TextWriter writer, bool indent)
        {
            using (var stream = new MemoryStream())
            {
                // false leaves the memory stream open when the JSON writer is disposed, so its
                // bytes can still be read below.
                using (var jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, indent))
                {
                    // Uses the value's runtime type, so a subclass writes its own members; a null
                    // value throws here.
                    new DataContractJsonSerializer(value.GetType()).WriteObject(jsonWriter, value);
                    jsonWriter.Flush();
                }

                // Writes the whole JSON in one call and does not flush or close the caller's
                // writer.
                writer.Write(Encoding.UTF8.GetString(stream.ToArray()));
            }
        }
    }
}
