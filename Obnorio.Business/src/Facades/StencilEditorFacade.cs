/*
 * Connects the stencil editing screens, which it reaches only through editor interfaces, to the
 * team server (through TfsUtility) and to the saved stencils (through ObnorioPreferenceManager).
 * Each Initialize overload fills one kind of chooser, and the IStencilEditor overload loads the
 * data level by level: server, then team project, then work item type, then field editors. Each
 * level is fetched only when the selection above it is valid. Save turns the edited selection back
 * into a Stencil, checks for name clashes, and writes it out. A rename deletes the old entry.
 * Every call creates a new preference manager, so each one works from the preferences file as it
 * is at that moment.
 */
using System;
using System.Collections.Generic;
using Obnorio.Business.Interfaces;

namespace Obnorio.Business.Facades
{
    /// <summary>
    /// Describes the StencilEditorFacade class.
    /// </summary>
    [Serializable]
    public class StencilEditorFacade
    {
        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IStencilChooser"/> editor.</param>
        public void Initialize(IStencilChooser editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // Constructing the manager reads the preferences file, or creates it if it is absent,
            // so the list given to the chooser matches the file at this call.
            ObnorioPreferenceManager manager = new ObnorioPreferenceManager();
            editor.Stencils = manager.LoadAllStencils();
        }

        /// <summary>
        /// Opens a TfsUtility on the named server and collects the name of each team project in the
        /// order TeamProjects yields them. Nothing is sorted or de-duplicated.
        /// </summary>
        private static List<string> GetProjectList(string serverName)
        {
            TfsUtility tfs = new TfsUtility(serverName);
            List<string> projects = new List<string>();

            foreach (TeamProjectInfo project in tfs.TeamProjects)
            {
                projects.Add(project.Project.Name);
            }

            return projects;
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:ITeamProjectChooser"/> editor.</param>
        public void Initialize(ITeamProjectChooser editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // After the project list is replaced, TeamProjectName is set to null, so the chooser
            // starts with no project selected.
            List<string> projects = GetProjectList(editor.ServerName);

            editor.Projects = projects;
            editor.TeamProjectName = null;
        }

        /// <summary>
        /// Returns the list of known team servers.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetServerList()
        {
            return TfsUtility.GetTeamServers();
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:ITfsServerChooser"/> editor.</param>
        public void Initialize(ITfsServerChooser editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // The pairs go to the chooser as TfsUtility returns them. Unlike PopulateCollections,
            // no blank first entry is added here.
            List<KeyValuePair<string, string>> servers = GetServerList();
            editor.Servers = servers;
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IWorkItemChooser"/> editor.</param>
        public void Initialize(IWorkItemChooser editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // GetWorkItemTypes connects to the server and looks up the project by name, so both
            // names must be set before the call.
            if (editor.TeamProjectName == null)
            {
                throw new ArgumentNullException("editor.TeamProject", "Argument cannot be null.");
            }

            if (editor.ServerName == null)
            {
                throw new ArgumentNullException("editor.ServerName", "Argument cannot be null.");
            }

            // The selection is emptied before the types are loaded. If the project is not found,
            // GetWorkItemTypes throws InvalidOperationException after SelectedWorkItems has been
            // reset, and WorkItemTypes keeps its old value.
            editor.SelectedWorkItems = new List<string>();
            editor.WorkItemTypes = GetWorkItemTypes(editor.ServerName, editor.TeamProjectName);
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IStencilEditor"/> editor.</param>
        public void Initialize(IStencilEditor editor)
        {
            // Passing false runs a full initialization: a new stencil, or a stored one loaded by
            // name.
            Initialize(editor, false);
        }

        /// <summary>
        /// Initializes the editor; with fieldRefreshOnly, only its lists are filled again.
        /// </summary>
        /// <param name="editor">The <see cref="T:IStencilEditor"/> editor.</param>
        public void Initialize(IStencilEditor editor, bool fieldRefreshOnly)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // The try/finally keeps IsInitializing true exactly while the properties below are
            // being assigned. It resets the flag even when loading throws, for example
            // UnknownStencilNameException for a missing stencil.
            try
            {
                editor.IsInitializing = true;

                if (fieldRefreshOnly == false)
                {
                    // A null or empty StencilName means a new stencil, which takes only the
                    // editor's current selections. Any other name loads the stored stencil and its
                    // field values.
                    if (string.IsNullOrEmpty(editor.StencilName) == true)
                    {
                        InitializeNewStencil(editor);
                    }
                    else
                    {
                        InitializeExistingStencil(editor);
                    }
                }
                else
                {
                    // A refresh rebuilds the lists around the current selections and does not
                    // reload the stored stencil. Stored field values and selected flags are not
                    // applied again.
                    PopulateCollections(editor);
                }
            }
            finally
            {
                editor.IsInitializing = false;
            }
        }

        /// <summary>
        /// Matches serverName against either the key or the value of each pair, ignoring case. For
        /// example, with pairs [("Alpha","alpha-host")] and name "ALPHA", the lowered key "alpha"
        /// equals "alpha", so the method returns true. A null name or list gives false. A null key
        /// or value stays null and never equals the lowered name.
        /// </summary>
        private static bool ContainsValue(List<KeyValuePair<string, string>> servers, string serverName)
        {
            if (serverName == null || servers == null)
            {
                return false;
            }

            bool retVal = false;

            string currentValue = string.Empty;
            string currentKey = string.Empty;

            string lowerServerName = serverName.ToLower();
            foreach (KeyValuePair<string, string> currentPair in servers)
            {
                if (currentPair.Value != null)
                {
                    currentValue = currentPair.Value.ToLower();
                }
                else
                {
                    currentValue = currentPair.Value;
                }

                if (currentPair.Key != null)
                {
                    currentKey = currentPair.Key.ToLower();
                }
                else
                {
                    currentKey = currentPair.Key;
                }

                if (currentValue == lowerServerName || currentKey == lowerServerName)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The three selections are copied first. These copies, not the editor's properties, decide
        /// what is selected again after the lists are replaced.
        /// </summary>
        private void PopulateCollections(IStencilEditor editor)
        {
            string serverName = editor.ServerName;
            string teamProjectName = editor.TeamProjectName;
            string workItemType = editor.WorkItemType;

            // Every list starts empty, so a missing or unknown selection at one level leaves that
            // level and every level below it empty.
            List<KeyValuePair<string, string>> servers = GetServerList();
            List<string> projectNames = new List<string>();
            IList<string> workItemTypes = new List<string>();
            IList<IStencilFieldEditor> fields = new List<IStencilFieldEditor>();

            // This is the cascade. For example, if the server is known but project "Beta" is not
            // among its projects, the project list is still filled, while the work item types and
            // fields stay empty.
            if (editor.ServerName != null && 
                ContainsValue(servers, serverName) == true)
            {
                projectNames = GetProjectList(editor.ServerName);

                if (editor.TeamProjectName != null &&
                    projectNames.Contains(editor.TeamProjectName) == true)
                {
                    workItemTypes = GetWorkItemTypes(editor.ServerName, editor.TeamProjectName);

                    if (editor.WorkItemType != null && workItemTypes.Contains(editor.WorkItemType) == true)
                    {
                        // With true, InitializeFieldEditors only returns the list. It reaches the
                        // editor together with the other collections further down.
                        fields = InitializeFieldEditors(editor, true);
                    }
                }
            }

            // Each list gets a blank first entry. This happens after the fetch checks above, so
            // the blank entry never decides whether a lower level is loaded.
            servers.Insert(0, new KeyValuePair<string, string>("", ""));
            editor.Servers = servers;
            
            projectNames.Insert(0, "");
            editor.Projects = projectNames;
            
            workItemTypes.Insert(0, "");
            editor.WorkItemTypes = workItemTypes;
            
            editor.Fields = fields;

            // This check runs against the list that now holds the blank pair. An empty name
            // therefore stays empty, and a null or unknown name becomes string.Empty. The same
            // holds for project and work item type, so after this method none of the three is
            // null.
            bool containsValue = ContainsValue(servers, serverName);
            if (containsValue == true)
            {
                editor.ServerName = serverName;
            }
            else
            {
                editor.ServerName = string.Empty;
            }
            
            if (projectNames.Contains(teamProjectName) == true)
            {
                editor.TeamProjectName = teamProjectName;
            }
            else
            {
                editor.TeamProjectName = string.Empty;
            }

            if (workItemTypes.Contains(workItemType) == true)
            {
                editor.WorkItemType = workItemType;
            }
            else
            {
                editor.WorkItemType = string.Empty;
            }
        }

        /// <summary>
        /// A new stencil needs no stored data. The editor's current selections are simply checked
        /// and the lists filled around them.
        /// </summary>
        private void InitializeNewStencil(IStencilEditor editor)
        {
            PopulateCollections(editor);            
        }

        /// <summary>
        /// Copies the stored server, project and work item type onto the editor, lets
        /// PopulateCollections check them and build the field editors, and then applies the stored
        /// field selections and values.
        /// </summary>
        private void InitializeExistingStencil(IStencilEditor editor)
        {
            ObnorioPreferenceManager manager = new ObnorioPreferenceManager();
            Stencil stencil = manager.LoadStencil(editor.StencilName);

            if (stencil == null)
            {
                // Initialize's finally block still resets IsInitializing after this exception.
                throw new UnknownStencilNameException (string.Format("Unknown stencil name ({0}).", editor.StencilName));
            }

            // Save compares StencilNameOriginal with StencilName to tell a rename from an in-place
            // update.
            editor.StencilNameOriginal = stencil.Name;
            editor.ServerName = stencil.ServerName;
            editor.TeamProjectName = stencil.TeamProjectName;

            // The editor holds a single type, so only the first stored type is used. A null one
            // becomes string.Empty in PopulateCollections.
            if (stencil.WorkItemTypes == null || stencil.WorkItemTypes.Count == 0)
            {
                editor.WorkItemType = null;
            }
            else
            {
                editor.WorkItemType = stencil.WorkItemTypes[0];
            }

            PopulateCollections(editor);
            // Reorders and marks the very list that PopulateCollections placed in editor.Fields.
            UpdateSelectedFieldsAndSortBySelected(editor, stencil, editor.Fields);

            editor.Fields = editor.Fields;
        }

        /// <summary>
        /// Returns the names of the work item types of a team project.
        /// </summary>
        private IList<string> GetWorkItemTypes(string serverName, string teamProjectName)
        {
            // Names are returned in the order of the project's WorkItemTypes. An unknown project
            // throws instead of returning an empty list.
            TfsUtility tfs = new TfsUtility(serverName);
            TeamProjectInfo project = tfs.GetTeamProject(teamProjectName);

            if (project == null)
            {
                throw new InvalidOperationException(string.Format("Invalid team project name ({0}).", teamProjectName));
            }

            List<string> names = new List<string>();

            foreach (WorkItemTypeInfo workItemType in project.WorkItemTypes)
            {
                names.Add(workItemType.Name);
            }

            return names;
        }

        /// <summary>
        /// Creates the field editors for the editor's work item type.
        /// </summary>
        private IList<IStencilFieldEditor> InitializeFieldEditors(IStencilEditor editor, bool delaySetToEditor)
        {
            // Turns each field of the selected work item type into a StencilFieldEditor, except
            // hidden fields, and gives area and iteration path fields their tree paths as allowed
            // values.
            IList<IStencilFieldEditor> fields = new List<IStencilFieldEditor>();

            TfsUtility tfs = new TfsUtility(editor.ServerName);
            WorkItemTypeInfo wit = tfs.GetWorkItemTypeInfo(editor.TeamProjectName, editor.WorkItemType);

            // In the message, {0} is the project and {1} is the work item type.
            if (wit == null)
            {
                throw new InvalidOperationException(string.Format("Invalid work item type ({1}) for team project ({0}). ", editor.TeamProjectName, editor.WorkItemType));
            }

            StencilFieldEditor field = null;
            // Hidden reference names are read from the file at the configuration file path, and a
            // field is skipped when its ReferenceName appears there.
            IList<string> hiddenFields = TfsUtility.GetHiddenWorkItemFields(new Com.Dordaren.Common.ConfigurationUtility().GetConfigurationFilePath());

            foreach (WorkItemFieldInfo witField in wit.Fields)
            {
                if (hiddenFields.Contains(witField.ReferenceName))
                {
                    // ignore this field
                }
                else
                {
                    field = new StencilFieldEditor(witField);
                    fields.Add(field);

                    List<StructureNode> structures = null;
                    // Only these two fields get structure values. Each node's Path, already
                    // shortened by StructureNode.FormatPath, is added. For example,
                    // "\Proj\Area\Web" becomes "Proj\Web\".
                    if (witField.ReferenceName == "System.AreaPath" ||
                        witField.ReferenceName == "System.IterationPath")
                    {
                        if (witField.ReferenceName == "System.AreaPath")
                        {
                            structures = tfs.GetAreas(editor.TeamProjectName);
                        }
                        else if (witField.ReferenceName == "System.IterationPath")
                        {
                            structures = tfs.GetIterations(editor.TeamProjectName);
                        }

                        field.IsValueConstrained = true;

                        // Paths are added after any allowed values the constructor copied, and
                        // IsValueConstrained is set to true even if the field had none.
                        foreach (StructureNode node in structures)
                        {
                            field.AvailableValues.Add(node.Path);
                        }


                    }                    
                }
            }

            // PopulateCollections passes true, so in that path the editor is not assigned here.
            if (delaySetToEditor == false)
                editor.Fields = fields;

            return fields;
        }

        /// <summary>
        /// Walks the stored fields in stored order. Each match is marked selected, gets the stored
        /// value, and is moved to the next front position. For example, editor [A,B,C,D] with
        /// stored [C,A] becomes [C,A,B,D]. Stored fields that have no editor field are skipped and
        /// do not advance the index.
        /// </summary>
        private void UpdateSelectedFieldsAndSortBySelected(IStencilEditor editor, Stencil stencil,
            IList<IStencilFieldEditor> editorFields)
        {
            if (stencil.Fields != null)
            {
                IStencilFieldEditor editorField = null;
                int index = 0;
                foreach (StencilField stencilField in stencil.Fields)
                {
                    editorField = FindField(editorFields, stencilField.ReferenceName);

                    if (editorField != null)
                    {
                        editorField.IsSelected = true;
                        editorField.Value = stencilField.Value;

                        editorFields.Remove(editorField);
                        editorFields.Insert(index, editorField);

                        index++;
                    }
                }
            }

            editor.Fields = editorFields;
        }

        /// <summary>
        /// Returns the first field whose ReferenceName is an exact, case-sensitive match, or null.
        /// </summary>
        private IStencilFieldEditor FindField(IList<IStencilFieldEditor> editorFields, string referenceName)
        {
            foreach (IStencilFieldEditor field in editorFields)
            {
                if (field.ReferenceName == referenceName)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IStencilEditor"/> editor.</param>
        public void Save(IStencilEditor editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            if (editor.StencilName == null)
            {
                throw new ArgumentNullException("editor.StencilName",
                    "StencilName cannot be null.");
            }

            // The project must exist on the server. Otherwise the method throws before anything is
            // written.
            TeamProjectInfo project = new TfsUtility(editor.ServerName).GetTeamProject(editor.TeamProjectName);

            if (project == null)
            {
                throw new InvalidOperationException("Invalid team project name.");
            }

            Stencil stencil = null;
            ObnorioPreferenceManager manager = new ObnorioPreferenceManager();

            // A new or renamed stencil may not take a name that is already stored. When the name
            // is unchanged, the stored stencil is reloaded and updated.
            if (editor.StencilNameOriginal == null || editor.StencilNameOriginal != editor.StencilName)
            {
                stencil = manager.LoadStencil(editor.StencilName);

                if (stencil != null)
                {
                    throw new DuplicateStencilNameException(string.Format("A stencil with this name ({0}) already exists.", editor.StencilName));
                }

                stencil = null;
            }
            else
            {
                stencil = manager.LoadStencil(editor.StencilNameOriginal);
                stencil.Name = editor.StencilName;
            }
            

            if (stencil == null)
            {
                stencil = new Stencil(editor.ServerName, project, editor.StencilName);
            }
            else
            {
                // Old fields and types are cleared so that only the current selection is stored,
                // and the project is refreshed.
                stencil.Fields.Clear();
                stencil.WorkItemTypes.Clear();
                stencil.TeamProject = project;                
            }

            // Exactly one work item type is stored, and StencilFacade reads back only the first.
            stencil.WorkItemTypes.Add(editor.WorkItemType);
            stencil.TeamProjectName = editor.TeamProjectName;

            // Only selected fields are stored, in editor order, which keeps previously stored
            // fields first.
            foreach (IStencilFieldEditor field in editor.Fields)
            {
                if (field.IsSelected == true)
                {
                    stencil.Fields.Add(new StencilField(field));
                }
            }

            // SaveStencil replaces any stored element of the same name.
            manager.SaveStencil(stencil);

            // On a rename, the old entry is removed only after the new one has been saved.
            // StencilNameOriginal then follows the new name, so the next Save is an in-place
            // update.
            if (editor.StencilNameOriginal != null && editor.StencilNameOriginal != editor.StencilName)
            {
                manager.DeleteStencil(manager.LoadStencil(editor.StencilNameOriginal));

                editor.StencilNameOriginal = editor.StencilName;
            }
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="selectedStencil">The <see cref="T:Stencil"/> selectedStencil.</param>
        public void Delete(Stencil selectedStencil)
        {
            // A null stencil is ignored.
            if (selectedStencil != null)
            {
                ObnorioPreferenceManager manager = new ObnorioPreferenceManager();
                manager.DeleteStencil(selectedStencil);
            }
        }
    }
}
