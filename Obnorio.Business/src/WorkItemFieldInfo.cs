/*
 * Wraps one FieldDefinition together with the WorkItemTypeInfo it belongs to. Most properties read
 * straight through to the definition, while AllowedValues is copied into a list once and cached.
 */
using System;
using System.Collections.Generic;

using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.Business
{
    public class WorkItemFieldInfo
    {
        private WorkItemTypeInfo m_workItemType = null;

        private List<string> m_allowedValues = null;

        private FieldDefinition m_fieldDefintion = null;
        
        /// <summary>
        /// Both arguments are required, so the pass-through properties never dereference null.
        /// </summary>
        public WorkItemFieldInfo(WorkItemTypeInfo type,
            FieldDefinition field)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "Argument cannot be null.");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field", "Argument cannot be null.");
            }

            m_workItemType = type;
            m_fieldDefintion = field;
        }        

        public WorkItemTypeInfo WorkItemType
        {
            get { return m_workItemType; }
        }

        public FieldType FieldType
        {
            get { return FieldDefintion.FieldType; }
        }

        public int Id
        {
            get { return FieldDefintion.Id; }
        }

        public string ReferenceName
        {
            get { return FieldDefintion.ReferenceName; }
        }

        public Type SystemType
        {
            get { return FieldDefintion.SystemType; }
        }

        public string HelpText
        {
            get { return FieldDefintion.HelpText; }
        }

        public string Name
        {
            get { return FieldDefintion.Name; }
        }

        /// <summary>
        /// The allowed values are copied on first access and the same list instance is returned
        /// afterwards. Changes to that list stay local and do not reach the field definition.
        /// </summary>
        public List<string> AllowedValues
        {
            get
            {
                if (m_allowedValues == null)
                {
                    m_allowedValues = new List<string>();

                    foreach (string val in FieldDefintion.AllowedValues)
                    {
                        m_allowedValues.Add(val);
                    }
                }

                return m_allowedValues;
            }
        }

        public FieldDefinition FieldDefintion
        {
            get { return m_fieldDefintion; }
        }

        /// <summary>
        /// Formats as the field's display name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
