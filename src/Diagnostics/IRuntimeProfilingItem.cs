/*
 * Adds live recording to a profiling item. It creates named sub-items with an optional step count,
 * times actions or functions, and counts steps.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IRuntimeProfilingItem : IProfilingItem
    {
        IRuntimeProfilingItem CreateSubItem(string name, int stepcount = 0);

        void Monitor(Action action);

        void MonitorStep(Action action);

        T Monitor<T>(Func<T> function);

        T MonitorStep<T>(Func<T> function);

        void Step();
    }
}
