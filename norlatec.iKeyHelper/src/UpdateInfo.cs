/*
 * Plain data for one available update: where to get it, its version, descriptive text, and a Force
 * flag that starts false.
 */
namespace norlatec.iKeyHelper
{
    public class UpdateInfo
    {
        private string updateUrl;

        public string UpdateUrl
        {
            get { return updateUrl; }
            set { updateUrl = value; }
        }

        private string ver;

        public string Ver
        {
            get { return ver; }
            set { ver = value; }
        }

        private string info;

        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        private bool force = false;

        public bool Force
        {
            get { return force; }
            set { force = value; }
        }
    }
}
