using SimServerApp.Operations;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SimServerApp.Tools
{
    /// <summary>
    /// The TCP link to the server. Each message travels as one frame: a 4-byte little-endian
    /// length, then the bytes of Serializer.ObjectToByteArray.
    /// </summary>
    public static class NetWorkScript
    {
        /// <summary>
        /// When the server was last heard from: set on connect and by each PongToClient.
        /// </summary>
        public static DateTime LastConnectedTime;
        static TcpClient client;
        static NetworkStream stream;
        static readonly object SendLocker = new object();
        /// <summary>
        /// Every 10 s: pings the server, drops a link silent for over 30 s, and with no link lets
        /// ConnectToserver try again.
        /// </summary>
        static readonly Timer KeepAliveTimer = new Timer(KeepAlive, null, 10000, 10000);

        public static void Connect()
        {
            try
            {
                TcpClient tcpClient = new TcpClient();
                tcpClient.Connect(Properties.Settings.Default.ServerAddress, Properties.Settings.Default.ServerPort);
                stream = tcpClient.GetStream();
                client = tcpClient;
                LastConnectedTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Console.WriteLine("connect to the server failed: " + ex.Message);
                return;
            }
            if (UniversalScript.sessionInfo != null)
            {
                ReconnectFromSIMServer reconnectFromSIMServer = new ReconnectFromSIMServer();
                reconnectFromSIMServer.sessionInfo = UniversalScript.sessionInfo;
                SendData(reconnectFromSIMServer);
            }
        }

        /// <summary>
        /// Runs each message from the server on a thread of its own until the link closes or
        /// breaks.
        /// </summary>
        public static void ReceiveData()
        {
            NetworkStream link = stream;
            if (link == null)
            {
                return;
            }
            try
            {
                BinaryReader reader = new BinaryReader(link);
                while (true)
                {
                    byte[] bytes = reader.ReadBytes(reader.ReadInt32());
                    GlobalNetWorkClass message = (GlobalNetWorkClass)Serializer.ByteArrayToObject(bytes);
                    new Thread(() => Run(message)).Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("link to the server ended: " + ex.Message);
            }
        }

        static void Run(GlobalNetWorkClass message)
        {
            try
            {
                message.Execute();
            }
            catch (Exception ex)
            {
                Console.WriteLine(message.GetType().Name + " failed: " + ex.ToString());
            }
        }

        public static void SendData(GlobalNetWorkClass message)
        {
            byte[] bytes = Serializer.ObjectToByteArray(message);
            lock (SendLocker)
            {
                try
                {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("send " + message.GetType().Name + " failed, no link to the server: " + ex.Message);
                }
            }
        }

        public static void DisconnectIfConnectionLost()
        {
            TcpClient link = client;
            client = null;
            stream = null;
            if (link != null)
            {
                link.Close();
            }
        }

        static void KeepAlive(object state)
        {
            if (client == null)
            {
                UniversalScript.ReconnectEvent.Set();
            }
            else if ((DateTime.Now - LastConnectedTime).TotalSeconds > 30)
            {
                Console.WriteLine("no answer from the server for 30 s, closing the link");
                DisconnectIfConnectionLost();
            }
            else
            {
                SendData(new PingToServer());
            }
        }
    }
}
