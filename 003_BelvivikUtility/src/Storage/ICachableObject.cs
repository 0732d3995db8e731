namespace Belvivik.Storage;

/// <summary>
/// Marker for models that storages keep as cache files.
/// </summary>
public interface ICachableObject
{
}
