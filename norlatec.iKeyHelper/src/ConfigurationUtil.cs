/*
 * Reads named settings from the application's appSettings section and turns them into strings,
 * numbers, arrays or dictionaries for the rest of the program. Each method reads its key on every
 * call and keeps no state of its own. Most getters fall back to a built-in default when the key is
 * absent or empty. The host name getter and the three plain URL getters return null in that case,
 * and the browser URL getter returns an empty dictionary. Two getters parse
 * "name:value;name:value" text into dictionaries, and one splits a '|'-separated list.
 */
using System;
using System.Configuration;
using System.Collections.Generic;

namespace norlatec.iKeyHelper
{
    public class ConfigurationUtil
    {
        /// <summary>
        /// 读取受支持的操作系统
        /// </summary>
        /// <returns></returns>
        public static string GetSupportedOS()
        {
            // AppSettings yields null for an absent key, and both null and "" fall back to the
            // default below. The result is returned as one '/'-separated string; it is not split.
            string ret = ConfigurationManager.AppSettings["SupportedOS"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "Windows 10/Windows 8.1/Windows 8/Windows 7/Windows Vista/Windows XP Professional";
            }
            return ret;
        }

        /// <summary>
        /// 读取最低分辨率
        /// </summary>
        /// <param name="width">分辨率宽度</param>
        /// <param name="height">分辨率高度</param>
        /// <returns></returns>
        public static string GetScreenResolution(out int width,out int height)
        {
            string ret = ConfigurationManager.AppSettings["ScreenResolution"];
            if (ret == null || ret == "")
            {
                // Default used when the setting is absent or empty: p becomes 4, giving width 1280
                // and height 640.
                ret = "1280x640";
            }
            // IndexOf("x") only finds a lower-case x, so "1280X640" takes the else branch, where
            // Convert.ToInt32 throws FormatException.
            int p = ret.IndexOf("x");
            // p > 0 also requires text before the x, so "x640" goes to the else branch and throws
            // there too.
            if (p > 0)
            {
                width = Convert.ToInt32(ret.Substring(0, p));
                height = Convert.ToInt32(ret.Substring(p + 1));
            }
            else
            {
                // A bare number such as "1024" is read as a width alone, and the height is
                // reported as 0.
                width = Convert.ToInt32(ret);
                height = 0;
            }
            // The raw setting text or the default is returned, not a rebuilt "WxH" string.
            return ret;
        }

        /// <summary>
        /// 读取wss服务器主机名
        /// </summary>
        /// <returns></returns>
        public static string GetWssHostName()
        {
            // There is no default; a missing key returns null.
            return ConfigurationManager.AppSettings["WssHostName"];
        }

        /// <summary>
        /// 读取wss服务器端口号
        /// </summary>
        /// <returns></returns>
        public static int GetWssPort()
        {
            string ret = ConfigurationManager.AppSettings["WssPort"];
            if (ret == null || ret == "")
            {
                //默认值
                return 61231;
            }
            // Non-numeric text throws FormatException, and a number beyond int range throws
            // OverflowException.
            int r= Convert.ToInt32(ret);
            // Zero or negative values also fall back to 61231; any value above zero is returned as
            // parsed.
            if (r <= 0)
            {
                r = 61231;
            }
            return r;
        }

        /// <summary>
        /// 读取USBKey安装包下载URL
        /// </summary>
        /// <returns></returns>
        public static string GetIKeyDownloadUrl()
        {
            // There is no default; a missing key returns null.
            return ConfigurationManager.AppSettings["IKeyDownloadUrl"];
        }

        /// <summary>
        /// 读取受支持的浏览器
        /// </summary>
        /// <returns></returns>
        public static string[] GetSupportedBrowser()
        {
            string ret = ConfigurationManager.AppSettings["SupportedBrowser"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "IE 10+|Chrome 26.0.0+|FireFox 19.1+|360 8+|Sogou 7+";
            }
            // Split keeps empty entries, so "A||B" gives three elements, the middle one "".
            return ret.Split('|');
        }

        /// <summary>
        /// 登记USBKey服务器名称
        /// </summary>
        /// <returns></returns>
        public static string GetIKeyServerName()
        {
            string ret = ConfigurationManager.AppSettings["IKeyServerName"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "Renlera_Ikey_Service";
            }
            // Whatever name is returned, the configured value or the default, is used as given.
            return ret;
        }

        /// <summary>
        /// USBKey服务器进程名称
        /// </summary>
        /// <returns></returns>
        public static string GetIKeyProcessName()
        {
            string ret = ConfigurationManager.AppSettings["IKeyProcessName"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "CnRenlera.Pub.WebSocketServer";
            }
            return ret;
        }

        /// <summary>
        /// 各操作系统推荐的浏览器
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetRecommendsBrowser()
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            string ret = ConfigurationManager.AppSettings["RecommendsBrowser"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "Windows XP Professional:360 8.0+;Windows XP Home Edition:360 8.0+;Windows Vista:Chrome 50+;Windows 7:Chrome 50+;Windows 8:Chrome 50+;Windows 8.1:Chrome 50+;Windows 10:Chrome 50+";
            }
            // Text with at least one ';' is read as a list of pairs; text without ';' is read as
            // one pair, and text with neither ';' nor ':' gives an empty dictionary.
            if (ret.IndexOf(";")>=0)
            {
                string[] list = ret.Split(';');
                if (list != null && list.Length > 0)
                {
                    foreach (string t in list)
                    {
                        // Each segment splits at its first ':'. "Windows 7:Chrome 50+" gives key
                        // "Windows 7" and value "Chrome 50+". Segments with no ':' or a leading
                        // ':', such as the empty one after a trailing ';', are skipped.
                        int p1 = t.IndexOf(":");
                        if (p1 > 0)
                        {
                            // Dictionary.Add throws ArgumentException if the same operating system
                            // name appears twice.
                            r.Add(t.Substring(0, p1), t.Substring(p1 + 1));
                        }
                    }
                }
            }else if (ret.IndexOf(":")>0){
                r.Add(ret.Substring(0, ret.IndexOf(":")), ret.Substring(ret.IndexOf(":") + 1));
            }
            return r;
        }

        /// <summary>
        /// 浏览器下载URL
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetBrowserDownloadUrl()
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            string ret = ConfigurationManager.AppSettings["BrowserDownloadUrl"];
            // Unlike the recommended browsers, there is no default, so an unset key yields an
            // empty dictionary.
            if (ret != null && ret != "")
            {
                if (ret.IndexOf(";") >= 0)
                {
                    string[] list = ret.Split(';');
                    if (list != null && list.Length > 0)
                    {
                        foreach (string t in list)
                        {
                            int p1 = t.IndexOf(":");
                            if (p1 > 0)
                            {
                                // Only the first ':' separates, so a value that itself holds
                                // colons, such as one with "https:", keeps them intact.
                                r.Add(t.Substring(0, p1), t.Substring(p1 + 1));
                            }
                        }
                    }
                }
                else if (ret.IndexOf(":") > 0)
                {
                    r.Add(ret.Substring(0, ret.IndexOf(":")), ret.Substring(ret.IndexOf(":") + 1));
                }
            }
            return r;
        }

        /// <summary>
        /// 检查USBKey服务的升级包
        /// </summary>
        /// <returns></returns>
        public static string GetIKeyCheckUpdateUrl()
        {
            // There is no default; a missing key returns null.
            return ConfigurationManager.AppSettings["IKeyCheckUpdateUrl"];
        }

        /// <summary>
        /// 读取IKeyHelper的版本
        /// </summary>
        /// <returns></returns>
        public static string IKeyHelperVer()
        {
            // The version is returned as text from the setting and is not parsed.
            string ret = ConfigurationManager.AppSettings["IKeyHelperVer"];
            if (ret == null || ret == "")
            {
                //默认值
                ret = "1.0.0.0";
            }
            return ret;
        }

        /// <summary>
        /// 检查IKeyHelper.exe的升级包
        /// </summary>
        /// <returns></returns>
        public static string GetIKeyHelperCheckUpdateUrl()
        {
            // There is no default; a missing key returns null.
            return ConfigurationManager.AppSettings["IKeyHelperCheckUpdateUrl"];
        }
    }
}
