/*
 * Keeps a process-wide stack of EventHandler callbacks and runs them all when the AppDomain
 * unloads or the process exits. The static constructor creates the single instance, which
 * subscribes one method to both events. AddHandler pushes under a shared lock, and the unload
 * handler enumerates under the same lock. A serializable exception type with only standard
 * constructors is declared alongside.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
internal class ModuleUninitializer : Stack
{
    /// <summary>
    /// Shared by AddHandler and SingletonDomainUnload, so no handler can be pushed while the stack
    /// is being enumerated.
    /// </summary>
    private static object @lock = new object();

    internal static ModuleUninitializer _ModuleUninitializer;
    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
        var lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            // The ref overload sets lockTaken only once the lock is really held, so the finally
            // block releases it only in that case.
            Monitor.Enter(@lock, ref lockTaken);
            // Prepares the delegate for a constrained execution region before it is stored, ahead
            // of shutdown.
            RuntimeHelpers.PrepareDelegate(handler);
            this.Push(handler);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
        _ModuleUninitializer = new ModuleUninitializer();
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
        EventHandler handler = this.SingletonDomainUnload;
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
        var lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref lockTaken);
            var enumerator = this.GetEnumerator();
            try
            {
                // A Stack enumerates from top to bottom, so handlers run newest first. If one
                // handler throws, the loop ends, but the finally blocks still dispose the
                // enumerator and release the lock.
                while (enumerator.MoveNext())
                {
                    ((EventHandler)enumerator.Current).Invoke(source, arguments);
                }
            }
            finally
            {
                var enumerator2 = enumerator as IDisposable;
                if (enumerator2 != null)
                {
                    enumerator2.Dispose();
                }
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }
}

[Serializable]
internal class OpenMPWithMultipleAppdomainsException : Exception
{
    protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

    public OpenMPWithMultipleAppdomainsException()
    {
    }
}
}
