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
                    object data = key == null ? null : key.GetValue(valueName);
                    if (data != null && key.GetValueKind(valueName) == kind)
                    {
                        value = (T)data;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
