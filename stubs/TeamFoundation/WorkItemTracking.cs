// Stand-in for the Team Foundation work item tracking client
// (Microsoft.TeamFoundation.WorkItemTracking.Client): projects, work item types, field definitions
// and work items of the stand-in store; Save writes a work item back to the store, refusing a
// related link to itself or to a missing work item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum FieldType
    {
        String,
        Integer,
        DateTime,
        PlainText,
        Html,
        TreePath,
        History,
        Double
    }

    public class WorkItemStore
    {
        private readonly TeamFoundationServer m_server;

        internal WorkItemStore(TeamFoundationServer server)
        {
            m_server = server;
        }

        public ProjectCollection Projects
        {
            get
            {
                XmlElement server = StandInStore.FindServer(StandInStore.Load(), m_server.Uri.ToString());

                return new ProjectCollection(StandInStore.Elements(server, "Project")
                    .Select(project => new Project(m_server, project)).ToList());
            }
        }

        public WorkItem GetWorkItem(int id)
        {
            foreach (Project project in Projects)
            {
                XmlElement element = project.Element.SelectSingleNode(string.Format("WorkItem[@id='{0}']", id)) as XmlElement;

                if (element != null)
                {
                    WorkItem workItem = project.WorkItemTypes[element.GetAttribute("type")].NewWorkItem();
                    workItem.Load(element);
                    return workItem;
                }
            }

            // The real store throws its own denied-or-missing exception for an unknown id, not
            // ArgumentException.
            throw new ArgumentException(string.Format("Unknown work item ({0}).", id));
        }
    }

    public class ProjectCollection : ReadOnlyCollection<Project>
    {
        internal ProjectCollection(IList<Project> projects) : base(projects)
        {
        }
    }

    public class Project
    {
        internal Project(TeamFoundationServer server, XmlElement element)
        {
            Server = server;
            Element = element;
        }

        internal TeamFoundationServer Server { get; private set; }

        internal XmlElement Element { get; private set; }

        public string Name
        {
            get { return Element.GetAttribute("name"); }
        }

        public WorkItemTypeCollection WorkItemTypes
        {
            get
            {
                return new WorkItemTypeCollection(StandInStore.Elements(Element, "WorkItemType")
                    .Select(type => new WorkItemType(this, type)).ToList());
            }
        }
    }

    public class WorkItemTypeCollection : ReadOnlyCollection<WorkItemType>
    {
        internal WorkItemTypeCollection(IList<WorkItemType> types) : base(types)
        {
        }

        /// <summary>
        /// Null for a type name that the project does not have.
        /// </summary>
        public WorkItemType this[string name]
        {
            get { return this.FirstOrDefault(type => type.Name == name); }
        }
    }

    public class WorkItemType
    {
        private readonly XmlElement m_element;

        internal WorkItemType(Project project, XmlElement element)
        {
            Project = project;
            m_element = element;
        }

        internal Project Project { get; private set; }

        public string Name
        {
            get { return m_element.GetAttribute("name"); }
        }

        public FieldDefinitionCollection FieldDefinitions
        {
            get
            {
                // Field ids here are the field's 1-based position within its type, not ids
                // assigned by the server, so the same reference name can have different ids in
                // different types.
                return new FieldDefinitionCollection(StandInStore.Elements(m_element, "Field")
                    .Select((field, index) => new FieldDefinition(field, index + 1)).ToList());
            }
        }

        public WorkItem NewWorkItem()
        {
            return new WorkItem(this);
        }
    }

    public class FieldDefinitionCollection : ReadOnlyCollection<FieldDefinition>
    {
        internal FieldDefinitionCollection(IList<FieldDefinition> fields) : base(fields)
        {
        }
    }

    public class FieldDefinition
    {
        internal FieldDefinition(XmlElement element, int id)
        {
            Id = id;
            Name = element.GetAttribute("name");
            ReferenceName = element.GetAttribute("refname");
            HelpText = element.GetAttribute("help");
            FieldType = element.HasAttribute("type") ? (FieldType)Enum.Parse(typeof(FieldType), element.GetAttribute("type")) : FieldType.String;
            AllowedValues = new AllowedValuesCollection(StandInStore.Elements(element, "AllowedValue").Select(value => value.InnerText).ToList());
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string ReferenceName { get; private set; }

        public string HelpText { get; private set; }

        public FieldType FieldType { get; private set; }

        public Type SystemType
        {
            get
            {
                switch (FieldType)
                {
                    case FieldType.Integer: return typeof(int);
                    case FieldType.Double: return typeof(double);
                    case FieldType.DateTime: return typeof(DateTime);
                    default: return typeof(string);
                }
            }
        }

        public AllowedValuesCollection AllowedValues { get; private set; }
    }

    public class AllowedValuesCollection : ReadOnlyCollection<string>
    {
        internal AllowedValuesCollection(IList<string> values) : base(values)
        {
        }
    }

    public class Field
    {
        internal Field(string referenceName)
        {
            ReferenceName = referenceName;
        }

        public string ReferenceName { get; private set; }

        public object Value { get; set; }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> m_fields = new List<Field>();

        public bool Contains(string referenceName)
        {
            return m_fields.Any(field => field.ReferenceName == referenceName);
        }

        public Field this[string referenceName]
        {
            get { return m_fields.First(field => field.ReferenceName == referenceName); }
        }

        internal Field GetOrAdd(string referenceName)
        {
            if (Contains(referenceName) == false)
            {
                m_fields.Add(new Field(referenceName));
            }

            return this[referenceName];
        }

        internal void Add(Field field)
        {
            m_fields.Add(field);
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return m_fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Link
    {
    }

    public class RelatedLink : Link
    {
        public RelatedLink(int relatedWorkItemId)
        {
            RelatedWorkItemId = relatedWorkItemId;
        }

        public int RelatedWorkItemId { get; private set; }
    }

    public class LinkCollection : Collection<Link>
    {
    }

    public class WorkItem
    {
        private readonly WorkItemType m_type;

        internal WorkItem(WorkItemType type)
        {
            m_type = type;
            Fields = new FieldCollection();
            Links = new LinkCollection();

            foreach (FieldDefinition definition in type.FieldDefinitions)
            {
                Fields.Add(new Field(definition.ReferenceName));
            }
        }

        public int Id { get; private set; }

        public FieldCollection Fields { get; private set; }

        public LinkCollection Links { get; private set; }

        public string Title
        {
            get { return (string)Fields.GetOrAdd("System.Title").Value; }
            set { Fields.GetOrAdd("System.Title").Value = value; }
        }

        public string AreaPath
        {
            get { return (string)Fields.GetOrAdd("System.AreaPath").Value; }
            set { Fields.GetOrAdd("System.AreaPath").Value = value; }
        }

        internal void Load(XmlElement element)
        {
            Id = int.Parse(element.GetAttribute("id"), CultureInfo.InvariantCulture);

            foreach (XmlElement field in StandInStore.Elements(element, "Field"))
            {
                // Every value is read back as a string, whatever the field's type; the real client
                // gives each value its field's system type.
                Fields.GetOrAdd(field.GetAttribute("refname")).Value = field.InnerText;
            }

            foreach (XmlElement link in StandInStore.Elements(element, "RelatedLink"))
            {
                Links.Add(new RelatedLink(int.Parse(link.GetAttribute("id"), CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Writes the work item into its project in the store; a new one gets the next id on its
        /// server.
        /// </summary>
        public void Save()
        {
            // Values are written as they are, with no check against allowed values or required
            // fields; the real client validates a work item and refuses to save one that is
            // invalid.
            XmlDocument store = StandInStore.Load();
            XmlElement project = StandInStore.FindProject(store, m_type.Project.Server, m_type.Project.Name);

            if (Id == 0)
            {
                Id = project.ParentNode.SelectNodes("Project/WorkItem").Cast<XmlElement>()
                    .Select(item => int.Parse(item.GetAttribute("id"), CultureInfo.InvariantCulture))
                    .DefaultIfEmpty(0).Max() + 1;
            }

            // As on a server, a related link must lead to another work item that exists.
            foreach (RelatedLink link in Links.OfType<RelatedLink>())
            {
                if (link.RelatedWorkItemId == Id ||
                    project.ParentNode.SelectSingleNode(string.Format("Project/WorkItem[@id='{0}']", link.RelatedWorkItemId)) == null)
                {
                    throw new InvalidOperationException(string.Format("Work item {0} cannot be linked to work item {1}.", Id, link.RelatedWorkItemId));
                }
            }

            XmlElement element = project.SelectSingleNode(string.Format("WorkItem[@id='{0}']", Id)) as XmlElement;

            if (element == null)
            {
                element = (XmlElement)project.AppendChild(store.CreateElement("WorkItem"));
            }

            element.RemoveAll();
            element.SetAttribute("id", Id.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("type", m_type.Name);

            foreach (Field field in Fields.Where(f => f.Value != null))
            {
                XmlElement fieldElement = (XmlElement)element.AppendChild(store.CreateElement("Field"));
                fieldElement.SetAttribute("refname", field.ReferenceName);
                fieldElement.InnerText = Convert.ToString(field.Value, CultureInfo.InvariantCulture);
            }

            foreach (RelatedLink link in Links.OfType<RelatedLink>())
            {
                XmlElement linkElement = (XmlElement)element.AppendChild(store.CreateElement("RelatedLink"));
                linkElement.SetAttribute("id", link.RelatedWorkItemId.ToString(CultureInfo.InvariantCulture));
            }

            StandInStore.Save(store);
        }
    }

    public class WorkItemCollection : List<WorkItem>
    {
    }

    public class StoredQuery
    {
        public StoredQuery(string queryText)
        {
            QueryText = queryText;
        }

        public string QueryText { get; private set; }
    }
}
