/*
 * Describes a work item picker's settable state: selected items, item types, team project and
 * server names.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface IWorkItemChooser
    {
        IList<string> SelectedWorkItems { get; set; }

        IList<string> WorkItemTypes { get; set; }

        string TeamProjectName { get; set; }

        string ServerName { get; set; }
    }
}
