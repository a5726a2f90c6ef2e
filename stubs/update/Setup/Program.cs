// Stand-in for the maker's installers (see README.md): says that it ran, on the console and in
// a .log file beside itself, and exits.
using System;
using System.IO;
using System.Reflection;

namespace Setup
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 安装包已运行: " + self + " " + string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(self + ".log", line + Environment.NewLine);
        }
    }
}
