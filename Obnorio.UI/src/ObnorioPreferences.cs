using System.Configuration;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// The switches from the program's appSettings; a missing or unreadable value is false.
    /// </summary>
    public class ObnorioPreferences : IObnorioPreferences
    {
        public bool ShowCommandStarting
        {
            get { return Read("Obnorio.ShowCommandStarting"); }
        }

        public bool ShowCommandCompleted
        {
            get { return Read("Obnorio.ShowCommandCompleted"); }
        }

        private static bool Read(string key)
        {
            bool value;
            bool.TryParse(ConfigurationManager.AppSettings[key], out value);
            return value;
        }
    }
}
