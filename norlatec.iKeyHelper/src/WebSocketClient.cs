/*
 * Runs a device check over the local web socket. Each server reply triggers the next request,
 * going from the open handshake to environment setup to reading the card ID. Each step writes its
 * outcome into one ListBoxItemEx, and then the main form's list is redrawn. Start makes the TCP
 * connection once, and OnClose clears it so a later Start can connect again.
 */
using System;
using CnRenlera.Pub.WebSocketLib.net;
using CnRenlera.Pub.WebSocketLib.websocket;
using Renlera.PreInput.Utils.helper;
using Renlera.PreInput.Utils.util;
using System.Collections.Generic;
using System.Threading;

namespace norlatec.iKeyHelper
{

    public class WebSocketClient : WebSocketConnection
    {
        private static LoggerHelper logger = new LoggerHelper(typeof(WebSocketClient), "WebSocket");
        readonly string host;
        readonly int port;
        readonly ListBoxItemEx listItem;
        readonly HelperMainForm mainForm;
        TCPClient tcpConnection = null;
        public WebSocketClient(HelperMainForm mainForm, ListBoxItemEx listItem, string host, int port, string path) : base(path)
        {
            this.host = host;
            this.port = port;
            this.listItem = listItem;
            this.mainForm = mainForm;
        }
        public void Start()
        {
            // Further Start calls do nothing while a connection exists.
            if (tcpConnection != null) return;
            Console.WriteLine("连接到 {0}:{1}", this.host, this.port);
            tcpConnection = new TCPClient(host, port, this);
            tcpConnection.Start();
        }
        /// <summary>
        /// With no connection, this reports closed.
        /// </summary>
        public bool IsClosed()
        {
            if (tcpConnection != null) {
                return tcpConnection.IsClosed();
            }
            return true;
        }
        protected override void OnOpen()
        {
            Console.WriteLine("连接成功");
        }
        protected override void OnClose()
        {
            tcpConnection = null;
        }
        /// <summary>
        /// Send errors are logged and swallowed, so the item keeps its last status and no further
        /// step runs.
        /// </summary>
        public void SendMessage(string message)
        {
            logger.WriteInfoLog("SendMessage->" + message);
            try
            {
                base.SendMessage(message);
            }
            catch (Exception e) {
                logger.WriteErrLog("SendMessage->" + e.Message,e);
            }
        }

        protected override void OnTextMessage(string message)
        {
            logger.WriteInfoLog("OnTextMessage->" + message);
            Thread.Sleep(500);
            // Each reply carries _method, naming the request it answers, and _args, holding Result
            // plus a Data or Error array whose first element is used. A missing key or any other
            // shape throws here.
            var m = JSON.decode<Dictionary<string, object>>(message);
            var args = (Dictionary<string, object>)m["_args"];
            bool success = (bool)args["Result"];
            if ("open".Equals(m["_method"]))
            {
                if (success)
                {
                    // The first reply replaces the preparing text, and later successes append to
                    // it.
                    listItem.Result = "握手成功; ";
                    SendMessage("{\"_method\":\"security_SpcInitEnvEx\",\"_id\":2,\"args\":{}}");
                }
                else
                {
                    // A failure sets flag 2 and sends no further request, so the chain stops at
                    // that step.
                    listItem.ErrorFlag = 2;
                    listItem.ErrMsg = "握手失败!";
                }
            }
            else if ("security_SpcInitEnvEx".Equals(m["_method"]))
            {
                if (success)
                {
                    listItem.Result += "打开介质成功; ";
                    SendMessage("{\"_method\":\"security_SpcGetCardID\",\"_id\":1,\"args\":{}}");
                }
                else
                {
                    string Error = (string)((object[])args["Error"])[0];
                    listItem.ErrorFlag = 2;
                    listItem.ErrMsg = "打开介质失败! " + Error;
                }
            }
            else if ("security_SpcGetCardID".Equals(m["_method"]))
            {
                if (success)
                {
                    string Cardno = (string)((object[])args["Data"])[0];
                    // Only this step sets flag 0, so an item passes only after all three steps
                    // succeed.
                    listItem.ErrorFlag = 0;
                    listItem.Result += "获取设备ID成功; 卡号:" + Cardno;
                }
                else
                {
                    string Error = (string)((object[])args["Error"])[0];
                    listItem.ErrorFlag = 2;
                    listItem.ErrMsg = "获取设备ID失败! " + Error;
                }
            }
            // The list is redrawn after every reply.
            mainForm.RefreshListBox();
        }
    }
}
