using System;
using Microsoft.Win32;
using ZwBase;

namespace ZwWinBase
{
    public static class SystemRegistry
    {
        // the last segment of the key's full name
        public static string GetRegistryKeyName(RegistryKey key)
        {
            string name = key.Name;
            return name.Substring(name.LastIndexOf('\\') + 1);
        }
    }

    public class SystemRegisterException : ZwException
    {
        public SystemRegisterException(string cls, string func, string keyPath, string desc)
            : base(cls, func, String.Format("registry key \"{0}\": {1}", keyPath, desc), FaultLevel.FATEL)
        {
        }
    }

    /// <summary>
    /// replaces each %NAME% of an environment variable by its value
    /// </summary>
    public class ZwEnvironmentVarHandle
    {
        public string Replace(string text)
        {
            return Environment.ExpandEnvironmentVariables(text);
        }
    }
}
