/*
 * Connects to one Team Foundation Server and exposes its work item data. The server name is
 * normalized to a URL with a protocol and a port, and the constructor authenticates at once. The
 * work item store and the team project wrappers are fetched lazily and cached per instance. Area
 * and iteration trees are read through the common structure service. The static helpers read
 * hidden field names from a config XML file, list registered servers, and build unique dictionary
 * keys for WorkItemTypeInfo.Fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business
{
    public class TfsUtility
    {
        private TeamFoundationServer m_server = null;
        private string m_serverName = null;
        private WorkItemStore m_workItemStore = null;
        private List<TeamProjectInfo> m_teamProjects = null;

        /// <summary>
        /// Throws for a null path or a missing file, and doc.Load throws on malformed XML. The
        /// XPath is absolute, so the root element must be TfsExplorer. The refname of each matching
        /// element that has one is returned, with an empty list when none match.
        /// </summary>
        public static IList<string> GetHiddenWorkItemFields(string pathToConfig)
        {
            if (pathToConfig == null)
            {
                throw new ArgumentNullException("pathToConfig", "Argument cannot be null.");
            }

            if (File.Exists(pathToConfig)==false)
            {
                throw new FileNotFoundException(
                    "Could not find the config file.", pathToConfig);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(pathToConfig);

            XmlNodeList nodes =
                doc.DocumentElement.SelectNodes(
                    "/TfsExplorer/stencilEditor/hiddenWorkItemFields/hiddenWorkItemField");

            List<string> names = new List<string>();

            if (nodes != null && nodes.Count > 0)
            {
                XmlElement element;

                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;

                    if (element != null)
                    {
                        if (element.HasAttribute("refname") == true)
                        {
                            names.Add(
                                element.GetAttribute("refname"));
                        }
                    }
                }            
            }

            return names;
        }

        /// <summary>
        /// Each entry pairs a server URI string, as key, with its display name, in the order
        /// RegisteredServers returns them.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetTeamServers()
        {
            TeamFoundationServer[] servers = RegisteredServers.GetServers();

            List<KeyValuePair<string, string>> results =
                new List<KeyValuePair<string, string>>();

            foreach (TeamFoundationServer server in servers)
            {
                results.Add(
                    new KeyValuePair<string, string>(server.Uri.ToString(),
                        server.Name));
            }

            return results;
        }

        /// <summary>
        /// FormatServerName can throw for a non-numeric port. Connect authenticates right away, so
        /// constructing an instance contacts the server.
        /// </summary>
        public TfsUtility(string server)
        {
            m_serverName = FormatServerName(server);

            Connect();
        }

        public TeamFoundationServer Server
        {
            get { return m_server; }
        }

        public string ServerName
        {
            get { return m_serverName; }
        }

        /// <summary>
        /// The null check makes the server lookup and Authenticate run only once per instance.
        /// </summary>
        private void Connect()
        {
            if (m_server == null)
            {
                // set up a TeamFoundationServer object for the current server
                m_server = TeamFoundationServerFactory.GetServer(m_serverName);

                m_server.Authenticate();
            }
        }

        /// <summary>
        /// Fetched from Server on first access and cached. Throws if the service is not available.
        /// </summary>
        public WorkItemStore WorkItemStore
        {
            get
            {
                if (m_workItemStore == null)
                {
                    m_workItemStore =
                        Server.GetService(typeof(WorkItemStore)) as WorkItemStore;
                    
                    if (m_workItemStore == null)
                    {
                        throw new InvalidOperationException("Could not get work item store.");
                    }
                }

                return m_workItemStore;
            }
        }

        /// <summary>
        /// Built once from WorkItemStore.Projects. It is a snapshot, so projects added later are
        /// not seen by this instance.
        /// </summary>
        public List<TeamProjectInfo> TeamProjects
        {
            get
            {
                if (m_teamProjects == null)
                {
                    m_teamProjects = new List<TeamProjectInfo>();

                    foreach (Project project in WorkItemStore.Projects)
                    {
                        m_teamProjects.Add(new TeamProjectInfo(project));
                    }
                }

                return m_teamProjects;
            }
        }

        public static string FormatServerName(string serverName)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException("serverName",
                    "Argument cannot be null.");
            }

            bool hasProtocol = false;
            bool hasPortNumber = false;

            hasProtocol = serverName.StartsWith("http://") || serverName.StartsWith("https://");

            // A trailing : with nothing after it counts as no port, so the default port is added.
            hasPortNumber = serverName.Replace("https://", String.Empty).Replace("http://", String.Empty).Contains(":") &&
                serverName.EndsWith(":") == false;

            // All text after the last colon must parse as an int, so "tfs:abc" throws.
            if (hasPortNumber == true &&
                serverName.EndsWith(":") == false)
            {
                // make sure that the user didn't add a trailing : with nothing after it

                int index = serverName.LastIndexOf(':');

                int port = -1;

                if ((int.TryParse(
                    serverName.Substring(index + 1),
                        out port)) == false)
                {
                    throw new InvalidOperationException("Port value must be a number.");
                }
            }

            if (hasProtocol == true && hasPortNumber == true)
            {
                // everything is fine, the name is already formatted
                return serverName;
            }
            else
            {
                string serverNameFormatted = serverName;

                if (hasProtocol == false)
                {
                    serverNameFormatted = "http://" + serverNameFormatted;
                }
                if (hasPortNumber == false)
                {
                    serverNameFormatted = serverNameFormatted.TrimEnd(':') + ":8080";
                }

                return serverNameFormatted;
            }
        }

        /// <summary>
        /// Resolves the project by name and takes the first structure whose StructureType matches.
        /// Its node XML is fetched with child nodes included and flattened. Returns null when no
        /// structure of that type exists.
        /// </summary>
        private List<StructureNode> GetNodes(
            string projectName, string structureType)
        {
            ICommonStructureService structureService =
                Server.GetService(typeof(ICommonStructureService)) as ICommonStructureService;

            //Get project information from the project name
            ProjectInfo projectInfo = structureService.GetProjectFromName(projectName);

            NodeInfo[] nodes =
                structureService.ListStructures(projectInfo.Uri);

            foreach (NodeInfo info in nodes)
            {
                if (info.StructureType == structureType)
                {
                    System.Xml.XmlElement e =
                        structureService.GetNodesXml(new string[] { info.Uri }, true);

                    return ConvertToStructureNodeList(projectName, e);
                }
            }

            return null;
        }

        /// <summary>
        /// Tries name.0 through name.99 and returns the first one that is not a key yet; once all
        /// 100 are taken it falls back to name plus a new GUID. Even the first use gets a suffix:
        /// "Title" gives "Title.0", and a second "Title" gives "Title.1".
        /// </summary>
        public static string FindUniqueKey<TValue>(IDictionary<string,TValue> list, string name)
        {
            for (int i = 0; i < 100; i++)
            {
                string result = string.Format("{0}.{1}", name, i);

                if (list.ContainsKey(result) == false)
                {
                    return result;
                }
            }

            return string.Format("{0}.{1}", name, Guid.NewGuid());
        }

        /// <summary>
        /// "//Node" searches the element's whole document, nested nodes included, so the result is
        /// a flat list of every node in the tree. A null element gives null.
        /// </summary>
        private List<StructureNode> ConvertToStructureNodeList(
            string projectName, System.Xml.XmlElement element)
        {
            if (element == null) return null;

            List<StructureNode> nodes = new List<StructureNode>();

            XmlNodeList nodeElements =
                element.SelectNodes("//Node");

            XmlElement nodeElement;
            StructureNode node;

            foreach (XmlNode n in nodeElements)
            {
                nodeElement = n as XmlElement;

                if (nodeElement != null)
                {
                    node = new StructureNode(nodeElement, projectName);

                    nodes.Add(node);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Areas are the structure of type ProjectModelHierarchy.
        /// </summary>
        public List<StructureNode> GetAreas(string projectName)
        {
            return GetNodes(projectName, "ProjectModelHierarchy");
        }

        /// <summary>
        /// Iterations are the structure of type ProjectLifecycle.
        /// </summary>
        public List<StructureNode> GetIterations(string projectName)
        {
            return GetNodes(projectName, "ProjectLifecycle");
        }

        /// <summary>
        /// Case-sensitive exact match over the cached TeamProjects; returns null if none matches.
        /// </summary>
        public TeamProjectInfo GetTeamProject(string projectName)
        {
            foreach (TeamProjectInfo project in this.TeamProjects)
            {
                if (project.Project.Name == projectName)
                {
                    return project;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when either the project or the work item type name (case-sensitive) is not
        /// found.
        /// </summary>
        public WorkItemTypeInfo GetWorkItemTypeInfo(
            string projectName, string witName)
        {
            TeamProjectInfo project = GetTeamProject(projectName);

            if (project == null)
            {
                return null;
            }

            foreach (WorkItemTypeInfo wit in project.WorkItemTypes)
            {
                if (wit.Name == witName)
                {
                    return wit;
                }
            }

            return null;
        }
    }
}
