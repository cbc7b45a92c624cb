/*
 * Wraps a WorkItemType with its parent TeamProjectInfo. The wrapper exposes the type's fields as
 * WorkItemFieldInfo objects sorted by display name and allows lookup by reference name. The field
 * list is rebuilt on every access rather than cached.
 */
using System;
using System.Collections.Generic;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business
{
    public class WorkItemTypeInfo
    {
        private WorkItemType m_workItemType = null;
        private TeamProjectInfo m_project = null;

        /// <summary>
        /// Both arguments are required; Name and Fields read through the wrapped type.
        /// </summary>
        public WorkItemTypeInfo(TeamProjectInfo project,
            WorkItemType type)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project", "Argument cannot be null.");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type", "Argument cannot be null.");
            }

            m_project = project;
            m_workItemType = type;
        }

        public WorkItemType WorkItemType
        {
            get { return m_workItemType; }
        }

        public TeamProjectInfo Project
        {
            get { return m_project; }
        }

        public string Name
        {
            get { return this.WorkItemType.Name; }
        }

        /// <summary>
        /// Keys come from FindUniqueKey, so duplicate display names are kept rather than throwing
        /// in SortedList.Add. Values come out in key order: fields "State" and "Area Path" get the
        /// keys "State.0" and "Area Path.0", so the list is Area Path, State. Each access creates
        /// new WorkItemFieldInfo objects.
        /// </summary>
        public List<WorkItemFieldInfo> Fields
        {
            get
            {
                SortedList<string, WorkItemFieldInfo> results =
                    new SortedList<string, WorkItemFieldInfo>();

                WorkItemFieldInfo fieldInfo;

                foreach (FieldDefinition field in this.WorkItemType.FieldDefinitions)
                {
                    fieldInfo = new WorkItemFieldInfo(this, field);

                    results.Add(
                        TfsUtility.FindUniqueKey<WorkItemFieldInfo>(results, fieldInfo.Name),
                            fieldInfo);
                }

                return new List<WorkItemFieldInfo>(results.Values);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Searches a freshly built Fields list, so each call rebuilds it. Returns the first field
        /// whose reference name matches exactly, or null.
        /// </summary>
        public WorkItemFieldInfo GetField(string refName)
        {
            foreach (WorkItemFieldInfo field in this.Fields)
            {
                if (field.ReferenceName == refName)
                {
                    return field;
                }
            }

            return null;
        }
    }
}
