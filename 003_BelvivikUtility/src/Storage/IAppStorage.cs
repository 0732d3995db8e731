namespace Belvivik.Storage;

/// <summary>
/// The app's own storage, supplied by the app: whether the user has full (purchased) access.
/// </summary>
public interface IAppStorage
{
    bool HasFullAccess { get; }
}
