// Stand-in for the Team Foundation common structure service (Microsoft.TeamFoundation.Server):
// the area and iteration trees of a project in the stand-in store, as node XML.
using System;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.Server
{
    public interface ICommonStructureService
    {
        ProjectInfo GetProjectFromName(string projectName);

        NodeInfo[] ListStructures(string projectUri);

        XmlElement GetNodesXml(string[] nodeUris, bool childNodes);
    }

    public class ProjectInfo
    {
        public string Uri { get; internal set; }
    }

    public class NodeInfo
    {
        public string StructureType { get; internal set; }

        public string Uri { get; internal set; }
    }

    internal class CommonStructureService : ICommonStructureService
    {
        private const string ProjectUriPrefix = "vstfs:///Classification/TeamProject/";
        private const string NodeUriPrefix = "vstfs:///Classification/Node/";

        private readonly TeamFoundationServer m_server;

        internal CommonStructureService(TeamFoundationServer server)
        {
            m_server = server;
        }

        public ProjectInfo GetProjectFromName(string projectName)
        {
            if (StandInStore.FindProject(StandInStore.Load(), m_server, projectName) == null)
            {
                throw new ArgumentException(string.Format("Unknown team project ({0}).", projectName));
            }

            return new ProjectInfo { Uri = ProjectUriPrefix + projectName };
        }

        /// <summary>
        /// Fills only StructureType and Uri and takes the project name from the URI, whereas the
        /// library's NodeInfo also carries Name, Path and ProjectUri.
        /// </summary>
        public NodeInfo[] ListStructures(string projectUri)
        {
            string projectName = projectUri.Substring(ProjectUriPrefix.Length);

            return new[]
            {
                new NodeInfo { StructureType = "ProjectModelHierarchy", Uri = NodeUriPrefix + projectName + "/Area" },
                new NodeInfo { StructureType = "ProjectLifecycle", Uri = NodeUriPrefix + projectName + "/Iteration" }
            };
        }

        /// <summary>
        /// One Node per structure root asked for, its Area or Iteration paths nested below it as
        /// Children when childNodes is set.
        /// </summary>
        public XmlElement GetNodesXml(string[] nodeUris, bool childNodes)
        {
            XmlDocument nodes = new XmlDocument();
            nodes.LoadXml("<Nodes/>");
            XmlDocument store = StandInStore.Load();

            foreach (string nodeUri in nodeUris)
            {
                string[] parts = nodeUri.Substring(NodeUriPrefix.Length).Split('/');
                string projectName = parts[0];
                string root = parts[1];
                string structureType = root == "Area" ? "ProjectModelHierarchy" : "ProjectLifecycle";
                XmlElement project = StandInStore.FindProject(store, m_server, projectName);

                XmlElement rootNode = AddNode(nodes.DocumentElement, nodeUri, root, ProjectUriPrefix + projectName,
                    "\\" + projectName + "\\" + root, projectName, structureType);

                foreach (XmlElement path in childNodes ? StandInStore.Elements(project, root) : Enumerable.Empty<XmlElement>())
                {
                    XmlElement parent = rootNode;

                    foreach (string name in path.GetAttribute("path").Split('\\'))
                    {
                        XmlElement children = parent.SelectSingleNode("Children") as XmlElement ??
                            (XmlElement)parent.AppendChild(nodes.CreateElement("Children"));
                        XmlElement child = StandInStore.Elements(children, "Node").FirstOrDefault(n => n.GetAttribute("Name") == name);

                        parent = child ?? AddNode(children, parent.GetAttribute("NodeID") + "/" + name, name,
                            parent.GetAttribute("NodeID"), parent.GetAttribute("Path") + "\\" + name, projectName, structureType);
                    }
                }
            }

            return nodes.DocumentElement;
        }

        private static XmlElement AddNode(XmlElement parent, string nodeId, string name, string parentId, string path,
            string projectName, string structureType)
        {
            XmlElement node = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("Node"));
            node.SetAttribute("Name", name);
            node.SetAttribute("NodeID", nodeId);
            node.SetAttribute("ParentID", parentId);
            node.SetAttribute("Path", path);
            node.SetAttribute("ProjectID", ProjectUriPrefix + projectName);
            node.SetAttribute("StructureType", structureType);
            return node;
        }
    }
}
