using System;
using System.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// TypeDefs match on name and namespace all the way up the declaring-type chain. For top-level
    /// types, the modules must also match.
    /// </summary>
    sealed class TypeDefEqualityComparer : EqualityComparerBase<TypeDef>
    {
        public static readonly TypeDefEqualityComparer Default = new TypeDefEqualityComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        TypeDefEqualityComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(TypeDef value, TypeDef comparand)
        {
            return StaticEquals(value, comparand);
        }

        public static bool StaticEquals(TypeDef value, TypeDef comparand)
        {
            if (ReferenceEquals(value, comparand))
                return true;

            if (value is null || comparand is null)
                return false;

            if (!NameEqualityComparer.Equals(value.Name, comparand.Name))
                return false;

            if (!NameEqualityComparer.Equals(value.Namespace, comparand.Namespace))
                return false;

            var dtValue = value.DeclaringType;
            var dtComparand = comparand.DeclaringType;
            // One nested type and one top-level type are never equal.
            if ((dtValue is null) != (dtComparand is null))
                return false;

            if (dtValue is not null)
            {
                // This recurses up the chain of declaring types. Only the outermost type compares
                // modules.
                return StaticEquals(dtValue, dtComparand);
            }
            else
            {
                return ModuleEqualityComparer.Equals(value.Module, comparand.Module, false);
            }
        }

        /// <summary>
        /// This gives the same result as StaticEquals, with the nested-versus-top-level checks done
        /// in a different order.
        /// </summary>
        public static bool StaticEquals0(TypeDef value, TypeDef comparand)
        {
            if (ReferenceEquals(value, comparand))
                return true;

            if (value is null || comparand is null)
                return false;

            if (!NameEqualityComparer.Equals(value.Name, comparand.Name))
                return false;

            if (!NameEqualityComparer.Equals(value.Namespace, comparand.Namespace))
                return false;

            var dtValue = value.DeclaringType;
            var dtComparand = comparand.DeclaringType;
            if (dtValue is null)
            {
                return dtComparand is null && ModuleEqualityComparer.Equals(value.Module, comparand.Module, false);
            }
            else if (dtComparand is null)
            {
                return false;
            }

            return StaticEquals(dtValue, dtComparand);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(TypeDef type)
        {
            if (type is null)
                return 0;

            string name = UTF8String.ToSystemStringOrEmpty(type.Name);
            string fullNamespace = UTF8String.ToSystemStringOrEmpty(type.Namespace);

            // The hash uses only name, namespace and the nested flag. It does not include the
            // module or the declaring chain, so it is consistent with StaticEquals.
            return (((int)StringHash.ComputeHash(8U, name) * 397 ^ (int)StringHash.ComputeHash(8U, fullNamespace)) * 397 ^ (type.DeclaringType == null).GetHashCode());
        }
    }
}
