/*
 * Read-only view of one pending version-control change, with its file, path and change
 * descriptions.
 */
using System.IO;
using Obnorio.Business;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Obnorio.UI.Interfaces
{
    public interface IPendingChangeInfo
    {
        bool IsFileModified { get; }

        PendingChange Change { get; }

        string FileName { get; }

        string Path { get; }

        string ChangeDescription { get; }

        /// <summary>
        /// One change may carry several types.
        /// </summary>
        string[] ChangeTypes { get; }
    }
}
