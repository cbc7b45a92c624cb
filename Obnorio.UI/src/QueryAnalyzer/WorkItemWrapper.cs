/*
 * Holds a work item for a list and gives its display text as "Title (Id)", for example "Fix login
 * (42)", or a fixed placeholder when there is no item.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.UI.QueryAnalyzer
{
    /// <summary>
    /// A work item as the link editor lists it.
    /// </summary>
    public class WorkItemWrapper
    {
        public WorkItemWrapper(WorkItem item)
        {
            Item = item;
        }

        public WorkItem Item { get; private set; }

        /// <summary>
        /// Static, so a null item can still be formatted. The instance ToString passes its Item
        /// here.
        /// </summary>
        public static string ToString(WorkItem item)
        {
            if (item == null)
            {
                return "(no source work item specified)";
            }

            return string.Format("{0} ({1})", item.Title, item.Id);
        }

        public override string ToString()
        {
            return ToString(Item);
        }
    }
}
