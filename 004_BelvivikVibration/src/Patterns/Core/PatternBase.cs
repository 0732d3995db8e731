using Newtonsoft.Json;
using Belvivik.Vibration.Core;

namespace Belvivik.Vibration.Patterns.Core;

/// <summary>
/// Represents the base class of a vibration pattern with methods
/// needed to manipulate data.
/// </summary>
/// <typeparam name="T">The vibration pattern being handled.</typeparam>
public abstract class PatternBase<T> : IPatternBase, IEnginePattern, IEquatable<T>
    where T : PatternBase<T>
{
    /// <summary>
    /// Gets or sets the mode for reading intervals.
    /// </summary>
    [JsonProperty(PropertyName = "intervalreadmode")]
    public IntervalReadMode IntervalReadMode { get; set; } = IntervalReadMode.SequentialMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="PatternBase{T}"/> class.
    /// </summary>
    protected PatternBase()
    {
        // Two intervals of 600 by default. Replace on Intervals makes deserialization swap in a
        // new list instead of appending to these defaults.
        Intervals = [600, 600];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PatternBase{T}"/> class with a default interval size and value.
    /// </summary>
    /// <param name="intervalListSize">The size of the interval list.</param>
    /// <param name="intervalDefaultValue">The default value of the intervals.</param>
    protected PatternBase(int intervalListSize, int intervalDefaultValue)
    {
        Intervals = [];
        // The list ends up with exactly intervalListSize entries; a size of zero or less leaves it
        // empty.
        ExtendIntervalsList(intervalListSize, intervalDefaultValue);
    }

    /// <summary>
    /// Gets or sets the list of intervals.
    /// </summary>
    [JsonProperty(PropertyName = "interval",
        ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<int> Intervals { get; set; }

    /// <summary>
    /// Gets or sets the virtual order index.
    /// </summary>
    [JsonProperty(PropertyName = "virtualorderindex")]
    public int VirtualOrderIndex { get; set; }

    /// <summary>
    /// Gets or sets the physical order index.
    /// </summary>
    [JsonProperty(PropertyName = "physicalorderindex")]
    public int PhysicalOrderIndex { get; set; }

    /// <summary>
    /// Extends the list of intervals by a specified count, filling in with a default value.
    /// </summary>
    /// <param name="extendByCount">The count by which to extend the list.</param>
    /// <param name="defaultValue">The default value to fill in.</param>
    public void ExtendIntervalsList(int extendByCount, int defaultValue = 600)
    {
        // A count of zero or less adds nothing.
        for (int i = 0; i < extendByCount; i++)
        {
            Intervals.Add(defaultValue);
        }
    }
    public override bool Equals(object? obj)
    {
        // An object of another pattern type fails the cast to T and compares unequal.
        return Equals(obj as T);
    }
    public override int GetHashCode()
    {
        // IntervalReadMode is not part of equality or the hash, so patterns that differ only in
        // read mode compare equal. Intervals are combined in order.
        return HashCode.Combine(Intervals.Aggregate(0, HashCode.Combine), VirtualOrderIndex, PhysicalOrderIndex);
    }
    /// <summary>
    /// Derived patterns that compare more fields override this.
    /// </summary>
    public virtual bool Equals(T? other)
    {
        return other != null &&
               Intervals.SequenceEqual(other.Intervals) &&
               VirtualOrderIndex == other.VirtualOrderIndex &&
               PhysicalOrderIndex == other.PhysicalOrderIndex;
    }
    public static bool operator ==(PatternBase<T>? left, PatternBase<T>? right)
    {
        // Two nulls are equal; otherwise the comparison goes through Equals(object), which needs
        // the same T.
        return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(PatternBase<T>? left, PatternBase<T>? right)
    {
        return !(left == right);
    }
}
