/*
 * Offers query formatting, either as a returned string or through an editor's state, and selection
 * of a stored query for an editor.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business.Interfaces
{
    public interface IWorkItemQueryEditorFacade
    {
        string FormatQuery(string query);
        void FormatQuery(IWorkItemQueryAnalyzer editor);
        void SelectQuery(IWorkItemQueryAnalyzer editor, StoredQuery query);
    }
}
