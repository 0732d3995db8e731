/*
 * Holds a named set of engine patterns together with the device description they target,
 * serialized to JSON and raising change notifications for bound views; equality and hashing
 * compare every serialized member.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;

namespace Belvivik.Vibration.Patterns;
public class BelvivikPattern : ObservableObject, IEquatable<BelvivikPattern>
{
    private string name = string.Empty;

    [JsonProperty(PropertyName = "name", Required = Required.Always)]
    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    [JsonProperty(PropertyName = "iseditable")]
    public bool IsEditable { get; set; } = false;

    private ObservableRangeCollection<IEnginePattern> patterns = [];

    /// <summary>
    /// Item type names are written and read so each entry deserializes back into its concrete
    /// IEnginePattern type; Required.Always makes deserialization fail when the key is absent.
    /// </summary>
    [JsonProperty(PropertyName = "patterns", ItemTypeNameHandling = TypeNameHandling.Objects, Required = Required.Always)]
    public ObservableRangeCollection<IEnginePattern> Patterns
    {
        get => patterns;
        set
        {
            // Raises PropertyChanged on every assignment, even when the same collection is
            // assigned again.
            patterns = value; OnPropertyChanged();
        }
    }

    [JsonProperty(PropertyName = "deviceinfo", Required = Required.Always)]
    public DeviceInfo DeviceInfo { get; set; }

    public override string ToString()
    {
        if (!string.IsNullOrEmpty(Name))
        {
            return Name;
        }
        return base.ToString();
    }
    public override int GetHashCode()
    {
        // Folds each pattern's hash in list order, matching the order-sensitive SequenceEqual used
        // in Equals.
        return HashCode.Combine(Name, IsEditable, Patterns.Aggregate(0, HashCode.Combine), DeviceInfo);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as BelvivikPattern);
    }

    public bool Equals(BelvivikPattern? other)
    {
        return other != null &&
               Name == other.Name &&
               IsEditable == other.IsEditable &&
               Patterns.SequenceEqual(other.Patterns) &&
               DeviceInfo == other.DeviceInfo;
    }

    public static bool operator ==(BelvivikPattern? left, BelvivikPattern? right)
    {
        // Two nulls compare equal; null never equals an instance.
        return left?.Equals(right) ?? right is null;
    }

    public static bool operator !=(BelvivikPattern? left, BelvivikPattern? right)
    {
        return !(left == right);
    }
}
