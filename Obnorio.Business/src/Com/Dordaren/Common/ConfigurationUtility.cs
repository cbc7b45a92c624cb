/*
 * Locates what the application needs on disk: tf.exe, a configuration file whose folder is stored
 * in the registry, the version control cache config, and per-user folders under local application
 * data. Registry access goes through the protected Read, Write and DeleteKey helpers. Each helper
 * maps a RegistryHiveEnum to a root key through ResolveHive and then works on one value under a
 * subkey. Most lookups fall back through several sources in turn. Several of them swallow
 * exceptions and return null, or a path that may not exist, instead of throwing.
 */
using System;
using System.IO;

using Microsoft.Win32;

namespace Com.Dordaren.Common
{
    public class ConfigurationUtility
    {
        /// <summary>
        /// Subkey under HKLM that GetConfigurationFilePath reads; its value holds the folder that
        /// contains ObnorioConfig.xml.
        /// </summary>
        public const string RegistryKeyBdcConfiguration = @"SOFTWARE\Example Software\Obnorio\Configuration";
        /// <summary>
        /// Value name read under RegistryKeyBdcConfiguration. Read upper-cases it before the
        /// lookup, which still matches because registry value names are case-insensitive.
        /// </summary>
        public const string RegistryValueConfigurationFile = "ConfigurationFileLocation";

        protected const string RegistrySubKey = @"SOFTWARE\Example Software";

        protected const string RegistryKeyRequestPath = "RequestPath";

        /// <summary>
        /// Maps the enum to the matching static root key. Any other value, such as an integer
        /// outside 0 to 3 cast to the enum, throws ArgumentOutOfRangeException.
        /// </summary>
        private RegistryKey ResolveHive(RegistryHiveEnum hive)
        {
            if (hive == RegistryHiveEnum.HKClassesRoot)
            {
                return Registry.ClassesRoot;
            }
            else if (hive == RegistryHiveEnum.HKLocalMachine)
            {
                return Registry.LocalMachine;
            }
            else if (hive == RegistryHiveEnum.HKCurrentUser)
            {
                return Registry.CurrentUser;
            }
            else if (hive == RegistryHiveEnum.HKCurrentConfig)
            {
                return Registry.CurrentConfig;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns null when the subkey is missing. Otherwise it returns the value named by the
        /// upper-cased key, cast to string, so a missing value also gives null.
        /// </summary>
        protected string Read(RegistryHiveEnum hive, string subkey, string key)
        {
            RegistryKey registryHive = ResolveHive(hive);
            using (RegistryKey registryKey = registryHive.OpenSubKey(subkey))
            {
                if (registryKey == null)
                {
                    return null;
                }

                return (string)registryKey.GetValue(key.ToUpper());
            }
        }

        /// <summary>
        /// CreateSubKey opens the subkey for writing and creates it if absent. The result is true
        /// whenever no exception is raised, because failures surface as exceptions.
        /// </summary>
        protected bool Write(RegistryHiveEnum hive, string subkey, string key, object value)
        {
            RegistryKey registryHive = ResolveHive(hive);
            using (RegistryKey registryKey = registryHive.CreateSubKey(subkey))
            {
                registryKey.SetValue(key.ToUpper(), value);
            }

            return true;
        }

        /// <summary>
        /// Removes a single value under the subkey, not the subkey itself. A missing subkey or a
        /// missing value both count as success, since DeleteValue is called with
        /// throwOnMissingValue set to false.
        /// </summary>
        protected bool DeleteKey(RegistryHiveEnum hive, string subkey, string key)
        {
            RegistryKey registryHive = ResolveHive(hive);
            using (RegistryKey registryKey = registryHive.OpenSubKey(subkey, true))
            {
                if (registryKey == null) return true;

                registryKey.DeleteValue(key, false);
            }

            return true;
        }

        /// <summary>
        /// Sources are tried in this order: the VS 9.0 InstallDir, then the 8.0 InstallDir in HKLM,
        /// then VS90COMNTOOLS\..\IDE. Any exception in this block, including the one thrown when
        /// none is found, is swallowed, and the later sources are tried.
        /// </summary>
        public string GetPathToTfExe()
        {
            string pathToTfExe = null;

            try
            {
                pathToTfExe = Read(RegistryHiveEnum.HKLocalMachine,
                    @"Software\Microsoft\VisualStudio\9.0", "InstallDir");

                if (pathToTfExe == null)
                {
                    pathToTfExe = Read(RegistryHiveEnum.HKLocalMachine,
                        @"Software\Microsoft\VisualStudio\8.0", "InstallDir");
                }

                if (pathToTfExe == null)
                {
                    string envVar = System.Environment.GetEnvironmentVariable("VS90COMNTOOLS");

                    if (string.IsNullOrEmpty(envVar) == false)
                    {
                        string path = Path.Combine(envVar, @"..\IDE");

                        if (Directory.Exists(path))
                        {
                            DirectoryInfo info = new DirectoryInfo(path);
                            pathToTfExe = info.FullName;
                        }
                    }
                }

                if (pathToTfExe==null)
                {
                    throw new InvalidOperationException(
                        "Could not retrieve path to Visual Studio install directory.  (Hint: Is Visual Studio installed?)");
                }

                pathToTfExe = Path.Combine(pathToTfExe, "tf.exe");
            }
            catch (Exception)
            {
            }

            // A path from the first block is used only if tf.exe actually exists there.
            if (string.IsNullOrEmpty(pathToTfExe) == false && File.Exists(pathToTfExe) == true)
            {
                return pathToTfExe;
            }

            // try to use the app settings file
            pathToTfExe = System.Configuration.ConfigurationManager.AppSettings.Get("Obnorio.PathToTfExe");

            // The app setting is used next if its file exists. File.Exists returns false for a
            // null setting rather than throwing.
            if (File.Exists(pathToTfExe))
            {
                return pathToTfExe;
            }
            else
            {

                // The last resort is VS80COMNTOOLS\..\IDE\tf.exe. If that variable is unset,
                // Path.Combine throws on null and the catch returns the app setting value. The
                // result can therefore be null or a path that does not exist, so callers must
                // check it.
                string envVarName80 = System.Environment.GetEnvironmentVariable("VS80COMNTOOLS");

                try
                {
                    string tfExeSpec = Path.Combine(envVarName80, @"..\IDE\tf.exe");

                    if (File.Exists(tfExeSpec) == true)
                    {
                        return tfExeSpec;
                    }

                    return pathToTfExe;
                }
                catch
                {
                    return pathToTfExe;
                }
            }
        }

        /// <summary>
        /// Builds the Jobs folder path under local application data, ending with a separator; the
        /// folder is not created here.
        /// </summary>
        public string GetRequestPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Example Software\Obnorio TFS\Jobs\");
        }

        /// <summary>
        /// Read returns null when the registry entry is missing. Path.Combine then throws, and the
        /// catch turns that into a null result.
        /// </summary>
        public string GetConfigurationFilePath()
        {
            try
            {
                return Path.Combine(
                    Read(RegistryHiveEnum.HKLocalMachine,
                        ConfigurationUtility.RegistryKeyBdcConfiguration,
                        ConfigurationUtility.RegistryValueConfigurationFile),
                        "ObnorioConfig.xml");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves the path to the version control configuration file
        /// </summary>
        public string GetPathToTfsVersionControlConfig()
        {
            // The 1.0 cache file is preferred, then the 2.0 one. If neither exists, the 1.0 path
            // is returned anyway, so the result may not exist.
            string path1 = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Microsoft\Team Foundation\1.0\Cache\VersionControl.config");

            string path2;

            if (File.Exists(path1) == false)
            {
                path2 = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Microsoft\Team Foundation\2.0\Cache\VersionControl.config");

                if (File.Exists(path2) == false)
                {
                    return path1;
                }
                else
                {
                    return path2;
                }
            }
            else
            {
                return path1;
            }
        }

        /// <summary>
        /// Returns the same folder as GetErrorLogFilePath, the application folder under local
        /// application data.
        /// </summary>
        public string GetObnorioLocalAppDataPath()
        {
            return GetErrorLogFilePath();
        }

        /// <summary>
        /// The path ends with a separator so file names can be appended directly; any exception
        /// yields null.
        /// </summary>
        public string GetErrorLogFilePath()
        {
            try
            {                
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        @"Example Software\Obnorio TFS\");
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
