/*
 * Detects which web browsers are installed, looks up their versions, and deletes cache files for
 * IE, Chrome, Sogou, 360 and Firefox. GetAllBrowserVers fills the shared browserMap from registry
 * data. Browsers whose version cannot be found are dropped from that map. CleanCache walks
 * browserMap and sends each entry to its browser-specific cleaner. Each cleaner first refuses to
 * run while a process with the browser's executable name exists, then deletes files under fixed
 * per-user cache folders and returns a status code. CleanCache turns those codes into one
 * MessageBox report, so browserMap must be filled first, which CleanCache can do itself when
 * bAutoInit is true.
 */
using Renlera.PreInput.Utils.helper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace norlatec.iKeyHelper
{
    /// <summary>
    /// Holds one cache, browserMap, keyed by the fixed names "IE", "Chrome", "FireFox", "360" and
    /// "Sogou". GetAllBrowserVers writes it and CleanCache reads it. GetAllBrowserVers returns the
    /// field itself rather than a copy, so callers share and can change the same dictionary that
    /// later cleaning uses.
    /// </summary>
    public class BrowserUtil
    {
        /// <summary>
        /// Used only to record delete failures in the cache cleaners, together with the exception
        /// and the path that could not be removed.
        /// </summary>
        private LoggerHelper logger = new LoggerHelper(typeof(BrowserUtil), "IKeyHelper");

        //缓存所有已安装的浏览器版本
        private Dictionary<string, Browser> browserMap = new Dictionary<string, Browser>();

        #region 获取指定系统下的推荐浏览器

        /// <summary>
        /// 根据系统版本,获取推荐浏览器.
        /// </summary>
        public String GetRecommendsBrowser(WindowsUtil winUtil)
        {
            // The version string from WindowsUtil is the lookup key, so it must be spelled exactly
            // as the keys in the configured map are.
            String version = winUtil.getCurrWindowsVersion();
            Dictionary<String, String> winBrowserMap = ConfigurationUtil.GetRecommendsBrowser();
            // A plain ContainsKey check: an unknown or unmapped Windows version gives null rather
            // than an exception, so callers must handle null.
            if (winBrowserMap.ContainsKey(version))
            {
                return winBrowserMap[version];
            }
            return null;
        }
        #endregion

        #region 获取指定浏览器的下载地址

        /// <summary>
        /// 获取指定浏览器的下载地址.
        /// </summary>
        public String GetBrowserDownloadUrl(String browserType)
        {
            // A null browser type skips the lookup, since Dictionary.ContainsKey throws on a null
            // key; null is returned instead.
            if (browserType != null)
            {
                Dictionary<String, String> browserDownMap = ConfigurationUtil.GetBrowserDownloadUrl();
                // Both a null type and a type with no configured URL give null, so callers cannot
                // tell the two cases apart.
                if (browserDownMap.ContainsKey(browserType))
                {
                    return browserDownMap[browserType];
                }
            }
            return null;
        }

        #endregion

        #region 清除IE/google chrome/360/Sogou/FireFox缓存

        /// <summary>
        /// 清除"IE/chrome/360/Sogou/FireFox"浏览器的缓存.
        /// </summary>
        public Dictionary<String, String> CleanCache(bool bAutoInit)
        {
            // An empty map means no scan has run yet, or nothing was found. In that case nothing
            // is cleaned unless bAutoInit asks for a scan first.
            if (browserMap.Count > 0)
            {
                // Collects one status line per browser. The key is the same display name used in
                // browserMap, so each browser appears at most once.
                Dictionary<string, string> resultMap = new Dictionary<string, string>();
                // Each cleaner returns 0 on success, -1 when the browser's process is running, and
                // -2 when a file or folder could not be deleted.
                int iResult;
                foreach (KeyValuePair<string, Browser> kv in browserMap)
                {
                    // The case labels must match the names GetAllBrowserVers stores exactly. A
                    // browser stored under any other key is skipped without a message.
                    switch (kv.Key)
                    {
                        case "IE":
                            iResult = CleanCacheIE(kv.Value);
                            // Only the listed codes add a message. A code outside them leaves this
                            // browser out of the report instead of failing.
                            if (iResult == 0)
                            {
                                resultMap.Add("IE", "清理成功!");
                            }
                            else if (iResult == -1)
                            {
                                resultMap.Add("IE", "浏览器没有关闭,无法清理,请关闭浏览器后重试!");
                            }
                            else if (iResult == -2)
                            {
                                resultMap.Add("IE", "缓存文件被锁定,无法清理,请关闭IE浏览器和其他兼容模式的浏览器后重试!");
                            }
                            else if (iResult == -3)
                            {
                                resultMap.Add("IE", "Win10系统Content.IE5目录受特殊保护,无法执行清除IE缓存的操作!");
                            }
                            break;
                        case "Chrome":
                            // Chrome, Sogou, 360 and Firefox share the same three outcomes. Their
                            // -2 messages differ only in the advice given to the user.
                            iResult = CleanCacheChrome(kv.Value);
                            if (iResult == 0)
                            {
                                resultMap.Add("Chrome", "清理成功!");
                            }
                            else if (iResult == -1)
                            {
                                resultMap.Add("Chrome", "浏览器没有关闭,无法清理,请关闭浏览器后重试!");
                            }
                            else if (iResult == -2)
                            {
                                resultMap.Add("Chrome", "缓存文件被锁定,无法清理,请关闭浏览器或重启计算机后再试!");
                            }
                            break;
                        case "Sogou":
                            iResult = CleanCacheSogou(kv.Value);
                            if (iResult == 0)
                            {
                                resultMap.Add("Sogou", "清理成功!");
                            }
                            else if (iResult == -1)
                            {
                                resultMap.Add("Sogou", "浏览器没有关闭,无法清理,请关闭浏览器后重试!");
                            }
                            else if (iResult == -2)
                            {
                                resultMap.Add("Sogou", "缓存文件被锁定,无法清理,请关闭浏览器或重启计算机后再试!");
                            }
                            break;
                        case "360":
                            // For 360, the -2 message also tells the user that a newly installed
                            // browser does not need cleaning.
                            iResult = CleanCache360(kv.Value);
                            if (iResult == 0)
                            {
                                resultMap.Add("360", "清理成功!");
                            }
                            else if (iResult == -1)
                            {
                                resultMap.Add("360", "浏览器没有关闭,无法清理,请关闭浏览器后重试!");
                            }
                            else if (iResult == -2)
                            {
                                resultMap.Add("360", "缓存文件被锁定,无法清理,请关闭浏览器或重启计算机后再试!\n如果浏览器是刚刚安装的,不需要清理缓存.");
                            }
                            break;
                        case "FireFox":
                            // The Firefox key is "FireFox" with a capital F in the middle,
                            // matching the name set during the registry scan.
                            iResult = CleanCacheFF(kv.Value);
                            if (iResult == 0)
                            {
                                resultMap.Add("FireFox", "清理成功!");
                            }
                            else if (iResult == -1)
                            {
                                resultMap.Add("FireFox", "浏览器没有关闭,无法清理,请关闭浏览器后重试!");
                            }
                            else if (iResult == -2)
                            {
                                resultMap.Add("FireFox", "缓存文件被锁定,无法清理,请关闭浏览器或重启计算机后再试!");
                            }
                            break;
                    }
                }
                // The dialog appears only when at least one browser produced a known status code.
                if (resultMap.Count > 0)
                {
                    // Joins the results into one text. Each line has the form key + "浏览器: " +
                    // message, for example "Chrome浏览器: 清理成功!", and lines are separated by CRLF.
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> kv in resultMap)
                    {
                        // The separator is added before every entry except the first, so the text
                        // neither starts nor ends with a blank line.
                        if (sb.Length > 0)
                        {
                            sb.Append("\r\n");
                        }
                        sb.Append(kv.Key).Append("浏览器: ").Append(kv.Value);
                    }
                    // The report goes straight to a modal dialog. The method gives callers no
                    // result data.
                    MessageBox.Show(sb.ToString(), "清理结果:");
                }
            }
            else if (bAutoInit)
            {
                // Rescans only when the cache is empty. Passing false keeps any entries that
                // another thread or call may have added in the meantime.
                GetAllBrowserVers(false);
                // The recursive call passes false, so if the scan still finds no browsers it does
                // nothing instead of recursing again.
                CleanCache(false);
            }
            // Every path returns null. Results are shown to the user only through the MessageBox
            // above.
            return null;
        }

        /// <summary>
        /// 清除IE浏览器缓存
        /// </summary>
        /// <returns>0:成功; -1:浏览器处于打开状态</returns>
        private int CleanCacheIE(Browser browser)
        {
            //判断IE浏览器是否处于打开状态,如果处于打开状态则不执行清理缓存操作
            string exeName = Path.GetFileNameWithoutExtension(browser.Path);
            // The process name is the executable's file name without its extension. For example, a
            // Path of C:\Program Files\Internet Explorer\iexplore.exe gives "iexplore", and any
            // running process with that name blocks cleaning.
            Process[] processes = Process.GetProcessesByName(exeName);
            // Returning -1 here means no file has been touched yet, so a refused clean leaves the
            // cache intact.
            if (processes!=null && processes.Length>0)
            {
                return -1;
            }
            //获取IE浏览器所有的临时文件夹
            String cacheDir = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            // Unlike the other cleaners, the IE cleaner keeps going after a failed delete. Each
            // failure is logged and added to this list, so as much as possible is removed before
            // the result is decided.
            List<string> failedList = new List<string>();
            //先删除根目录中的文件,不包括:Counters.dat;index.dat
            String[] files = Directory.GetFiles(cacheDir);
            // Root-level files come first. Counters.dat and index.dat are skipped by a
            // case-insensitive suffix match and are never deleted.
            if (files != null && files.Length>0)
            {
                foreach (string file in files)
                {
                    // The match lower-cases the full path and tests only the ending, so the file
                    // name comparison ignores case.
                    if (file.ToLower().EndsWith("counters.dat") || file.ToLower().EndsWith("index.dat"))
                    {
                        continue;
                    }
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                        failedList.Add(file);
                    }
                }
            }
            //删除根目录中的文件夹,不包括:Content.IE5;Low;IE;
            String[] paths = Directory.GetDirectories(cacheDir);
            // Root folders are deleted recursively. Paths ending in content.ie5, low or ie are
            // skipped, and the IE, Low and Content.IE5 folders are emptied by the steps below
            // instead of being removed.
            if (paths != null && paths.Length > 0)
            {
                foreach (string path in paths)
                {
                    if (path.ToLower().EndsWith("\\content.ie5") || path.ToLower().EndsWith("\\low") || path.ToLower().EndsWith("ie"))
                    {
                        continue;
                    }
                    try
                    {
                        // The true argument deletes the folder with all of its contents. A single
                        // locked file anywhere inside makes this call fail, and the whole folder
                        // is then counted as one failure.
                        Directory.Delete(path, true);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                        failedList.Add(path);
                    }
                }
            } 
            //删除根目录中IE目录下的文件
            if (Directory.Exists(cacheDir + "\\IE"))
            {
                // Only the contents of the IE folder are removed: first its files, then its
                // subfolders. The folder itself remains.
                files = Directory.GetFiles(cacheDir + "\\IE");
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                            failedList.Add(file);
                        }
                    }
                }
                //删除根目录中IE中的文件夹
                paths = Directory.GetDirectories(cacheDir + "\\IE");
                // Each subfolder of IE is removed recursively, and a failure on one does not stop
                // the others.
                if (paths != null && paths.Length > 0)
                {
                    foreach (string path in paths)
                    {
                        try
                        {
                            Directory.Delete(path, true);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                            failedList.Add(path);
                        }
                    }
                }
            }
            //删除根目录中的Low目录中的文件
            if (Directory.Exists(cacheDir + "\\low"))
            {
                // The Low folder is handled like the root: its files first, then its subfolders
                // except Content.IE5 and IE, which are emptied separately.
                files = Directory.GetFiles(cacheDir + "\\low");
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                            failedList.Add(file);
                        }
                    }
                }
                //删除Low目录中的文件夹,不包括:Content.IE5;IE
                paths = Directory.GetDirectories(cacheDir + "\\low");
                if (paths != null && paths.Length > 0)
                {
                    foreach (string path in paths)
                    {
                        // Same exclusion as at the root, minus the low check. Low\IE and
                        // Low\Content.IE5 are emptied by the blocks that follow.
                        if (path.ToLower().EndsWith("\\content.ie5") || path.ToLower().EndsWith("ie"))
                        {
                            continue;
                        }
                        try
                        {
                            Directory.Delete(path, true);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                            failedList.Add(path);
                        }
                    }
                }
            }
            //删除Low目录中IE目录下的文件
            if (Directory.Exists(cacheDir + "\\Low\\IE"))
            {
                // Empties Low\IE the same way as the root IE folder: files, then subfolders
                // recursively, keeping the folder.
                files = Directory.GetFiles(cacheDir + "\\Low\\IE");
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                            failedList.Add(file);
                        }
                    }
                }
                //删除Low目录中IE中的文件夹
                paths = Directory.GetDirectories(cacheDir + "\\Low\\IE");
                if (paths != null && paths.Length > 0)
                {
                    foreach (string path in paths)
                    {
                        try
                        {
                            Directory.Delete(path, true);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                            failedList.Add(path);
                        }
                    }
                }
            }
            //删除Low目录中Content.IE5目录中的文件
            WindowsUtil winUtil = new WindowsUtil();
            // On Windows 10 both Content.IE5 folders, under Low and at the root, are left alone.
            // This matches the -3 message in CleanCache. The version string must match exactly
            // what WindowsUtil returns.
            if (!"Windows 10".Equals(winUtil.getCurrWindowsVersion()))
            {
                //win10中Content.IE5目录受系统保护,所有不操作该目录
                if (Directory.Exists(cacheDir + "\\Low\\Content.IE5"))
                {
                    // Runs only on systems other than Windows 10. On those, Low\Content.IE5 loses
                    // its files and then its subfolders.
                    files = Directory.GetFiles(cacheDir + "\\Low\\Content.IE5");
                    if (files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                                failedList.Add(file);
                            }
                        }
                    }
                    //删除Low目录中Content.IE5中的文件夹
                    paths = Directory.GetDirectories(cacheDir + "\\Low\\Content.IE5");
                    if (paths != null && paths.Length > 0)
                    {
                        foreach (string path in paths)
                        {
                            try
                            {
                                Directory.Delete(path, true);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                                failedList.Add(path);
                            }
                        }
                    }
                }
                // Root Content.IE5 is emptied last with the same file-then-folder order and is
                // also inside the non-Windows 10 branch.
                if (Directory.Exists(cacheDir + "\\Content.IE5"))
                {
                    //删除根目录中Content.IE5目录中的文件
                    files = Directory.GetFiles(cacheDir + "\\Content.IE5");
                    if (files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrLog("CleanCacheIE->删除[" + file + "]文件异常:" + ex.Message, ex);
                                failedList.Add(file);
                            }
                        }
                    }
                    //删除根目录中Content.IE5中的文件夹
                    paths = Directory.GetDirectories(cacheDir + "\\Content.IE5");
                    if (paths != null && paths.Length > 0)
                    {
                        foreach (string path in paths)
                        {
                            try
                            {
                                Directory.Delete(path, true);
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrLog("CleanCacheIE->删除[" + path + "]文件异常:" + ex.Message, ex);
                                failedList.Add(path);
                            }
                        }
                    }
                }
            }
            // Files and folders that fail to delete are logged and collected in failedList, and
            // any of them gives -2.
            return failedList.Count > 0 ? -2 : 0;
        }

        /// <summary>
        /// 清除FireFox浏览器缓存
        /// </summary>
        /// <returns>0:成功; -1:浏览器处于打开状态; -2:文件被锁定无法删除</returns>
        private int CleanCacheFF(Browser browser)
        {
            //判断浏览器是否处于打开状态,如果处于打开状态则不执行清理缓存操作
            string exeName = Path.GetFileNameWithoutExtension(browser.Path);
            // Same running-process guard as the IE cleaner, based on the Firefox executable name
            // taken from browser.Path.
            Process[] processes = Process.GetProcessesByName(exeName);
            if (processes != null && processes.Length > 0)
            {
                // No deletion has happened when -1 is returned.
                return -1;
            }
            //获取FF浏览器所有的临时文件夹
            String cacheDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // An empty or whitespace folder path skips all work and the method reports success
            // with 0.
            if (cacheDir != null && cacheDir.Trim().Length > 0)
            {
                // Builds LocalApplicationData\Mozilla\Firefox\Profiles one level at a time. If any
                // level is missing, nothing is cleaned and 0 is returned.
                String dir0 = cacheDir + @"\Mozilla";
                if (Directory.Exists(dir0))
                {
                    String dir1 = dir0 + @"\Firefox";
                    if (Directory.Exists(dir1))
                    {
                        String dir2 = dir1 + @"\Profiles";
                        if (Directory.Exists(dir2))
                        {
                            String[] dirs = Directory.GetDirectories(dir2);
                            if (dirs != null && dirs.Length > 0)
                            {
                                foreach (String dir in dirs)
                                {
                                    // Only profile folders whose names end in ".default" are
                                    // cleaned. The check is case-sensitive, and other profiles are
                                    // left untouched.
                                    if (dir.EndsWith(".default"))
                                    {
                                        //删除cache目录
                                        if (Directory.Exists(dir + @"\Cache"))
                                        {
                                            // Inside the profile's Cache folder, subfolders are
                                            // removed recursively first, then the files directly
                                            // under Cache. The Cache folder itself is kept.
                                            String[] cacheDirs = Directory.GetDirectories(dir + @"\Cache");
                                            if (cacheDirs != null && cacheDirs.Length > 0)
                                            {
                                                foreach (string cacheChildDir in cacheDirs)
                                                {
                                                    try
                                                    {
                                                        Directory.Delete(cacheChildDir, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        logger.WriteErrLog("CleanCacheFF->删除[" + cacheChildDir + "]文件异常:" + ex.Message, ex);
                                                        // The first failed delete ends the whole method with
                                                        // -2. Later items, later cache folders and later
                                                        // profiles are not attempted.
                                                        return -2;
                                                    }
                                                }
                                            }
                                            //删除cache中的一级文件
                                            String[] cacheDirFiles = Directory.GetFiles(dir + @"\Cache");
                                            // Directory.GetFiles returns an empty array rather
                                            // than null for an empty folder, so this loop needs no
                                            // null check.
                                            foreach (string cacheChildFile in cacheDirFiles)
                                            {
                                                try
                                                {
                                                    File.Delete(cacheChildFile);
                                                }
                                                catch (Exception ex)
                                                {
                                                    logger.WriteErrLog("CleanCacheFF->删除[" + cacheChildFile + "]文件异常:" + ex.Message, ex);
                                                    return -2;
                                                }
                                            }
                                        }
                                        //删除cache2目录
                                        if (Directory.Exists(dir + @"\cache2"))
                                        {
                                            // The cache2 folder gets the same treatment as Cache:
                                            // subfolders first, then its own files, stopping at
                                            // the first failure.
                                            String[] cacheDirs = Directory.GetDirectories(dir + @"\cache2");
                                            if (cacheDirs != null && cacheDirs.Length > 0)
                                            {
                                                foreach (string cacheChildDir in cacheDirs)
                                                {
                                                    try
                                                    {
                                                        Directory.Delete(cacheChildDir, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        logger.WriteErrLog("CleanCacheFF->删除[" + cacheChildDir + "]文件异常:" + ex.Message, ex);
                                                        return -2;
                                                    }
                                                }
                                            }
                                            //删除cache2中的一级文件
                                            String[] cacheDirFiles = Directory.GetFiles(dir + @"\cache2");
                                            foreach (string cacheChildFile in cacheDirFiles)
                                            {
                                                try
                                                {
                                                    File.Delete(cacheChildFile);
                                                }
                                                catch (Exception ex)
                                                {
                                                    logger.WriteErrLog("CleanCacheFF->删除[" + cacheChildFile + "]文件异常:" + ex.Message, ex);
                                                    return -2;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when every existing target was deleted, or when none of the expected folders
            // existed.
            return 0;
        }

        /// <summary>
        /// 清除Chrome浏览器缓存
        /// </summary>
        /// <returns>0:成功; -1:浏览器处于打开状态; -2:文件被锁定无法删除</returns>
        private int CleanCacheChrome(Browser browser)
        {
            //判断浏览器是否处于打开状态,如果处于打开状态则不执行清理缓存操作
            string exeName = Path.GetFileNameWithoutExtension(browser.Path);
            // Same running-process guard as the other cleaners, keyed on the Chrome executable
            // name.
            Process[] processes = Process.GetProcessesByName(exeName);
            if (processes != null && processes.Length > 0)
            {
                return -1;
            }
            //获取Chrome浏览器所有的临时文件夹
            String cacheDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Chrome's data is looked up under LocalApplicationData\Google\Chrome\User
            // Data\Default. Only the Default profile is cleaned.
            if (cacheDir != null && cacheDir.Trim().Length > 0)
            {
                String dir0 = cacheDir + @"\Google";
                if (Directory.Exists(dir0))
                {
                    String dir1 = dir0 + @"\Chrome";
                    if (Directory.Exists(dir1))
                    {
                        String dir2 = dir1 + @"\User Data\Default";
                        if (Directory.Exists(dir2))
                        {
                            //Cache目录
                            if (Directory.Exists(dir2 + @"\Cache"))
                            {
                                // Only files directly inside Cache are deleted. Subfolders of
                                // Cache are not touched.
                                String[] files = Directory.GetFiles(dir2 + @"\Cache");
                                if (files != null && files.Length > 0)
                                {
                                    foreach (string file in files)
                                    {
                                        try
                                        {
                                            File.Delete(file);
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.WriteErrLog("CleanCacheChrome->删除[" + file + "]文件异常:" + ex.Message, ex);
                                            // The first locked file stops Chrome cleaning with -2.
                                            // The GPUCache and Media Cache steps that follow are
                                            // then skipped.
                                            return -2;
                                        }
                                    }
                                }
                            }
                            //GPUCache缓存
                            if (Directory.Exists(dir2 + @"\GPUCache"))
                            {
                                // GPUCache is cleared the same way: only its top-level files are
                                // deleted, stopping at the first failure.
                                String[] files = Directory.GetFiles(dir2 + @"\GPUCache");
                                if (files != null && files.Length > 0)
                                {
                                    foreach (string file in files)
                                    {
                                        try
                                        {
                                            File.Delete(file);
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.WriteErrLog("CleanCacheChrome->删除[" + file + "]文件异常:" + ex.Message, ex);
                                            return -2;
                                        }
                                    }
                                }
                            }
                            //Media Cache缓存
                            if (Directory.Exists(dir2 + @"\Media Cache"))
                            {
                                // Media Cache is the last folder handled. Like the two before it,
                                // only its top-level files are deleted.
                                String[] files = Directory.GetFiles(dir2 + @"\Media Cache");
                                if (files != null && files.Length > 0)
                                {
                                    foreach (string file in files)
                                    {
                                        try
                                        {
                                            File.Delete(file);
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.WriteErrLog("CleanCacheChrome->删除[" + file + "]文件异常:" + ex.Message, ex);
                                            return -2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns 0 both after a full clean and when the profile folders do not exist.
            return 0;
        }

        /// <summary>
        /// Clears the 360 browser's cache under ApplicationData\360se6\User Data\Default. It
        /// returns the same codes as the other cleaners: 0 success, -1 process running, -2 locked
        /// file.
        /// </summary>
        private int CleanCache360(Browser browser)
        {
            //判断浏览器是否处于打开状态,如果处于打开状态则不执行清理缓存操作
            string exeName = Path.GetFileNameWithoutExtension(browser.Path);
            // The process check uses the executable name from the stored path. That path can come
            // either from the StartMenuInternet command or from an uninstall entry's DisplayIcon.
            Process[] processes = Process.GetProcessesByName(exeName);
            if (processes != null && processes.Length > 0)
            {
                return -1;
            }
            //获取360浏览器所有的临时文件夹
            String cacheDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Unlike Chrome, the 360 folders sit under the roaming ApplicationData folder, not
            // LocalApplicationData.
            if (cacheDir != null && cacheDir.Trim().Length > 0)
            {
                String dir0 = cacheDir + @"\360se6";
                if (Directory.Exists(dir0))
                {
                    String dir2 = dir0 + @"\User Data\Default";
                    if (Directory.Exists(dir2))
                    {
                        //Cache目录
                        if (Directory.Exists(dir2 + @"\Cache"))
                        {
                            // Only the top-level files of Cache are deleted. Subfolders are left
                            // in place.
                            String[] files = Directory.GetFiles(dir2 + @"\Cache");
                            if (files != null && files.Length > 0)
                            {
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.WriteErrLog("CleanCache360->删除[" + file + "]文件异常:" + ex.Message, ex);
                                        // A failed delete whose path contains \content.ie5 or \ie\
                                        // is logged and skipped, and the loop goes on. Any other
                                        // failure ends the method with -2.
                                        if (file.ToLower().IndexOf("\\content.ie5") >= 0)
                                        {
                                            continue;
                                        }
                                        if (file.ToLower().IndexOf("\\ie\\") >= 0)
                                        {
                                            continue;
                                        }
                                        return -2;
                                    }
                                }
                            }
                        }
                        //GPUCache缓存
                        if (Directory.Exists(dir2 + @"\GPUCache"))
                        {
                            // GPUCache follows the same rules: top-level files only, with the same
                            // skip-or-stop handling when a delete fails.
                            String[] files = Directory.GetFiles(dir2 + @"\GPUCache");
                            if (files != null && files.Length > 0)
                            {
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.WriteErrLog("CleanCache360->删除[" + file + "]文件异常:" + ex.Message, ex);
                                        if (file.ToLower().IndexOf("\\content.ie5") >= 0)
                                        {
                                            continue;
                                        }
                                        if (file.ToLower().IndexOf("\\ie\\") >= 0)
                                        {
                                            continue;
                                        }
                                        return -2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when every file was removed or skipped, or when the 360 profile folders were
            // not found.
            return 0;
        }

        /// <summary>
        /// 清除Sogou浏览器缓存
        /// </summary>
        /// <returns>0:成功; -1:浏览器处于打开状态; -2:文件被锁定无法删除</returns>
        private int CleanCacheSogou(Browser browser)
        {
            //判断浏览器是否处于打开状态,如果处于打开状态则不执行清理缓存操作
            string exeName = Path.GetFileNameWithoutExtension(browser.Path);
            // Same running-process guard, keyed on the Sogou executable name from browser.Path.
            Process[] processes = Process.GetProcessesByName(exeName);
            if (processes != null && processes.Length > 0)
            {
                return -1;
            }
            //获取Sogou浏览器所有的临时文件夹
            String cacheDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (cacheDir != null && cacheDir.Trim().Length > 0)
            {
                // Sogou's profile is expected at ApplicationData\sogouexplorer\Webkit\Default. If
                // any level is missing, the method returns 0 without deleting anything.
                String dir0 = cacheDir + @"\sogouexplorer";
                if (Directory.Exists(dir0))
                {
                    String dir2 = dir0 + @"\Webkit\Default";
                    if (Directory.Exists(dir2))
                    {
                        //Cache目录
                        if (Directory.Exists(dir2 + @"\Cache"))
                        {
                            // Only the top-level files of Cache and then GPUCache are deleted.
                            // Subfolders are kept.
                            String[] files = Directory.GetFiles(dir2 + @"\Cache");
                            if (files != null && files.Length > 0)
                            {
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.WriteErrLog("CleanCacheSogou->删除[" + file + "]文件异常:" + ex.Message, ex);
                                        // The first failed delete returns -2, so the GPUCache step
                                        // is skipped when Cache fails.
                                        return -2;
                                    }
                                }
                            }
                        }
                        //GPUCache缓存
                        if (Directory.Exists(dir2 + @"\GPUCache"))
                        {
                            String[] files = Directory.GetFiles(dir2 + @"\GPUCache");
                            if (files != null && files.Length > 0)
                            {
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.WriteErrLog("CleanCacheSogou->删除[" + file + "]文件异常:" + ex.Message, ex);
                                        return -2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Success also covers the case where no Sogou cache folders exist.
            return 0;
        }
        #endregion

        #region 获取浏览器版本信息

        /// <summary>
        /// 获取已安装的浏览器版本信息
        /// </summary>
        public Dictionary<String, Browser> GetAllBrowserVers(bool reScan)
        {
            // Re-creates the map if it was set to null, so the checks below can rely on a non-null
            // dictionary.
            if (browserMap == null)
            {
                browserMap = new Dictionary<String, Browser>();
            }
            // With reScan false, an existing non-empty map is reused and the registry is not read
            // again.
            if (reScan)
            {
                browserMap.Clear();
            }
            // The full scan runs only when the map is empty, either on the first call or after a
            // rescan cleared it.
            if (browserMap.Count==0)
            {
                // Registry.LocalMachine is checked before Registry.CurrentUser. Because each name
                // is added only once, a browser registered in both hives keeps the machine-wide
                // path.
                using (RegistryKey keyLocal = Registry.LocalMachine)
                using (RegistryKey keyUser = Registry.CurrentUser)
                {
                    foreach (RegistryKey key in new RegistryKey[] { keyLocal, keyUser })
                    {
                        // Each subkey of StartMenuInternet is one registered browser. A hive
                        // without this key is skipped.
                        using (RegistryKey key1 = key.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                        {
                            if (key1!=null)
                            {
                                string[] childKeyArr = key1.GetSubKeyNames();
                                if (childKeyArr.Length>0)
                                {
                                    foreach (string childKey in childKeyArr)
                                    {
                                        // Subkey names are lower-cased and names with a known
                                        // prefix are collapsed. For example, "Google Chrome.ABC"
                                        // becomes "google chrome" and "Firefox-XYZ" becomes
                                        // "firefox", so browsers registered with suffixed names
                                        // still hit the cases below.
                                        string _childKey = childKey.ToLower();
                                        if (childKey.ToLower().StartsWith("google chrome"))
                                        {
                                            _childKey = "google chrome";
                                        }
                                        if (childKey.ToLower().StartsWith("firefox"))
                                        {
                                            _childKey = "firefox";
                                        }
                                        if (childKey.ToLower().StartsWith("360se6"))
                                        {
                                            _childKey = "360se6";
                                        }
                                        // Subkeys that match no case, such as other browsers, are
                                        // ignored.
                                        switch (_childKey)
                                        {
                                            case "iexplore.exe":
                                                // The default value of shell\open\command is taken
                                                // as the executable path after formatPath removes
                                                // surrounding quotes.
                                                using (RegistryKey iexpKey = key1.OpenSubKey(childKey + @"\shell\open\command"))
                                                {
                                                    // Convert.ToString turns a missing value into an
                                                    // empty string, so formatPath never receives null
                                                    // from here.
                                                    string path = formatPath(Convert.ToString(iexpKey.GetValue("")));
                                                    // A path that is not an existing file, including an
                                                    // empty one or a command with arguments after the
                                                    // quoted path, causes a break. That break leaves the
                                                    // switch and skips this browser.
                                                    if (!File.Exists(path))
                                                    {
                                                        break;
                                                    }
                                                    // The first valid entry wins. Later registrations of
                                                    // the same browser in either hive are ignored.
                                                    if (path != null && !browserMap.ContainsKey("IE"))
                                                    {
                                                        Browser browser = new Browser();
                                                        browser.Name = "IE";
                                                        browser.Path = path;
                                                        browserMap.Add(browser.Name, browser);
                                                    }
                                                }
                                                break;
                                            case "firefox":
                                            case "firefox.exe":
                                                // Firefox matches both the collapsed "firefox"
                                                // prefix and a subkey named exactly "firefox.exe".
                                                using (RegistryKey firefoxKey = key1.OpenSubKey(childKey + @"\shell\open\command"))
                                                {
                                                    string path = formatPath(Convert.ToString(firefoxKey.GetValue("")));
                                                    if (!File.Exists(path))
                                                    {
                                                        break;
                                                    }
                                                    if (path != null && !browserMap.ContainsKey("FireFox"))
                                                    {
                                                        Browser browser = new Browser();
                                                        browser.Name = "FireFox";
                                                        browser.Path = path;
                                                        browserMap.Add(browser.Name, browser);
                                                    }
                                                }
                                                break;
                                            case "google chrome":
                                                // Chrome is stored under "Chrome". Its version is
                                                // not read here and is filled in later by
                                                // GetChromeVerInfo.
                                                using (RegistryKey chromeKey = key1.OpenSubKey(childKey + @"\shell\open\command"))
                                                {
                                                    string path = formatPath(Convert.ToString(chromeKey.GetValue("")));
                                                    if (!File.Exists(path))
                                                    {
                                                        break;
                                                    }
                                                    if (path != null && !browserMap.ContainsKey("Chrome"))
                                                    {
                                                        Browser browser = new Browser();
                                                        browser.Name = "Chrome";
                                                        browser.Path = path;
                                                        browserMap.Add(browser.Name, browser);
                                                    }
                                                }
                                                break;
                                            // Any subkey starting with 360se6 is collapsed to
                                            // "360se6". "360se7" and "360se8" match only when they
                                            // are the exact lower-cased subkey name.
                                            case "360se6":
                                            case "360se7":
                                            case "360se8":
                                                using (RegistryKey key360 = key1.OpenSubKey(childKey + @"\shell\open\command"))
                                                {
                                                    string path = formatPath(Convert.ToString(key360.GetValue("")));
                                                    if (!File.Exists(path))
                                                    {
                                                        break;
                                                    }
                                                    if (path != null && !browserMap.ContainsKey("360"))
                                                    {
                                                        Browser browser = new Browser();
                                                        browser.Name = "360";
                                                        browser.Path = path;
                                                        browserMap.Add(browser.Name, browser);
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //用来发现360浏览器
                if (!browserMap.ContainsKey("360"))
                {
                    // If StartMenuInternet did not list 360, its uninstall entries are searched
                    // instead. The first key with both a DisplayVersion and a DisplayIcon supplies
                    // the path and version.
                    List<RegistryKey> regKeyList = RegUtil.GetUninstallKeys("360se6");
                    if (regKeyList.Count > 0)
                    {
                        bool flag = false;
                        for (int i = 0; i < regKeyList.Count; i++)
                        {
                            // Every returned key is disposed by this using, even after a match,
                            // because the loop keeps running over the remaining keys.
                            using (RegistryKey key = regKeyList[i])
                            {
                                // flag becomes true after the first match, so later keys are only
                                // disposed and never added. This prevents a duplicate-key
                                // exception from Dictionary.Add.
                                if (!flag && key != null)
                                {
                                    string version = Convert.ToString(key.GetValue("DisplayVersion"));
                                    if (!string.IsNullOrEmpty(version))
                                    {
                                        string path = formatPath(Convert.ToString(key.GetValue("DisplayIcon")));
                                        if (!string.IsNullOrEmpty(path))
                                        {
                                            // DisplayIcon may end in an icon index. For example,
                                            // C:\x\360se.exe,0 is cut at the first comma to
                                            // C:\x\360se.exe. A comma at position 0 is left in
                                            // place.
                                            if (path.IndexOf(",")>0)
                                            {
                                                path = path.Substring(0, path.IndexOf(","));
                                            }
                                            // Unlike StartMenuInternet entries, an uninstall entry
                                            // sets Version right away, so Get360VerInfo is not
                                            // needed for this entry.
                                            Browser browser = new Browser();
                                            browser.Name = "360";
                                            browser.Path = path;
                                            browser.Version = version;
                                            browserMap.Add(browser.Name, browser);
                                            flag = true;
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //用来发现搜狗浏览器
                List<RegistryKey> sogouKeyList = RegUtil.GetUninstallKeys("SogouExplorer");
                // Sogou is found only through uninstall entries. Because it is added with a
                // version, it never goes through a version lookup.
                if (sogouKeyList.Count > 0)
                {
                    bool flag = false;
                    for (int i = 0; i < sogouKeyList.Count; i++)
                    {
                        using (RegistryKey key = sogouKeyList[i])
                        {
                            if (!flag && key != null)
                            {
                                string version = Convert.ToString(key.GetValue("DisplayVersion"));
                                if (!string.IsNullOrEmpty(version))
                                {
                                    string path = formatPath(Convert.ToString(key.GetValue("DisplayIcon")));
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        if (path.IndexOf(",") > 0)
                                        {
                                            path = path.Substring(0, path.IndexOf(","));
                                        }
                                        Browser browser = new Browser();
                                        browser.Name = "Sogou";
                                        browser.Path = path;
                                        browser.Version = version;
                                        browserMap.Add(browser.Name, browser);
                                        flag = true;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Version lookups run on every call, but only for entries still missing a version.
            // Each lookup either fills the version or removes the entry, so later CleanCache calls
            // only see browsers with a known version.
            if (browserMap.ContainsKey("IE") && string.IsNullOrEmpty(browserMap["IE"].Version))
            {
                GetIEVerInfo(browserMap);
            }
            if (browserMap.ContainsKey("360") && string.IsNullOrEmpty(browserMap["360"].Version))
            {
                Get360VerInfo(browserMap); 
            }
            if (browserMap.ContainsKey("Chrome") && string.IsNullOrEmpty(browserMap["Chrome"].Version))
            {
                GetChromeVerInfo(browserMap);
            }
            if (browserMap.ContainsKey("FireFox") && string.IsNullOrEmpty(browserMap["FireFox"].Version))
            {
                GetFireFoxVerInfo(browserMap);
            }
            // Returns the cached field itself, so changes made by the caller affect later
            // CleanCache calls.
            return browserMap;
        }

        /// <summary>
        /// 获取IE浏览器的版本信息
        /// </summary>
        private Browser GetIEVerInfo(Dictionary<String, Browser> browserMap)
        {
            // IE's version is read machine-wide from SOFTWARE\Microsoft\Internet Explorer,
            // regardless of which hive registered the browser.
            using (RegistryKey keyLocal = Registry.LocalMachine)
            {
                using (RegistryKey key1 = keyLocal.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    // svcVersion is preferred and Version is the fallback. Both values are turned
                    // into strings, so a missing value becomes empty.
                    string svcVersion = Convert.ToString(key1.GetValue("svcVersion"));
                    if (string.IsNullOrEmpty(svcVersion))
                    {
                        svcVersion = Convert.ToString(key1.GetValue("Version"));
                    }
                    if (!string.IsNullOrEmpty(svcVersion))
                    {
                        // The existing map entry is updated in place. The Browser object is not
                        // replaced.
                        Browser browser= browserMap["IE"];
                        browser.Version = svcVersion;
                        return browser;
                    }
                }
            }
            //如果到这里,就要判断这个浏览器是否是不通过安装包安装的
            browserMap.Remove("IE");
            // Neither value was found, so IE is removed from the map and null is returned.
            return null;
        }

        //获取火狐浏览器的版本信息
        private Browser GetFireFoxVerInfo(Dictionary<String, Browser> browserMap)
        {
            // Called only when the FireFox entry exists, so this indexer lookup does not throw a
            // KeyNotFoundException.
            Browser browser = browserMap["FireFox"];
            //获取版本信息
            if (string.IsNullOrEmpty(browser.Version))
            {
                // Walks the "Mozilla Firefox" uninstall entries. Once a version has been set, the
                // remaining keys are only disposed.
                List<RegistryKey> regKeyList = RegUtil.GetUninstallKeys("Mozilla Firefox");
                if (regKeyList.Count > 0)
                {
                    for (int i = 0; i < regKeyList.Count; i++)
                    {
                        using (RegistryKey key = regKeyList[i])
                        {
                            if (string.IsNullOrEmpty(browser.Version) && key != null)
                            {
                                string path = formatPath(Convert.ToString(key.GetValue("DisplayIcon")));
                                // Removes a trailing ",index" from DisplayIcon so it can be
                                // compared with the stored executable path.
                                if (path.IndexOf(",") > 0)
                                {
                                    path = path.Substring(0, path.IndexOf(","));
                                }
                                // The uninstall entry counts only if its icon path equals the
                                // registered path exactly. Equals is an ordinal, case-sensitive
                                // comparison, so different casing or quoting gives no match.
                                if (!string.IsNullOrEmpty(path) && path.Equals(browserMap["FireFox"].Path))
                                {
                                    string version = Convert.ToString(key.GetValue("DisplayVersion"));
                                    if (!string.IsNullOrEmpty(version))
                                    {
                                        browser.Version = version;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Without a matching uninstall entry, Firefox is removed from the map and will not be
            // cleaned.
            if (string.IsNullOrEmpty(browser.Version))
            {
                browserMap.Remove("FireFox");
                return null;
            }
            else
            {
                return browser;
            }
        }

        /// <summary>
        /// 获取chrome浏览器的版本信息
        /// </summary>
        private Browser GetChromeVerInfo(Dictionary<String, Browser> browserMap)
        {
            // Called only when Chrome is in the map and has no version, so the uninstall-key
            // branch below is the one that runs.
            Browser browser = browserMap["Chrome"];
            //获取版本信息
            if (string.IsNullOrEmpty(browser.Version))
            {
                // Searches the "Google Chrome" uninstall entries and takes DisplayVersion from the
                // first key whose icon path matches the registered Chrome path.
                List<RegistryKey> regKeyList = RegUtil.GetUninstallKeys("Google Chrome");
                if (regKeyList.Count > 0)
                {
                    for (int i = 0; i < regKeyList.Count; i++)
                    {
                        using (RegistryKey key = regKeyList[i])
                        {
                            if (string.IsNullOrEmpty(browser.Version) && key != null)
                            {
                                string path = formatPath(Convert.ToString(key.GetValue("DisplayIcon")));
                                if (path.IndexOf(",") > 0)
                                {
                                    path = path.Substring(0, path.IndexOf(","));
                                }
                                // The match uses the same exact, case-sensitive path comparison as
                                // the Firefox and 360 lookups.
                                if (!string.IsNullOrEmpty(path) && path.Equals(browserMap["Chrome"].Path))
                                {
                                    string version = Convert.ToString(key.GetValue("DisplayVersion"));
                                    if (!string.IsNullOrEmpty(version))
                                    {
                                        browser.Version = version;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //扫描目录,获取Chrome的版本号
            else
            {
                if (browser.Path!=null && File.Exists(browser.Path))
                {
                    string dirPath = Path.GetDirectoryName(browser.Path);
                    if (Directory.Exists(dirPath))
                    {
                        string[] dirs = Directory.GetDirectories(dirPath);
                        if (dirs != null && dirs.Length > 0)
                        {
                            Regex regex = new Regex("[0-9.]+");
                            Version version = new Version("0.0.0.0");
                            foreach (string dir in dirs)
                            {
                                string dirName = Path.GetFileName(dir);
                                if (regex.IsMatch(dirName))
                                {
                                    Version v = new Version(dirName);
                                    version = version > v ? version : v;
                                    Console.WriteLine(version);
                                }
                            }
                            browser.Version = version.ToString();
                        }
                    }
                }
            }
            // An entry still without a version is removed from the map, so CleanCache will not
            // clean Chrome.
            if (string.IsNullOrEmpty(browser.Version))
            {
                browserMap.Remove("Chrome");
                return null;
            }
            else
            {
                return browser;
            }
        }

        /// <summary>
        /// 获取360浏览器的版本信息
        /// </summary>
        private Browser Get360VerInfo(Dictionary<String, Browser> browserMap)
        {
            // Handles a 360 entry found through StartMenuInternet, which has a path but no version
            // yet.
            Browser browser = browserMap["360"];
            //获取版本信息
            if (string.IsNullOrEmpty(browser.Version))
            {
                // Uses the same "360se6" uninstall search as the fallback discovery, but here it
                // keeps only the entry whose DisplayIcon path equals the stored path.
                List<RegistryKey> regKeyList = RegUtil.GetUninstallKeys("360se6");
                if (regKeyList.Count > 0)
                {
                    for (int i = 0; i < regKeyList.Count; i++)
                    {
                        using (RegistryKey key = regKeyList[i])
                        {
                            if (string.IsNullOrEmpty(browser.Version) && key != null)
                            {
                                string path = formatPath(Convert.ToString(key.GetValue("DisplayIcon")));
                                if (path.IndexOf(",") > 0)
                                {
                                    path = path.Substring(0, path.IndexOf(","));
                                }
                                // A registered 360 path with no exactly matching uninstall icon
                                // path leaves Version empty.
                                if (!string.IsNullOrEmpty(path) && path.Equals(browserMap["360"].Path))
                                {
                                    string version = Convert.ToString(key.GetValue("DisplayVersion"));
                                    if (!string.IsNullOrEmpty(version))
                                    {
                                        browser.Version = version;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An entry without a version is removed, just as in the Firefox and Chrome lookups.
            if (string.IsNullOrEmpty(browser.Version))
            {
                browserMap.Remove("360");
                return null;
            }
            else
            {
                return browser;
            }
        }

        /// <summary>
        /// Normalises a registry path string for File.Exists and path comparison by trimming
        /// whitespace and removing one pair of surrounding double quotes.
        /// </summary>
        private String formatPath(string path)
        {
            // Trimming first lets quotes that are padded with spaces still be detected by the
            // checks below.
            path = path.Trim();
            // Both ends must be quotes. For example, "\"C:\a b\c.exe\"" becomes C:\a b\c.exe,
            // while "\"C:\c.exe\" -arg" is returned unchanged apart from trimming.
            if (path.StartsWith("\"") && path.EndsWith("\""))
            {
                // Removes exactly one leading and one trailing character. Any quotes inside the
                // string are kept.
                return path.Substring(1, path.Length - 2);
            }
            return path;
        }
        #endregion
    }
}
