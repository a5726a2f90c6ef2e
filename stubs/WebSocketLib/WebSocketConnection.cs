// Stand-in for the maker's CnRenlera.Pub.WebSocketLib (see README.md): an RFC 6455 client
// connection over plain TCP (ws://).
using System;
using System.IO;
using System.Text;
using CnRenlera.Pub.WebSocketLib.net;

namespace CnRenlera.Pub.WebSocketLib.websocket
{
    public class WebSocketConnection : TCPConnection
    {
        private readonly string path;

        public WebSocketConnection(string path)
        {
            this.path = path;
        }

        protected override void OnConnected()
        {
            string key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: " + Host
                + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: " + key
                + "\r\nSec-WebSocket-Version: 13\r\n\r\n");
            Stream.Write(request, 0, request.Length);
            string header = WebSocketFrame.ReadHeader(Stream);
            if (!header.StartsWith("HTTP/1.1 101") || WebSocketFrame.AcceptKey(key) != WebSocketFrame.HeaderValue(header, "Sec-WebSocket-Accept"))
            {
                throw new IOException("WebSocket握手失败: " + header.Split('\r')[0]);
            }
            OnOpen();
        }

        protected override void Receive()
        {
            int opcode;
            byte[] payload;
            while ((payload = WebSocketFrame.Read(Stream, out opcode)) != null && opcode != WebSocketFrame.OpClose)
            {
                if (opcode == WebSocketFrame.OpText)
                {
                    OnTextMessage(Encoding.UTF8.GetString(payload));
                }
                else if (opcode == WebSocketFrame.OpPing)
                {
                    WebSocketFrame.Write(Stream, WebSocketFrame.OpPong, payload, true);
                }
            }
        }

        protected override void OnDisconnected()
        {
            OnClose();
        }

        protected virtual void OnOpen()
        {
        }

        protected virtual void OnClose()
        {
        }

        protected virtual void OnTextMessage(string message)
        {
        }

        public void SendMessage(string message)
        {
            if (IsClosed())
            {
                throw new InvalidOperationException("连接已关闭");
            }
            WebSocketFrame.Write(Stream, WebSocketFrame.OpText, Encoding.UTF8.GetBytes(message), true);
        }
    }
}
