/*
 * Builds one temporary machine under a unique temp folder for the whole run. The static
 * constructor points Mono's registry, XDG data and the TFS_STANDIN variable into that folder, so
 * code run afterwards resolves its files there. Prepare rewrites the store, workspace file,
 * preferences and licence before each test. Because this state lives on disk and is shared, the
 * assembly attribute turns off parallel tests. Retry and PumpUntil absorb the timing of the file
 * watchers and WinForms message loop that the tray and editor tests rely on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Com.Dordaren.Common;
using Microsoft.Win32;
using Obnorio.Licensing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obnorio.Tests
{
    /// <summary>
    /// One temporary machine for all tests: Mono's registry, local application data, the
    /// stand-in store and a workspace folder, each test laying its own store and workspaces.
    /// </summary>
    public static class TestEnvironment
    {
        /// <summary>
        /// A new GUID per run keeps separate runs from sharing files.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "obnorio-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Alpha = Path.Combine(Root, "alpha");
        public static readonly string Store = Path.Combine(Root, "store.xml");

        /// <summary>
        /// Version-control content under $/Alpha: two folders, three live files, one deleted file,
        /// and three pending changes in ws1; d.cs in lib/deep has a pending change but no item
        /// entry.
        /// </summary>
        public const string Items =
            "<Item path='$/Alpha/src' type='Folder' /><Item path='$/Alpha/src/sub' type='Folder' /><Item path='$/Alpha/src/a.cs' /><Item path='$/Alpha/src/b.cs' />" +
            "<Item path='$/Alpha/src/old.cs' deleted='true' /><Item path='$/Alpha/lib/c.cs' />" +
            "<PendingChange workspace='ws1' path='$/Alpha/src/a.cs' change='Edit, Rename' />" +
            "<PendingChange workspace='ws1' path='$/Alpha/lib/c.cs' change='Add' />" +
            "<PendingChange workspace='ws1' path='$/Alpha/lib/deep/d.cs' change='Delete' />";

        /// <summary>
        /// Project Alpha with Bug and Task types and three bugs, where bug 1 starts linked to bug
        /// 2.
        /// </summary>
        public const string Project =
            "<Project name='Alpha'><Area path='Web\\Client' /><Iteration path='Sprint 1' />" +
            "<WorkItemType name='Bug'><Field name='Title' refname='System.Title' />" +
            "<Field name='State' refname='System.State'><AllowedValue>Active</AllowedValue><AllowedValue>Closed</AllowedValue></Field>" +
            "<Field name='Area Path' refname='System.AreaPath' type='TreePath' /><Field name='Iteration Path' refname='System.IterationPath' type='TreePath' />" +
            "<Field name='ID' refname='System.Id' type='Integer' /></WorkItemType><WorkItemType name='Task'><Field name='Title' refname='System.Title' /></WorkItemType>" +
            "<WorkItem id='1' type='Bug'><Field refname='System.Title'>Crash</Field><RelatedLink id='2' /></WorkItem>" +
            "<WorkItem id='2' type='Bug'><Field refname='System.Title'>Hang</Field></WorkItem>" +
            "<WorkItem id='3' type='Bug'><Field refname='System.Title'>Slow</Field></WorkItem></Project>";

        static TestEnvironment()
        {
            // These are set before ConfigurationUtility and the registry are used below, so both
            // resolve inside Root.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("TFS_STANDIN", Store);
            Directory.CreateDirectory(Path.Combine(Alpha, "src"));
            // Creates the application data folder at the path ConfigurationUtility gives once
            // XDG_DATA_HOME is set.
            Directory.CreateDirectory(new ConfigurationUtility().GetObnorioLocalAppDataPath());
            // Writes the test output folder under the configuration key, with the value name
            // uppercased.
            Registry.LocalMachine.CreateSubKey(ConfigurationUtility.RegistryKeyBdcConfiguration).SetValue(
                ConfigurationUtility.RegistryValueConfigurationFile.ToUpper(), AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Lays the store (server tfs01 holding the given content), ws1 mapping $/Alpha to the
        /// alpha folder, an empty preferences file, and a valid trial licence or none.
        /// </summary>
        public static void Prepare(string serverContent = Project + Items, bool trialLicence = true)
        {
            // Replaces the whole store, so links and pending changes altered by an earlier test
            // are gone.
            File.WriteAllText(Store, "<TfsStandIn><Server name='tfs01' uri='http://tfs01:8080/'>" + serverContent + "</Server></TfsStandIn>");
            WriteWorkspaces(string.Format("<Mapping serverPath='$/Alpha' localPath='{0}' />", Alpha));
            // File.Delete does not throw for a missing file, so the first test needs no check.
            File.Delete(Obnorio.Business.ObnorioPreferenceManager.FileName);
            // Passing false lets this run when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Sample Vendor", false);

            if (trialLicence)
            {
                ObnorioLicenseManager manager = new ObnorioLicenseManager();
                // The licensing and unlicensed tray tests pass false to start with no licence.
                manager.Save(manager.CreateLicense(DateTime.Now, DateTime.Now.AddDays(30)));
            }
        }

        public static void WriteWorkspaces(string mappings)
        {
            string path = new ConfigurationUtility().GetPathToTfsVersionControlConfig();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string content = "<VersionControl><Workspace name='ws1' server='http://tfs01:8080/'>" + mappings + "</Workspace></VersionControl>";

            // The file is rewritten only when its content differs, so unchanged mappings do not
            // touch the file that tray watchers follow; both the read and the write are retried
            // because those watchers may hold it.
            if (File.Exists(path) == false || Retry(() => File.ReadAllText(path)) != content)
            {
                Retry(() => { File.WriteAllText(path, content); return true; });
            }
        }

        /// <summary>
        /// Tries again while the workspace watchers of this process hold the file.
        /// </summary>
        public static T Retry<T>(Func<T> action)
        {
            // Up to 100 IOExceptions are caught with a 20 ms pause, about two seconds in all; on
            // attempt 100 the filter is false, so the 101st failure propagates, and other
            // exception types pass straight through.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return action();
                }
                catch (IOException) when (attempt < 100)
                {
                    Thread.Sleep(20);
                }
            }
        }

        public static string ReadStore()
        {
            return File.ReadAllText(Store);
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds; false when it never does.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // The condition is checked first, so one already true returns at once without pumping;
            // DoEvents runs queued messages such as WinForms timer ticks.
            while (condition() == false)
            {
                // Callers also pass a condition that is never true, as a fixed wait during which
                // messages keep flowing.
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }

                Application.DoEvents();
                Thread.Sleep(20);
            }

            return true;
        }
    }
}
