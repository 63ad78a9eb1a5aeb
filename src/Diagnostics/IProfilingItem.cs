/*
 * Exposes one read-only node of a profiling tree: its name and sub-items, elapsed time, processed
 * and total step counts, and running estimates of remaining time and average step duration.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IProfilingItem
    {
        string Name { get; }
        IEnumerable<IProfilingItem> SubItems { get; }
        TimeSpan ElapsedTime { get; }
        TimeSpan RealtimeEta { get; }
        TimeSpan RealtimeAvgStepDuration { get; }
        int TotalSteps { get; }
        int ProcessedSteps { get; }
    }
}
