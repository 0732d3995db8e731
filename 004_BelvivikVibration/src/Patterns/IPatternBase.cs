using Belvivik.Vibration.Core;

namespace Belvivik.Vibration.Patterns;

/// <summary>
/// Interface of pattern base
/// </summary>
public interface IPatternBase : IEnginePattern
{
    /// <summary>
    /// Gets/sets the virtual order index.
    /// </summary>
    int VirtualOrderIndex { get; set; }

    /// <summary>
    /// Gets/sets the physical order index.
    /// </summary>
    int PhysicalOrderIndex { get; set; }
}
