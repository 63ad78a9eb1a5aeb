/*
 * Writes a profiling tree as indented text, one line per item, walking children depth-first with
 * one tab per level. Each line shows the item's name with its elapsed time, its step count, or an
 * n/a marker.
 */
using System.IO;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class ReportRenderer : IReportRenderer
    {
        private const int IgnoreStepsUpUntil = 1;

        public void RenderReport(IProfilingItem rootItem, TextWriter writer)
        {
            RenderItem(rootItem, writer);
        }

        private static void RenderItem(IProfilingItem item, TextWriter writer, int level = 0)
        {
            writer.Write(new string('\t', level));
            // The root (level 0) and its direct children (level 1) never show step counts. A
            // level-2 item with 5 steps prints "Name [5] time". An item that ran for no time at
            // all prints "[n/a]".
            if (item.TotalSteps > 0 && level > IgnoreStepsUpUntil)
            {
                writer.WriteLine("{0} [{1}] {2}", item.Name, item.TotalSteps, item.ElapsedTime.ToFriendlyString());
            }
            else if (item.ElapsedTime.Equals(System.TimeSpan.Zero))
            {
                writer.WriteLine("{0} [n/a]", item.Name);
            }
            else
            {
                writer.WriteLine("{0} {1}", item.Name, item.ElapsedTime.ToFriendlyString());
            }

            foreach (var subItem in item.SubItems)
            {
                RenderItem(subItem, writer, level + 1);
            }
        }
    }
}
