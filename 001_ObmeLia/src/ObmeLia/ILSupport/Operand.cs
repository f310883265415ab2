using ObmeLia.Comparison;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;
using ObmeLia.Memory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.Pdb;
using Unsafe = ObmeLia.Memory.Unsafe;
using SignatureEqualityComparer = ObmeLia.Comparison.Equality.Generic.SignatureEqualityComparer;
using static ObmeLia.Comparison.Equality.Generic.EqualityX;

namespace ObmeLia.ILSupport {
	/// <summary>
	/// Checks a value is equal to another.
	/// </summary>
	public static partial class Operand {
		#region Value Types / Special Types

		/// <summary>
		/// Checks a constant value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(Constant a, Constant b) {
			// Same instance or both null.
			if(a == b)
				return true;

			if(a is null)
				return false;

			if(b is null)
				return false;

			// Constants with matching values but different element types are unequal, so 1 stored
			// as I4 differs from 1 stored as U4.
			if(a.Type != b.Type)
				return false;

			// The values go through the object dispatcher, so boxed primitives compare by kind and
			// value.
			return Equals(a.Value, b.Value);
		}

		/// <summary>
		/// Gets a constant's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(Constant a) {
			if(a is null)
				return 0;

			// The element type is mixed into the hash, matching the Type check in Equals.
			return Unsafe.CombineHash(GetHashCode(a.Value), (int)a.Type);
		}

		/// <summary>
		/// Checks a string value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(string a, string b) {
			return a.Equals2(b);
		}

		/// <summary>
		/// Gets a string's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(string a) {
			return a.GetHashCode2();
		}

		/// <summary>
		/// Checks a UTF8String value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(UTF8String a, UTF8String b) {
			return UTF8String.Equals(a, b);
		}

		/// <summary>
		/// Gets a UTF8String's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(UTF8String a) {
			return UTF8String.GetHashCode(a);
		}

		#endregion

		#region Structs

		/// <summary>
		/// Checks dnlib.DotNet.FileDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(FileDef a, FileDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a file definition's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(FileDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks PdbDocument for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(PdbDocument a, PdbDocument b) {
			if(a == b)
				return true;
			if(a is null || b is null)
				return false;

			// Document paths compare ordinal and case-insensitive, so "C:\a.cs" equals "c:\A.cs".
			// The hash uses the same comparer so that rule holds for hashing too.
			return PathComparer.OrdinalIgnoreCase.Equals(a.Url, b.Url);
		}

		/// <summary>
		/// Gets a PdbDocument hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(PdbDocument a) {
			if(a is null)
				return 0;

			return PathComparer.OrdinalIgnoreCase.GetHashCode(a.Url);
		}

		/// <summary>
		/// Checks PdbConstant for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(PdbConstant a, PdbConstant b) {
			if(a == b)
				return true;
			if(a is null || b is null)
				return false;

			// Value can't be compared, so it is skipped.

			return NameComparerX.Equals(a.Name, b.Name);
		}

		/// <summary>
		/// Gets a PdbConstant hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(PdbConstant a) {
			if(a is null)
				return 0;

			// Value can't be hashed, so it is skipped.

			return NameComparerX.GetHashCode(a.Name);
		}

		/// <summary>
		/// Checks PdbLocal for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(PdbLocal a, PdbLocal b) {
			if(a == b)
				return true;
			if(a is null || b is null)
				return false;

			// Index is checked before the name because it is the cheaper test.
			if(a.Index != b.Index)
				return false;

			// Attributes can't be compared, so they are skipped.

			return NameComparerX.Equals(a.Name, b.Name);
		}

		/// <summary>
		/// Gets a PdbLocal hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(PdbLocal a) {
			if(a is null)
				return 0;

			// Attributes can't be hashed, so they are skipped.

			return Unsafe.CombineHash(NameComparerX.GetHashCode(a.Name), a.Index);
		}

		/// <summary>
		/// Checks Local for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Local a, Local b) {
			if(a == b)
				return true;
			if(a is null || b is null)
				return false;
			// Only the index decides equality for locals. The type and name are ignored.
			if(a.Index != b.Index)
				return false;

			return true;
		}

		/// <summary>
		/// Gets a Local's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Local a) {
			if(a is null)
				return 0;

			// The index itself serves as the hash, so locals with the same index collide by
			// design.
			return a.Index;
		}

		/// <summary>
		/// Checks dnlib.DotNet.Resource for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Resource a, Resource b) {
			if(a == b)
				return true;
			if(a is null || b is null)
				return false;

			// An assembly-linked resource also has to match on its assembly.
			if(a is AssemblyLinkedResource l)
				if(!(b is AssemblyLinkedResource ll && Equals(l.Assembly, ll.Assembly)))
					return false;

			return NameComparerX.Equals(a.Name, b.Name);
		}

		/// <summary>
		/// Gets a resource's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Resource a) {
			if(a is null)
				return 0;

			return Unsafe.CombineHash(
				NameComparerX.GetHashCode(a.Name),
				a is AssemblyLinkedResource l ? GetHashCode(l.Assembly) : 0
			);
		}

		#endregion

		#region Objects

		#region Coded Token Providers

		/// <summary>
		/// Checks Instruction for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Instruction a, Instruction b) {
			return InstructionOperandEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a instruction's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Instruction a) {
			return InstructionOperandEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region ICodedToken chain

		#region IScope

		/// <summary>
		/// Checks dnlib.DotNet.IScope for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IScope a, IScope b) {
			// Scopes are matched on name, public key token, version and culture together. A new
			// comparer is built on each call.
			return new IScopeEqualityComparer(
				AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.PublicKeyToken |
				AssemblyNameComparerFlags.Version | AssemblyNameComparerFlags.Culture
			).Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IScope hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IScope a) {
			// These flags must stay identical to the ones in Equals(IScope), or equal scopes could
			// hash differently.
			return new IScopeEqualityComparer(
				AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.PublicKeyToken |
				AssemblyNameComparerFlags.Version | AssemblyNameComparerFlags.Culture
			).GetHashCode(a);
		}

		#endregion

		#region IAssembly

		/// <summary>
		/// Checks dnlib.DotNet.AssemblyDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(AssemblyDef a, AssemblyDef b) {
			return SignatureEqualityComparer.Default.Equals((IAssembly)a, (IAssembly)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.AssemblyDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(AssemblyDef a) {
			return SignatureEqualityComparer.Default.GetHashCode((IAssembly)a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.AssemblyRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(AssemblyRef a, AssemblyRef b) {
			return SignatureEqualityComparer.Default.Equals((IAssembly)a, (IAssembly)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.AssemblyRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(AssemblyRef a) {
			return SignatureEqualityComparer.Default.GetHashCode((IAssembly)a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.AssemblyNameInfo for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(AssemblyNameInfo a, AssemblyNameInfo b) {
			return SignatureEqualityComparer.Default.Equals((IAssembly)a, (IAssembly)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.AssemblyNameInfo hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(AssemblyNameInfo a) {
			return SignatureEqualityComparer.Default.GetHashCode((IAssembly)a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IAssembly for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IAssembly a, IAssembly b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IAssembly hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IAssembly a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region IModule

		/// <summary>
		/// Checks dnlib.DotNet.ModuleDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ModuleDef a, ModuleDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ModuleDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ModuleDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.ModuleRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ModuleRef a, ModuleRef b) {
			return SignatureEqualityComparer.Default.Equals((IModule)a, (IModule)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ModuleRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ModuleRef a) {
			return SignatureEqualityComparer.Default.GetHashCode((IModule)a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IModule for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IModule a, IModule b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IModule hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IModule a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region IType

		/// <summary>
		/// Checks dnlib.DotNet.TypeDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(TypeDef a, TypeDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.TypeDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(TypeDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.TypeRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(TypeRef a, TypeRef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.TypeRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(TypeRef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.TypeSpec for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(TypeSpec a, TypeSpec b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.TypeSpec hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(TypeSpec a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.TypeSig for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(TypeSig a, TypeSig b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.TypeSig hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(TypeSig a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.ExportedType for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ExportedType a, ExportedType b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ExportedType hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ExportedType a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.ITypeDefOrRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ITypeDefOrRef a, ITypeDefOrRef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ITypeDefOrRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ITypeDefOrRef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IType for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IType a, IType b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IType hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IType a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region IField

		/// <summary>
		/// Checks dnlib.DotNet.FieldDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(FieldDef a, FieldDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.FieldDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(FieldDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IField for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IField a, IField b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IField hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IField a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region IMethod

		/// <summary>
		/// Checks dnlib.DotNet.IMethod for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IMethod a, IMethod b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IMethod hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IMethod a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IMethodDefOrRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IMethodDefOrRef a, IMethodDefOrRef b) {
			return SignatureEqualityComparer.Default.Equals((IMethod)a, (IMethod)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IMethodDefOrRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IMethodDefOrRef a) {
			return SignatureEqualityComparer.Default.GetHashCode((IMethod)a);
		}

		#endregion

		#region Members (EventDef/PropertyDef/MethodDef/MethodSpec)

		/// <summary>
		/// Checks dnlib.DotNet.EventDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(EventDef a, EventDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.EventDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(EventDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.PropertyDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(PropertyDef a, PropertyDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.PropertyDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(PropertyDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.MethodDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(MethodDef a, MethodDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.MethodDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(MethodDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.MethodSpec for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(MethodSpec a, MethodSpec b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.MethodSpec hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(MethodSpec a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region Member interfaces

		/// <summary>
		/// Checks dnlib.DotNet.IMemberDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IMemberDef a, IMemberDef b) {
			return SignatureEqualityComparer.Default.Equals((IMemberRef)a, (IMemberRef)b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IMemberDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IMemberDef a) {
			return SignatureEqualityComparer.Default.GetHashCode((IMemberRef)a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.MemberRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(MemberRef a, MemberRef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.MemberRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(MemberRef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IMemberRef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IMemberRef a, IMemberRef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IMemberRef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IMemberRef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		#endregion

		#region Signatures and child members

		/// <summary>
		/// Checks dnlib.DotNet.MethodBaseSig for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(MethodBaseSig a, MethodBaseSig b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.MethodBaseSig hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(MethodBaseSig a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.LocalSig for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(LocalSig a, LocalSig b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.LocalSig hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(LocalSig a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.InterfaceImpl for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(InterfaceImpl a, InterfaceImpl b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.InterfaceImpl hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(InterfaceImpl a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.GenericParam for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(GenericParam a, GenericParam b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.GenericParam hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(GenericParam a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.GenericParamConstraint for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(GenericParamConstraint a, GenericParamConstraint b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.GenericParamConstraint hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(GenericParamConstraint a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.ParamDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ParamDef a, ParamDef b) {
			return SignatureEqualityComparer.Default.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ParamDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ParamDef a) {
			return SignatureEqualityComparer.Default.GetHashCode(a);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IFullName for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IFullName a, IFullName b) {
			return NameComparerX.Equals(a, b);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IFullName hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IFullName a) {
			return NameComparerX.GetHashCode(a);
		}

		#endregion

		/// <summary>
		/// Checks dnlib.DotNet.IDnlibDef for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IDnlibDef a, IDnlibDef b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			// Specific definitions come first and IMemberDef comes after them. Moving IMemberDef
			// up would route EventDef, FieldDef and the others through the member-reference
			// comparer.
			switch(a) {
				case AssemblyDef a1:
					if(b is AssemblyDef b1)
						return Equals(a1, b1);
					goto default;
				case EventDef a2:
					if(b is EventDef b2)
						return Equals(a2, b2);
					goto default;
				case FieldDef a3:
					if(b is FieldDef b3)
						return Equals(a3, b3);
					goto default;
				case GenericParam a4:
					if(b is GenericParam b4)
						return Equals(a4, b4);
					goto default;
				case MethodDef a5:
					if(b is MethodDef b5)
						return Equals(a5, b5);
					goto default;
				case PropertyDef a6:
					if(b is PropertyDef b6)
						return Equals(a6, b6);
					goto default;
				case TypeDef a7:
					if(b is TypeDef b7)
						return Equals(a7, b7);
					goto default;
				// This catches member definitions that none of the concrete cases above matched.
				case IMemberDef a8:
					if(b is IMemberDef b8)
						return Equals(a8, b8);
					goto default;
				case ModuleDef a9:
					if(b is ModuleDef b9)
						return Equals(a9, b9);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IDnlibDef hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IDnlibDef a) {
			// This must mirror the case order of Equals(IDnlibDef) so that equal values hash
			// alike.
			switch(a) {
				case null:
					return 0;
				case AssemblyDef a1:
					return GetHashCode(a1);
				case EventDef a2:
					return GetHashCode(a2);
				case FieldDef a3:
					return GetHashCode(a3);
				case GenericParam a4:
					return GetHashCode(a4);
				case MethodDef a5:
					return GetHashCode(a5);
				case PropertyDef a6:
					return GetHashCode(a6);
				case TypeDef a7:
					return GetHashCode(a7);
				case IMemberDef a8:
					return GetHashCode(a8);
				case ModuleDef a9:
					return GetHashCode(a9);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.IImplementation for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IImplementation a, IImplementation b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			switch(a) {
				case AssemblyRef a1:
					if(b is AssemblyRef b1)
						return Equals(a1, b1);
					goto default;
				case ExportedType a2:
					if(b is ExportedType b2)
						return Equals(a2, b2);
					goto default;
				case FileDef a3:
					if(b is FileDef b3)
						return Equals(a3, b3);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IImplementation hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IImplementation a) {
			switch(a) {
				case null:
					return 0;
				case AssemblyRef a1:
					return GetHashCode(a1);
				case ExportedType a2:
					return GetHashCode(a2);
				case FileDef a3:
					return GetHashCode(a3);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.IHasFieldMarshal for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IHasFieldMarshal a, IHasFieldMarshal b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			switch(a) {
				case FieldDef a1:
					if(b is FieldDef b1)
						return Equals(a1, b1);
					goto default;
				case ParamDef a2:
					if(b is ParamDef b2)
						return Equals(a2, b2);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IHasFieldMarshal hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IHasFieldMarshal a) {
			switch(a) {
				case null:
					return 0;
				case FieldDef a1:
					return GetHashCode(a1);
				case ParamDef a2:
					return GetHashCode(a2);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.IHasSemantic for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IHasSemantic a, IHasSemantic b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			switch(a) {
				case EventDef a1:
					if(b is EventDef b1)
						return Equals(a1, b1);
					goto default;
				case PropertyDef a2:
					if(b is PropertyDef b2)
						return Equals(a2, b2);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IHasSemantic hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IHasSemantic a) {
			switch(a) {
				case null:
					return 0;
				case EventDef a1:
					return GetHashCode(a1);
				case PropertyDef a2:
					return GetHashCode(a2);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.IManagedEntryPoint for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IManagedEntryPoint a, IManagedEntryPoint b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			switch(a) {
				case FileDef a1:
					if(b is FileDef b1)
						return Equals(a1, b1);
					goto default;
				case MethodDef a2:
					if(b is MethodDef b2)
						return Equals(a2, b2);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IManagedEntryPoint hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IManagedEntryPoint a) {
			switch(a) {
				case null:
					return 0;
				case FileDef a1:
					return GetHashCode(a1);
				case MethodDef a2:
					return GetHashCode(a2);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.IHasConstant for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IHasConstant a, IHasConstant b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			switch(a) {
				case FieldDef a1:
					if(b is FieldDef b1)
						return Equals(a1, b1);
					goto default;
				case ParamDef a2:
					if(b is ParamDef b2)
						return Equals(a2, b2);
					goto default;
				case PropertyDef a3:
					if(b is PropertyDef b3)
						return Equals(a3, b3);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IHasConstant hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IHasConstant a) {
			switch(a) {
				case null:
					return 0;
				case FieldDef a1:
					return GetHashCode(a1);
				case ParamDef a2:
					return GetHashCode(a2);
				case PropertyDef a3:
					return GetHashCode(a3);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.ImplMap for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ImplMap a, ImplMap b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			if(!Equals(a.Module, b.Module))
				return false;

			return NameComparerX.Equals(a.Name, b.Name);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ImplMap hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ImplMap a) {
			if(a is null)
				return 0;

			return Unsafe.CombineHash(
				NameComparerX.GetHashCode(a.Name),
				GetHashCode(a.Module)
			);
		}

		/// <summary>
		/// Checks CAArgument for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(CAArgument a, CAArgument b) {
			// CAArgument is a struct, so there is no null check. Type and Value must both match.
			return Equals(a.Type, b.Type) && Equals(a.Value, b.Value);
		}

		/// <summary>
		/// Gets a CAArgument's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(CAArgument a) {
			return Unsafe.CombineHash(GetHashCode(a.Type), GetHashCode(a.Value));
		}

		/// <summary>
		/// Checks CANamedArgument for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(CANamedArgument a, CANamedArgument b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			// IsField and IsProperty can't be compared.

			if(!NameComparerX.Equals(a.Name, b.Name))
				return false;

			return Equals(a.Argument, b.Argument);
		}

		/// <summary>
		/// Gets a CANamedArgument's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(CANamedArgument a) {
			if(a is null)
				return 0;

			// IsField and IsProperty can't be hashed, so they are skipped.

			return Unsafe.CombineHash(
				NameComparerX.GetHashCode(a.Name),
				GetHashCode(a.Argument)
			);
		}

		/// <summary>
		/// Checks dnlib.DotNet.SecurityAttribute for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(SecurityAttribute a, SecurityAttribute b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			if(!Equals(a.AttributeType, b.AttributeType))
				return false;

			// Named arguments are compared in order, so the same arguments in a different order
			// are unequal.
			return EnumerableComparer<CANamedArgument>.SequenceEqual(
				a.NamedArguments,
				b.NamedArguments,
				Equals
			);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.SecurityAttribute's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(SecurityAttribute a) {
			if(a is null)
				return 0;

			// Only the count of named arguments is hashed, with null counting as 0. This is
			// cheaper than hashing each argument and still agrees with the ordered comparison.
			return Unsafe.CombineHash(
				GetHashCode(a.AttributeType),
				a.NamedArguments?.Count ?? 0
			);
		}

		/// <summary>
		/// Checks dnlib.DotNet.DeclSecurity for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(DeclSecurity a, DeclSecurity b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			// The action is compared first because it is cheap, before walking the attribute list.
			if(a.Action != b.Action)
				return false;

			return EnumerableComparer<SecurityAttribute>.SequenceEqual(
				a.SecurityAttributes,
				b.SecurityAttributes,
				Equals
			);
		}

		/// <summary>
		/// Gets a DeclSecurity's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(DeclSecurity a) {
			if(a is null)
				return 0;

			// The hash uses the action and the attribute count only. For example, two declarations
			// with the same action and 3 attributes each collide, and Equals then tells them
			// apart.
			return Unsafe.CombineHash(
				(int)a.Action,
				a.SecurityAttributes?.Count ?? 0
			);
		}

		/// <summary>
		/// Checks dnlib.DotNet.ManifestResource for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ManifestResource a, ManifestResource b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			// The implementation is compared through the IImplementation dispatcher.
			if(!Equals(a.Implementation, b.Implementation))
				return false;

			return NameComparerX.Equals(a.Name, b.Name);
		}

		/// <summary>
		/// Gets a ManifestResource's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ManifestResource a) {
			if(a is null)
				return 0;

			return Unsafe.CombineHash(
				NameComparerX.GetHashCode(a.Name),
				GetHashCode(a.Implementation)
			);
		}

		/// <summary>
		/// Checks dnlib.DotNet.StandAloneSig for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(StandAloneSig a, StandAloneSig b) {
			if(a == b)
				return true;

			if(a is null || b is null)
				return false;

			// Only the signature decides equality. The token and the owning module are ignored.
			return SignatureEqualityComparer.Default.Equals(a.Signature, b.Signature);
		}

		/// <summary>
		/// Gets a dnlib.DotNet.StandAloneSig hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(StandAloneSig a) {
			if(a is null)
				return 0;

			return SignatureEqualityComparer.Default.GetHashCode(a.Signature);
		}

		/// <summary>
		/// Checks dnlib.DotNet.IMDTokenProvider for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IMDTokenProvider a, IMDTokenProvider b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			// Resource is an ICodedToken too, so it is tested first. ICodedToken follows because
			// most metadata tokens implement it. The table-only rows follow it.
			switch(a) {
				case Resource a5:
					if(b is Resource b5)
						return Equals(a5, b5);
					goto default;
				case ICodedToken a1:
					if(b is ICodedToken b1)
						return Equals(a1, b1);
					goto default;
				case ClassLayout a2:
					if(b is ClassLayout b2)
						return Equals(a2, b2);
					goto default;
				case Constant a3:
					if(b is Constant b3)
						return Equals(a3, b3);
					goto default;
				case ImplMap a4:
					if(b is ImplMap b4)
						return Equals(a4, b4);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.IMDTokenProvider hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IMDTokenProvider a) {
			switch(a) {
				case null:
					return 0;
				case Resource a5:
					return GetHashCode(a5);
				case ICodedToken a1:
					return GetHashCode(a1);
				case ClassLayout a2:
					return GetHashCode(a2);
				case Constant a3:
					return GetHashCode(a3);
				case ImplMap a4:
					return GetHashCode(a4);
				default:
					return ObjectGetHashCode(a);
			}
		}

		/// <summary>
		/// Checks dnlib.DotNet.ICodedToken for equality. Concrete token types are checked
		/// first, then the member interfaces.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(ICodedToken a, ICodedToken b) {
			if(a == b)
				return true;

			if(b is null)
				return false;

			// Concrete token classes are listed before the interfaces they implement. This way a
			// TypeDef, for example, uses the TypeDef overload and not the IType one. Adding an
			// interface case higher up would change which overload runs.
			switch(a) {
				case AssemblyDef a1:
					if(b is AssemblyDef b1)
						return Equals(a1, b1);
					// When b is a different token class, control falls to ObjectEquals, which uses
					// the type's own Equals.
					goto default;
				case AssemblyRef a2:
					if(b is AssemblyRef b2)
						return Equals(a2, b2);
					goto default;
				case DeclSecurity a3:
					if(b is DeclSecurity b3)
						return Equals(a3, b3);
					goto default;
				case EventDef a4:
					if(b is EventDef b4)
						return Equals(a4, b4);
					goto default;
				case ExportedType a5:
					if(b is ExportedType b5)
						return Equals(a5, b5);
					goto default;
				case FieldDef a6:
					if(b is FieldDef b6)
						return Equals(a6, b6);
					goto default;
				case FileDef a7:
					if(b is FileDef b7)
						return Equals(a7, b7);
					goto default;
				case GenericParam a8:
					if(b is GenericParam b8)
						return Equals(a8, b8);
					goto default;
				case GenericParamConstraint a9:
					if(b is GenericParamConstraint b9)
						return Equals(a9, b9);
					goto default;
				case InterfaceImpl a10:
					if(b is InterfaceImpl b10)
						return Equals(a10, b10);
					goto default;
				case ManifestResource a11:
					if(b is ManifestResource b11)
						return Equals(a11, b11);
					goto default;
				case MemberRef a12:
					if(b is MemberRef b12)
						return Equals(a12, b12);
					goto default;
				case MethodDef a13:
					if(b is MethodDef b13)
						return Equals(a13, b13);
					goto default;
				case MethodSpec a14:
					if(b is MethodSpec b14)
						return Equals(a14, b14);
					goto default;
				case ModuleDef a15:
					if(b is ModuleDef b15)
						return Equals(a15, b15);
					goto default;
				case ModuleRef a16:
					if(b is ModuleRef b16)
						return Equals(a16, b16);
					goto default;
				case ParamDef a17:
					if(b is ParamDef b17)
						return Equals(a17, b17);
					goto default;
				case PropertyDef a18:
					if(b is PropertyDef b18)
						return Equals(a18, b18);
					goto default;
				case StandAloneSig a19:
					if(b is StandAloneSig b19)
						return Equals(a19, b19);
					goto default;
				case TypeDef a20:
					if(b is TypeDef b20)
						return Equals(a20, b20);
					goto default;
				case TypeRef a21:
					if(b is TypeRef b21)
						return Equals(a21, b21);
					goto default;
				case TypeSig a22:
					if(b is TypeSig b22)
						return Equals(a22, b22);
					goto default;
				case TypeSpec a23:
					if(b is TypeSpec b23)
						return Equals(a23, b23);
					goto default;
				case IAssembly a24:
					if(b is IAssembly b24)
						return Equals(a24, b24);
					goto default;
				case IModule a25:
					if(b is IModule b25)
						return Equals(a25, b25);
					goto default;
				case IType a26:
					if(b is IType b26)
						return Equals(a26, b26);
					goto default;
				case IField a27:
					if(b is IField b27)
						return Equals(a27, b27);
					goto default;
				case IMethod a28:
					if(b is IMethod b28)
						return Equals(a28, b28);
					goto default;
				case IMemberDef a29:
					if(b is IMemberDef b29)
						return Equals(a29, b29);
					goto default;
				case IMemberRef a30:
					if(b is IMemberRef b30)
						return Equals(a30, b30);
					goto default;
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets a dnlib.DotNet.ICodedToken hash code, dispatching in the same order as
		/// the equality check.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(ICodedToken a) {
			// This uses the same case order as Equals(ICodedToken), so both sides pick the same
			// overload for a given value.
			switch(a) {
				case null:
					return 0;
				case AssemblyDef a1:
					return GetHashCode(a1);
				case AssemblyRef a2:
					return GetHashCode(a2);
				case DeclSecurity a3:
					return GetHashCode(a3);
				case EventDef a4:
					return GetHashCode(a4);
				case ExportedType a5:
					return GetHashCode(a5);
				case FieldDef a6:
					return GetHashCode(a6);
				case FileDef a7:
					return GetHashCode(a7);
				case GenericParam a8:
					return GetHashCode(a8);
				case GenericParamConstraint a9:
					return GetHashCode(a9);
				case InterfaceImpl a10:
					return GetHashCode(a10);
				case ManifestResource a11:
					return GetHashCode(a11);
				case MemberRef a12:
					return GetHashCode(a12);
				case MethodDef a13:
					return GetHashCode(a13);
				case MethodSpec a14:
					return GetHashCode(a14);
				case ModuleDef a15:
					return GetHashCode(a15);
				case ModuleRef a16:
					return GetHashCode(a16);
				case ParamDef a17:
					return GetHashCode(a17);
				case PropertyDef a18:
					return GetHashCode(a18);
				case StandAloneSig a19:
					return GetHashCode(a19);
				case TypeDef a20:
					return GetHashCode(a20);
				case TypeRef a21:
					return GetHashCode(a21);
				case TypeSig a22:
					return GetHashCode(a22);
				case TypeSpec a23:
					return GetHashCode(a23);
				case IAssembly a24:
					return GetHashCode(a24);
				case IModule a25:
					return GetHashCode(a25);
				case IType a26:
					return GetHashCode(a26);
				case IField a27:
					return GetHashCode(a27);
				case IMethod a28:
					return GetHashCode(a28);
				case IMemberDef a29:
					return GetHashCode(a29);
				case IMemberRef a30:
					return GetHashCode(a30);
				default:
					return ObjectGetHashCode(a);
			}
		}

		#endregion

		/// <summary>
		/// Checks if any two objects are equal. In certain cases they might be comparable
		/// using built in methods.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool ObjectEquals(object a, object b) {
			// Short-circuits on the same reference, and only calls Equals when both sides are
			// non-null.
			return a == b || (a != null && b != null && a.Equals(b));
		}

		/// <summary>
		/// Gets an object's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int ObjectGetHashCode(object a) {
			if(a is null)
				return 0;

			// Uses the type's own hash, which must agree with its Equals override.
			return a.GetHashCode();
		}

		/// <summary>
		/// Checks sequences of objects for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(IEnumerable a, IEnumerable b) {
			return __SequenceEqual(a, b);
		}

		/// <summary>
		/// Generates a hash from a sequence of objects.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(IEnumerable a) {
			return __SequenceGetHashCode(a);
		}

		/// <summary>
		/// Generic equal checker. Dispatches by type; values of different kinds are not
		/// equal, and unknown types fall through to object comparison.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(object a, object b) {
			// Reference equality first, so the same instance, or two nulls, is equal without any
			// type dispatch.
			if(a == b)
				return true;

			if(b is null)
				return false;

			// The first matching case wins, so concrete value types and sealed dnlib types come
			// before the broad interfaces. A string must match here before the IEnumerable case,
			// or it would be compared char by char.
			switch(a) {
				case null:
					return false;
				case string a1:
					if(b is string b1)
						return Equals(a1, b1);
					// Values of different kinds are never equal, even when numerically the same.
					// For example, (byte)1 and (int)1 are not equal.
					return false;
				case byte a2:
					if(b is byte b2)
						return Equals(a2, b2);
					return false;
				case sbyte a3:
					if(b is sbyte b3)
						return Equals(a3, b3);
					return false;
				case bool a4:
					if(b is bool b4)
						return Equals(a4, b4);
					return false;
				case char a5:
					if(b is char b5)
						return Equals(a5, b5);
					return false;
				case ushort a6:
					if(b is ushort b6)
						return Equals(a6, b6);
					return false;
				case short a7:
					if(b is short b7)
						return Equals(a7, b7);
					return false;
				case uint a8:
					if(b is uint b8)
						return Equals(a8, b8);
					return false;
				case int a9:
					if(b is int b9)
						return Equals(a9, b9);
					return false;
				case ulong a10:
					if(b is ulong b10)
						return Equals(a10, b10);
					return false;
				case long a11:
					if(b is long b11)
						return Equals(a11, b11);
					return false;
				case nuint a12:
					if(b is nuint b12)
						return Equals(a12, b12);
					return false;
				case nint a13:
					if(b is nint b13)
						return Equals(a13, b13);
					return false;
				case float a14:
					if(b is float b14)
						return Equals(a14, b14);
					return false;
				case double a15:
					if(b is double b15)
						return Equals(a15, b15);
					return false;
				case decimal a16:
					if(b is decimal b16)
						return Equals(a16, b16);
					return false;
				case Type a17:
					if(b is Type b17)
						return Equals(a17, b17);
					return false;
				case Delegate a18:
					if(b is Delegate b18)
						return Equals(a18, b18);
					return false;
				case Enum a19:
					if(b is Enum b19)
						return Equals(a19, b19);
					return false;
				case UTF8String a20:
					if(b is UTF8String b20)
						return Equals(a20, b20);
					return false;
				case Instruction a21:
					if(b is Instruction b21)
						return Equals(a21, b21);
					return false;
				case OpCode a22:
					if(b is OpCode b22)
						return Equals(a22, b22);
					return false;
				case Constant a23:
					if(b is Constant b23)
						return Equals(a23, b23);
					return false;
				case IDnlibDef a24:
					if(b is IDnlibDef b24)
						return Equals(a24, b24);
					return false;
				case ICodedToken a25:
					if(b is ICodedToken b25)
						return Equals(a25, b25);
					return false;
				case IMDTokenProvider a26:
					if(b is IMDTokenProvider b26)
						return Equals(a26, b26);
					return false;
				case IFullName a27:
					if(b is IFullName b27)
						return Equals(a27, b27);
					return false;
				// This is reached only for sequences that no earlier case claimed. Elements are
				// compared in order through __SequenceEqual.
				case IEnumerable a28:
					if(b is IEnumerable b28)
						return Equals(a28, b28);
					return false;

				// Anything unrecognised falls back to its own Equals override.
				default:
					return ObjectEquals(a, b);
			}
		}

		/// <summary>
		/// Gets an object's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(object a) {
			// A value must hash through the same kind of case as the one Equals uses for it, so
			// that equal values get equal hash codes. Keep this list in step with the
			// Equals(object) switch.
			switch(a) {
				case null:
					return 0;
				case string a1:
					return GetHashCode(a1);
				case byte a2:
					return GetHashCode(a2);
				case sbyte a3:
					return GetHashCode(a3);
				case bool a4:
					return GetHashCode(a4);
				case char a5:
					return GetHashCode(a5);
				case ushort a6:
					return GetHashCode(a6);
				case short a7:
					return GetHashCode(a7);
				case uint a8:
					return GetHashCode(a8);
				case int a9:
					return GetHashCode(a9);
				case ulong a10:
					return GetHashCode(a10);
				case long a11:
					return GetHashCode(a11);
				case nuint a12:
					return GetHashCode(a12);
				case nint a13:
					return GetHashCode(a13);
				case float a14:
					return GetHashCode(a14);
				case double a15:
					return GetHashCode(a15);
				case decimal a16:
					return GetHashCode(a16);
				case Type a17:
					return GetHashCode(a17);
				case Delegate a18:
					return GetHashCode(a18);
				case Enum a19:
					return GetHashCode(a19);
				case UTF8String a20:
					return GetHashCode(a20);
				case OpCode a21:
					return GetHashCode(a21);
				case Constant a22:
					return GetHashCode(a22);
				case IDnlibDef a23:
					return GetHashCode(a23);
				case ICodedToken a24:
					return GetHashCode(a24);
				case IMDTokenProvider a25:
					return GetHashCode(a25);
				case IFullName a26:
					return GetHashCode(a26);
				case IEnumerable a27:
					return GetHashCode(a27);
				// Instruction is checked only after the interface cases, so an Instruction that
				// also matched one of them would hash there.
				case Instruction a28:
					return GetHashCode(a28);

				default:
					return ObjectGetHashCode(a);
			}
		}

		#region Slow paths

		/// <summary>
		/// Checks sequences of elements for equality.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[SkipLocalsInit]
		static bool __SequenceEqual([NotNull] IEnumerable a, [NotNull] IEnumerable b) {
			// When b is not a sequence of the same element type as a, the result is false.
			// Callers reach this only after both sides passed the IEnumerable checks.
			switch(a) {
				case IEnumerable<string> seq:
					return b is IEnumerable<string> s1 && EnumerableComparer<string>.SequenceEqual(seq, s1, Equals);
				case IEnumerable<byte> seq:
					return b is IEnumerable<byte> s2 && EnumerableComparer<byte>.SequenceEqual(seq, s2, Equals);
				case IEnumerable<sbyte> seq:
					return b is IEnumerable<sbyte> s3 && EnumerableComparer<sbyte>.SequenceEqual(seq, s3, Equals);
				case IEnumerable<bool> seq:
					return b is IEnumerable<bool> s4 && EnumerableComparer<bool>.SequenceEqual(seq, s4, Equals);
				case IEnumerable<char> seq:
					return b is IEnumerable<char> s5 && EnumerableComparer<char>.SequenceEqual(seq, s5, Equals);
				case IEnumerable<ushort> seq:
					return b is IEnumerable<ushort> s6 && EnumerableComparer<ushort>.SequenceEqual(seq, s6, Equals);
				case IEnumerable<short> seq:
					return b is IEnumerable<short> s7 && EnumerableComparer<short>.SequenceEqual(seq, s7, Equals);
				case IEnumerable<uint> seq:
					return b is IEnumerable<uint> s8 && EnumerableComparer<uint>.SequenceEqual(seq, s8, Equals);
				case IEnumerable<int> seq:
					return b is IEnumerable<int> s9 && EnumerableComparer<int>.SequenceEqual(seq, s9, Equals);
				case IEnumerable<ulong> seq:
					return b is IEnumerable<ulong> s10 && EnumerableComparer<ulong>.SequenceEqual(seq, s10, Equals);
				case IEnumerable<long> seq:
					return b is IEnumerable<long> s11 && EnumerableComparer<long>.SequenceEqual(seq, s11, Equals);
				case IEnumerable<nuint> seq:
					return b is IEnumerable<nuint> s12 && EnumerableComparer<nuint>.SequenceEqual(seq, s12, Equals);
				case IEnumerable<nint> seq:
					return b is IEnumerable<nint> s13 && EnumerableComparer<nint>.SequenceEqual(seq, s13, Equals);
				case IEnumerable<float> seq:
					return b is IEnumerable<float> s14 && EnumerableComparer<float>.SequenceEqual(seq, s14, Equals);
				case IEnumerable<double> seq:
					return b is IEnumerable<double> s15 && EnumerableComparer<double>.SequenceEqual(seq, s15, Equals);
				case IEnumerable<decimal> seq:
					return b is IEnumerable<decimal> s16 && EnumerableComparer<decimal>.SequenceEqual(seq, s16, Equals);
				case IEnumerable<Type> seq:
					return b is IEnumerable<Type> s17 && EnumerableComparer<Type>.SequenceEqual(seq, s17, Equals);
				case IEnumerable<Delegate> seq:
					return b is IEnumerable<Delegate> s18 && EnumerableComparer<Delegate>.SequenceEqual(seq, s18, Equals);
				case IEnumerable<Enum> seq:
					return b is IEnumerable<Enum> s19 && EnumerableComparer<Enum>.SequenceEqual(seq, s19, Equals);
				case IEnumerable<UTF8String> seq:
					return b is IEnumerable<UTF8String> s20 && EnumerableComparer<UTF8String>.SequenceEqual(seq, s20, Equals);
				case IEnumerable<Instruction> seq:
					return b is IEnumerable<Instruction> s21 && EnumerableComparer<Instruction>.SequenceEqual(seq, s21, Equals);
				case IEnumerable<OpCode> seq:
					return b is IEnumerable<OpCode> s22 && EnumerableComparer<OpCode>.SequenceEqual(seq, s22, Equals);
				case IEnumerable<Constant> seq:
					return b is IEnumerable<Constant> s23 && EnumerableComparer<Constant>.SequenceEqual(seq, s23, Equals);
				case IEnumerable<IDnlibDef> seq:
					return b is IEnumerable<IDnlibDef> s24 && EnumerableComparer<IDnlibDef>.SequenceEqual(seq, s24, Equals);
				case IEnumerable<ICodedToken> seq:
					return b is IEnumerable<ICodedToken> s25 && EnumerableComparer<ICodedToken>.SequenceEqual(seq, s25, Equals);
				case IEnumerable<IMDTokenProvider> seq:
					return b is IEnumerable<IMDTokenProvider> s26 && EnumerableComparer<IMDTokenProvider>.SequenceEqual(seq, s26, Equals);
				case IEnumerable<IFullName> seq:
					return b is IEnumerable<IFullName> s27 && EnumerableComparer<IFullName>.SequenceEqual(seq, s27, Equals);
				// Non-generic sequences compare element by element through Equals(object).
				default:
					return EnumerableComparer.SequenceEqual(a, b, Equals);
			}
		}

		/// <summary>
		/// Generates a hash from a sequence of elements.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="threshold"></param>
		/// <returns></returns>
		[SkipLocalsInit]
		static int __SequenceGetHashCode([NotNull] IEnumerable a, int threshold = 8) {
			// The threshold is passed through to SequenceHashCode unchanged, with a default of 8.
			// Hashing and equality dispatch on the same element types, so equal sequences hash
			// alike.
			switch(a) {
				case IEnumerable<string> seq:
					return EnumerableComparer<string>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<byte> seq:
					return EnumerableComparer<byte>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<sbyte> seq:
					return EnumerableComparer<sbyte>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<bool> seq:
					return EnumerableComparer<bool>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<char> seq:
					return EnumerableComparer<char>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<ushort> seq:
					return EnumerableComparer<ushort>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<short> seq:
					return EnumerableComparer<short>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<uint> seq:
					return EnumerableComparer<uint>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<int> seq:
					return EnumerableComparer<int>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<ulong> seq:
					return EnumerableComparer<ulong>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<long> seq:
					return EnumerableComparer<long>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<nuint> seq:
					return EnumerableComparer<nuint>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<nint> seq:
					return EnumerableComparer<nint>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<float> seq:
					return EnumerableComparer<float>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<double> seq:
					return EnumerableComparer<double>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<decimal> seq:
					return EnumerableComparer<decimal>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<Type> seq:
					return EnumerableComparer<Type>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<Delegate> seq:
					return EnumerableComparer<Delegate>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<Enum> seq:
					return EnumerableComparer<Enum>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<UTF8String> seq:
					return EnumerableComparer<UTF8String>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<Instruction> seq:
					return EnumerableComparer<Instruction>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<OpCode> seq:
					return EnumerableComparer<OpCode>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<Constant> seq:
					return EnumerableComparer<Constant>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<IDnlibDef> seq:
					return EnumerableComparer<IDnlibDef>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<ICodedToken> seq:
					return EnumerableComparer<ICodedToken>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<IMDTokenProvider> seq:
					return EnumerableComparer<IMDTokenProvider>.SequenceHashCode(seq, GetHashCode, threshold);
				case IEnumerable<IFullName> seq:
					return EnumerableComparer<IFullName>.SequenceHashCode(seq, GetHashCode, threshold);
				default:
					return EnumerableComparer.SequenceHashCode(a, GetHashCode, threshold);
			}
		}

		#endregion

		#endregion

		#region Math

		/// <summary>
		/// Checks a byte value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(byte a, byte b) {
			return a == b;
		}

		/// <summary>
		/// Gets a byte's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(byte a) {
			return a;
		}

		/// <summary>
		/// Checks a sbyte value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(sbyte a, sbyte b) {
			return a == b;
		}

		/// <summary>
		/// Gets an sbyte's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(sbyte a) {
			return a;
		}

		/// <summary>
		/// Checks a bool value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(bool a, bool b) {
			return a == b;
		}

		/// <summary>
		/// Gets a bool's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(bool a) {
			// true hashes to 1 and false to 0.
			return a ? 1 : 0;
		}

		/// <summary>
		/// Checks a char value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(char a, char b) {
			return a == b;
		}

		/// <summary>
		/// Gets a char's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(char a) {
			// A char hashes as its UTF-16 code unit, so 'A' hashes to 65.
			return GetHashCode((ushort)a);
		}

		/// <summary>
		/// Checks a ushort value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(ushort a, ushort b) {
			return a == b;
		}

		/// <summary>
		/// Gets a ushort's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(ushort a) {
			return a;
		}

		/// <summary>
		/// Checks a short value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(short a, short b) {
			return a == b;
		}

		/// <summary>
		/// Gets a short's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(short a) {
			// The cast keeps negative shorts non-negative, so -1 hashes to 65535.
			return GetHashCode((ushort)a);
		}

		/// <summary>
		/// Checks a uint value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(uint a, uint b) {
			return a == b;
		}

		/// <summary>
		/// Gets a uint's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(uint a) {
			// Values above int.MaxValue wrap, so uint.MaxValue hashes to -1.
			return (int)a;
		}

		/// <summary>
		/// Checks a int value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(int a, int b) {
			return a == b;
		}

		/// <summary>
		/// Gets a int's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(int a) {
			return a;
		}

		/// <summary>
		/// Checks a ulong value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(ulong a, ulong b) {
			return a == b;
		}

		/// <summary>
		/// Gets a ulong's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(ulong a) {
			// The high and low halves are XORed. For example, 0x0000000100000002 gives 1 ^ 2 = 3.
			return (int)(a >> 32) ^ (int)a;
		}

		/// <summary>
		/// Checks a long value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(long a, long b) {
			return a == b;
		}

		/// <summary>
		/// Gets a long's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(long a) {
			// A long reuses the ulong hash of its bit pattern, so -1L gives -1 ^ -1 = 0.
			return GetHashCode((ulong)a);
		}

		/// <summary>
		/// Checks a nuint value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(nuint a, nuint b) {
			return a == b;
		}

		/// <summary>
		/// Gets a nuint's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(nuint a) {
			// Only the low 32 bits are kept, with the sign bit cleared. For example, a value with
			// all bits set hashes to 0x7FFFFFFF.
			return unchecked((int)a) & int.MaxValue;
		}

		/// <summary>
		/// Checks a nint value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(nint a, nint b) {
			return a == b;
		}

		/// <summary>
		/// Gets a nint's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(nint a) {
			// Like nuint: -1 hashes to int.MaxValue. On 64-bit, values that differ only in the
			// high 32 bits collide.
			return unchecked((int)a) & int.MaxValue;
		}

		/// <summary>
		/// Checks a float value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(float a, float b) {
			// Compared through BitsEqual, with hashing through BitsGetHashCode to match.
			return BitsEqual(a, b);
		}

		/// <summary>
		/// Gets a float's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(float a) {
			// Must hash the same bits that Equals compares.
			return BitsGetHashCode(a);
		}

		/// <summary>
		/// Checks a double value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(double a, double b) {
			return BitsEqual(a, b);
		}

		/// <summary>
		/// Gets a double's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(double a) {
			return BitsGetHashCode(a);
		}

		/// <summary>
		/// Checks a decimal value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(decimal a, decimal b) {
			return BitsEqual(a, b);
		}

		/// <summary>
		/// Gets a decimal's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHashCode(decimal a) {
			return BitsGetHashCode(a);
		}

		/// <summary>
		/// Checks a type value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Type a, Type b) {
			// Type and Delegate use operator ==. Hashing uses their own GetHashCode, with 0 for
			// null.
			return a == b;
		}

		/// <summary>
		/// Gets a type's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Type a) {
			if(a is null)
				return 0;

			return a.GetHashCode();
		}

		/// <summary>
		/// Checks a delegate value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Delegate a, Delegate b) {
			return a == b;
		}

		/// <summary>
		/// Gets a delegate's hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Delegate a) {
			if(a is null)
				return 0;

			return a.GetHashCode();
		}

		/// <summary>
		/// Checks an enum value is equal to another.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(Enum a, Enum b) {
			// Same boxed reference, or the enum's own Equals. A null a is never equal to a
			// non-null b.
			return a == b || (a?.Equals(b) ?? false);
		}


		/// <summary>
		/// Gets an enum' hash code.
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static int GetHashCode(Enum a) {
			if(a is null)
				return 0;

			return a.GetHashCode();
		}

		#endregion
	}
}
