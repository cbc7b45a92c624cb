/*
 * Keeps a file named Workspaces.dat in the local app-data folder listing every locally mapped
 * workspace path that exists on disk. The constructor starts a watcher on the version-control
 * config file, then writes the list once. Each change to that config rewrites the list.
 */
using System.Text;
using System.IO;
using Microsoft.TeamFoundation.VersionControl.Client;
using Com.Dordaren.Common;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    public class WorkspaceManager
    {
        private FileSystemWatcher m_workspaceConfigWatcher;
        private IObnorioUI m_ui = null;

        public WorkspaceManager(IObnorioUI ui)
        {
            m_ui = ui;

            this.InitializeFileSystemWatcher();
            this.WriteWorkspaceMappings();
        }

        private void InitializeFileSystemWatcher()
        {
            var configPath = new ConfigurationUtility().GetPathToTfsVersionControlConfig();

            // Without the config file no watcher is created, but the constructor still writes the
            // mappings once.
            if (configPath == null || File.Exists(configPath) == false)
            {
                m_ui.ShowMessage(null, "Error Initializing", "Please connect to TFS for the first time and re-run Obnorio.");
                return;
            }

            var configInfo = new FileInfo(configPath);

            m_workspaceConfigWatcher = new System.IO.FileSystemWatcher(configInfo.DirectoryName, configInfo.Name);
            m_workspaceConfigWatcher.Changed += TfsVersionControlConfigFileModified;
            m_workspaceConfigWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, and one save can raise Changed
        /// several times, each rewriting the file.
        /// </summary>
        private void TfsVersionControlConfigFileModified(object sender, FileSystemEventArgs e)
        {
            this.WriteWorkspaceMappings();
        }

        public void WriteWorkspaceMappings()
        {
            var info = Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.GetAllLocalWorkspaceInfo();

            StringBuilder builder = new StringBuilder();

            // One line per mapped path; paths no longer present on disk are left out, and with
            // none the file is written empty.
            foreach(WorkspaceInfo item in info)
            {
                foreach(string path in item.MappedPaths)
                {
                    if (Directory.Exists(path))
                    {
                        builder.AppendLine(path);
                    }
                }
            }

            string finalFilename = Path.Combine(new ConfigurationUtility().GetObnorioLocalAppDataPath(), "Workspaces.dat");

            // Overwrites the whole file each time rather than appending.
            File.WriteAllText(finalFilename, builder.ToString());
        }
    }
}
