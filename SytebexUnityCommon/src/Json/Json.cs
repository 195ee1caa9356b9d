/*
 * Wraps Newtonsoft.Json with a mode that leaves out default values, and with a deserializer that
 * logs a hint and then throws the exception again.
 */
using System;
using Sytebex.UnityCommon.Logging;
using Newtonsoft.Json;

namespace Sytebex.UnityCommon.Json
{
  public static class Json
  {
    public static string SerializeObject<T>(T data)
    {
      return JsonConvert.SerializeObject(data);
    }

    public static string SerializeIgnoreDefaults<T>(T data)
    {
      var settings = new JsonSerializerSettings
      {
        DefaultValueHandling = DefaultValueHandling.Ignore
      };
      return JsonConvert.SerializeObject(data, Formatting.None, settings);
    }

    /// <summary>
    /// logHint, such as a file name, appears only in the error message; converters go to Newtonsoft
    /// unchanged, and passing none gives the default behaviour.
    /// </summary>
    public static T DeserializeObject<T>(string json, string logHint = null, params JsonConverter[] converters)
    {
      try
      {
        return JsonConvert.DeserializeObject<T>(json, converters);
      }
      catch(Exception exc)
      {
        SPLogger.LogError($"Failed to deserialize object {logHint}");
        throw exc;
      }
    }
  }
}
