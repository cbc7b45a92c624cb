/*
 * Bundles the state a query editor works on: server, query text, result work items, projects and
 * current stored query.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business.Interfaces
{
    public interface IWorkItemQueryAnalyzer
    {
        string ServerName { get; set; }
        string QueryText { get; set; }
        WorkItemCollection QueryResults { get; set; }
        ProjectCollection Projects { get; set; }
        StoredQuery CurrentQuery { get; set; }
    }
}
