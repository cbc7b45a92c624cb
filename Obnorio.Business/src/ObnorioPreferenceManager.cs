/*
 * Keeps the user's stencils in one XML file under the local application data folder. The
 * constructor loads or creates this file, and the whole document stays in memory. Each SaveStencil
 * or DeleteStencil writes the full document back. Stencils are Stencil elements found by their
 * Name attribute. Separate instances do not share a document, so each sees the file as it was when
 * that instance was created.
 */
namespace Obnorio.Business
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Describes the ObnorioPreferenceManager class.
    /// </summary>
    [Serializable]
    public class ObnorioPreferenceManager
    {
        private XmlDocument m_document;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObnorioPreferenceManager()
        {
            // On first use, a file with an empty Stencils element is created and used.
            if (File.Exists(FileName) == false)
            {
                m_document = CreateConfigFile(FileName);
            }
            else
            {
                m_document = new XmlDocument();
                // With no resolver, no external DTDs or entities are fetched while the file loads.
                m_document.XmlResolver = null;
                m_document.Load(FileName);
            }
        }

        private XmlDocument CreateConfigFile(string fileName)
        {
            XmlDocument document = new XmlDocument();

            document.LoadXml("<WorkItemPreferences><Stencils/></WorkItemPreferences>");

            // On a first run the folder does not exist yet, and Save needs it.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            document.Save(fileName);

            return document;
        }

        /// <summary>
        /// Gets the Document property.
        /// </summary>
        protected XmlDocument Document
        {
            get
            {
                return m_document;
            }
        }

        /// <summary>
        /// Gets the FileName property.
        /// </summary>
        public static string FileName
        {
            get
            {
                // The path is rebuilt on every access from the current user's local application
                // data folder.
                string specialFolderPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                return Path.Combine(specialFolderPath, @"Example Software\Obnorio TFS\WorkItemPreferences.config");
            }
        }

        /// <summary>
        /// Returns <see cref="T:XmlElement"/>.
        /// </summary>
        /// <param name="stencilName">The <see cref="T:string"/> stencilName.</param>
        private XmlElement GetStencilElement(string stencilName)
        {
            // A null name is searched for as an empty name. Elements without a Name attribute
            // never match. The whole document is searched, the first match wins, and the
            // comparison is case-sensitive.
            string name = stencilName ?? string.Empty;

            foreach (XmlNode node in Document.SelectNodes("//Stencil"))
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.HasAttribute("Name") && element.GetAttribute("Name") == name)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns <see cref="T:XmlElement"/>.
        /// </summary>
        private XmlElement GetStencilsElement()
        {
            // Returns the first Stencils element anywhere in the document, or null if there is
            // none.
            return Document.SelectSingleNode("//Stencils") as XmlElement;
        }

        /// <summary>
        /// Returns <see cref="T:<see cref="IList"/>Stencil&gt;"/>.
        /// </summary>
        public IList<Stencil> LoadAllStencils()
        {
            // The SortedList orders the result by stencil name. Two stored stencils with the same
            // name make Add throw ArgumentException.
            SortedList<string, Stencil> list = new SortedList<string, Stencil>();
                        
            XmlElement stencils = GetStencilsElement();
            // A file without a Stencils element gives null, not an empty list.
            if (stencils == null)
            {
                return null;
            }

            XmlElement element = null;
            Stencil stencil = null;

            // Non-element children such as comments are skipped. Every element child is passed to
            // the Stencil constructor, whatever its name.
            foreach (XmlNode node in stencils.ChildNodes)
            {
                element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }

                stencil = new Stencil(element);

                list.Add(stencil.Name, stencil);
            }

            return new List<Stencil>(list.Values);
        }

        /// <summary>
        /// Returns <see cref="T:Stencil"/>.
        /// </summary>
        /// <param name="stencilName">The <see cref="T:string"/> stencilName.</param>
        public Stencil LoadStencil(string stencilName)
        {
            XmlElement element = GetStencilElement(stencilName);

            if (element == null)
            {
                return null;
            }

            return new Stencil(element);
        }
                
        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="stencil">The <see cref="T:Stencil"/> stencil.</param>
        public void SaveStencil(Stencil stencil)
        {
            if (stencil == null)
            {
                throw new ArgumentNullException("stencil", "Argument cannot be null.");
            }
            
            // An existing element with the same name is removed and the new one is appended at the
            // end. Order in the file does not matter, because LoadAllStencils sorts by name.
            XmlElement stencils = GetStencilsElement();
            XmlElement element = GetStencilElement(stencil.Name);

            if (element != null)
            {
                stencils.RemoveChild(element);
            }

            element = stencil.GetXml(stencils);
            stencils.AppendChild(element);

            // The whole document is written after every save.
            Document.Save(FileName);
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="selectedStencil">The <see cref="T:Stencil"/> selectedStencil.</param>
        internal void DeleteStencil(Stencil selectedStencil)
        {
            // Does nothing if no stencil has that name. The file is written only when an element
            // was removed.
            XmlElement element = GetStencilElement(selectedStencil.Name);
            if (element != null)
            {
                element.ParentNode.RemoveChild(element);
                Document.Save(FileName);
            }
        }
    }
}
