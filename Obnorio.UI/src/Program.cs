using System;
using System.Windows.Forms;

namespace Obnorio.UI
{
    /// <summary>
    /// The Obnorio tray application.
    /// </summary>
    static class Program
    {
        private const string TypeName_CodeMarkerEvent = "Microsoft.Internal.Performance.CodeMarkerEvent";
        private const string AssemblyName_MicrosoftTeamFoundationClient = "Microsoft.TeamFoundation.Client, Version=9.0.0.0";
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered before Application.Run so exceptions from UI threads reach the handler
            // instead of the default error dialog.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);            
            
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			Application.Run(new ObnorioTray());     
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            System.Exception innerException = e.Exception.InnerException;

            // A TypeLoadException two levels down mentioning CodeMarkerEvent is only logged; every
            // other exception is shown to the user.
            if (innerException != null && innerException.InnerException is System.TypeLoadException)
            {
                System.TypeLoadException typeLoadException = innerException.InnerException as System.TypeLoadException;

                if (typeLoadException.Message != null && typeLoadException.Message.Contains("CodeMarkerEvent"))
                {
                    System.Console.WriteLine("Caught code marker event.");               
                    return;
                }
            }

            MessageBox.Show(e.Exception.ToString());
        }
    }
}
