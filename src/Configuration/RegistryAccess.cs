using Microsoft.Win32;

namespace WelleVia.Configuration
{
    /// <summary>
    /// Reads the program's values under HKEY_LOCAL_MACHINE\SOFTWARE\WelleVia (Mono keeps the
    /// registry in files); a missing key or value reads as null.
    /// </summary>
    public class RegistryAccess
    {
        private const string CKeyPath = @"SOFTWARE\WelleVia";

        public virtual string GetValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(CKeyPath))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
