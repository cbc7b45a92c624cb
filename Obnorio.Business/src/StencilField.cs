/*
 * Holds one stored field of a stencil as strings: display name, reference name, field type and
 * preset value. It is built from an editor field when saving, from a StencilField element when
 * loading, or from server field info with an empty value. GetXml writes the same four attributes
 * that the XML constructor reads, so these values survive a save and reload.
 */
using System;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Obnorio.Business.Interfaces;

namespace Obnorio.Business
{
    /// <summary>
    /// Describes the StencilField class.
    /// </summary>
    [Serializable]
    public class StencilField
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editorField"></param>
        public StencilField(IStencilFieldEditor editorField)
        {
            if (editorField == null)
            {
                throw new ArgumentNullException("editorField", "Argument cannot be null.");
            }

            // The editor's Value is copied as is, so it may be null here, unlike in the field-info
            // constructor.
            Name = editorField.FieldName;
            Value = editorField.Value;
            FieldType = editorField.FieldType;
            ReferenceName = editorField.ReferenceName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="element"></param>
        public StencilField(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "Argument cannot be null.");
            }

            // The element name must be exactly "StencilField". A misplaced element fails instead
            // of producing a blank field.
            if (element.Name != "StencilField")
            {
                throw new InvalidOperationException("Wrong element name.");
            }

            // GetAttribute returns an empty string for a missing attribute, so a partial element
            // gives empty strings, not nulls.
            Name = element.GetAttribute("Name");
            Value = element.GetAttribute("Value");
            FieldType = element.GetAttribute("FieldType");
            ReferenceName = element.GetAttribute("ReferenceName");
        }

        /// <summary>
        /// Generates contents of XML element.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public XmlElement GetXml(XmlElement parent)
        {
            // A null parent gives null instead of throwing.
            if (parent == null)
            {
                return null;
            }

            // The element is created in the parent's owner document so it can be attached there,
            // but it is not appended. The caller adds it.
            XmlElement element = parent.OwnerDocument.CreateElement("StencilField");
            element.SetAttribute("Name", Name);
            element.SetAttribute("Value", Value);
            element.SetAttribute("FieldType", FieldType);
            element.SetAttribute("ReferenceName", ReferenceName);

            return element;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fieldInfo"></param>
        public StencilField(WorkItemFieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException("fieldInfo", "Argument cannot be null.");
            }

            // Value starts as an empty string, so a field built from server info always has a
            // non-null value.
            m_name = fieldInfo.Name;
            m_fieldType = fieldInfo.FieldType.ToString();
            m_referenceName = fieldInfo.ReferenceName;
            m_value = string.Empty;
        }

        private string m_name;
        private string m_value;
        private string m_fieldType;
        private string m_referenceName;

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
    }
}
