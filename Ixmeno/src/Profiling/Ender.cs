/*
 * Ends a profiler's measurement on End or Dispose, so a using block can bound the profiled span.
 */
using System;

namespace Ixmeno.Profiling;

public class Ender : IDisposable
{
    private Profiler profiler;

    public Ender(Profiler profiler)
    {
        this.profiler = profiler;
    }
    public void End()
    {
        profiler.End();
    }

    #region IDisposable Members

    void IDisposable.Dispose()
    {
        End();
    }

    #endregion
}
