/*
 * Builds one-line progress text for a profiling tree and passes it to a callback, at most once per
 * 1850 ms. RenderStatus ignores which item triggered it and always formats from the root.
 * FormatStatus follows the last child at each level down to the newest leaf.
 */
using System;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class StatusRenderer : IStatusRenderer
    {
        private const double MinimumNotificationIntervalMilliseconds = 1850.0;

        private readonly Action<string> _reportStatus;
        private readonly IProfilingItem _rootItem;
        /// <summary>
        /// MinValue makes the first call always produce output.
        /// </summary>
        private DateTime _timeOfLastOutput = DateTime.MinValue;

        public StatusRenderer(IProfilingItem rootItem, Action<string> reportStatus)
        {
            _rootItem = rootItem;
            // A null callback becomes a no-op, so RenderStatus never needs to check for it.
            _reportStatus = reportStatus ?? (_ => { });
        }

        void IStatusRenderer.RenderStatus(IProfilingItem profilingItem)
        {
            var timeNow = DateTime.Now;
            if (_rootItem != null && (timeNow - _timeOfLastOutput).TotalMilliseconds >= MinimumNotificationIntervalMilliseconds)
            {
                _reportStatus(FormatStatus(_rootItem));
                _timeOfLastOutput = timeNow;
            }
        }

        private string FormatStatus(IProfilingItem profilingItem)
        {
            // Only the last child, the most recently created one, is followed; earlier siblings
            // never appear in the status.
            var lastChildItem = profilingItem.SubItems.LastOrDefault();

            var statusSuffix = "...";
            if (lastChildItem != null)
            {
                statusSuffix = FormatStatus(lastChildItem);
            }
            else if (profilingItem.TotalSteps > 0)
            {
                // A leaf with steps shows "3/10 - eta: … avg: …" while steps remain, and "step
                // N..." once processed steps reach the total. It returns here, so its name is
                // joined by a space, not " / ".
                statusSuffix = profilingItem.TotalSteps > profilingItem.ProcessedSteps
                    ? string.Format("{0}/{1} - {2} {3}",
                        profilingItem.ProcessedSteps,
                        profilingItem.TotalSteps,
                        $"eta: {profilingItem.RealtimeEta.ToFriendlyString()}",
                        $"avg: {profilingItem.RealtimeAvgStepDuration.ToFriendlyString()}")
                    : $"step {profilingItem.ProcessedSteps}...";

                return string.Format("{0} {1}", profilingItem.Name, statusSuffix);
            }

            // Non-root names are joined with " / ", and the root's own name is left out. For
            // example, root → Import → Products at 3/10 gives "Import / Products 3/10 - eta: …
            // avg: …".
            if (!profilingItem.Equals(_rootItem))
            {
                return string.Format("{0} / {1}", profilingItem.Name, statusSuffix);
            }

            return statusSuffix;
        }
    }
}
