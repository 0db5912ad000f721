using System;
using Microsoft.Win32;

namespace Evritra.EvritraPatchUtility.Util
{
    class RegistryUtil
    {
        /// <summary>
        /// Reads valueName under keyPath of the hive. True with the value when it is there with the
        /// given kind; false with default(T) when the key or value is missing, of another kind, or
        /// cannot be read.
        /// </summary>
        public static bool GetRegistryValue<T>(RegistryHive hive, string keyPath, string valueName, RegistryValueKind kind, out T value)
        {
            value = default(T);
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null && key.GetValue(valueName) != null && key.GetValueKind(valueName) == kind)
                    {
                        value = (T)key.GetValue(valueName);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                value = default(T);
            }
            return false;
        }
    }
}
