using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Belvivik.Vibration.Core;

namespace Belvivik.Remote.Commands;

/// <summary>
/// Resolves the type names in a received <see cref="VibratorCommand"/> only to the types a
/// command's value can hold: patterns, pattern lists and <see cref="MotorCommand"/>.
/// </summary>
internal sealed class CommandSerializationBinder : DefaultSerializationBinder
{
	/// <inheritdoc cref="DefaultSerializationBinder.BindToType(string, string)"/>
	/// <exception cref="JsonSerializationException">The type is none of the command value types.</exception>
	public override Type BindToType(string? assemblyName, string typeName)
	{
		Type type = base.BindToType(assemblyName, typeName);
		if (type == typeof(MotorCommand) || typeof(IEnginePattern).IsAssignableFrom(type) || typeof(IList<IEnginePattern>).IsAssignableFrom(type))
		{
			return type;
		}

		throw new JsonSerializationException($"A command value cannot be of type {typeName}.");
	}
}
