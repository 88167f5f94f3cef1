using System;
using System.IO;
using System.Reflection;

namespace SYSPROSA_Diagnostics.Classes
{
    static class HelperClass
    {
        internal static System.Reflection.Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Usual case of SYSPRO C# assignments referencing some object, that is assigned
            // a name match. Attempts a workaround, by directing to an ManagedAssemblies subdirectory
            // for the DLL.
            System.Reflection.Assembly ret = null;
            try
            {
                string _SYSPROExeDir = System.AppDomain.CurrentDomain.BaseDirectory;
                string _assemblyPath = string.Format("{0}\\ManagedAssemblies\\", _SYSPROExeDir);
                // The match is a case-insensitive substring test on the full requested name, so
                // any assembly whose name contains this text gets the one DLL. Every other request
                // returns null and the runtime's normal failure applies.
                if (args.Name.ToUpper().Contains("SYSPROSA_SYSPRO"))
                {
                    string _fullPath = _assemblyPath + "SYSPROSA_SYSPRO.dll";
                    if (File.Exists(_fullPath))
                    {
                        ret = Assembly.LoadFrom(_fullPath);
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                // Any exception while probing is swallowed and yields null, so it never propagates
                // out of the resolve event.
                return ret;
            }
        }

        internal static AppDomain currentDomain = AppDomain.CurrentDomain;
    }
}
