using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Configuration;
using System.Collections;

namespace norlatec.iKeyHelper
{
    [Serializable]
    public class NetUtil
    {
        public bool FixDNS()
        {
            String systemFolder = System.Environment.SystemDirectory;
            String wssHostName = ConfigurationUtil.GetWssHostName();
            if (wssHostName != null && wssHostName.Trim().Length > 0)
            {
                try
                {
                    File.AppendAllText(systemFolder + "\\drivers\\etc\\hosts", "\r\n127.0.0.1        " + wssHostName, Encoding.ASCII);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        public String WssHostNameDNS()
        {
            String wssHostName = ConfigurationUtil.GetWssHostName();
            if (string.IsNullOrEmpty(wssHostName))
            {
                return "0.0.0.0";
            }
            IPAddress[] ips = null;
            try
            {
                ips = Dns.GetHostAddresses(wssHostName);
            }
            catch
            {
                return null;
            }
            if (ips == null || ips.Length == 0)
            {
                return null;
            }
            else
            {
                foreach (IPAddress ip in ips)
                {
                    if (!ip.IsIPv6LinkLocal && !ip.IsIPv6SiteLocal)
                    {
                        return ip.ToString();
                    }
                }
                return null;
            }
        }

        public bool SocketWithSSLCheck()
        {
            // Mono sets up its TLS provider under two locks that the certificate and the SslStream
            // code take in opposite order; setting it up here, on one thread, keeps the two ends
            // below from deadlocking.
            new SslStream(new MemoryStream()).Dispose();
            // The server runs on a thread-pool thread and its exceptions are held until EndInvoke,
            // so a listener failure shows up only there.
            int port = this.GetFirstAvailablePort();
            ServerDelegate workerMethod = new ServerDelegate(this.ServerMethod);
            IAsyncResult serverResult = workerMethod.BeginInvoke(port, null, null);

            // The one-second pause gives the server time to start listening; a client that
            // connects earlier is refused, and the check returns false.
            System.Threading.Thread.Sleep(1000);

            ClientDelegate client = new ClientDelegate(this.ClientMethod);
            try
            {
                client.Invoke(port);
            }
            catch
            {
                // The client failed, for example at no free port (-1) or in its handshake.
                return false;
            }

            // Waits in one-second steps until the server is done; the server's reads time out
            // after 5 seconds.
            while (!serverResult.IsCompleted)
            {
                Console.Write("*");
                System.Threading.Thread.Sleep(1000);
            }
            try
            {
                // EndInvoke gives the server's verdict or rethrows its exception, which counts as
                // failure.
                return workerMethod.EndInvoke(serverResult);
            }
            catch
            {
                return false;
            }

        }

        public delegate void ClientDelegate(int port);
        public delegate Boolean ServerDelegate(int port);

        /// <summary>
        /// Accepts a certificate that passes normal validation. Otherwise accepts only one whose
        /// hash equals that of the local renlera.pfx. Any error loading the file rejects it.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            if (certificate == null)
            {
                return false;
            }
            try
            {
                // The .pfx password comes from the CertPwd app setting, the same one ServerMethod
                // uses to load the server certificate.
                String pwd = ConfigurationManager.AppSettings["CertPwd"];
                X509Certificate2 expected = new X509Certificate2(System.AppDomain.CurrentDomain.BaseDirectory + "renlera.pfx", pwd);
                return String.Equals(expected.GetCertHashString(), certificate.GetCertHashString(), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        private void ClientMethod(int port)
        {
            string serverCertificateName = "";
            if (String.IsNullOrEmpty(serverCertificateName))
            {
                serverCertificateName = "127.0.0.1";
            }
            using (TcpClient client = new TcpClient(serverCertificateName, port))
            using (SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null))
            {
                X509Certificate2Collection certs = new X509Certificate2Collection();
                X509Certificate2 cert = new X509Certificate2(System.AppDomain.CurrentDomain.BaseDirectory + "renlera.cer");
                certs.Add(cert);
                sslStream.AuthenticateAsClient(serverCertificateName, certs, SslProtocols.Tls, false);
                sslStream.Write(Encoding.ASCII.GetBytes("W"));
                sslStream.Flush();
            }
        }
        /// <summary>
        /// Accepts one connection and then stops listening. It authenticates with the local .pfx
        /// over TLS 1.0, without requiring a client certificate but with revocation checking on.
        /// </summary>
        private bool ServerMethod(int port)
        {
            TcpListener tcpListener = new TcpListener(System.Net.IPAddress.Parse("127.0.0.1"), port);
            tcpListener.Start();
            TcpClient client = tcpListener.AcceptTcpClient();
            tcpListener.Stop();
            String pwd = ConfigurationManager.AppSettings["CertPwd"];
            X509Certificate2 cert = new X509Certificate2(System.AppDomain.CurrentDomain.BaseDirectory + "renlera.pfx", pwd);

            SslStream sslStream = new SslStream(client.GetStream(), false);
            // Read and write time out after 5 seconds, so a silent client cannot hold the check
            // open indefinitely.
            sslStream.ReadTimeout = 5000;
            sslStream.WriteTimeout = 5000;
            sslStream.AuthenticateAsServer(cert, false, SslProtocols.Tls, true);
            byte[] buffer = new byte[128];
            StringBuilder messageData = new StringBuilder();
            int bytes = -1;
            do
            {
                bytes = sslStream.Read(buffer, 0, buffer.Length);

                Decoder decoder = Encoding.ASCII.GetDecoder();
                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
                decoder.GetChars(buffer, 0, bytes, chars, 0);
                messageData.Append(chars);
                if (messageData.ToString().IndexOf("") != -1)
                {
                    break;
                }
            }
            while (bytes != 0);
            String rcv = messageData.ToString();
            // Closing the stream also closes the accepted connection.
            sslStream.Close();
            // Success means the received text is exactly "W".
            return "W".Equals(rcv);
        }

        /// <summary>
        /// PortIsUsed returns a sorted list, which BinarySearch needs. With 60000 and 60001 in use
        /// this returns 60002, and it returns -1 when every port up to 65535 is taken.
        /// </summary>
        public int GetFirstAvailablePort()
        {
            int MAX_PORT = 65535;
            int BEGIN_PORT = 60000;

            ArrayList usedPorts = PortIsUsed(BEGIN_PORT, MAX_PORT);
            for (int i = BEGIN_PORT; i <= MAX_PORT; i++)
            {
                if (usedPorts.BinarySearch(i) < 0) return i;
            }
            return -1;
        }


        /// <summary>
        /// Only checks the port at this moment; nothing reserves it.
        /// </summary>
        public Boolean CheckPortAvailable(int port)
        {
            ArrayList usedPorts = PortIsUsed(port,port);
            return usedPorts.Count == 0;
        }


        /// <summary>
        /// Collects ports in the inclusive range from TCP listeners, UDP listeners and the local
        /// ends of TCP connections. A port can appear more than once, which BinarySearch tolerates.
        /// </summary>
        public ArrayList PortIsUsed(int begin,int end)
        {
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            IPEndPoint[] udpEndPoints = ipProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpConnections = ipProperties.GetActiveTcpConnections();

            ArrayList usedPorts = new ArrayList();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port >= begin && endPoint.Port <= end)
                {
                    usedPorts.Add(endPoint.Port);
                }
            }
            foreach (IPEndPoint endPoint in udpEndPoints)
            {
                if (endPoint.Port >= begin && endPoint.Port <= end)
                {
                    usedPorts.Add(endPoint.Port);
                }
            }
            foreach (TcpConnectionInformation connection in tcpConnections)
            {
                if (connection.LocalEndPoint.Port >= begin && connection.LocalEndPoint.Port <= end)
                {
                    usedPorts.Add(connection.LocalEndPoint.Port);
                }
            }
            usedPorts.Sort();
            return usedPorts;
        }
    }
}
