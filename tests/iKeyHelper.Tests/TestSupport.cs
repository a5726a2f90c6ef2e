using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using norlatec.iKeyHelper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iKeyHelper.Tests
{
    public static class Ui
    {
        /// <summary>
        /// Pumps this thread's messages until a message box containing part was answered.
        /// </summary>
        public static string WaitFor(this Dialogs dialogs, string part, int seconds = 30)
        {
            string found = null;
            Until(() => (found = dialogs.Texts.FirstOrDefault(t => t.Contains(part))) != null, seconds);
            return found;
        }

        public static void Until(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "超时");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static Dictionary<string, ListBoxItemEx> Map(HelperMainForm form)
        {
            return Field<Dictionary<string, ListBoxItemEx>>(form, "map");
        }

        public static void CloseForms()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
        }

        public static void Click(HelperMainForm form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// A form as Program starts it (scene file beside the tests), shown; the check runs to its end.
        /// </summary>
        public static HelperMainForm Open(bool autoRun = false)
        {
            NoFormsContext();
            var form = new HelperMainForm(autoRun);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// xunit's threads pass from test to test, so a WinForms SynchronizationContext left by an
        /// earlier form would take the continuations of Mono's HTTP requests and stall them.
        /// </summary>
        public static void NoFormsContext()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }

        public static void Check(HelperMainForm form, string button, string lastId)
        {
            Click(form, button);
            Until(() => Map(form).ContainsKey(lastId) && Map(form)[lastId].ErrorFlag != -1 && form.Controls[button].Enabled, 90);
        }

        /// <summary>
        /// Sets an appSettings value in the configuration that this process has loaded (Mono's),
        /// or removes it with null.
        /// </summary>
        public static void Setting(string key, string value)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
        }

        public static string Repo(params string[] parts)
        {
            return Path.GetFullPath(Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".." }.Concat(parts).ToArray()));
        }
    }

    /// <summary>
    /// Serves fixed bodies by path on 127.0.0.1 and counts the requests.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public int Requests;
        private volatile bool stopping;
        public readonly string Url;

        public WebServer()
        {
            Url = "http://127.0.0.1:" + LibraryTests.FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (!stopping)
                    {
                        var ctx = listener.GetContext();
                        Interlocked.Increment(ref Requests);
                        byte[] body;
                        lock (Files) Files.TryGetValue(ctx.Request.Url.AbsolutePath.TrimStart('/'), out body);
                        ctx.Response.StatusCode = body == null ? 404 : 200;
                        if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Dispose stops the listener.
                }
            }) { IsBackground = true }.Start();
        }

        public void Json(string name, string json)
        {
            lock (Files) Files[name] = Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Mono's HttpListener, closed while it waits for a request, stalls the HTTP requests made
        /// after it; so a last request ends the wait first.
        /// </summary>
        public void Dispose()
        {
            stopping = true;
            using (var client = new WebClient())
            {
                try { client.DownloadString(Url + "stop"); } catch (WebException) { }
            }
            listener.Close();
        }
    }
}
