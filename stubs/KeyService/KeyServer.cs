// Stand-in for the USB key's local service (a device), see README.md: a WebSocket server on
// 127.0.0.1 that answers the helper's card calls from the card in the reader, a card number kept
// in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CnRenlera.Pub.WebSocketLib.websocket;
using Renlera.PreInput.Utils.util;

namespace KeyService
{
    public class KeyServer
    {
        private readonly string cardFile;
        private TcpListener listener;

        /// <param name="cardFile">The reader: a card number in this file is the card put in.</param>
        public KeyServer(string cardFile)
        {
            this.cardFile = cardFile;
        }

        /// <summary>
        /// Listens on 127.0.0.1 and serves each connection on its own thread.
        /// </summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Thread t = new Thread(() => Serve(client));
                        t.IsBackground = true;
                        t.Start();
                    }
                }
                catch (SocketException)
                {
                    // Stop() ends the listener.
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                try
                {
                    string key = WebSocketFrame.HeaderValue(WebSocketFrame.ReadHeader(stream), "Sec-WebSocket-Key");
                    string answer = key == null ? "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n"
                        : "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + WebSocketFrame.AcceptKey(key) + "\r\n\r\n";
                    byte[] bytes = Encoding.ASCII.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                    if (key == null)
                    {
                        return;
                    }
                    Send(stream, "{\"_method\":\"open\",\"_args\":{\"Result\":true}}");
                    int opcode;
                    byte[] payload;
                    while ((payload = WebSocketFrame.Read(stream, out opcode)) != null && opcode != WebSocketFrame.OpClose)
                    {
                        if (opcode == WebSocketFrame.OpText)
                        {
                            Send(stream, Answer(Encoding.UTF8.GetString(payload)));
                        }
                        else if (opcode == WebSocketFrame.OpPing)
                        {
                            WebSocketFrame.Write(stream, WebSocketFrame.OpPong, payload, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("连接异常: " + e.Message);
                }
            }
        }

        private static void Send(Stream stream, string message)
        {
            Console.WriteLine("-> " + message);
            WebSocketFrame.Write(stream, WebSocketFrame.OpText, Encoding.UTF8.GetBytes(message), false);
        }

        /// <summary>
        /// Opening the medium and reading its ID need a card in the reader; without one the answer
        /// is Result false with error 50200.
        /// </summary>
        public string Answer(string message)
        {
            Console.WriteLine("<- " + message);
            string method = Convert.ToString(JSON.decode<Dictionary<string, object>>(message)["_method"]);
            string card = File.Exists(cardFile) ? File.ReadAllText(cardFile).Trim() : "";
            bool known = method == "security_SpcInitEnvEx" || method == "security_SpcGetCardID";
            bool result = known && card.Length > 0;
            string[] data = result && method == "security_SpcGetCardID" ? new string[] { card } : new string[0];
            string[] error = result ? new string[0] : new string[] { known ? "50200:未检测到海关安全介质" : "不支持的方法:" + method };
            return "{\"_method\":" + JSON.encode(method) + ",\"_args\":{\"Result\":" + JSON.encode(result)
                + ",\"Data\":" + JSON.encode(data) + ",\"Error\":" + JSON.encode(error) + "}}";
        }
    }
}
