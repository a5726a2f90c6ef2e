using System.Drawing;
using System.Globalization;
using System.Resources;

namespace norlatec.iKeyHelper.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("norlatec.iKeyHelper.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap btn01_0 { get { return (Bitmap)ResourceManager.GetObject("btn01_0", Culture); } }

        internal static Bitmap btn02_0 { get { return (Bitmap)ResourceManager.GetObject("btn02_0", Culture); } }

        internal static Bitmap btn02_1 { get { return (Bitmap)ResourceManager.GetObject("btn02_1", Culture); } }

        internal static Bitmap btn03_0 { get { return (Bitmap)ResourceManager.GetObject("btn03_0", Culture); } }

        internal static Bitmap btn03_1 { get { return (Bitmap)ResourceManager.GetObject("btn03_1", Culture); } }

        internal static Bitmap btn04_0 { get { return (Bitmap)ResourceManager.GetObject("btn04_0", Culture); } }

        internal static Bitmap btn05_0 { get { return (Bitmap)ResourceManager.GetObject("btn05_0", Culture); } }

        internal static Bitmap btn05_1 { get { return (Bitmap)ResourceManager.GetObject("btn05_1", Culture); } }

        internal static Bitmap btn06_0 { get { return (Bitmap)ResourceManager.GetObject("btn06_0", Culture); } }

        internal static Bitmap btn06_1 { get { return (Bitmap)ResourceManager.GetObject("btn06_1", Culture); } }

        internal static Bitmap check_update { get { return (Bitmap)ResourceManager.GetObject("check_update", Culture); } }

        internal static string Str_L0_Titel { get { return ResourceManager.GetString("Str_L0_Titel", Culture); } }

        internal static string Str_L1_Titel { get { return ResourceManager.GetString("Str_L1_Titel", Culture); } }

        internal static string Str_L2_Titel { get { return ResourceManager.GetString("Str_L2_Titel", Culture); } }
    }
}
