/*
 * Partial wrapper around a runtime dependent handle, which keeps secondary alive while primary is
 * reachable without itself keeping primary alive. SetPrimary and SetSecondary do not retarget in
 * place: each builds a new handle carrying the target it keeps, frees the old one, and assigns the
 * new one in a finally, so the struct holds the new handle even if Free throws.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Hosting;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace ObmeLia.Buffers
{
    internal partial struct DependentHandle
    {
        [SecuritySafeCritical]
        private unsafe void* handle;

        public DependentHandle(object primary, object? secondary) => this = new System.Runtime.CompilerServices.DependentHandle(primary, secondary);

        public void SetPrimary(object value)
        {
            GetPrimaryAndSecondary(out _, out var oldsec);

            var h = new DependentHandle(value, oldsec);
            try
            {
                Free();
            }
            finally
            {
                this = h;
            }
        }

        public void SetSecondary(object? value)
        {
            var h = new DependentHandle(GetPrimary(), value);

            try
            {
                Free();
            }
            finally
            {
                this = h;
            }
        }
    }
}
