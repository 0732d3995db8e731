using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Belvivik.Vibration.Core;

namespace Belvivik.Remote.Commands;

/// <summary>
/// Struct to represent changes to the <see cref="Belvivik.Vibration.IVibratorService"/>
/// to be send remotely
/// </summary>
public readonly struct VibratorCommand : IEquatable<VibratorCommand>
{
	readonly ChangedElementType _changedElement;
	readonly int? _motorIndex;
	readonly object _value;

	/// <summary>
	/// Power on command
	/// </summary>
	public VibratorCommand(bool powerOn)
	{
		_changedElement = ChangedElementType.PowerSwitch;
		// A null index marks a command for the whole vibrator, and equality treats it as different
		// from motor 0.
		_motorIndex = default;
		_value = powerOn;
	}
	
	/// <summary>
	/// Set virtual pattern command
	/// </summary>
	public VibratorCommand(IList<IEnginePattern> patterns)
	{
		_changedElement = ChangedElementType.Pattern;
		_motorIndex = default;
		// The list is kept by reference, so equality and hashing follow list identity. Two
		// commands built from separate lists holding the same patterns are not equal.
		_value = patterns;
	}
	
	/// <summary>
	/// Configure single motor with pattern
	/// </summary>
	public VibratorCommand(ChangedElementType changedElementType, int motorIndex, IEnginePattern pattern)
	{
		_changedElement = changedElementType;
		_motorIndex = motorIndex;
		_value = pattern;
	}
	
	/// <summary>
	/// Configure single motor with value
	/// </summary>
	public VibratorCommand(ChangedElementType changedElementType, int motorIndex, MotorCommand motorCommand)
	{
		_changedElement = changedElementType;
		_motorIndex = motorIndex;
		// The motor command is boxed here, but object.Equals on the box still reaches
		// MotorCommand's own Equals, so equal motor commands compare equal.
		_value = motorCommand;
	}

	/// <summary>
	/// Generic configuration
	/// </summary>
	[JsonConstructor]
	public VibratorCommand(ChangedElementType changedElementType, int? motorIndex, object value)
	{
		_changedElement = changedElementType;
		_motorIndex = motorIndex;
		// Deserialized values arrive through this constructor. Primitives are written without a
		// type name, so an integer value is read back as long and no longer equals an int-valued
		// command.
		_value = value;
	}
		
	/// <summary>
	/// The element that changed.
	/// </summary>
	[JsonProperty(PropertyName = "changedelementtype")]
	public ChangedElementType ChangedElement => _changedElement;

	/// <summary>
	/// Changed motor index
	/// </summary>
	[JsonProperty(PropertyName = "motorindex")]
	public int? MotorIndex => _motorIndex;

	/// <summary>
	/// The value for the change.
	/// </summary>
	[JsonProperty(PropertyName = "value", TypeNameHandling = TypeNameHandling.Auto)]
	public object Value => _value;
	
	/// <inheritdoc cref="Enum.HasFlag(Enum)"/>
	public bool HasFlag(ChangedElementType changedElementType)
		=> ChangedElement.HasFlag(changedElementType);


	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	public bool Equals(VibratorCommand other)
		=> ChangedElement == other.ChangedElement
		   && Equals(Value, other.Value)
		   && MotorIndex == other.MotorIndex;

	/// <inheritdoc cref="object.Equals(object)"/>
	public override bool Equals(object? obj)
		=> obj is VibratorCommand command && Equals(command);

	/// <inheritdoc cref="object.GetHashCode"/>
	public override int GetHashCode()
		=> HashCode.Combine(ChangedElement, Value, MotorIndex);
	
	/// <inheritdoc cref="object.Equals(object)"/>
	public static bool operator ==(VibratorCommand left, VibratorCommand right) => left.Equals(right);
	
	/// <inheritdoc cref="object.Equals(object)"/>
	public static bool operator !=(VibratorCommand left, VibratorCommand right) => !(left == right);

	/// <inheritdoc cref="Enum.HasFlag(Enum)"/>
	public static bool operator ==(VibratorCommand left, ChangedElementType? right)
		=> left.ChangedElement == right;

	/// <inheritdoc cref="Enum.HasFlag(Enum)"/>
	public static bool operator !=(VibratorCommand left, ChangedElementType? right)
		=> left.ChangedElement != right;
}
