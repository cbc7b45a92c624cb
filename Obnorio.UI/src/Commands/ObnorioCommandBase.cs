using System;
using System.Windows.Forms;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI.Commands
{
    /// <summary>
    /// Runs a command's work behind the licence check, with the start and completed messages that
    /// both the command and the preferences want, and any failure shown as an error.
    /// </summary>
    public abstract class ObnorioCommandBase : IObnorioCommand
    {
        protected ObnorioCommandBase()
        {
        }

        protected ObnorioCommandBase(ObnorioRequest request, IObnorioUI ui)
        {
            Request = request;
            UI = ui;
        }

        public ObnorioRequest Request { get; set; }

        protected IObnorioUI UI { get; set; }

        protected abstract string CompletedMessage { get; }

        public virtual bool ShowMessageOnRunStart
        {
            get { return true; }
        }

        public virtual bool ShowMessageOnRunCompleted
        {
            get { return true; }
        }

        protected abstract void DoWork();

        public void Run()
        {
            if (UI.License == null || UI.License.IsValid == false)
            {
                UI.ShowMessage(Request, "Obnorio Licence", "The licence is missing or has expired.");
                return;
            }

            try
            {
                if (ShowMessageOnRunStart && UI.Preferences.ShowCommandStarting)
                {
                    UI.ShowMessage(Request, "Starting: " + Request.Command);
                }

                DoWork();

                if (ShowMessageOnRunCompleted && UI.Preferences.ShowCommandCompleted)
                {
                    UI.ShowMessage(Request, CompletedMessage);
                }
            }
            catch (Exception ex)
            {
                UI.ShowError(Request, ex);
            }
        }

        /// <summary>
        /// Brings the main window forward when it is shown; the tray's own form stays hidden.
        /// </summary>
        protected void BringMainWindowToFront()
        {
            Form mainWindow = UI as Form;

            if (mainWindow != null && mainWindow.Visible)
            {
                mainWindow.BringToFront();
            }
        }
    }
}
