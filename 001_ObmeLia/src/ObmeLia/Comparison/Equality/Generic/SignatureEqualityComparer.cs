/*
 * Gathers dnlib equality rules for metadata objects behind one comparer that implements
 * IEqualityComparer<T> for each supported kind, so a single instance can key dictionaries and sets
 * of types, members, signatures, modules and assemblies. Most pairs are handed to a SigComparer
 * built from the stored options and source module; parameters and files are matched by name,
 * interface implementations and generic constraints by the type they point at, and modules and
 * assemblies by ModuleEqualityComparerX and AssemblyComparerX with the same options.
 * IsComparableObject lets callers check up front whether a value falls into one of the handled
 * kinds.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using ObmeLia.Memory;

using dnlib.DotNet;

namespace ObmeLia.Comparison.Equality.Generic {
	public class SignatureEqualityComparer :
		IEqualityComparer<InterfaceImpl>,
		IEqualityComparer<ParamDef>,
		IEqualityComparer<GenericParamConstraint>,
		IEqualityComparer<GenericParam>,
		IEqualityComparer<FieldSig>,
		IEqualityComparer<LocalSig>,
		IEqualityComparer<GenericInstMethodSig>,
		IEqualityComparer<IMethod>,
		IEqualityComparer<MethodDef>,
		IEqualityComparer<MemberRef>,
		IEqualityComparer<MethodSpec>,
		IEqualityComparer<IField>,
		IEqualityComparer<FieldDef>,
		IEqualityComparer<PropertyDef>,
		IEqualityComparer<EventDef>,
		IEqualityComparer<IMemberRef>,
		IEqualityComparer<ITypeDefOrRef>,
		IEqualityComparer<IType>,
		IEqualityComparer<TypeRef>,
		IEqualityComparer<ExportedType>,
		IEqualityComparer<TypeDef>,
		IEqualityComparer<TypeSpec>,
		IEqualityComparer<FileDef>,
		IEqualityComparer<IModule>,
		IEqualityComparer<ModuleDef>,
		IEqualityComparer<IAssembly>,
		IEqualityComparer<TypeSig>,
		IEqualityComparer<IList<TypeSig>>,
		IEqualityComparer<CallingConventionSig>,
		IEqualityComparer<MethodBaseSig>
	{
		/// <summary>
		/// Both presets take the same options from AssemblyComparerX, so Default and
		/// IlReaderComparer compare alike but are separate instances.
		/// </summary>
		public const SigComparerOptions DefaultOptions = AssemblyComparerX.DefaultSigComparerOptions;
		public const SigComparerOptions IlReaderOptions = AssemblyComparerX.DefaultSigComparerOptions;
		/// <summary>
		/// These shared instances are built through the options-only constructor and carry no
		/// source module.
		/// </summary>
		private static readonly SignatureEqualityComparer _Default       = new SignatureEqualityComparer(DefaultOptions);
		private static readonly SignatureEqualityComparer _IlReaderComparer = new SignatureEqualityComparer(IlReaderOptions);
		public static SignatureEqualityComparer Default {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _Default;
		}
		public static SignatureEqualityComparer IlReaderComparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _IlReaderComparer;
		}
		private readonly SigComparerOptions options;
		public SigComparerOptions Options {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => options;
		}

		/// <summary>
		/// Module handed to each SigComparer; it stays null unless the two-parameter constructor
		/// supplies it, and its name also feeds Equals and GetHashCode of the comparer itself.
		/// </summary>
		private readonly ModuleDef source;

		/// <summary>
		/// Builds a fresh SigComparer on every access from options and source, so each Equals or
		/// GetHashCode call below constructs one; nothing is cached between calls.
		/// </summary>
		public SigComparer Comparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => new SigComparer( options, source );
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SignatureEqualityComparer() {
			this.options = DefaultOptions;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SignatureEqualityComparer(SigComparerOptions options = DefaultOptions) {
			this.options = options;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SignatureEqualityComparer(SigComparerOptions options = DefaultOptions, ModuleDef source = null) {
			this.options = options;
			this.source  = source;
		}

		/// <summary>
		/// Beyond the type check and base.Equals, two comparers must share options and have sources
		/// that ModuleEqualityComparerX treats as equal under the default comparer flags.
		/// </summary>
		public override bool Equals(object o) =>
			o is SignatureEqualityComparer &&
			base.Equals( o ) &&
			options == ((SignatureEqualityComparer)o).options &&
			ModuleEqualityComparerX.Equals(source, ((SignatureEqualityComparer)o).source, AssemblyComparerX.DefaultComparerFlags, false);

		/// <summary>
		/// Mixes the options value and the source module's name into the hash; with a null source
		/// the ?. operator passes a null name to GetHashCodeIgnoreCase.
		/// </summary>
		public override int GetHashCode() =>
			base.GetHashCode()
				.CombineHash( (int)options )
				.CombineHash( NameComparerX.GetHashCodeIgnoreCase( this.source?.Name ) );

		/// <summary>
		/// Reports whether a value is one of the kinds handled below; null matches no type pattern
		/// and gives false. TypeSig and MethodBaseSig need no arm of their own, since TypeSig
		/// implements IType and MethodBaseSig derives from CallingConventionSig, and because every
		/// arm but the discard yields true, the order of arms does not change the result.
		/// </summary>
		public static bool IsComparableObject(object a) => a switch {
			InterfaceImpl i       => true,
			ParamDef i            => true,
			GenericParamConstraint i => true,
			GenericParam i => true,
			FieldSig i => true,
			LocalSig i => true,
			GenericInstMethodSig i => true,
			IMethod i         => true,
			IField i          => true,
			PropertyDef i => true,
			EventDef i    => true,
			IMemberRef i     => true,
			IType i           => true,
			FileDef i      => true,
			IModule i         => true,
			IAssembly i       => true,
			IList<TypeSig> i => true,
			CallingConventionSig i    => true,
			_                 => false
		};

		#region Interface Types:
		/// <summary>
		/// Pairs match when they are the same reference, including both null, or when SigComparer
		/// finds their implemented interface types equal; a single null gives false and a null
		/// hashes to 0.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(InterfaceImpl     a, InterfaceImpl     b) => ReferenceEquals( a, b ) || (a is not null && b is not null && this.Comparer.Equals( a.Interface, b.Interface ));
		[SkipLocalsInit]
		public int GetHashCode(InterfaceImpl a)                        => a is null ? 0 : this.Comparer.GetHashCode( a.Interface );

		/// <summary>
		/// Parameters are matched by name alone through NameComparerX, so two parameters of
		/// different methods that share a name count as equal.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(ParamDef     a, ParamDef     b) => ReferenceEquals( a, b ) || (a is not null && b is not null && NameComparerX.Equals( a.Name, b.Name ));
		[SkipLocalsInit]
		public int GetHashCode(ParamDef a)                        => a is null ? 0 : NameComparerX.GetHashCode( a.Name );

		/// <summary>
		/// Compared by the constraint type only, not by the generic parameter that owns it.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(GenericParamConstraint     a, GenericParamConstraint     b) => ReferenceEquals( a, b ) || (a is not null && b is not null && this.Comparer.Equals( a.Constraint, b.Constraint ));
		[SkipLocalsInit]
		public int GetHashCode(GenericParamConstraint a)                        => a is null ? 0 : this.Comparer.GetHashCode( a.Constraint );

		/// <summary>
		/// From here on null handling is left to SigComparer, unlike the explicit reference and
		/// null checks above.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(GenericParam     a, GenericParam     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(GenericParam a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(FieldSig     a, FieldSig     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(FieldSig a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(LocalSig     a, LocalSig     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(LocalSig a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(GenericInstMethodSig     a, GenericInstMethodSig     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(GenericInstMethodSig a)                        => this.Comparer.GetHashCode( a );

		/// <summary>
		/// Each interface type has its own overload, and C# picks the one matching the argument's
		/// compile-time type, so a MethodDef variable binds to the MethodDef overload rather than
		/// the IMethod one; both route to SigComparer.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(IMethod     a, IMethod     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(IMethod a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(MethodDef     a, MethodDef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(MethodDef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(MemberRef     a, MemberRef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(MemberRef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(MethodSpec     a, MethodSpec     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(MethodSpec a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(IField     a, IField     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(IField a)                                => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(FieldDef     a, FieldDef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(FieldDef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(PropertyDef     a, PropertyDef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(PropertyDef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(EventDef     a, EventDef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(EventDef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(IMemberRef     a, IMemberRef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(IMemberRef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(ITypeDefOrRef     a, ITypeDefOrRef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(ITypeDefOrRef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(IType     a, IType     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(IType a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(TypeRef     a, TypeRef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(TypeRef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(ExportedType     a, ExportedType     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(ExportedType a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(TypeDef     a, TypeDef     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(TypeDef a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(TypeSpec     a, TypeSpec     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(TypeSpec a)                        => this.Comparer.GetHashCode( a );

		/// <summary>
		/// Files are matched by name alone, through the IgnoreCase helpers of NameComparerX for
		/// both the test and the hash; a null pair is equal and a single null is not.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(FileDef     a, FileDef     b) => ReferenceEquals( a, b ) || (a is not null && b is not null && NameComparerX.EqualsIgnoreCase( a.Name, b.Name ));
		[SkipLocalsInit]
		public int GetHashCode(FileDef a)                        => a is null ? 0 : NameComparerX.GetHashCodeIgnoreCase( a.Name );

		/// <summary>
		/// Modules and assemblies bypass SigComparer and go to ModuleEqualityComparerX and
		/// AssemblyComparerX with this comparer's options; the source module plays no part here.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(IModule     a, IModule     b) => ModuleEqualityComparerX.Equals( a, b, options );
		[SkipLocalsInit]
		public int GetHashCode(IModule a)                        => ModuleEqualityComparerX.GetHashCode( a, options );

		[SkipLocalsInit]
		public bool Equals(ModuleDef     a, ModuleDef     b) => ModuleEqualityComparerX.Equals( a, b, options );
		[SkipLocalsInit]
		public int GetHashCode(ModuleDef a)                        => ModuleEqualityComparerX.GetHashCode( a, options );

		[SkipLocalsInit]
		public bool Equals(IAssembly     a, IAssembly     b) => AssemblyComparerX.Equals( a, b, options );
		[SkipLocalsInit]
		public int GetHashCode(IAssembly a)                        => AssemblyComparerX.GetHashCode( a, options );

		/// <summary>
		/// Type signatures and lists of them go through the same SigComparer, so lists are judged
		/// under the same options and source as single signatures.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(TypeSig     a, TypeSig     b)
            => this.Comparer.Equals( a, b );

		[SkipLocalsInit]
		public int GetHashCode(TypeSig a)
			=> this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(IList<TypeSig>     a, IList<TypeSig>     b)
			=> this.Comparer.Equals( a, b );

		[SkipLocalsInit]
		public int GetHashCode(IList<TypeSig> a)
			=> this.Comparer.GetHashCode( a );

		/// <summary>
		/// Calling-convention signatures also cover field, local, method and generic-instance
		/// signatures, which have dedicated overloads above; which overload runs depends on the
		/// argument's declared type.
		/// </summary>
		[SkipLocalsInit]
		public bool Equals(CallingConventionSig     a, CallingConventionSig     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(CallingConventionSig a)                        => this.Comparer.GetHashCode( a );

		[SkipLocalsInit]
		public bool Equals(MethodBaseSig     a, MethodBaseSig     b) => this.Comparer.Equals( a, b );
		[SkipLocalsInit]
		public int GetHashCode(MethodBaseSig a)                        => this.Comparer.GetHashCode( a );
#endregion
	}

}
