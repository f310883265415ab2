/*
 * Walks one dnlib metadata table row by row, with one struct per table and per module kind, each
 * exposed as an IMDTableEnumerator of that table's row type. MoveNext raises a row id that starts
 * at 1. It resolves that id either through ModuleDef.ResolveToken, using a token whose high byte
 * names the table, or through the matching ModuleDefMD Resolve method. The walk stops at the first
 * row id that resolves to null. Each struct keeps its whole state in rid and current, and Current
 * answers only after a MoveNext that returned true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace TypeBasedILGenerator.datastructs;

/// <summary>
/// Walks the Field table through the general ModuleDef API. Because this is a struct, each copy
/// carries its own rid and current, so advancing a copy leaves the original where it was.
/// </summary>
internal struct FieldMDTableEnumerator : IMDTableEnumerator<FieldDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FieldMDTableEnumerator(ModuleDef module)
	{
		// Row ids start at 1, so 0 marks an enumerator that has not moved yet; the first MoveNext
		// raises it to 1.
		rid = 0;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		// uint.MaxValue marks the enumerator as disposed, and the Current getter throws while rid
		// holds it.
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		// Clears both fields so the next MoveNext starts again from row 1; the module is kept.
		rid = 0;
		current = null;
	}

	public bool MoveNext()
	{
		// rid is copied into a local, while current is a ref local, so assigning current below
		// writes straight into the field.
		uint rid = this.rid;
		ref FieldDef? current = ref this.current;
		// A started, undisposed walk whose last resolve gave null has reached its end and returns
		// false without resolving again. For example, after rows 1 and 2 resolve and row 3 gives
		// null, every later call returns false at once.
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		// Advances both the field and the local, so the stored rid is the id that was tried, even
		// when that resolve yields null.
		this.rid = rid = rid + 1;
		// 0x04 in the high byte selects the Field table of ECMA-335 metadata and rid fills the low
		// bits, so row 3 becomes token 0x04000003. The as cast turns a null or non-FieldDef result
		// into null, which ends the walk.
		FieldDef? next = this.module.ResolveToken(0x04000000u | rid) as FieldDef;
		current = next;
		return next != null;
	}

	public FieldDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			// Throws before the first MoveNext (rid 0), after Dispose (rid uint.MaxValue) and
			// after the walk has ended (current null).
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			// Only the low byte of rid reaches the error helper: 0 before the start, 255 after
			// Dispose, and otherwise a truncated row id, so row 260 is passed as 4.
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	/// <summary>
	/// The non-generic IEnumerator view goes through the typed getter, so it throws in the same
	/// states.
	/// </summary>
	object IEnumerator.Current => Current;

	/// <summary>
	/// Once a walk ends, rid stays on the first row id that failed to resolve until Reset or
	/// Dispose changes it.
	/// </summary>
	uint rid;
	FieldDef? current;
	readonly ModuleDef module;
}

/// <summary>
/// Same walk over the Field table, but on a ModuleDefMD, which resolves a bare row id without
/// building a token.
/// </summary>
internal struct FieldMDTableEnumeratorMD : IMDTableEnumerator<FieldDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FieldMDTableEnumeratorMD(ModuleDefMD module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref FieldDef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveField takes the row id alone, because the table is implied by the method, so no
		// 0x04 prefix is added.
		FieldDef? next = this.module.ResolveField(rid);
		current = next;
		return next != null;
	}

	public FieldDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	FieldDef? current;
	readonly ModuleDefMD module;
}

/// <summary>
/// Method table counterpart of the Field walk, on a general ModuleDef.
/// </summary>
internal struct MethodMDTableEnumerator : IMDTableEnumerator<MethodDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MethodMDTableEnumerator(ModuleDef module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref MethodDef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x06 selects the Method table, so row 1 is token 0x06000001. A token that resolves to
		// something other than a MethodDef also ends the walk through the as cast.
		MethodDef? next = this.module.ResolveToken(0x06000000u | rid) as MethodDef;
		current = next;
		return next != null;
	}

	public MethodDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	MethodDef? current;
	readonly ModuleDef module;
}

/// <summary>
/// Method table walk on a ModuleDefMD, advancing by raw row id.
/// </summary>
internal struct MethodMDTableEnumeratorMD : IMDTableEnumerator<MethodDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MethodMDTableEnumeratorMD(ModuleDefMD module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref MethodDef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveMethod is given the row id directly, as in the other MD variants.
		MethodDef? next = this.module.ResolveMethod(rid);
		current = next;
		return next != null;
	}

	public MethodDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	MethodDef? current;
	readonly ModuleDefMD module;
}

/// <summary>
/// Param table walk on a general ModuleDef.
/// </summary>
internal struct ParamMDTableEnumerator : IMDTableEnumerator<ParamDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ParamMDTableEnumerator(ModuleDef module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref ParamDef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x08 selects the Param table, so row 2 becomes 0x08000002.
		ParamDef? next = this.module.ResolveToken(0x08000000u | rid) as ParamDef;
		current = next;
		return next != null;
	}

	public ParamDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	ParamDef? current;
	readonly ModuleDef module;
}

/// <summary>
/// Param table walk on a ModuleDefMD.
/// </summary>
internal struct ParamMDTableEnumeratorMD : IMDTableEnumerator<ParamDef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ParamMDTableEnumeratorMD(ModuleDefMD module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref ParamDef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveParam receives the raw row id, with no token prefix.
		ParamDef? next = this.module.ResolveParam(rid);
		current = next;
		return next != null;
	}

	public ParamDef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	ParamDef? current;
	readonly ModuleDefMD module;
}

/// <summary>
/// InterfaceImpl walk that also carries a GenericParamContext into each resolve.
/// </summary>
internal struct InterfaceImplMDTableEnumerator : IMDTableEnumerator<InterfaceImpl>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InterfaceImplMDTableEnumerator(ModuleDef module)
	{
		// Without a context, the default GenericParamContext is stored and passed on to every
		// resolve.
		gpContext = default;
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InterfaceImplMDTableEnumerator(ModuleDef module, GenericParamContext gpContext)
	{
		rid = 0u;
		current = null;
		this.module = module;
		this.gpContext = gpContext;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref InterfaceImpl? current = ref this.current;
		// Unlike most variants here, this check treats only rid 0 as not started. After Dispose
		// (rid uint.MaxValue, current null), MoveNext therefore returns false instead of
		// advancing.
		if (rid is not 0 && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x09 selects the InterfaceImpl table and the stored context goes to ResolveToken along
		// with the token, so row 1 becomes 0x09000001.
		InterfaceImpl? next =
			this.module.ResolveToken(0x09000000u | rid, gpContext) as InterfaceImpl;
		current = next;
		return next != null;
	}

	public InterfaceImpl Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	InterfaceImpl? current;
	readonly ModuleDef module;
	/// <summary>
	/// Fixed at construction and reused for every row, so every row of one walk resolves in the
	/// same generic context.
	/// </summary>
	readonly GenericParamContext gpContext;
}

/// <summary>
/// ModuleDefMD form of the InterfaceImpl walk, with the same optional context.
/// </summary>
internal struct InterfaceImplMDTableEnumeratorMD : IMDTableEnumerator<InterfaceImpl>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InterfaceImplMDTableEnumeratorMD(ModuleDefMD module)
	{
		gpContext = default;
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InterfaceImplMDTableEnumeratorMD(ModuleDefMD module, GenericParamContext gpContext)
	{
		rid = 0u;
		current = null;
		this.module = module;
		this.gpContext = gpContext;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref InterfaceImpl? current = ref this.current;
		// Here both 0 and uint.MaxValue let the walk advance, matching the other checks rather
		// than the ModuleDef InterfaceImpl one.
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveInterfaceImpl receives the row id together with the stored context.
		InterfaceImpl? next = this.module.ResolveInterfaceImpl(rid, gpContext);
		current = next;
		return next != null;
	}

	public InterfaceImpl Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;


	uint rid;
	InterfaceImpl? current;
	readonly ModuleDefMD module;
	readonly GenericParamContext gpContext;
}

/// <summary>
/// AssemblyRef table walk on a general ModuleDef.
/// </summary>
internal struct AssemblyRefMDTableEnumerator : IMDTableEnumerator<AssemblyRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public AssemblyRefMDTableEnumerator(ModuleDef module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref AssemblyRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x23 selects the AssemblyRef table, so row 1 is 0x23000001. Anything other than an
		// AssemblyRef ends the walk.
		AssemblyRef? next = this.module.ResolveToken(0x23000000u | rid) as AssemblyRef;
		current = next;
		return next != null;
	}

	public AssemblyRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	AssemblyRef? current;
	readonly ModuleDef module;
}

/// <summary>
/// AssemblyRef table walk on a ModuleDefMD.
/// </summary>
internal struct AssemblyRefMDTableEnumeratorMD : IMDTableEnumerator<AssemblyRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public AssemblyRefMDTableEnumeratorMD(ModuleDefMD module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref AssemblyRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveAssemblyRef takes the bare row id.
		AssemblyRef? next = this.module.ResolveAssemblyRef(rid);
		current = next;
		return next != null;
	}

	public AssemblyRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	AssemblyRef? current;
	readonly ModuleDefMD module;
}

/// <summary>
/// TypeRef table walk on a general ModuleDef.
/// </summary>
internal struct TypeRefMDTableEnumerator : IMDTableEnumerator<TypeRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public TypeRefMDTableEnumerator(ModuleDef module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref TypeRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x01 selects the TypeRef table, so row 5 is 0x01000005.
		TypeRef? next = this.module.ResolveToken(0x01000000u | rid) as TypeRef;
		current = next;
		return next != null;
	}

	public TypeRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	TypeRef? current;
	readonly ModuleDef module;
}

/// <summary>
/// TypeRef table walk on a ModuleDefMD.
/// </summary>
internal struct TypeRefMDTableEnumeratorMD : IMDTableEnumerator<TypeRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public TypeRefMDTableEnumeratorMD(ModuleDefMD module)
	{
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref TypeRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveTypeRef takes the bare row id, and a null result ends the walk.
		TypeRef? next = this.module.ResolveTypeRef(rid);
		current = next;
		return next != null;
	}

	public TypeRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	TypeRef? current;
	readonly ModuleDefMD module;
}

/// <summary>
/// MemberRef walk on a general ModuleDef, with an optional GenericParamContext.
/// </summary>
internal struct MemberRefMDTableEnumerator : IMDTableEnumerator<MemberRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MemberRefMDTableEnumerator(ModuleDef module)
	{
		// Without a context, the default one is stored and used for every row.
		gpContext = default;
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MemberRefMDTableEnumerator(ModuleDef module, GenericParamContext gpContext)
	{
		rid = 0u;
		current = null;
		this.module = module;
		this.gpContext = gpContext;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref MemberRef? current = ref this.current;
		// As in the ModuleDef InterfaceImpl walk, only rid 0 counts as not started here, so a
		// disposed enumerator returns false from MoveNext.
		if (rid is not 0 && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x0A selects the MemberRef table, so row 10 becomes 0x0A00000A, resolved with the stored
		// context.
		MemberRef? next = this.module.ResolveToken(0x0A000000u | rid, gpContext) as MemberRef;
		current = next;
		return next != null;
	}

	public MemberRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	MemberRef? current;
	readonly ModuleDef module;
	/// <summary>
	/// Set once by a constructor and never changed by Reset or Dispose.
	/// </summary>
	readonly GenericParamContext gpContext;
}

/// <summary>
/// MemberRef walk on a ModuleDefMD, with the same optional context.
/// </summary>
internal struct MemberRefMDTableEnumeratorMD : IMDTableEnumerator<MemberRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MemberRefMDTableEnumeratorMD(ModuleDefMD module)
	{
		gpContext = default;
		rid = 0u;
		current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public MemberRefMDTableEnumeratorMD(ModuleDefMD module, GenericParamContext gpContext)
	{
		rid = 0u;
		current = null;
		this.module = module;
		this.gpContext = gpContext;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref MemberRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// ResolveMemberRef receives the row id and the stored context.
		MemberRef? next = this.module.ResolveMemberRef(rid, gpContext);
		current = next;
		return next != null;
	}

	public MemberRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;


	uint rid;
	MemberRef? current;
	readonly ModuleDefMD module;
	/// <summary>
	/// Shared by every resolve in this walk and kept across Reset.
	/// </summary>
	readonly GenericParamContext gpContext;
}

/// <summary>
/// ModuleRef table walk on a general ModuleDef; it has no generic context.
/// </summary>
internal struct ModuleRefMDTableEnumerator : IMDTableEnumerator<ModuleRef>
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ModuleRefMDTableEnumerator(ModuleDef module)
	{
		rid = 0u;
		this.current = null;
		this.module = module;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Dispose()
	{
		rid = uint.MaxValue;
		this.current = null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Reset()
	{
		rid = 0u;
		this.current = null;
	}

	public bool MoveNext()
	{
		uint rid = this.rid;
		ref ModuleRef? current = ref this.current;
		if (rid is not 0 and not uint.MaxValue && current == null)
		{
			return false;
		}

		this.rid = rid = rid + 1;
		// 0x1A selects the ModuleRef table, so row 2 is 0x1A000002.
		ModuleRef? next = this.module.ResolveToken(0x1A000000u | rid) as ModuleRef;
		current = next;
		return next != null;
	}

	public ModuleRef Current
	{
		get
		{
			uint rid = this.rid;
			var current = this.current;
			if (rid is not 0 and not uint.MaxValue && current != null)
				return current;
			throw Error.InvalidOperationException_Enumeration((byte)rid);
		}
	}

	object IEnumerator.Current => Current;

	uint rid;
	ModuleRef? current;
	/// <summary>
	/// The module is readonly, so Reset and Dispose change only the walk position, never the module
	/// being read.
	/// </summary>
	readonly ModuleDef module;
}
