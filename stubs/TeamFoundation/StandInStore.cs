// Stand-in for the Team Foundation Server: the server store (the XML file named by TFS_STANDIN) and
// the workstation's workspaces (the version control config file), read on each call and written
// back when something changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.TeamFoundation.Client
{
    internal static class StandInStore
    {
        internal static XmlDocument Load()
        {
            return LoadFile(Environment.GetEnvironmentVariable("TFS_STANDIN"), "<TfsStandIn/>");
        }

        internal static void Save(XmlDocument store)
        {
            store.Save(Environment.GetEnvironmentVariable("TFS_STANDIN"));
        }

        internal static XmlDocument LoadWorkspaces()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Team Foundation", "1.0", "Cache", "VersionControl.config");
            return LoadFile(path, "<VersionControl/>");
        }

        private static XmlDocument LoadFile(string path, string emptyXml)
        {
            XmlDocument document = new XmlDocument();

            if (string.IsNullOrEmpty(path) || File.Exists(path) == false)
            {
                document.LoadXml(emptyXml);
            }
            else
            {
                document.Load(path);
            }

            return document;
        }

        internal static IEnumerable<XmlElement> Elements(XmlNode parent, string name)
        {
            return parent.SelectNodes(name).Cast<XmlElement>();
        }

        /// <summary>
        /// The server element registered under that name or uri (trailing slash and case aside).
        /// </summary>
        internal static XmlElement FindServer(XmlDocument store, string nameOrUri)
        {
            return Elements(store.DocumentElement, "Server").FirstOrDefault(server =>
                string.Equals(server.GetAttribute("name"), nameOrUri, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(server.GetAttribute("uri").TrimEnd('/'), nameOrUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        internal static XmlElement FindProject(XmlDocument store, TeamFoundationServer server, string projectName)
        {
            XmlElement serverElement = FindServer(store, server.Uri.ToString());
            return serverElement == null ? null :
                Elements(serverElement, "Project").FirstOrDefault(p => p.GetAttribute("name") == projectName);
        }

        /// <summary>
        /// Whether path is root itself, a child of it (OneLevel) or anywhere below it (Full).
        /// </summary>
        internal static bool IsBelow(string path, string root, int recursion, char separator)
        {
            path = path.TrimEnd(separator);
            root = root.TrimEnd(separator);

            if (string.Equals(path, root, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (recursion == 0 || path.StartsWith(root + separator, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }

            return recursion == 2 || path.IndexOf(separator, root.Length + 1) < 0;
        }
    }
}
