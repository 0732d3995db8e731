namespace Belvivik.Storage;

public static class StorageExtensions
{
    /// <summary>
    /// Returns the first storage of type T; when none matches, throws InvalidOperationException.
    /// </summary>
    public static T GetStorage<T>(this IEnumerable<IStorage> storages) where T : IStorage
    {
        return storages.OfType<T>().FirstOrDefault() is T storage
            ? storage
            : throw new InvalidOperationException($"{typeof(T).Name} could not be resolved. Make sure the storage is registered.");
    }
}
