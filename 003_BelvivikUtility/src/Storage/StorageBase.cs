namespace Belvivik.Storage;

/// <summary>
/// Base of the libraries' storages.
/// </summary>
public abstract class StorageBase : IStorage
{
    /// <summary>
    /// Shared preferences file for values that must not be restored from a backup, such as the
    /// start times of running sessions.
    /// </summary>
    protected const string BackupExcludedSharedPrefPath = "belvivik_backup_excluded";

    public abstract void MigrateLatestChanges(Version previousAppVersion);
}
