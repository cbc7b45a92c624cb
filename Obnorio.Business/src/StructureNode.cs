namespace Obnorio.Business
{
    using System;
    using System.Xml;

    /// <summary>
    /// Describes the StructureNode class.
    /// </summary>
    [Serializable]
    public class StructureNode
    {
        private string m_projectId;
        private string m_projectName;
        private string m_structureType;
        private string m_nodeId;
        private string m_name;
        private string m_parentId;
        private string m_path;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="element"></param>
        public StructureNode(XmlElement element, string projectName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "Argument cannot be null.");
            }

            if (element.Name != "Node")
            {
                throw new InvalidOperationException("XmlElement should be a Node.");
            }

            if (projectName == null)
            {
                throw new ArgumentNullException("projectName", "Argument cannot be null.");
            }

            m_projectName = projectName;

            Name = element.GetAttribute("Name");
            NodeId = element.GetAttribute("NodeID");
            ParentId = element.GetAttribute("ParentID");
            Path = FormatPath(element.GetAttribute("Path"), projectName);
            ProjectId = element.GetAttribute("ProjectID");
            StructureType = element.GetAttribute("StructureType");

            // Removes the trailing separator of the two structure roots, so both the Area and the
            // Iteration root show as the bare project path.
            if (IsRealNode(this, projectName) == false)
            {
                // For project "P", the root paths "P\Area\" and "P\Iteration\" both become "P\".
                Path = string.Format("{0}\\", projectName);
            }
        }

        private bool IsRealNode(StructureNode structureNode, string projectName)
        {
            // FormatPath always appends a trailing separator, so a root node's Path ends in
            // "Area\" or "Iteration\" when compared here.
            if (structureNode.Path == string.Format("{0}\\Area\\", projectName))
            {
                return false;
            }
            else if (structureNode.Path == string.Format("{0}\\Iteration\\", projectName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Parses a full area/iteration path (with prepended root) and returns
        /// a path that looks friendly.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FormatPath(string input, string projectName)
        {
            // Throws NullReferenceException on a null input; GetAttribute returns an empty string
            // for a missing attribute, so the constructor never passes null.
            string output = input;

            // trim the starting \ if it 
            // exists
            output = output.TrimStart('\\');

            // convert the full area path
            // to something friendlier
            output = output.Replace(string.Format("{0}\\Area\\", projectName), string.Format("{0}\\", projectName));

            // convert the full iteration path
            // to something friendlier
            output = output.Replace(string.Format("{0}\\Iteration\\", projectName), string.Format("{0}\\", projectName));

            // add a trailing slash at the end
            if (output.EndsWith("\\") == false)
            {
                // A trailing separator is always present, which IsRealNode depends on, so an empty
                // input becomes "\".
                output = output + "\\";
            }

            return output;
        }

        /// <summary>
        /// Gets and sets the ProjectId property.
        /// </summary>
        public string ProjectId
        {
            get
            {
                return m_projectId;
            }
            set
            {
                m_projectId = value;
            }
        }

        public string ProjectName
        {
            get
            {
                return m_projectName;
            }
        }

        /// <summary>
        /// Gets and sets the StructureType property.
        /// </summary>
        public string StructureType
        {
            get
            {
                return m_structureType;
            }
            set
            {
                m_structureType = value;
            }
        }

        /// <summary>
        /// Gets and sets the NodeId property.
        /// </summary>
        public string NodeId
        {
            get
            {
                return m_nodeId;
            }
            set
            {
                m_nodeId = value;
            }
        }

        /// <summary>
        /// Gets and sets the Name property.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets and sets the ParentId property.
        /// </summary>
        public string ParentId
        {
            get
            {
                return m_parentId;
            }
            set
            {
                m_parentId = value;
            }
        }

        /// <summary>
        /// Gets and sets the Path property.
        /// </summary>
        public string Path
        {
            get
            {
                return m_path;
            }
            set
            {
                m_path = value;
            }
        }
    }
}
