using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using norlatec.iKeyHelper;

namespace iKeyHelper.Tests
{
    /// <summary>
    /// HelperDriver ANSWER [helper arguments]: answers each message box with ANSWER and prints it.
    /// </summary>
    public static class Driver
    {
        public static void Main(string[] args)
        {
            using (new Dialogs((DialogResult)Enum.Parse(typeof(DialogResult), args[0])))
            {
                typeof(HelperMainForm).Assembly.GetType("norlatec.iKeyHelper.Program")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { args.Skip(1).ToArray() });
            }
        }
    }
}
