/*
 * Answers a request for the source-control status of one folder by writing an XML response file
 * next to the request file. DoWork takes the first "Folder" parameter and checks that it is mapped
 * and exists. It then queries the folder's direct children on the server and matches each against
 * the folder's pending changes by server path. Each child becomes a FileSystemItem element with
 * one or more StatusValue children. If the folder is unmapped, missing or has no server items, a
 * short response with IsInWorkspace="false" is written instead, under the same hashed file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Obnorio.UI.Commands
{
    public class QueryDirectoryStatusCommand : ObnorioCommandBase
    {
        protected QueryDirectoryStatusCommand() { }

        public QueryDirectoryStatusCommand(ObnorioRequest request, Interfaces.IObnorioUI ui) : base(request, ui) { }

        /// <summary>
        /// Empty message, and both Show flags below return false, so the command runs without
        /// user-visible notices.
        /// </summary>
        protected override string CompletedMessage
        {
            get
            {
                return string.Empty;
            }
        }

        protected override void DoWork()
        {
            string firstFolder = this.GetFirstFolder();

            if (firstFolder == null) return;

            var sourceControlFacade = new ObnorioSourceControlFacade();

            // Checked before GetWorkspace so an unmapped or deleted folder gets the "false"
            // response instead of a workspace lookup.
            if (Workstation.Current.IsMapped(firstFolder) == false || Directory.Exists(firstFolder) == false)
            {
                this.WriteResponseNotInAWorkspace(firstFolder);
                return;
            }

            var workspace =
                sourceControlFacade.GetWorkspace(firstFolder);

            // OneLevel with DeletedState.Any returns the folder itself plus its immediate
            // children, deleted ones included.
            var items = workspace.VersionControlServer.GetItems(new ItemSpec(firstFolder, RecursionType.OneLevel), 
                VersionSpec.Latest, DeletedState.Any, ItemType.Any, false);

            // A folder with no server items is reported the same way as one outside any workspace.
            if (items == null || items.Items.Length == 0)
            {
                this.WriteResponseNotInAWorkspace(firstFolder);
                return;
            }

            var changes = sourceControlFacade.GetPendingChanges(firstFolder, RecursionType.OneLevel);

            var xmldoc = new XmlDocument();
            xmldoc.LoadXml("<ObnorioResponse />");
            xmldoc.DocumentElement.SetAttribute("RequestTicks", this.Request.Ticks.ToString());
            xmldoc.DocumentElement.SetAttribute("QueriedDirectory", firstFolder);
            xmldoc.DocumentElement.SetAttribute("IsInWorkspace", "true");

            // The "." element stands for the queried folder; every child item is appended beneath
            // it, not directly under the root.
            var parentElement = xmldoc.CreateElement("FileSystemItem");
            parentElement.SetAttribute("ItemType", "Directory");
            parentElement.SetAttribute("Name", ".");

            xmldoc.DocumentElement.AppendChild(parentElement);

            // Used to recognise the folder's own entry among the results, compared
            // case-insensitively like all server paths here.
            string queriedServerItem = workspace.GetServerItemForLocalItem(firstFolder);
            
            foreach (Item item in items.Items)
            {
                // The one-level query returns the queried folder too; the "." element stands for it.
                if (string.Compare(item.ServerItem, queriedServerItem, true) == 0) continue;

                var matchedChange = this.FindPendingChange(changes, item);

                if (matchedChange == null)
                {
                    this.WriteFileSystemItemNoChanges(parentElement, item, workspace);
                }
                else
                {
                    this.WriteFileSystemItemWithChanges(parentElement, matchedChange, item);
                }
            }

            // The response is only written after every item is added, so a reader never sees a
            // partial document from this path.
            xmldoc.Save(this.GetResponseFilename(firstFolder));
        }

        /// <summary>
        /// Takes the name from the pending change, not from the server item, and writes one
        /// StatusValue per change type; an empty ChangeTypes list leaves the element with no
        /// status.
        /// </summary>
        private void WriteFileSystemItemWithChanges(XmlElement parentElement, Interfaces.IPendingChangeInfo change,
            Item item)
        {
            var element = parentElement.OwnerDocument.CreateElement("FileSystemItem");
            element.SetAttribute("ItemType", item.ItemType == ItemType.Folder ? "Directory" : "File");
            element.SetAttribute("Name", change.FileName);

            parentElement.AppendChild(element);
            
            foreach (string changeType in change.ChangeTypes)
            {
                this.WriteStatusValue(element, changeType);
            }
        }

        private void WriteStatusValue(XmlElement parentElement, string changeType)
        {
            // AppendChild returns the node it appended, so the cast gives back the new StatusValue
            // element.
            var valueElement = parentElement.AppendChild(parentElement.OwnerDocument.CreateElement("StatusValue")) as XmlElement;

            valueElement.SetAttribute("Value", changeType);
        }

        private void WriteFileSystemItemNoChanges(XmlElement parentElement, Item item, Workspace workspace)
        {
            // The name comes from the local path mapped to the server item, e.g. a server item
            // ending in "/Foo.cs" mapped locally yields "Foo.cs".
            var localPath = workspace.GetLocalItemForServerItem(item.ServerItem);
            var fileName = new FileInfo(localPath).Name;

            var element = parentElement.OwnerDocument.CreateElement("FileSystemItem");
            element.SetAttribute("ItemType", item.ItemType == ItemType.Folder ? "Directory" : "File");
            element.SetAttribute("Name", fileName);

            parentElement.AppendChild(element);

            WriteStatusValue(element, "NoChanges");
        }

        /// <summary>
        /// Linear scan returning the first change whose server path equals the item's, ignoring
        /// case, or null when none match; changes must not be null.
        /// </summary>
        public Interfaces.IPendingChangeInfo FindPendingChange(IList<Interfaces.IPendingChangeInfo> changes, Item findChangeForThisItem)
        {
            foreach (var change in changes)
            {
                if (string.Compare(change.Change.ServerItem, findChangeForThisItem.ServerItem, true) == 0)
                {
                    return change;
                }                    
            }

            return null;
        }

        private void WriteResponseNotInAWorkspace(string folderName)
        {
            string finalPath = this.GetResponseFilename(folderName);

            var builder = new StringBuilder();
            builder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            // SecurityElement.Escape is needed here because the attribute is built by string
            // formatting, whereas the XmlDocument path escapes values itself.
            builder.AppendLine(string.Format("<ObnorioResponse RequestTicks=\"{0}\" QueriedDirectory=\"{1}\" IsInWorkspace=\"false\" />",
                                         this.Request.Ticks, SecurityElement.Escape(folderName)));

            File.WriteAllText(finalPath, builder.ToString());
        }

        private string GetResponseFilename(string folderName)
        {
            // The response lives in the request file's directory, named from an MD5 hash of the
            // folder path, so repeated queries for one folder overwrite the same file.
            FileInfo requestFileInfo = new FileInfo(this.Request.RequestFilePath);
            string responseFilename = string.Format("{0}.response.xml",
                                         ObnorioSourceControlFacade.ConvertByteArrayToString(ObnorioSourceControlFacade.GetMD5HashForString(folderName, Encoding.Default)));
            return Path.Combine(requestFileInfo.DirectoryName, responseFilename);
        }

        /// <summary>
        /// Returns the value of the first parameter whose type is exactly "Folder"
        /// (case-sensitive), or null if there are no parameters or none match.
        /// </summary>
        private string GetFirstFolder()
        {
            if (this.Request.Parameters == null) return null;

            foreach (var param in this.Request.Parameters)
            {
                if (param.ParameterType == "Folder")
                {
                    return param.Value;
                }
            }

            return null;
        }

        public override bool ShowMessageOnRunCompleted
        {
            get
            {
                return false;
            }
        }

        public override bool ShowMessageOnRunStart
        {
            get
            {
                return false;
            }
        }
    }
}
