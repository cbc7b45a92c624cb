/*
 * Names the four registry hives that ConfigurationUtility.ResolveHive maps to root keys.
 */
using Microsoft.Win32;

namespace Com.Dordaren.Common
{
    public enum RegistryHiveEnum
    {
        HKLocalMachine = 0,
        HKClassesRoot = 1,
        HKCurrentUser = 2,
        HKCurrentConfig = 3
    }
}   
