/*
 * Adds two helpers: a deep copy made by a JSON round trip, and a way to start a task without
 * awaiting it while still observing its failure.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace Belvivik.Utility.Extensions;

public static class SystemExtensions
{
  public static T Clone<T>(this T source)
  {
    if (source is null)
    {
        throw new ArgumentNullException(nameof(source));
    }

    // Auto writes type names where a runtime type differs from the declared type, so derived
    // objects in base-typed members come back as their own type.
    var serializeSettings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto
    };
    return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, serializeSettings), serializeSettings);
  }

  public static void Forget(this Task task)
  {
    // Tasks that have already finished without a fault, canceled ones included, get no awaiter.
    if (!task.IsCompleted || task.IsFaulted)
      _ = ForgetAwaited(task);
    async static Task ForgetAwaited(Task task)
    {
      try
      {
        await task.ConfigureAwait(false);
      }
      catch
      {
        // Nothing to do here
      }
    }
  }
}
