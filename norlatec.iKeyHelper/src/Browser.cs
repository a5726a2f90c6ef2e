/*
 * Describes a detected browser by name, version and path, and checks it against the configured
 * supported-browser list. Each list entry is a browser name, one separator character, then either
 * a version prefix or a minimum version ending in '+'.
 */
using System;

namespace norlatec.iKeyHelper
{

    public class Browser
    {
        public const String TYPE_IE = "IE";
        public const String TYPE_FIREFOX = "FireFox";
        public const String TYPE_CHROME = "Chrome";
        public const String TYPE_360 = "360";
        public const String TYPE_SOGOU = "Sogou";

        //浏览器名称
        private String name;
        //浏览器版本号
        private String version;
        //浏览器路径
        private String path;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Version
        {
            get { return version; }
            set { version = value; }
        }

        public String Path
        {
            get { return path; }
            set { path = value; }
        }

        public Boolean IsSupport()
        {
            String[] browsers = ConfigurationUtil.GetSupportedBrowser();
            foreach (String item in browsers)
            {
                String it = item.Trim();
                // The first entry starting with Name decides the result; later entries are never
                // checked.
                if (it.StartsWith(this.Name))
                {
                    String sv = it.Substring(this.Name.Length + 1, it.Length - this.Name.Length - 1);
                    if (sv.EndsWith("+"))
                    {
                        sv = sv.Substring(0, sv.Length - 1);
                        while (sv.Split(new char[] { '.' }).Length < 4)
                        {
                            sv += ".0";
                        }
                        return new System.Version(this.Version) >= new System.Version(sv);
                    }
                    else
                    {
                        return this.Version.StartsWith(sv);
                    }
                }
            }
            return false;

        }
    }
}
