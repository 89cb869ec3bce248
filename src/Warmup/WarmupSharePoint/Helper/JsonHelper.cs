/*
 * Turns a value into a JSON string and back with DataContractJsonSerializer, using UTF-8 over a
 * memory stream both ways, so text written by JsonSerializer can be read by JsonDeserialize for
 * the same type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WarmupSharePoint.Helper
{
  public static class JsonHelper
  {
    public static string JsonSerializer<T>(T value)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }

    public static T JsonDeserialize<T>(string json)
    {
      using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
      {
        return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
      }
    }
  }
}
