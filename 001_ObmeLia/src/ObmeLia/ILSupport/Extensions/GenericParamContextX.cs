/*
 * Keeps one default-constructed dnlib GenericParamContext in a static field and hands it out, so
 * callers get an empty generic context without building one each time.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Collections.Generic;

namespace ObmeLia.ILSupport.Extensions
{
    public static class GenericParamContextX
    {
        #region Default

        private static readonly GenericParamContext _Default = new();

        public static GenericParamContext Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _Default;
        }

        #endregion Default
    }
}
