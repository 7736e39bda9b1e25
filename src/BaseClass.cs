/*
 * Dispose pattern base: explicit Dispose calls Dispose(true) and skips finalization, while the
 * finalizer calls Dispose(false).
 */
using System;

namespace ValteTia
{
    public abstract class BaseClass : IDisposable
    {
        protected bool Disposed;

        protected abstract void Dispose(bool Disposing);

        ~BaseClass()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
