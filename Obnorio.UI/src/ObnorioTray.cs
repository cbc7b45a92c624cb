using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Com.Dordaren.Common;
using Obnorio.Licensing;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// The program's hidden main form and tray icon: loads the licence, keeps the workspace list,
    /// and runs each request file dropped into the Jobs folder on the UI thread.
    /// </summary>
    public class ObnorioTray : Form, IObnorioUI
    {
        private readonly NotifyIcon m_notifyIcon;
        private readonly FileSystemWatcher m_requestWatcher;
        private readonly ICommandRequestQueue m_requestQueue = new CommandRequestQueue();
        private readonly IObnorioCommandFactory m_commandFactory;
        // Held for as long as the tray runs, so that its watcher keeps Workspaces.dat current.
        private readonly WorkspaceManager m_workspaceManager;

        public ObnorioTray()
        {
            License = new ObnorioLicenseManager().LoadLicense();
            Preferences = new ObnorioPreferences();
            m_commandFactory = new ObnorioCommandFactory(this);

            ShowInTaskbar = false;
            Text = ProductName;
            m_notifyIcon = new NotifyIcon();
            m_notifyIcon.Icon = SystemIcons.Application;
            m_notifyIcon.Text = ProductName;
            m_notifyIcon.ContextMenu = new ContextMenu(new[]
            {
                new MenuItem("About", delegate { ShowAboutBox(); }),
                new MenuItem("Exit", delegate { Close(); })
            });
            m_notifyIcon.Visible = true;

            // The handle is made now, as the form is never shown, so that requests can be handed
            // to the UI thread.
            CreateHandle();

            // The full path has the separators of this system, which the watcher needs.
            string requestPath = Path.GetFullPath(new ConfigurationUtility().GetRequestPath());
            Directory.CreateDirectory(requestPath);

            m_workspaceManager = new WorkspaceManager(this);

            m_requestWatcher = new FileSystemWatcher(requestPath, "*.request.xml");
            m_requestWatcher.Created += RequestFileCreated;
            m_requestWatcher.EnableRaisingEvents = true;
        }

        public ObnorioLicense License { get; private set; }

        public IObnorioPreferences Preferences { get; private set; }

        private void RequestFileCreated(object sender, FileSystemEventArgs e)
        {
            m_requestQueue.QueueRequest(e.FullPath);
            BeginInvoke(new MethodInvoker(RunQueuedRequests));
        }

        private void RunQueuedRequests()
        {
            while (m_requestQueue.Count > 0)
            {
                ObnorioRequest request = null;

                try
                {
                    request = m_requestQueue.DequeueRequest();
                    IObnorioCommand command = m_commandFactory.GetCommand(request);

                    if (command != null)
                    {
                        command.Run();
                    }
                }
                catch (Exception ex)
                {
                    ShowError(request, ex);
                }
            }
        }

        public void ShowMessage(ObnorioRequest request, string message)
        {
            ShowMessage(request, ProductName, message);
        }

        public void ShowMessage(ObnorioRequest request, string title, string message)
        {
            m_notifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.Info);
        }

        public void ShowError(ObnorioRequest request, Exception ex)
        {
            m_notifyIcon.ShowBalloonTip(5000, ProductName + " Error", ex.Message, ToolTipIcon.Error);
        }

        public void ShowAboutBox()
        {
            string licence = "No valid licence";

            if (License != null && License.IsValid)
            {
                licence = License.IsPermanent ? "Licensed to " + License.Name
                    : "Trial licence, ends " + License.ExpireDate.ToShortDateString();
            }

            MessageBox.Show(string.Format("{0} {1}{2}{3}", ProductName, ProductVersion, Environment.NewLine, licence),
                "About " + ProductName);
        }

        /// <summary>
        /// The form itself is never shown: the tray icon is the program's face.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_requestWatcher.Dispose();
            m_notifyIcon.Dispose();
            base.OnFormClosed(e);
        }
    }
}
