/*
 * Wraps one version control pending change and derives, from its local item path and change-type
 * flags, what a change list shows: the file name, the folder, whether the change is an edit, and
 * the change types as text and as an array.
 */
using System;
using Microsoft.TeamFoundation.VersionControl.Client;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// One pending change, described by its local item.
    /// </summary>
    public class PendingChangeInfo : IPendingChangeInfo
    {
        public PendingChangeInfo(PendingChange change)
        {
            Change = change;
        }

        public PendingChange Change { get; private set; }

        public bool IsFileModified
        {
            // True whenever the Edit flag is among the flags, so an "Edit, Rename" change counts
            // as modified too.
            get { return (Change.ChangeType & ChangeType.Edit) == ChangeType.Edit; }
        }

        public string FileName
        {
            get { return System.IO.Path.GetFileName(Change.LocalItem); }
        }

        public string Path
        {
            get { return System.IO.Path.GetDirectoryName(Change.LocalItem); }
        }

        /// <summary>
        /// The change types joined, for example "Edit, Rename".
        /// </summary>
        public string ChangeDescription
        {
            get { return Change.ChangeType.ToString(); }
        }

        public string[] ChangeTypes
        {
            // Splits the flags enum's text on ", ", so "Edit, Rename" gives two entries and a
            // single flag gives one.
            get { return ChangeDescription.Split(new[] { ", " }, StringSplitOptions.None); }
        }
    }
}
