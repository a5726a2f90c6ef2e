// Stand-in for the maker's CnRenlera.Pub.WebSocketLib (see README.md): the connection that a
// TCPClient opens and reads on its own thread.
using System;
using System.IO;
using System.Net.Sockets;

namespace CnRenlera.Pub.WebSocketLib.net
{
    public class TCPConnection
    {
        private TcpClient socket;
        private volatile bool closed = true;

        protected Stream Stream { get; private set; }

        /// <summary>
        /// "host:port" of the peer, for protocols that name it.
        /// </summary>
        protected string Host { get; private set; }

        internal void Open(TcpClient socket, string host, int port)
        {
            this.socket = socket;
            Stream = socket.GetStream();
            Host = host + ":" + port;
            closed = false;
            OnConnected();
        }

        internal bool IsClosed()
        {
            return closed;
        }

        /// <summary>
        /// Runs on the caller's thread right after the connection is made; an exception fails the
        /// start.
        /// </summary>
        protected virtual void OnConnected()
        {
        }

        /// <summary>
        /// Runs on the connection's own thread and reads until the connection ends.
        /// </summary>
        protected virtual void Receive()
        {
        }

        /// <summary>
        /// Runs once when an open connection is closed.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }

        internal void Run()
        {
            try
            {
                Receive();
            }
            catch (Exception e)
            {
                Console.WriteLine("连接异常: " + e.Message);
            }
            finally
            {
                Close();
            }
        }

        public virtual void Close()
        {
            lock (this)
            {
                if (closed)
                {
                    return;
                }
                closed = true;
            }
            socket.Close();
            OnDisconnected();
        }
    }
}
