/*
 * Reads values and keys from the Windows registry. The instance methods read one named value under
 * a subkey path. They try HKEY_CURRENT_USER before HKEY_LOCAL_MACHINE, and within each hive they
 * try the path as given before a variant with Wow6432Node inserted after its first segment. The
 * static methods scan the Uninstall subkey of both hives and return the matching subkeys still
 * open, so the caller owns every key in the returned list and must close it. OpenSubKey resolves a
 * path whose first segment names a hive.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace norlatec.iKeyHelper
{
    public class RegUtil
    {
        /// <summary>
        /// 取注册表值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string Get_HKCU_HKLM_Value(string path, string name)
        {
            // GetHKCUValue returns "" when the subkey exists but lacks the value, because
            // Convert.ToString turns a null object into "". Testing both null and "" therefore
            // lets a missing value in HKCU fall through to HKLM.
            string r = GetHKCUValue(path, name);
            if (r == null || r == "")
            {
                r = GetHKLMValue(path, name);
            }
            return r;
        }
        /// <summary>
        /// 读取当前用户配置子键值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetHKCUValue(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser)
            {
                // The first subkey that exists decides the result. If it lacks the value, "" is
                // returned and the Wow6432Node path is not tried.
                using (RegistryKey subKey = key.OpenSubKey(path))
                {
                    if (subKey != null)
                    {
                        return Convert.ToString(subKey.GetValue(name));
                    }
                }
                //HKCU(X64) 32位路径
                int p = path.IndexOf("\\");
                // "Software\Vendor\App" becomes "Software\Wow6432Node\Vendor\App". A path with no
                // backslash, or one starting with a backslash, stays unchanged, so the second open
                // repeats the first.
                if (p > 0)
                {
                    path = path.Substring(0, p) + "\\Wow6432Node" + path.Substring(p);
                }
                using (RegistryKey subKey = key.OpenSubKey(path))
                {
                    if (subKey != null)
                    {
                        return Convert.ToString(subKey.GetValue(name));
                    }
                }
            }
            // null means neither path exists in this hive; it is distinct from "", which means a
            // key was found without the value.
            return null;
        }

        /// <summary>
        /// 读取本地服务器配置子键值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetHKLMValue(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine)
            {
                //HKLM(X32) 32位路径
                using (RegistryKey subKey = key.OpenSubKey(path))
                {
                    // As in GetHKCUValue, an existing subkey without the value returns "" and
                    // stops the search.
                    if (subKey != null)
                    {
                        return Convert.ToString(subKey.GetValue(name));
                    }
                }
                //HKLM(X64) 32位路径
                int p = path.IndexOf("\\");
                // The same first-segment insertion as in GetHKCUValue builds the Wow6432Node path.
                if (p > 0)
                {
                    path = path.Substring(0, p) + "\\Wow6432Node" + path.Substring(p);
                }
                using (RegistryKey subKey = key.OpenSubKey(path))
                {
                    if (subKey != null)
                    {
                        return Convert.ToString(subKey.GetValue(name));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 通过DisplayName查找软件安装路径信息
        /// </summary>
        /// <param name="displayName">程序显示名称</param>
        /// <returns></returns>
        public static List<RegistryKey> FindUninstallByDisplayName(string displayName)
        {
            // HKCU matches are added before HKLM matches. A product registered in both hives
            // appears twice.
            List<RegistryKey> list = new List<RegistryKey>();
            const string path = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey hkcu = Registry.CurrentUser)
            {
                using (RegistryKey key = hkcu.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        addKeysByDisplayName(list, key, displayName);
                    }
                }
            }
            const string path2 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey hklm = Registry.LocalMachine)
            {
                using (RegistryKey key = hklm.OpenSubKey(path2))
                {
                    if (key != null)
                    {
                        addKeysByDisplayName(list, key, displayName);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 通过DisplayName查找软件安装路径信息
        /// </summary>
        /// <param name="list"></param>
        /// <param name="parentKey"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        private static void addKeysByDisplayName(List<RegistryKey> list, RegistryKey parentKey, string displayName)
        {
            string[] keyNames = parentKey.GetSubKeyNames();
            foreach (string t in keyNames)
            {
                // Each subkey is opened read-only.
                RegistryKey subKey = parentKey.OpenSubKey(t, false);
                bool closeKey = true;
                try
                {
                    object o = subKey.GetValue("DisplayName");
                    string s = Convert.ToString(o);
                    // Taken together, the condition is an ordinal, case-sensitive equality test. A
                    // missing DisplayName becomes "", which matches only an empty displayName.
                    if (s != null && s.Equals(displayName) || s == displayName)
                    {
                        list.Add(subKey);
                        // A matched key stays open and passes to the caller through the list.
                        closeKey = false;
                    }
                }
                finally
                {
                    if (closeKey)
                    {
                        // Non-matching keys are closed in finally, so they are released even if
                        // GetValue throws.
                        subKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 获取卸载应用信息
        /// </summary>
        /// <param name="subKeyName"></param>
        /// <returns></returns>
        public static List<RegistryKey> GetUninstallKeys(string subKeyName)
        {
            // Matching here is by subkey name through addKeysLike, not by DisplayName. The order
            // is HKCU first, then HKLM, and every returned key is left open for the caller to
            // close.
            List<RegistryKey> list = new List<RegistryKey>();
            const string path = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey hkcu = Registry.CurrentUser)
            {
                using (RegistryKey key = hkcu.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        addKeysLike(list, key, subKeyName);
                    }
                }
            }
            const string path2 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey hklm = Registry.LocalMachine)
            {
                using (RegistryKey key = hklm.OpenSubKey(path2))
                {
                    if (key != null)
                    {
                        addKeysLike(list, key, subKeyName);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 打开键
        /// </summary>
        /// <param name="fullPath">格式一般是"HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet001\\Hardware Profiles\\0001"</param>
        /// <param name="writeable">是否打开为可写</param>
        /// <returns></returns>
        public static RegistryKey OpenSubKey(string fullPath, bool writeable)
        {
            // For "HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001", idx is 18, prefix is
            // "HKEY_LOCAL_MACHINE", and "SYSTEM\ControlSet001" is opened under that hive.
            int idx = fullPath.IndexOf("\\");
            if (idx > 0)
            {
                string prefix = fullPath.Substring(0, idx);
                RegistryKey preKey = null;
                try
                {
                    // The switch compares exact full hive names, so abbreviations such as "HKLM"
                    // or lower-case names leave preKey null and the method returns null.
                    switch (prefix)
                    {
                        case "HKEY_CLASSES_ROOT":
                            preKey = Registry.ClassesRoot;
                            break;
                        case "HKEY_CURRENT_CONFIG":
                            preKey = Registry.CurrentConfig;
                            break;
                        case "HKEY_CURRENT_USER":
                            preKey = Registry.CurrentUser;
                            break;
                        case "HKEY_DYN_DATA":
                            preKey = Registry.DynData;
                            break;
                        case "HKEY_LOCAL_MACHINE":
                            preKey = Registry.LocalMachine;
                            break;
                        case "HKEY_PERFORMANCE_DATA":
                            preKey = Registry.PerformanceData;
                            break;
                        case "HKEY_USERS":
                            preKey = Registry.Users;
                            break;
                    }
                    if (preKey != null)
                    {
                        // This returns null when the subkey does not exist. A key that is opened
                        // belongs to the caller, who must close it.
                        return preKey.OpenSubKey(fullPath.Substring(idx + 1), writeable);
                    }
                }
                finally
                {
                    if (preKey != null)
                    {
                        preKey.Close();
                    }
                }
            }
            // Reached when there is no backslash, when the path starts with one, or when the hive
            // name is not recognized.
            return null;
        }
        /// <summary>
        /// 获取卸载应用信息
        /// </summary>
        /// <param name="list"></param>
        /// <param name="parentKey"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private static void addKeysLike(List<RegistryKey> list, RegistryKey parentKey, string keyName)
        {
            string[] keyNames = parentKey.GetSubKeyNames();
            foreach(string t in keyNames)
            {
                // The match is a substring test that ignores case, as registry key names do. An
                // empty keyName matches every subkey.
                if(t.IndexOf(keyName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Matching keys are opened read-only and left open for the caller.
                    list.Add(parentKey.OpenSubKey(t));
                }
            }
        }

    }
}
