// Stand-in for the Team Foundation version control client
// (Microsoft.TeamFoundation.VersionControl.Client): the workstation's workspaces from the version
// control config file, and the items and pending changes of the stand-in store.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType
    {
        None,
        OneLevel,
        Full
    }

    public enum DeletedState
    {
        NonDeleted,
        Deleted,
        Any
    }

    public enum ItemType
    {
        Any,
        Folder,
        File
    }

    [Flags]
    public enum ChangeType
    {
        None = 0,
        Add = 1,
        Edit = 2,
        Encoding = 4,
        Rename = 8,
        Delete = 16,
        Undelete = 32,
        Branch = 64,
        Merge = 128,
        Lock = 256
    }

    public class VersionSpec
    {
        public static readonly VersionSpec Latest = new VersionSpec();
    }

    public class ItemSpec
    {
        public ItemSpec(string item, RecursionType recursionType)
        {
            Item = item;
            RecursionType = recursionType;
        }

        internal string Item { get; private set; }

        internal RecursionType RecursionType { get; private set; }
    }

    public class Item
    {
        public string ServerItem { get; internal set; }

        public ItemType ItemType { get; internal set; }
    }

    public class ItemSet
    {
        public Item[] Items { get; internal set; }
    }

    public class PendingChange
    {
        public string ServerItem { get; internal set; }

        public string LocalItem { get; internal set; }

        public ChangeType ChangeType { get; internal set; }
    }

    public class Workstation
    {
        public static Workstation Current
        {
            get { return new Workstation(); }
        }

        public WorkspaceInfo[] GetAllLocalWorkspaceInfo()
        {
            return StandInStore.Elements(StandInStore.LoadWorkspaces().DocumentElement, "Workspace")
                .Select(workspace => new WorkspaceInfo(workspace)).ToArray();
        }

        /// <summary>
        /// The workspace that maps the local path, or null.
        /// </summary>
        public WorkspaceInfo GetLocalWorkspaceInfo(string localPath)
        {
            return GetAllLocalWorkspaceInfo().FirstOrDefault(info => info.ToServerItem(localPath) != null);
        }

        public bool IsMapped(string localPath)
        {
            return GetLocalWorkspaceInfo(localPath) != null;
        }
    }

    public class WorkspaceInfo
    {
        private readonly XmlElement m_element;

        internal WorkspaceInfo(XmlElement element)
        {
            m_element = element;
        }

        internal string Name
        {
            get { return m_element.GetAttribute("name"); }
        }

        public Uri ServerUri
        {
            get { return new Uri(m_element.GetAttribute("server")); }
        }

        public string[] MappedPaths
        {
            get { return Mappings.Select(mapping => mapping.GetAttribute("localPath")).ToArray(); }
        }

        private XmlElement[] Mappings
        {
            get { return StandInStore.Elements(m_element, "Mapping").ToArray(); }
        }

        public Workspace GetWorkspace(TeamFoundationServer server)
        {
            return new Workspace(this, new VersionControlServer(server));
        }

        internal string ToServerItem(string localPath)
        {
            return Translate(localPath, "localPath", Path.DirectorySeparatorChar, "serverPath", '/');
        }

        internal string ToLocalItem(string serverItem)
        {
            return Translate(serverItem, "serverPath", '/', "localPath", Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Swaps the mapped root of the path for the other side's root.
        /// </summary>
        private string Translate(string path, string from, char fromSeparator, string to, char toSeparator)
        {
            foreach (XmlElement mapping in Mappings)
            {
                string root = mapping.GetAttribute(from).TrimEnd(fromSeparator);

                if (StandInStore.IsBelow(path, root, 2, fromSeparator))
                {
                    string rest = path.TrimEnd(fromSeparator).Substring(root.Length).Replace(fromSeparator, toSeparator);
                    return mapping.GetAttribute(to).TrimEnd(toSeparator) + rest;
                }
            }

            return null;
        }
    }

    public class Workspace
    {
        private readonly WorkspaceInfo m_info;

        internal Workspace(WorkspaceInfo info, VersionControlServer server)
        {
            m_info = info;
            VersionControlServer = server;
        }

        internal string Name
        {
            get { return m_info.Name; }
        }

        public VersionControlServer VersionControlServer { get; private set; }

        public string GetLocalItemForServerItem(string serverItem)
        {
            return m_info.ToLocalItem(serverItem);
        }

        public string GetServerItemForLocalItem(string localItem)
        {
            return m_info.ToServerItem(localItem);
        }

        public PendingChange[] GetPendingChanges(string item, RecursionType recursion)
        {
            string serverItem = VersionControlServer.ToServerItem(item);

            return VersionControlServer.Elements("PendingChange")
                .Where(change => change.GetAttribute("workspace") == Name &&
                    StandInStore.IsBelow(change.GetAttribute("path"), serverItem, (int)recursion, '/'))
                .Select(change => new PendingChange
                {
                    ServerItem = change.GetAttribute("path"),
                    LocalItem = GetLocalItemForServerItem(change.GetAttribute("path")),
                    ChangeType = (ChangeType)Enum.Parse(typeof(ChangeType), change.GetAttribute("change"))
                }).ToArray();
        }

        /// <summary>
        /// Removes the changes from the store; returns how many were undone.
        /// </summary>
        public int Undo(PendingChange[] changes)
        {
            XmlDocument store = StandInStore.Load();
            XmlElement server = StandInStore.FindServer(store, VersionControlServer.Server.Uri.ToString());
            int count = 0;

            foreach (XmlElement change in StandInStore.Elements(server, "PendingChange").ToList())
            {
                if (change.GetAttribute("workspace") == Name &&
                    changes.Any(c => string.Equals(c.ServerItem, change.GetAttribute("path"), StringComparison.OrdinalIgnoreCase)))
                {
                    server.RemoveChild(change);
                    count++;
                }
            }

            if (count > 0)
            {
                StandInStore.Save(store);
            }

            return count;
        }
    }

    public class VersionControlServer
    {
        internal VersionControlServer(TeamFoundationServer server)
        {
            Server = server;
        }

        internal TeamFoundationServer Server { get; private set; }

        internal XmlElement[] Elements(string name)
        {
            return StandInStore.Elements(StandInStore.FindServer(StandInStore.Load(), Server.Uri.ToString()), name).ToArray();
        }

        /// <summary>
        /// A server path as it is; a local path through the workspace that maps it.
        /// </summary>
        internal string ToServerItem(string item)
        {
            // A local path that no workspace maps ends in a NullReferenceException here, whereas
            // the real client raises its own not-mapped exception.
            return item.StartsWith("$/") ? item : Workstation.Current.GetLocalWorkspaceInfo(item).ToServerItem(item);
        }

        /// <summary>
        /// versionSpec and includeDownloadInfo are ignored here, and every item is read from the
        /// store as it stands; the real client returns the items as they were at the requested
        /// version.
        /// </summary>
        public ItemSet GetItems(ItemSpec itemSpec, VersionSpec versionSpec, DeletedState deletedState, ItemType itemType,
            bool includeDownloadInfo)
        {
            string serverItem = ToServerItem(itemSpec.Item);

            return new ItemSet
            {
                Items = Elements("Item")
                    .Where(item => StandInStore.IsBelow(item.GetAttribute("path"), serverItem, (int)itemSpec.RecursionType, '/'))
                    .Where(item => deletedState == DeletedState.Any ||
                        (item.GetAttribute("deleted") == "true") == (deletedState == DeletedState.Deleted))
                    .Select(item => new Item
                    {
                        ServerItem = item.GetAttribute("path"),
                        ItemType = item.GetAttribute("type") == "Folder" ? ItemType.Folder : ItemType.File
                    })
                    .Where(item => itemType == ItemType.Any || item.ItemType == itemType)
                    .ToArray()
            };
        }
    }
}
