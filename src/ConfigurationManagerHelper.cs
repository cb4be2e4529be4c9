/*
 * Reports whether an assembly's configuration file exists by appending .config to its location, so
 * Tool.exe gives Tool.exe.config.
 */
using System.IO;
using System.Reflection;

namespace Obrotro.MSILogAnalyzer
{
    internal class ConfigurationManagerHelper
    {
        public static bool Exists()
        {
            return Exists(Assembly.GetEntryAssembly());
        }
        public static bool Exists(Assembly assembly)
        {
            return File.Exists(assembly.Location + ".config");
        }
    }
}
