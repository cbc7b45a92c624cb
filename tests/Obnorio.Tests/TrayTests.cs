/*
 * Runs the tray in this process and talks to it through files. Each request is an XML file moved
 * into the Jobs folder. The test pumps the message loop until the tray consumes the request and,
 * for status queries, writes a .response.xml beside it. Undo tests answer the viewer window from a
 * WinForms timer that only fires during that pumping. Each tray is disposed when its test ends,
 * and Workspaces.dat is checked as the tray rewrites it from the workspace configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Com.Dordaren.Common;
using Obnorio.UI;
using Xunit;

namespace Obnorio.Tests
{
    /// <summary>
    /// The tray as Program starts it, answering request files dropped into the Jobs folder.
    /// </summary>
    public class TrayTests
    {
        private static string Jobs
        {
            // Resolved on each use from ConfigurationUtility, which follows the environment that
            // TestEnvironment set.
            get { return Path.GetFullPath(new ConfigurationUtility().GetRequestPath()); }
        }

        private static string Src
        {
            get { return Path.Combine(TestEnvironment.Alpha, "src"); }
        }

        /// <summary>
        /// Drops a request into the Jobs folder, emptied first, as one whole file.
        /// </summary>
        private static string DropRequest(string command, params string[] typesAndValues)
        {
            // Emptying the folder first lets callers take any response file found as the answer to
            // this request.
            foreach (string file in Directory.GetFiles(Jobs))
            {
                File.Delete(file);
            }

            string parameters = string.Empty;

            for (int i = 0; i < typesAndValues.Length; i += 2)
            {
                // Arguments come in pairs, type then value: ("Folder", path) yields one Parameter
                // element.
                parameters += string.Format("<Parameter Type='{0}' Value='{1}' />", typesAndValues[i], typesAndValues[i + 1]);
            }

            string written = Path.Combine(TestEnvironment.Root, "written.xml");
            string request = Path.Combine(Jobs, Guid.NewGuid().ToString("N") + ".request.xml");
            // The request is written outside Jobs and then moved in, so the folder never holds a
            // half-written request; Ticks 42 is expected back as RequestTicks.
            File.WriteAllText(written, string.Format("<ObnorioRequest Command='{0}' Ticks='42'>{1}</ObnorioRequest>", command, parameters));
            File.Move(written, request);
            return request;
        }

        /// <summary>
        /// Starts a tray, again while the watchers of earlier trays in this process hold
        /// Workspaces.dat, which the tray writes at start.
        /// </summary>
        private static ObnorioTray StartTray()
        {
            return TestEnvironment.Retry(() => new ObnorioTray());
        }

        private static XmlElement RunFolderStatus(string folder)
        {
            // The tray is disposed at the end of the using block, before the response is parsed.
            using (StartTray())
            {
                string request = DropRequest("QueryDirectoryStatus", "Folder", folder);
                Assert.True(TestEnvironment.PumpUntil(() => Directory.GetFiles(Jobs, "*.response.xml").Any()));
                // The tray is expected to delete a request once it has handled it.
                Assert.False(File.Exists(request));
            }

            XmlDocument document = new XmlDocument();
            // Single fails the test if the tray answered more than once.
            document.Load(Directory.GetFiles(Jobs, "*.response.xml").Single());
            return document.DocumentElement;
        }

        [Fact]
        public void FolderStatusListsEachItemWithItsChangeTypes()
        {
            TestEnvironment.Prepare();

            XmlElement response = RunFolderStatus(Src);

            Assert.Equal("true", response.GetAttribute("IsInWorkspace"));
            Assert.Equal("42", response.GetAttribute("RequestTicks"));
            // Maps each child's name to its status values joined by commas; a.cs, pending 'Edit,
            // Rename', gives "Edit,Rename".
            Dictionary<string, string> status = response.SelectNodes("FileSystemItem/FileSystemItem").Cast<XmlElement>()
                .ToDictionary(item => item.GetAttribute("Name"),
                    item => string.Join(",", item.SelectNodes("StatusValue/@Value").Cast<XmlNode>().Select(value => value.Value)));
            Assert.Equal("Edit,Rename", status["a.cs"]);
            Assert.Equal("NoChanges", status["b.cs"]);
            // old.cs is deleted on the server yet listed with NoChanges; c.cs lies in lib, and the
            // folder itself is not among its own children.
            Assert.Equal("NoChanges", status["old.cs"]);
            Assert.False(status.ContainsKey("c.cs"));
            Assert.False(status.ContainsKey("src"));
            Assert.Equal("Directory", response.SelectSingleNode("FileSystemItem/FileSystemItem[@Name='sub']/@ItemType").Value);
        }

        [Fact]
        public void FolderOutsideAnyWorkspaceIsNotInWorkspace()
        {
            TestEnvironment.Prepare();

            // Root holds the alpha folder but is not inside ws1's mapping, so the response has no
            // items.
            XmlElement response = RunFolderStatus(TestEnvironment.Root);

            Assert.Equal("false", response.GetAttribute("IsInWorkspace"));
            Assert.Empty(response.ChildNodes);
        }

        [Fact]
        public void WithoutValidLicenceNoCommandRuns()
        {
            TestEnvironment.Prepare(trialLicence: false);

            using (StartTray())
            {
                string request = DropRequest("QueryDirectoryStatus", "Folder", Src);
                // The tray still consumes the request; the extra 500 ms of pumping gives it time
                // to answer, and no file may appear.
                Assert.True(TestEnvironment.PumpUntil(() => File.Exists(request) == false));
                TestEnvironment.PumpUntil(() => false, 500);
                Assert.Empty(Directory.GetFiles(Jobs));
            }
        }

        [Fact]
        public void WorkspacesDatListsExistingMappedFoldersAndFollowsTheConfigFile()
        {
            TestEnvironment.Prepare();
            string missing = Path.Combine(TestEnvironment.Root, "missing");
            // The $/Beta mapping points at a folder that does not exist, so Workspaces.dat must
            // list only the alpha folder.
            TestEnvironment.WriteWorkspaces(string.Format("<Mapping serverPath='$/Alpha' localPath='{0}' /><Mapping serverPath='$/Beta' localPath='{1}' />",
                TestEnvironment.Alpha, missing));
            string workspacesDat = Path.Combine(new ConfigurationUtility().GetObnorioLocalAppDataPath(), "Workspaces.dat");

            // Watchers of earlier trays in this process may be rewriting the file at any moment.
            Func<string, bool> listsOnly = folder =>
                TestEnvironment.PumpUntil(() => TestEnvironment.Retry(() => File.ReadAllText(workspacesDat)) == folder + Environment.NewLine);

            using (StartTray())
            {
                // Each check waits until the file holds exactly one folder line.
                Assert.True(listsOnly(TestEnvironment.Alpha));

                // Changing the configuration while the tray runs must rewrite Workspaces.dat to
                // the new mapping.
                TestEnvironment.WriteWorkspaces(string.Format("<Mapping serverPath='$/Alpha/src' localPath='{0}' />", Src));
                Assert.True(listsOnly(Src));
            }
        }

        /// <summary>
        /// Runs an UndoChanges request and answers the viewer, if one opens, with OK or Cancel;
        /// returns the file names it listed, or null when no viewer opened.
        /// </summary>
        private static List<string> RunUndo(bool confirm, params string[] typesAndValues)
        {
            List<string> listed = null;

            using (StartTray())
            using (Timer timer = new Timer { Interval = 100 })
            {
                // The timer stops itself before clicking, so the viewer's list is read and
                // answered once.
                timer.Tick += delegate
                {
                    PendingChangesViewer viewer = Application.OpenForms.OfType<PendingChangesViewer>().FirstOrDefault();

                    if (viewer != null && viewer.Visible)
                    {
                        timer.Stop();
                        // Names are sorted so the comparison does not depend on the viewer's
                        // order.
                        listed = viewer.Changes.Select(change => change.FileName).OrderBy(name => name).ToList();
                        (confirm ? viewer.AcceptButton : viewer.CancelButton).PerformClick();
                    }
                };
                timer.Start();

                string request = DropRequest("UndoChanges", typesAndValues);
                Assert.True(TestEnvironment.PumpUntil(() => File.Exists(request) == false));
                // A further second of pumping lets the undo finish after the viewer is answered.
                TestEnvironment.PumpUntil(() => false, 1000);
            }

            return listed;
        }

        [Fact]
        public void UndoListsTheChangesOfFilesAndFoldersAndOkUndoesThem()
        {
            TestEnvironment.Prepare();

            List<string> listed = RunUndo(true, "File", Path.Combine(Src, "a.cs"), "Folder", Path.Combine(TestEnvironment.Alpha, "lib"));

            // a.cs is named directly, while c.cs and d.cs come from the lib folder, d.cs even
            // though lib/deep has no item entry; OK then removes all three, the only pending
            // changes in the store.
            Assert.Equal(new[] { "a.cs", "c.cs", "d.cs" }, listed);
            Assert.DoesNotContain("<PendingChange", TestEnvironment.ReadStore());
        }

        [Fact]
        public void UndoCancelledLeavesTheChanges()
        {
            TestEnvironment.Prepare();

            List<string> listed = RunUndo(false, "File", Path.Combine(Src, "a.cs"));

            Assert.Equal(new[] { "a.cs" }, listed);
            // Cancel leaves the pending change on a.cs in the store.
            Assert.Contains("$/Alpha/src/a.cs", TestEnvironment.ReadStore());
        }

        [Fact]
        public void UndoWithNoPendingChangesOpensNoWindow()
        {
            TestEnvironment.Prepare();

            // b.cs has no pending change, so no viewer opens and listed stays null.
            Assert.Null(RunUndo(true, "File", Path.Combine(Src, "b.cs")));
        }
    }
}
