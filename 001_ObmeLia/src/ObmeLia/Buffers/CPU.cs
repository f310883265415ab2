/*
 * Reports this process's CPU usage from a Windows "% Processor Time" performance counter, created
 * once in the static constructor and sampled on each Usage read through NextValue.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ObmeLia.Buffers
{
    internal static class CPU
    {
        static CPU()
        {
            var p = Process.GetCurrentProcess();
            try
            {
                C = new PerformanceCounter("Process", "% Processor Time", p.ProcessName);
            }
            finally
            {
                p.Close();
            }
        }

        public static float Usage
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => C.NextValue();
        }

        static readonly PerformanceCounter C;
    }
}
