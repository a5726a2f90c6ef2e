// Stand-in for the maker's CnRenlera.Pub.WebSocketLib (see README.md): connects a TCPConnection.
using System.Net.Sockets;
using System.Threading;

namespace CnRenlera.Pub.WebSocketLib.net
{
    public class TCPClient
    {
        private readonly string host;
        private readonly int port;
        private readonly TCPConnection connection;

        public TCPClient(string host, int port, TCPConnection connection)
        {
            this.host = host;
            this.port = port;
            this.connection = connection;
        }

        /// <summary>
        /// Connects and opens the connection, then reads on a background thread. Throws when the
        /// host cannot be reached or the connection refuses to open.
        /// </summary>
        public void Start()
        {
            TcpClient socket = new TcpClient(host, port);
            try
            {
                connection.Open(socket, host, port);
            }
            catch
            {
                connection.Close();
                throw;
            }
            Thread thread = new Thread(connection.Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public bool IsClosed()
        {
            return connection.IsClosed();
        }
    }
}
