/*
 * Settable state for editing one stencil: two name properties, an initialization flag, a server,
 * project and work item type each paired with its option list, and per-field editors.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface IStencilEditor
    {
        bool IsInitializing { get; set; }
        string StencilName { get; set; }
        string StencilNameOriginal { get; set; }
        IList<KeyValuePair<string,string>> Servers { get; set; }
        string ServerName { get; set; }
        IList<string> Projects { get; set; }
        string TeamProjectName { get; set; }
        IList<string> WorkItemTypes { get; set; }
        string WorkItemType { get; set; }
        IList<IStencilFieldEditor> Fields { get; set; }
    }
}
