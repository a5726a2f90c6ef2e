/*
 * Exercises the shared library helpers directly: JSON encoding and decoding, HttpUtils requests,
 * file-name parsing, registry helpers and the thread-safe logger. The HTTP tests all go through
 * Post. Post takes a loopback port from FreePort, serves one request on its own thread with
 * HttpListener, and returns both what the client sent and what HttpRequest made of the reply. Post
 * keeps the request line in a static field, so the HTTP tests rely on the assembly-wide setting
 * that turns off parallel runs. The registry and logger tests use Guid-based names and delete what
 * they create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Renlera.PreInput.Utils.helper;
using Renlera.PreInput.Utils.util;
using Renlera.PreInput.Utils.win;
using Xunit;

namespace iKeyHelper.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void JsonRoundTripKeepsMapsArraysAndEscapes()
        {
            // The map mixes quote, newline, tab and backslash escapes, a mixed-type array holding
            // a null, a List<int>, and a nested dictionary under a non-ASCII key with a space.
            var map = new Dictionary<string, object>
            {
                { "name", "say \"hi\"\nnext\tline \\ <b>" },
                { "list", new object[] { 1, 2.5, true, null, "x" } },
                { "ids", new List<int> { 7, 8 } },
                { "中文 key", new Dictionary<string, object> { { "n", 3 } } }
            };
            var back = JSON.decode<Dictionary<string, object>>(JSON.encode(map));
            Assert.Equal(map["name"], back["name"]);
            // Arrays of any source type come back as object[], the List<int> included, with its
            // ints still boxed as int.
            Assert.Equal(new object[] { 1, 2.5, true, null, "x" }, (object[])back["list"]);
            Assert.Equal(new object[] { 7, 8 }, (object[])back["ids"]);
            Assert.Equal(3, ((Dictionary<string, object>)back["中文 key"])["n"]);
        }

        [Fact]
        public void JsonReadsSignedLongAndExponentNumbersInAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE the decimal separator is a comma, so a parser that used the current culture
            // would misread "-2.5" and "1.5e+3".
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Number types follow the text: -1 fits int, -2.5 and the exponent form become
                // double (1.5e+3 = 1500.0), and 1700000000000, above int.MaxValue 2147483647,
                // becomes long.
                Assert.Equal(new object[] { -1, -2.5, 1500.0, 1700000000000L }, JSON.decode<object[]>("[-1, -2.5, 1.5e+3, 1700000000000]"));
            }
            finally
            {
                // The culture is restored because xunit reuses its threads for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The rows cover trailing text after a complete value, a missing colon and an unclosed
        /// array.
        /// </summary>
        [Theory]
        [InlineData("{\"a\":1} 2")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1,2")]
        public void JsonRejectsMalformedText(string json)
        {
            var e = Assert.ThrowsAny<Exception>(() => JSON.decode<object>(json));
            // Any exception type passes, as long as the message carries the parser's prefix.
            Assert.StartsWith("Json分析错误", e.Message);
        }

        /// <summary>
        /// Serves one request on 127.0.0.1, hands its content type and body to the test and answers
        /// with the given bytes.
        /// </summary>
        private static string requestLine;

        /// <summary>
        /// The listener is started before the request is sent, and the server thread handles
        /// exactly one request and then ends. Join then guarantees that ct and b were written
        /// before they are copied to the out parameters.
        /// </summary>
        private static object Post(IDictionary<string, object> form, string retType, byte[] reply, out string contentType, out string body, string method = "POST")
        {
            Ui.NoFormsContext();
            int port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string ct = null, b = null;
                var server = new Thread(() =>
                {
                    var ctx = listener.GetContext();
                    // Kept in a static field so the GET test can check the method and query, which
                    // the out parameters do not carry.
                    requestLine = ctx.Request.HttpMethod + " " + ctx.Request.RawUrl;
                    ct = ctx.Request.ContentType;
                    using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) b = r.ReadToEnd();
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                });
                server.Start();
                // The URL already has a query (x=1), so a GET has to append its parameters with
                // "&".
                object result = HttpUtils.HttpRequest("http://127.0.0.1:" + port + "/up?x=1", method, null, form, retType);
                server.Join();
                contentType = ct;
                body = b;
                return result;
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port, and the listener is stopped at once so
            // the caller can bind that port.
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void HttpPostSendsAFormAndParsesJson()
        {
            string ct, body;
            var form = new Dictionary<string, object> { { "name", "a b&c é" }, { "ids", new[] { 1, 2 } } };
            object r = Post(form, "json", Encoding.UTF8.GetBytes("{\"ok\":true}"), out ct, out body);
            Assert.StartsWith("application/x-www-form-urlencoded", ct);
            // Worked example: "a b&c é" becomes a%20b%26c%20%C3%A9, encoding the space, the
            // ampersand and the UTF-8 bytes of é. The int array is sent as the JSON text [1,2]
            // under a key prefixed "__Json_.".
            Assert.Equal("name=a%20b%26c%20%C3%A9&__Json_.ids=%5B1%2C2%5D", body);
            Assert.Equal(true, ((IDictionary<string, object>)r)["ok"]);
        }

        [Fact]
        public void HttpGetSendsItsParametersInTheQuery()
        {
            string ct, body;
            // With GET the body is empty, and the "text" return type decodes the reply as a UTF-8
            // string.
            object r = Post(new Dictionary<string, object> { { "q", "é" } }, "text", Encoding.UTF8.GetBytes("好"), out ct, out body, "GET");
            Assert.Equal("GET /up?x=1&q=%C3%A9", requestLine);
            Assert.Equal("", body);
            Assert.Equal("好", r);
        }

        [Fact]
        public void HttpPostSendsAFileAsMultipartAndReturnsBytes()
        {
            string file = Path.Combine(Path.GetTempPath(), "上传-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(file, "file body");
            try
            {
                string ct, body;
                // The "[file]:" prefix marks the value as a local path, sent as a file part named
                // "doc". The null return type makes HttpRequest return the raw reply bytes.
                var form = new Dictionary<string, object> { { "[file]:doc", file }, { "memo", "备注" } };
                object r = Post(form, null, new byte[] { 0, 1, 255 }, out ct, out body);
                Assert.StartsWith("multipart/form-data; boundary=", ct);
                // The boundary is whatever follows the first '=' of the content type, and it
                // closes the body as --boundary--.
                string bound = ct.Substring(ct.IndexOf('=') + 1);
                Assert.Contains("name=\"doc\"; filename=\"" + Path.GetFileName(file) + "\"\r\nContent-Type: application/octet-stream\r\n\r\nfile body\r\n", body);
                Assert.Contains("name=\"memo\"\r\n\r\n备注\r\n", body);
                Assert.EndsWith("--" + bound + "--\r\n", body);
                Assert.Equal(new byte[] { 0, 1, 255 }, (byte[])r);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FileUtilsReadsNamesFromUrlsAndPaths()
        {
            // The dot in "b.c", the ".~gzip" tail and the query's "x.doc" are all passed over,
            // which leaves "pdf".
            Assert.Equal("pdf", FileUtils.GetFileType("http://h/a/b.c/report.pdf.~gzip?name=x.doc"));
            Assert.Equal("report.pdf", FileUtils.GetFileName("http://h/a/report.pdf.~gzip?name=x/y.doc"));
            // Backslash and forward slash both count as separators.
            Assert.Equal("setup.exe", FileUtils.GetFileName(@"C:\dl/tmp\setup.exe"));
            // A last segment with no dot gives null, even with dots in the host part and in the
            // query.
            Assert.Null(FileUtils.GetFileType("http://h/a.b/README?v=1.2"));
        }

        [Fact]
        public void WinUtilsRegistersProtocolsFileTypesAndAutoStart()
        {
            // A random name keeps these keys apart from real ones and from leftovers of earlier
            // runs.
            string protocol = "rtest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            WinUtils.RegisterAppLaunchProtocol(protocol, "/opt/my app/run.exe");
            using (var cmd = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command"))
            {
                // The path is quoted because it contains a space, and %1 passes the launched URL
                // as the argument.
                Assert.Equal("\"/opt/my app/run.exe\" %1", cmd.GetValue(""));
            }
            // A file type maps to a program id whose open command names the app.
            using (var type = Registry.ClassesRoot.CreateSubKey("." + protocol)) type.SetValue("", protocol);
            Assert.Equal(protocol, WinUtils.GetFileTypeRegValue(protocol, ""));
            // The lookup goes from the extension's default value to that program id's open
            // command. It returns the executable path without quotes or %1.
            Assert.Equal("/opt/my app/run.exe", WinUtils.GetLaunchAppByFileType("." + protocol));
            Registry.ClassesRoot.DeleteSubKeyTree(protocol);
            Registry.ClassesRoot.DeleteSubKeyTree("." + protocol);

            // The Run key is created first so it exists before SetRunOnWinStart and
            // IsRunOnWinStart use it.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
            WinUtils.SetRunOnWinStart(protocol, true, "-autoRun");
            Assert.True(WinUtils.IsRunOnWinStart(protocol));
            WinUtils.SetRunOnWinStart(protocol, false, null);
            Assert.False(WinUtils.IsRunOnWinStart(protocol));
        }

        [Fact]
        public void LoggerAppendsLinesFromManyThreads()
        {
            string name = "test-" + Guid.NewGuid().ToString("N");
            var logger = new LoggerHelper(typeof(LibraryTests), name);
            // Eight threads times 25 lines give the 200 INFO lines counted below, which shows that
            // no line was lost or merged under concurrent writes.
            var threads = Enumerable.Range(0, 8).Select(i => new Thread(() =>
            {
                for (int j = 0; j < 25; j++) logger.WriteInfoLog("第" + i + "-" + j + "行");
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            logger.WriteErrLog("出错了", new InvalidOperationException("坏了"));

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", name + ".log");
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(200, lines.Count(l => l.Contains("[INFO] LibraryTests - 第")));
            Assert.Contains(lines, l => l.EndsWith("[ERROR] LibraryTests - 出错了"));
            // The exception text starts a line of its own after the ERROR line.
            Assert.Contains(lines, l => l.StartsWith("System.InvalidOperationException: 坏了"));
        }
    }
}
