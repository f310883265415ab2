using System;

using static System.AttributeTargets;

#region Typedefs

/// <summary>
/// Provides common combinations of <see cref="AttributeTargets"/> values.
/// </summary>
static class AttributeTargetsX
{
	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets ClassStruct = Struct | Class;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets ClassStructDelegate = AttributeTargets.Delegate | ClassStruct;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets StructEnum = AttributeTargets.Enum | Struct;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets ClassStructEnum = AttributeTargets.Enum | ClassStruct;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets ClassStructInterface = Interface | ClassStruct;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets ClassStructDelegateInterface = Interface | ClassStructDelegate;

	///<inheritdoc cref="AttributeTargetsX"/>
	internal const AttributeTargets AnyType = AttributeTargets.Enum | ClassStructDelegateInterface;
}

#endregion
