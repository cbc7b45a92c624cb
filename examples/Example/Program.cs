/*
 * A console driver that picks one of four runs from its first argument. With no argument, or any
 * word other than the three named, it makes a stencil and a work item from it and then formats a
 * query. "install" runs the install and commit steps and prints whether the licence is valid,
 * "update" asks the update check for a version, and "links" opens the link editor on work items.
 * Each run builds the library facades and utilities directly. The stencil run writes the registry
 * value that locates the configuration before anything else reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Windows.Forms;
using Com.Dordaren.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.Win32;
using Obnorio.Business;
using Obnorio.Business.Facades;
using Obnorio.Business.Interfaces;
using Obnorio.Licensing;
using Obnorio.UI;
using Obnorio.UI.QueryAnalyzer;

namespace Obnorio.Example
{
    /// <summary>
    /// A caller of the Obnorio libraries, against the servers of the stand-in store:
    ///   Example.exe                        saves a stencil, creates a work item from it, formats a query
    ///   Example.exe links FROM TO [TO ...]  opens the link editor for those work items
    ///   Example.exe install PATH           plays the installer: trial licence, then starts PATH
    ///   Example.exe update VERSION         asks whether an update of VERSION is available
    /// </summary>
    public static class Program
    {
        private const string StencilName = "Example stencil";

        public static void Main(string[] args)
        {
            // Only the stencil run needs no more arguments. install and update read args[1], and
            // links needs at least one id.
            string command = args.Length == 0 ? "stencil" : args[0];

            if (command == "install")
            {
                // Install and then Commit share one saved-state table, and the path from the
                // command line goes in as the context's run parameter. The licence is loaded
                // afresh afterwards to show what the install left.
                RunAtEndOfInstall installer = new RunAtEndOfInstall();
                installer.Context = new InstallContext();
                installer.Context.Parameters["run"] = args[1];
                Hashtable savedState = new Hashtable();
                installer.Install(savedState);
                installer.Commit(savedState);
                Console.WriteLine("Licence valid: {0}", new ObnorioLicenseManager().LoadLicense().IsValid);
            }
            else if (command == "update")
            {
                Console.WriteLine("Update available: {0}",
                    new UpdateUtility().IsUpdateAvailable(new ObnorioLicenseManager().LoadLicense(), args[1]));
            }
            else if (command == "links")
            {
                // Each argument after "links" is parsed as an int work item id, so a non-number
                // throws FormatException. The first id is the source, and the rest are link
                // targets.
                EditLinks(args.Skip(1).Select(int.Parse).ToArray());
            }
            else
            {
                CreateWorkItemFromStencil();
            }
        }

        /// <summary>
        /// Writing under HKEY_LOCAL_MACHINE usually needs administrator rights. The value is named
        /// with the upper-cased constant, and it holds this program's base folder.
        /// </summary>
        private static void CreateWorkItemFromStencil()
        {
            // The installer's part: the folder that holds ObnorioConfig.xml.
            Registry.LocalMachine.CreateSubKey(ConfigurationUtility.RegistryKeyBdcConfiguration).SetValue(
                ConfigurationUtility.RegistryValueConfigurationFile.ToUpper(), AppDomain.CurrentDomain.BaseDirectory);

            StencilEditorFacade facade = new StencilEditorFacade();
            ExampleStencilEditor editor = new ExampleStencilEditor();

            // Initializing with the chooser view fills Stencils. Then the first stencil named
            // StencilName, if any, is deleted; when there is none, FirstOrDefault hands Delete a
            // null.
            facade.Initialize((IStencilChooser)editor);
            facade.Delete(editor.Stencils.FirstOrDefault(s => s.Name == StencilName));

            // A new stencil; each choice is made from the lists that the facade offers, below the
            // empty entry.
            facade.Initialize((IStencilEditor)editor);
            // After each choice, Initialize(editor, true) runs before the next list is read, so
            // Projects, WorkItemTypes and Fields follow the server, project and type just chosen.
            // Each list needs at least two entries, or the index 1 throws.
            editor.ServerName = editor.Servers[1].Value;
            facade.Initialize(editor, true);
            editor.TeamProjectName = editor.Projects[1];
            facade.Initialize(editor, true);
            editor.WorkItemType = editor.WorkItemTypes[1];
            facade.Initialize(editor, true);

            foreach (IStencilFieldEditor field in editor.Fields)
            {
                // Only the title and fields with a fixed list of values are selected. A
                // constrained field takes its last allowed value, and every other field takes the
                // fixed text.
                field.IsSelected = field.ReferenceName == "System.Title" || field.IsValueConstrained;
                field.Value = field.IsValueConstrained ? field.AvailableValues.Last() : "Made from a stencil";
            }

            editor.StencilName = StencilName;
            facade.Save(editor);
            // Initializing as a chooser again re-reads the stencils, so the saved one appears in
            // the printed list.
            facade.Initialize((IStencilChooser)editor);
            Console.WriteLine("Stencils: {0}", string.Join(", ", editor.Stencils));

            WorkItem workItem = new StencilFacade().CreateWorkItemFromStencil(editor.StencilName);
            // Saved before its Id is printed. Only fields with a value are listed afterwards.
            workItem.Save();
            Console.WriteLine("Work item {0}:", workItem.Id);

            foreach (Field field in workItem.Fields.Where(f => f.Value != null))
            {
                Console.WriteLine("  {0} = {1}", field.ReferenceName, field.Value);
            }

            // A fixed WIQL query is passed through the query editor facade, and the formatted text
            // is printed.
            Console.WriteLine(new WorkItemQueryEditorFacade().FormatQuery(
                "SELECT [System.Id], [System.Title] FROM WorkItems WHERE [System.State] = 'Active' ORDER BY [System.Id]"));
        }

        /// <summary>
        /// Plays the query analyzer window that owns the link editor.
        /// </summary>
        private static void EditLinks(int[] ids)
        {
            // Connects to the first entry's Value among the team servers. An empty list throws
            // here.
            TfsUtility tfs = new TfsUtility(TfsUtility.GetTeamServers()[0].Value);

            // The using block disposes the editor once the modal dialog returns its DialogResult.
            using (LinkEditor editor = new LinkEditor())
            {
                editor.FromWorkItem = tfs.WorkItemStore.GetWorkItem(ids[0]);

                foreach (int id in ids.Skip(1))
                {
                    editor.AddLinkTarget(tfs.WorkItemStore.GetWorkItem(id));
                }

                Console.WriteLine("Link editor: {0}", editor.ShowDialog());
            }
        }

        /// <summary>
        /// One object serves as both the chooser and the editor view, so both steps share the same
        /// Stencils and StencilName. The facade fills the lists through these properties and reads
        /// the choices back from them.
        /// </summary>
        private class ExampleStencilEditor : IStencilEditor, IStencilChooser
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
        }
    }
}
