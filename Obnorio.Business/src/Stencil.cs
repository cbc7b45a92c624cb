/*
 * A stencil is a named set of stored field values tied to a server, a team project and a list of
 * work item types. It is built either from a live TeamProjectInfo or from a Stencil XML element.
 * GetXml writes the same element shape that the XML constructor reads back, so the two round-trip.
 * CreateWorkItem uses the stored fields to fill a new WorkItem of a chosen type. The XML
 * constructor never sets TeamProject, so that property stays null for loaded stencils;
 * CreateWorkItem therefore takes the project as an argument.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business
{
    public class Stencil
    {
        private string m_serverName = null;
        private TeamProjectInfo m_teamProject = null;
        private string m_teamProjectName = null;
        private string m_name = null;

        private List<string> m_workItemTypes = null;
        private List<StencilField> m_fields = null;

        /// <summary>
        /// All three arguments are required. TeamProjectName is copied from
        /// projectInfo.Project.Name here, so later assigning TeamProject does not change
        /// TeamProjectName.
        /// </summary>
        public Stencil(string serverName,
            TeamProjectInfo projectInfo, string name)
        {
            if (projectInfo == null)
            {
                throw new ArgumentNullException("projectInfo",
                    "Argument cannot be null.");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name",
                    "Argument cannot be null.");
            }

            if (serverName == null)
            {
                throw new ArgumentNullException("serverName",
                    "Argument cannot be null.");
            }

            m_serverName = serverName;
            m_teamProject = projectInfo;
            m_teamProjectName = projectInfo.Project.Name;
            m_name = name;
        }

        /// <summary>
        /// The element must be named exactly Stencil. Missing attributes come back from
        /// GetAttribute as empty strings, not null.
        /// </summary>
        public Stencil(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", 
                    "Argument cannot be null.");
            }

            if (element.Name != "Stencil")
            {
                throw new InvalidOperationException("Wrong element name.");
            }

            this.Name = element.GetAttribute("Name");
            this.TeamProjectName = element.GetAttribute("TeamProjectName");
            this.ServerName = element.GetAttribute("ServerName");

            PopulateFields(element);
            PopulateWorkItemTypes(element);
        }

        /// <summary>
        /// Appends the Value attribute of each WorkItemTypes/WorkItemType child in document order;
        /// duplicates are kept.
        /// </summary>
        private void PopulateWorkItemTypes(XmlElement element)
        {
            XmlNodeList workItemTypeNodes =
                element.SelectNodes("./WorkItemTypes/WorkItemType");

            XmlElement workItemTypeElement;

            foreach (XmlNode n in workItemTypeNodes)
            {
                workItemTypeElement = n as XmlElement;

                if (workItemTypeElement != null)
                {
                    this.WorkItemTypes.Add(
                        workItemTypeElement.GetAttribute("Value"));
                }
            }
        }

        /// <summary>
        /// Each Fields/StencilField child becomes a StencilField and is appended in document order.
        /// </summary>
        private void PopulateFields(XmlElement element)
        {
            XmlNodeList fieldNodes =
                element.SelectNodes("./Fields/StencilField");

            foreach (XmlNode n in fieldNodes)
            {
                this.Fields.Add(new StencilField(n as XmlElement));
            }
        }

        /// <summary>
        /// Returns null for a null parent. The new element is created in the parent's document but
        /// not appended to it, so the caller must attach it.
        /// </summary>
        public XmlElement GetXml(XmlElement parent)
        {
            if (parent == null)
            {
                return null;
            }

            XmlElement stencilElement =
                parent.OwnerDocument.CreateElement("Stencil");
            stencilElement.SetAttribute("Name", this.Name);
            stencilElement.SetAttribute("TeamProjectName", this.TeamProjectName);
            stencilElement.SetAttribute("ServerName", this.ServerName);

            XmlElement fields =
                parent.OwnerDocument.CreateElement("Fields");
            stencilElement.AppendChild(fields);

            foreach (StencilField field in this.Fields)
            {
                fields.AppendChild(field.GetXml(fields));
            }

            XmlElement workItemTypes =
                parent.OwnerDocument.CreateElement("WorkItemTypes");
            stencilElement.AppendChild(workItemTypes);

            XmlElement wit;

            foreach (string type in this.WorkItemTypes)
            {
                wit = parent.OwnerDocument.CreateElement("WorkItemType");
                wit.SetAttribute("Value", type);
                workItemTypes.AppendChild(wit);
            }

            return stencilElement;
        }

        public string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }

        public TeamProjectInfo TeamProject
        {
            get { return m_teamProject; }
            set { m_teamProject = value; }
        }

        public string TeamProjectName
        {
            get { return m_teamProjectName; }
            set { m_teamProjectName = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Created empty on first access, so it is never null. There is no setter, so callers
        /// change the list in place.
        /// </summary>
        public List<string> WorkItemTypes
        {
            get
            {
                if (m_workItemTypes == null)
                    m_workItemTypes = new List<string>();

                return m_workItemTypes;
            }
        }

        /// <summary>
        /// Lazily created and never null, like WorkItemTypes.
        /// </summary>
        public List<StencilField> Fields
        {
            get
            {
                if (m_fields == null)
                    m_fields = new List<StencilField>();

                return m_fields;
            }
        }

        /// <summary>
        /// The project argument is used instead of the stored TeamProject. The new work item is
        /// filled from the stored fields and returned unsaved.
        /// </summary>
        public WorkItem CreateWorkItem(TeamProjectInfo project,
            string workItemType)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project", "Argument cannot be null.");
            }

            if (workItemType == null)
            {
                throw new ArgumentNullException("workItemType", "Argument cannot be null.");
            }

            WorkItemType witType = project.Project.WorkItemTypes[workItemType];

            // Turns a null type lookup into an InvalidOperationException that names the requested
            // type.
            if (witType == null)
            {
                throw new InvalidOperationException(
                    string.Format("Invalid work item type name ({0}).", workItemType));
            }

            WorkItem workItem = witType.NewWorkItem();
            SetFieldValues(workItem);

            return workItem;
        }

        /// <summary>
        /// Title and AreaPath are set through their properties. Other fields are set only if the
        /// work item has a field with that reference name; otherwise they are skipped. Fields are
        /// applied in list order, so a later duplicate reference name overwrites an earlier one.
        /// </summary>
        private void SetFieldValues(WorkItem workItem)
        {
            foreach (StencilField field in this.Fields)
            {
                if (field.ReferenceName == "System.Title")
                {
                    workItem.Title = field.Value;
                }
                else if (field.ReferenceName == "System.AreaPath")
                {
                    workItem.AreaPath = field.Value;
                }
                else
                {
                    if (workItem.Fields.Contains(field.ReferenceName) == true)
                    {
                        workItem.Fields[field.ReferenceName].Value = field.Value;
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0} (Server: {1})", Name, ServerName);
        }
    }
}
