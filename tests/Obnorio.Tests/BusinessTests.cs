/*
 * Drives the business library's facades the way a caller with its own views would, after
 * TestEnvironment.Prepare has run for each test. A test builds an Editor, casts it to one view
 * interface to pick a facade's Initialize overload, fills in a choice and initializes again with
 * true, then checks the lists and values the facade wrote back. Stencils are saved through
 * StencilEditorFacade and read back through the stencil chooser, ObnorioPreferenceManager or
 * StencilFacade. The remaining tests cover query formatting, server name formatting and the local
 * paths ConfigurationUtility reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Dordaren.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Obnorio.Business;
using Obnorio.Business.Facades;
using Obnorio.Business.Interfaces;
using Xunit;

namespace Obnorio.Tests
{
    /// <summary>
    /// The business library's facades as a caller with its own views uses them.
    /// </summary>
    public class BusinessTests
    {
        /// <summary>
        /// One class implements all six view interfaces, so a single object can be passed as
        /// whichever view a facade overload asks for, and the cast at each call decides which
        /// overload runs.
        /// </summary>
        private class Editor : IStencilEditor, IStencilChooser, ITeamProjectChooser, ITfsServerChooser, IWorkItemChooser, IWorkItemQueryAnalyzer
        {
            public IList<Stencil> Stencils { get; set; }
            public bool IsInitializing { get; set; }
            public string StencilName { get; set; }
            public string StencilNameOriginal { get; set; }
            public IList<KeyValuePair<string, string>> Servers { get; set; }
            public string ServerName { get; set; }
            public IList<string> Projects { get; set; }
            public string TeamProjectName { get; set; }
            public IList<string> WorkItemTypes { get; set; }
            public string WorkItemType { get; set; }
            public IList<IStencilFieldEditor> Fields { get; set; }
            public IList<string> SelectedWorkItems { get; set; }
            public string QueryText { get; set; }
            public WorkItemCollection QueryResults { get; set; }
            /// <summary>
            /// Implemented explicitly because this interface's Projects is a ProjectCollection,
            /// while the public Projects serves the other views as a list of names.
            /// </summary>
            ProjectCollection IWorkItemQueryAnalyzer.Projects { get; set; }
            public StoredQuery CurrentQuery { get; set; }
        }

        /// <summary>
        /// xUnit creates a new instance of the class for every Fact, so each test gets a fresh
        /// facade and a fresh run of the constructor below.
        /// </summary>
        private readonly StencilEditorFacade m_facade = new StencilEditorFacade();

        public BusinessTests()
        {
            TestEnvironment.Prepare();
        }

        /// <summary>
        /// FirstOrDefault yields null for a field the facade left out, which the hidden-field test
        /// relies on for System.Id.
        /// </summary>
        private static IStencilFieldEditor Field(Editor editor, string referenceName)
        {
            return editor.Fields.FirstOrDefault(field => field.ReferenceName == referenceName);
        }

        /// <summary>
        /// A new stencil's editor with server, project and Bug chosen from what the facade offers.
        /// </summary>
        private Editor NewBugEditor()
        {
            Editor editor = new Editor();
            m_facade.Initialize((IStencilEditor)editor);
            // Index 1 skips the empty entry the facade puts first in each list, as the first test
            // asserts; Value is the server's name, not its address.
            editor.ServerName = editor.Servers[1].Value;
            // Each choice only takes effect once Initialize runs again with true, which fills the
            // next list: projects after the server, types after the project, field editors after
            // the type.
            m_facade.Initialize(editor, true);
            editor.TeamProjectName = editor.Projects[1];
            m_facade.Initialize(editor, true);
            editor.WorkItemType = "Bug";
            m_facade.Initialize(editor, true);
            return editor;
        }

        private Editor SaveStencil(string name, string title)
        {
            Editor editor = NewBugEditor();
            editor.StencilName = name;
            // A field needs both IsSelected and a Value to be stored with the stencil; State is
            // set to Closed, one of its two allowed values.
            Field(editor, "System.Title").IsSelected = true;
            Field(editor, "System.Title").Value = title;
            Field(editor, "System.State").IsSelected = true;
            Field(editor, "System.State").Value = "Closed";
            m_facade.Save(editor);
            return editor;
        }

        private List<string> StencilNames()
        {
            Editor chooser = new Editor();
            m_facade.Initialize((IStencilChooser)chooser);
            return chooser.Stencils.Select(stencil => stencil.Name).ToList();
        }

        [Fact]
        public void NewStencilEditorOffersServersProjectsTypesAndFieldEditors()
        {
            Editor editor = NewBugEditor();

            // Every list but the field editors starts with an empty entry, the "nothing chosen
            // yet" choice.
            Assert.Equal(new[] { "", "tfs01" }, editor.Servers.Select(server => server.Value));
            Assert.Equal(new[] { "", "Alpha" }, editor.Projects);
            Assert.Equal(new[] { "", "Bug", "Task" }, editor.WorkItemTypes);
            Assert.Equal(new[] { "Active", "Closed" }, Field(editor, "System.State").AvailableValues);
            Assert.False(Field(editor, "System.Title").IsValueConstrained);
        }

        [Fact]
        public void HiddenFieldsAreLeftOutAndAreaAndIterationPathsAreValues()
        {
            Editor editor = NewBugEditor();

            Assert.Null(Field(editor, "System.Id"));
            Assert.True(Field(editor, "System.AreaPath").IsValueConstrained);
            // Area and iteration paths are offered as fixed values, each ending in a backslash,
            // starting from the project root.
            Assert.Equal(new[] { "Alpha\\", "Alpha\\Web\\", "Alpha\\Web\\Client\\" }, Field(editor, "System.AreaPath").AvailableValues);
            Assert.Equal(new[] { "Alpha\\", "Alpha\\Sprint 1\\" }, Field(editor, "System.IterationPath").AvailableValues);
        }

        [Fact]
        public void SavedStencilOpensWithItsChoicesAndSelectedFieldsFirst()
        {
            SaveStencil("Crashes", "Crash");

            Editor editor = new Editor { StencilName = "Crashes" };
            m_facade.Initialize((IStencilEditor)editor);

            Assert.Equal("Crashes", editor.StencilNameOriginal);
            Assert.Equal("tfs01", editor.ServerName);
            Assert.Equal("Alpha", editor.TeamProjectName);
            Assert.Equal("Bug", editor.WorkItemType);
            // State comes ahead of Title even though SaveStencil set Title first, and both
            // selected fields come before the unselected ones.
            Assert.Equal(new[] { "System.State=Closed", "System.Title=Crash" },
                editor.Fields.Take(2).Select(field => field.ReferenceName + "=" + field.Value));
            Assert.True(editor.Fields[0].IsSelected && editor.Fields[1].IsSelected);
            Assert.False(editor.Fields[2].IsSelected);
        }

        [Fact]
        public void SaveRefusesANameInUseAndRenameReplacesTheOldEntry()
        {
            SaveStencil("Crashes", "Crash");
            Editor editor = SaveStencil("Hangs", "Hang");

            editor.StencilName = "Crashes";
            // Saving under another stencil's name is refused, whether from an editor that was
            // saved before or from a new one.
            Assert.Throws<DuplicateStencilNameException>(() => m_facade.Save(editor));
            Assert.Throws<DuplicateStencilNameException>(() => SaveStencil("Hangs", "Again"));

            // With StencilNameOriginal set, the save counts as a rename: Hangs is replaced by
            // Freezes, so two names remain rather than three.
            editor.StencilNameOriginal = "Hangs";
            editor.StencilName = "Freezes";
            m_facade.Save(editor);
            Assert.Equal(new[] { "Crashes", "Freezes" }, StencilNames());

            m_facade.Delete(new ObnorioPreferenceManager().LoadStencil("Crashes"));
            Assert.Equal(new[] { "Freezes" }, StencilNames());
        }

        [Fact]
        public void StencilsAreListedOnAFirstRunWithoutTheDataFolder()
        {
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing the data home at a folder that does not exist yet simulates a first run;
            // listing stencils must then return none and create the preferences file.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestEnvironment.Root, "first-run"));

            try
            {
                Assert.Empty(StencilNames());
                Assert.True(File.Exists(ObnorioPreferenceManager.FileName));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave later tests looking at
                // the first-run folder.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            }
        }

        [Fact]
        public void OpeningAnUnknownStencilThrows()
        {
            Assert.Throws<UnknownStencilNameException>(() => m_facade.Initialize((IStencilEditor)new Editor { StencilName = "None" }));
        }

        [Fact]
        public void ChooserViewsAreFilled()
        {
            Editor editor = new Editor { ServerName = "tfs01", TeamProjectName = "Alpha" };

            m_facade.Initialize((ITfsServerChooser)editor);
            // The key is the full address, with the default port 8080 and a trailing slash, while
            // the value is the bare server name.
            Assert.Equal("http://tfs01:8080/", editor.Servers.Single().Key);
            m_facade.Initialize((IWorkItemChooser)editor);
            Assert.Equal(new[] { "Bug", "Task" }, editor.WorkItemTypes);
            Assert.Empty(editor.SelectedWorkItems);
            m_facade.Initialize((ITeamProjectChooser)editor);
            Assert.Equal(new[] { "Alpha" }, editor.Projects);
            // Initializing the project chooser clears the project chosen before.
            Assert.Null(editor.TeamProjectName);
        }

        [Fact]
        public void WorkItemFromStencilHasItsTypeAndValues()
        {
            SaveStencil("Crashes", "Crash");

            WorkItem workItem = new StencilFacade().CreateWorkItemFromStencil("Crashes");
            workItem.Save();

            Assert.Equal(4, workItem.Id);
            WorkItem saved = new TfsUtility("tfs01").WorkItemStore.GetWorkItem(4);
            Assert.Equal("Crash", saved.Title);
            Assert.Equal("Closed", saved.Fields["System.State"].Value);
            // An unknown name gives InvalidOperationException here, whereas the editor facade
            // throws UnknownStencilNameException for the same case.
            Assert.Throws<InvalidOperationException>(() => new StencilFacade().CreateWorkItemFromStencil("None"));
        }

        [Fact]
        public void QueryTextIsFormattedAndStoredQueriesSelected()
        {
            WorkItemQueryEditorFacade facade = new WorkItemQueryEditorFacade();
            string nl = Environment.NewLine;

            // The query is trimmed and broken onto new lines after SELECT, FROM, WHERE and each
            // comma between fields, while the WHERE condition stays on one line.
            Assert.Equal("SELECT " + nl + "[System.Id], " + nl + "[System.Title] " + nl + "FROM " + nl + "WorkItems " + nl + "WHERE " + nl + "[System.State] = 'Active'",
                facade.FormatQuery(" SELECT [System.Id], [System.Title] FROM WorkItems WHERE [System.State] = 'Active' "));

            Editor editor = new Editor();
            StoredQuery query = new StoredQuery("SELECT [System.Id] FROM WorkItems");
            facade.SelectQuery(editor, query);
            Assert.Same(query, editor.CurrentQuery);
            Assert.Equal("SELECT " + nl + "[System.Id] " + nl + "FROM " + nl + "WorkItems", editor.QueryText);

            // Clearing the selection empties the query text rather than leaving the previous
            // query.
            facade.SelectQuery(editor, null);
            Assert.Equal(string.Empty, editor.QueryText);
        }

        [Fact]
        public void ServerNamesGetProtocolAndPort()
        {
            // A bare name gets http and port 8080; a given port or scheme is kept, and a port that
            // is not a number throws.
            Assert.Equal("http://tfs01:8080", TfsUtility.FormatServerName("tfs01"));
            Assert.Equal("http://tfs01:9090", TfsUtility.FormatServerName("tfs01:9090"));
            Assert.Equal("http://tfs01:9090", TfsUtility.FormatServerName("http://tfs01:9090"));
            Assert.Equal("https://tfs01:8443", TfsUtility.FormatServerName("https://tfs01:8443"));
            Assert.Throws<InvalidOperationException>(() => TfsUtility.FormatServerName("tfs01:abc"));
        }

        [Fact]
        public void LocalPathsComeFromAppDataAndTheRegistry()
        {
            ConfigurationUtility configuration = new ConfigurationUtility();
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Each path is checked to exist, not just to be well formed, so
            // TestEnvironment.Prepare must have created these files and folders.
            Assert.True(Directory.Exists(configuration.GetObnorioLocalAppDataPath()));
            Assert.StartsWith(appData, configuration.GetRequestPath());
            Assert.True(File.Exists(configuration.GetConfigurationFilePath()));
            Assert.True(File.Exists(configuration.GetPathToTfsVersionControlConfig()));
        }
    }
}
