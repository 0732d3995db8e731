using System;
using Newtonsoft.Json;
using Belvivik.Vibration.Core;

namespace Belvivik.Remote.Commands;

/// <summary>
/// Command to configure an attached motor
/// </summary>
public readonly struct MotorCommand : IEquatable<MotorCommand>
{
	/// <summary>
	/// Creates a motor command with a value and an optional value index
	/// </summary>
	[JsonConstructor]
	public MotorCommand(object value, int? valueIndex = null)
	{
		// The value is stored as given, without a null check. Equality compares it with
		// object.Equals, so separate reference values with the same content (such as two lists)
		// only match if their type overrides Equals.
		Value = value;
		// When the index is null, ToString falls back to the type name instead of the index.
		ValueIndex = valueIndex;
	}

	/// <summary>
	/// Selected value index
	/// </summary>
	[JsonProperty(PropertyName = "valueIndex")]
	public int? ValueIndex { get; }

	/// <summary>
	/// The new value for the change.
	/// </summary>
	[JsonProperty(PropertyName = "value", TypeNameHandling = TypeNameHandling.Auto)]
	public object Value { get; }
	
	
	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	public bool Equals(MotorCommand other) 
		=> Equals(Value, other.Value) && ValueIndex == other.ValueIndex;
	
	/// <inheritdoc cref="object.Equals(object)"/>
	public override bool Equals(object? obj)
		=> obj is MotorCommand motorCommand && Equals(motorCommand);


	/// <inheritdoc cref="object.GetHashCode"/>
	public override int GetHashCode() 
		=> HashCode.Combine(Value, ValueIndex);

	/// <inheritdoc cref="object.ToString"/>
	public override string ToString()
		=> ValueIndex == null
			? base.ToString()!
			: ValueIndex.ToString()!;
	
	/// <inheritdoc cref="object.Equals(object)"/>
	public static bool operator ==(MotorCommand left, MotorCommand right) => left.Equals(right);
	
	/// <inheritdoc cref="object.Equals(object)"/>
	public static bool operator !=(MotorCommand left, MotorCommand right) => !(left == right);
}
