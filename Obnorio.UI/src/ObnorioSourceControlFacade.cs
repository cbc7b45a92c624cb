using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// The version control calls of the commands: the workspace that maps a local path, its pending
    /// changes, and undoing them once the user confirms.
    /// </summary>
    public class ObnorioSourceControlFacade
    {
        public Workspace GetWorkspace(string localPath)
        {
            WorkspaceInfo info = Workstation.Current.GetLocalWorkspaceInfo(localPath);

            if (info == null)
            {
                throw new InvalidOperationException(string.Format("No workspace maps this path ({0}).", localPath));
            }

            return info.GetWorkspace(TeamFoundationServerFactory.GetServer(info.ServerUri.ToString()));
        }

        public IList<IPendingChangeInfo> GetPendingChanges(string localPath, RecursionType recursion)
        {
            return Describe(GetWorkspace(localPath).GetPendingChanges(localPath, recursion));
        }

        /// <summary>
        /// Fills the changes under every path to query and asks for them to be undone; nothing is
        /// undone until the view confirms. Each path's changes are then undone once, in the
        /// workspace that they were read from.
        /// </summary>
        public void Undo(IPendingChanges pendingChanges)
        {
            List<IPendingChangeInfo> changes = new List<IPendingChangeInfo>();
            List<Action> undoActions = new List<Action>();

            foreach (string localPath in pendingChanges.LocalPathsToQuery)
            {
                Workspace workspace = GetWorkspace(localPath);
                PendingChange[] pathChanges = workspace.GetPendingChanges(localPath, RecursionType.Full);

                if (pathChanges.Length > 0)
                {
                    changes.AddRange(Describe(pathChanges));
                    undoActions.Add(() => workspace.Undo(pathChanges));
                }
            }

            pendingChanges.Changes = changes;

            pendingChanges.ConfirmOperation = true;
            pendingChanges.ConfirmMessage = string.Format("Undo these {0} pending changes?", pendingChanges.Changes.Count);
            pendingChanges.CommandToRunIfOperationIsConfirmed = delegate(IPendingChanges view, bool confirmed)
            {
                if (confirmed)
                {
                    undoActions.ForEach(undo => undo());
                }
            };
        }

        private static List<IPendingChangeInfo> Describe(IEnumerable<PendingChange> changes)
        {
            return changes.Select(change => (IPendingChangeInfo)new PendingChangeInfo(change)).ToList();
        }

        public static byte[] GetMD5HashForString(string input, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(encoding.GetBytes(input));
            }
        }

        /// <summary>
        /// The bytes as lower-case hex.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();

            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }
    }
}
