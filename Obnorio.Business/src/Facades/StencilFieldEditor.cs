using System;
using System.Collections.Generic;
using Obnorio.Business.Interfaces;

namespace Obnorio.Business.Facades
{
    /// <summary>
    /// Describes the StencilFieldEditor class.
    /// </summary>
    [Serializable]
    public class StencilFieldEditor : IStencilFieldEditor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StencilFieldEditor()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="field"></param>
        public StencilFieldEditor(WorkItemFieldInfo field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field", "Argument cannot be null.");
            }

            // The list is always created, even when the field has no allowed values, so area and
            // iteration values can be added to it later.
            AvailableValues = new List<string>();
            // A field counts as constrained only when it has at least one allowed value; an empty
            // collection is treated the same as null.
            if (field.AllowedValues == null || field.AllowedValues.Count == 0)
            {
                IsValueConstrained = false;
            }
            else
            {
                IsValueConstrained = true;

                foreach (string availableValue in field.AllowedValues)
                {
                    AvailableValues.Add(availableValue);
                }
            }

            FieldName = field.Name;
            FieldType = field.FieldType.ToString();
            IsSelected = false;
            ReferenceName = field.ReferenceName;
            // A new editor starts unselected with no value; a value is filled in only when a saved
            // stencil selects the field.
            Value = null;
        }

        private bool m_isSelected;
        private string m_fieldName;
        private string m_referenceName;
        private string m_fieldType;
        private IList<string> m_availableValues;
        private bool m_isValueConstrained;
        private string m_value;

        /// <summary>
        /// Gets and sets the IsSelected property.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                m_isSelected = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the FieldName property.
        /// </summary>
        public string FieldName
        {
            get
            {
                return m_fieldName;
            }
            set
            {
                m_fieldName = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the ReferenceName property.
        /// </summary>
        public string ReferenceName
        {
            get
            {
                return m_referenceName;
            }
            set
            {
                m_referenceName = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the FieldType property.
        /// </summary>
        public string FieldType
        {
            get
            {
                return m_fieldType;
            }
            set
            {
                m_fieldType = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the AvailableValues property.
        /// </summary>
        public IList<string> AvailableValues
        {
            get
            {
                return m_availableValues;
            }
            set
            {
                m_availableValues = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the IsValueConstrained property.
        /// </summary>
        public bool IsValueConstrained
        {
            get
            {
                return m_isValueConstrained;
            }
            set
            {
                m_isValueConstrained = value;
            }
        }
      
        /// <summary>
        /// Gets and sets the Value property.
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        /// <summary>
        /// Retrieves a string representation of this StencilFieldEditor
        /// instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example "Title -- System.Title".
            return string.Format("{0} -- {1}", FieldName, ReferenceName);
        }
    }
}
