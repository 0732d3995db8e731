namespace Belvivik.Storage;

/// <summary>
/// A library's persisted settings; every storage is registered as IStorage and picked by type
/// through StorageExtensions.GetStorage.
/// </summary>
public interface IStorage
{
    /// <summary>
    /// Brings data stored by an older app version up to date.
    /// </summary>
    void MigrateLatestChanges(Version previousAppVersion);
}
