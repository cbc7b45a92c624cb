/*
 * Settable team project name, the list of project names, and the server they belong to.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface ITeamProjectChooser
    {
        string TeamProjectName { get; set; }
        IList<string> Projects { get; set; }
        string ServerName { get; set; }
    }
}
