using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ObmeLia.Collections.Hashing;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Pending reference from source to a data label. Cite holds the citing object, often a
    /// FieldDef.
    /// </summary>
    public struct RvaDataRef : IPending, IPendingLog
    {
        public string Label;
        public object Cite;
        
        string fileName;
        Position position;
        public string FileName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => fileName;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => fileName = value;
        }

        public ref Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), UnscopedRef]
            get => ref position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRef(string label, object cite, string fileName, in Position position)
        {
            Label = label;
            Cite = cite;
            this.fileName = fileName;
            this.position = position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRef(string label, object cite, string fileName, Position position)
            : this(label, cite, fileName, in position)
        {
        }
    }

    public sealed class RvaDataRefEqualityComparer :
        Comparison.Equality.Generic.EqualityComparerBase<RvaDataRef, RvaDataRefEqualityComparer>
    {
        readonly dnlib.DotNet.ModuleDef source;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRefEqualityComparer() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRefEqualityComparer(dnlib.DotNet.ModuleDef source) => this.source = source;

        [SkipLocalsInit]
        public override bool Equals(RvaDataRef value, RvaDataRef comparand)
        {
            // References with the same cite object are equal. Different non-field cites are never
            // equal.
            object cite = value.Cite, otherCite = comparand.Cite;
            if (cite == otherCite)
                return true;

            if (!(cite is dnlib.DotNet.FieldDef) || !(otherCite is dnlib.DotNet.FieldDef))
                return false;

            // Fields match by signature across modules: type scope, modifiers and array bounds are
            // ignored, while the declaring type is compared.
            var comparer = new dnlib.DotNet.SigComparer(dnlib.DotNet.SigComparerOptions.DontCompareTypeScope | dnlib.DotNet.SigComparerOptions.CompareMethodFieldDeclaringType | dnlib.DotNet.SigComparerOptions.TypeRefCanReferenceGlobalType | dnlib.DotNet.SigComparerOptions.PrivateScopeFieldIsComparable | dnlib.DotNet.SigComparerOptions.IgnoreModifiers | dnlib.DotNet.SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes, source);
            return comparer.Equals((dnlib.DotNet.FieldDef)cite, (dnlib.DotNet.FieldDef)otherCite);
        }

        [SkipLocalsInit]
        public override int GetHashCode(RvaDataRef value)
        {
            uint hash = 0;
            object cite = value.Cite;
            if (cite != null)
            {
                // Non-field cites use identity hashing, which matches the reference-equality rule
                // in Equals.
                if (!(cite is dnlib.DotNet.FieldDef field))
                    return RuntimeHelpers.GetHashCode(cite);

                // Mixes only names, namespaces and whether the type is nested, so it stays
                // consistent with the loose signature comparison above.
                hash = StringHash.ComputeHash(8, Comparison.Equality.Generic.NameComparer.ToComparableValue(field.Name));
                if ((cite = field.DeclaringType) != null)
                {
                    var type = (dnlib.DotNet.TypeDef)cite;
                    return ((((int)hash * 1610612741)
                        ^ (int)StringHash.ComputeHash(8, Comparison.Equality.Generic.NameComparer.ToComparableValue(type.Name)))
                        * 1610612741
                        ^ (int)StringHash.ComputeHash(8, Comparison.Equality.Generic.NameComparer.ToComparableValue(type.Namespace)))
                        * 1610612741
                        ^ (type.DeclaringType == null ? 1 : 0);
                }
            }

            return (int)hash;
        }
    }
}
