/*
 * Wraps a work item tracking Project and exposes its work item types as WorkItemTypeInfo objects
 * whose parent is this wrapper. The type list is built once, on first access, and cached for the
 * life of the instance.
 */
using System;
using System.Collections.Generic;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business
{
    public class TeamProjectInfo
    {
        private Project m_project = null;

        private List<WorkItemTypeInfo> m_workItemTypes = null;

        /// <summary>
        /// A null project is rejected, so Project is never null afterwards.
        /// </summary>
        public TeamProjectInfo(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project", "Argument cannot be null.");
            }

            m_project = project;
        }

        public Project Project
        {
            get { return m_project; }
        }

        /// <summary>
        /// Filled once from Project.WorkItemTypes. Types added to the project later do not appear
        /// unless a new TeamProjectInfo is created.
        /// </summary>
        public List<WorkItemTypeInfo> WorkItemTypes
        {
            get
            {
                if (m_workItemTypes == null)
                {
                    m_workItemTypes = new List<WorkItemTypeInfo>();

                    foreach (WorkItemType type in Project.WorkItemTypes)
                    {
                        m_workItemTypes.Add(new WorkItemTypeInfo(this, type));
                    }
                }

                return m_workItemTypes;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", Project.Name);
        }
    }
}
