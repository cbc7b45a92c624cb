using System.Windows.Forms;
using Obnorio.UI.Interfaces;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Obnorio.UI.Commands
{
    public class UndoChangesCommand : ObnorioCommandBase
    {    
       public UndoChangesCommand(ObnorioRequest request, IObnorioUI ui)
        : base(request, ui)
        {
        }

        protected override string CompletedMessage
        {
            get 
            {
                return "Completed: Undo";
            }
        }
        
        /// <summary>
        /// Only File and Folder parameters are queried; with none, nothing runs and no dialog
        /// appears.
        /// </summary>
        protected override void DoWork()
        {
            using (PendingChangesViewer pendingChangesViewer = new PendingChangesViewer())
            {
                // build list of files to query based on the requested items
                foreach (RequestParameter item in Request.Parameters)
                {
                    if (item.ParameterType == "Folder" ||
                       item.ParameterType == "File")
                    {
                        pendingChangesViewer.LocalPathsToQuery.Add(item.Value);
                    }
                }

                // if there are paths, then run the query
                if (pendingChangesViewer.LocalPathsToQuery.Count > 0)
                {
                    ObnorioSourceControlFacade sourceControlFacade = new ObnorioSourceControlFacade();

                    // Undo fills Changes on the viewer; a null or empty result ends the command
                    // without showing any window.
                    sourceControlFacade.Undo(pendingChangesViewer);

                    // don't show window if there are no changes
                    if ((pendingChangesViewer.Changes == null) ||
                        (pendingChangesViewer.Changes.Count == 0))
                    {
                        return;
                    }

                    // show the main window if it is open
                    BringMainWindowToFront();

                    // finally, show this dialog box
                    pendingChangesViewer.BringToFront();
                    // Blocks until the user closes the dialog; the using block disposes the viewer
                    // afterwards.
                    pendingChangesViewer.ShowDialog();                    
                }
            }
        }             
    }
}
