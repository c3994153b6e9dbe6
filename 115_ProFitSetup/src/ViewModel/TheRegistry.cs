/*
 * Reads one registry value as text from the local-machine or classes-root hive; both entry points
 * hand their hive to a shared reader that returns an empty string when the key or value is
 * missing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace ProFit.Setup.ViewModel
{
    internal class TheRegistry
    {
        internal string ReadRegistryValueHKLM(string key, string element)
        {
            RegistryKey hive = Registry.LocalMachine;
            return ReadRegistryValue(hive, key, element);
        }

        internal string ReadRegistryValueHKCR(string key, string element)
        {
            RegistryKey hive = Registry.ClassesRoot;
            return ReadRegistryValue(hive, key, element);
        }   
        
        private string ReadRegistryValue(RegistryKey hive, string key, string element)
        {
            var result = string.Empty; 
            try
            {
                var node = hive.OpenSubKey(key);
                // A missing value yields an empty string; other value kinds, such as a DWORD, come
                // back as their ToString text.
                if (node != null) { result = node.GetValue(element) == null ? string.Empty : node.GetValue(element).ToString(); }
            }
            catch (NullReferenceException e)
            {
                // Only this exception is caught and traced, leaving the empty result.
                Trace.WriteLine(e.Message);
            }
            return result;
        }
    }
}
