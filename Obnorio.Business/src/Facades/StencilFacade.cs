/*
 * Creates a work item from a saved stencil. It loads the stencil by name, connects to the
 * stencil's server, and passes the stencil's team project and first work item type to
 * Stencil.CreateWorkItem. An unknown name throws InvalidOperationException.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Obnorio.Business.Interfaces;

namespace Obnorio.Business.Facades
{
    /// <summary>
    /// Describes the StencilFacade class.
    /// </summary>
    [Serializable]
    public class StencilFacade
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StencilFacade()
        {
        }

        /// <summary>
        /// Returns <see cref="T:WorkItem"/>.
        /// </summary>
        /// <param name="stencilName">The <see cref="T:string"/> stencilName.</param>
        public WorkItem CreateWorkItemFromStencil(string stencilName)
        {
            ObnorioPreferenceManager manager = new ObnorioPreferenceManager();
            Stencil stencil = manager.LoadStencil(stencilName);

            if (stencil == null)
            {
                throw new InvalidOperationException(string.Format("Unknown stencil name ({0}).", stencilName));
            }

            TfsUtility tfs = new TfsUtility(stencil.ServerName);

            // Only the first work item type is used. StencilEditorFacade.Save stores exactly one.
            return stencil.CreateWorkItem(tfs.GetTeamProject(stencil.TeamProjectName), stencil.WorkItemTypes[0]);
        }
    }
}
