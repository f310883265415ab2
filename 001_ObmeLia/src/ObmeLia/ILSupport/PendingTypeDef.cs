/*
 * Pairs a placeholder TypeDef, or only a reference for lookups, with the file name, position and
 * kind byte it was recorded with. The static Converter and IsNull cast a base-class key to this
 * class, so they need keys built here.
 */
using dnlib.DotNet;
using System.Runtime.CompilerServices;
using SC = System.Converter<ObmeLia.ILSupport.PendingTypeDefKey, dnlib.DotNet.TypeDef>;

namespace ObmeLia.ILSupport
{
    internal sealed class PendingTypeDef : PendingTypeDefKey, IPending, IPendingLog
    {
        public static readonly SC Converter;

        /// <summary>
        /// The placeholder definition; null for an entry built from a reference only to look one up.
        /// </summary>
        public readonly TypeDef? Value;
        public readonly byte Kind;
        Position position;

        public string FileName { get; }

        /// <summary>
        /// Returned by reference so callers can change the stored position in place instead of
        /// copying it back.
        /// </summary>
        public ref Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref position;
        }

        /// <summary>
        /// Falls back to the base-class key when the entry was built from a reference only.
        /// </summary>
        public ITypeDefOrRef ValueOrKey
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Value ?? Key;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingTypeDef(ITypeDefOrRef key) : base(key) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingTypeDef(TypeDef value) : base(value)
        {
            this.Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingTypeDef(TypeDef value, string fileName, Position position, TypeDefKind kind = TypeDefKind.None) : base(value)
        {
            this.Value = value;
            FileName = fileName;
            Position = position;
            // Stored as a byte; the two shorter constructors leave Kind at 0 and FileName null.
            Kind = (byte)kind;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsNull(PendingTypeDefKey p) => ((PendingTypeDef)p).Value == null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TypeDef GetValue(PendingTypeDefKey p) => ((PendingTypeDef)p).Value;

        static PendingTypeDef()
        {
            Converter = new SC(GetValue);
        }
    }
}
