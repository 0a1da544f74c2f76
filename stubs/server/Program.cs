// Stand-in for the wholesaler's server, not the real one: it logs the program in, answers its
// reconnects and pings, prints every message the program sends, and sends the messages typed on
// standard input, so that each job can be run by hand.
using SimServerApp.Operations;
using SimServerApp.Tools;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SimServerStub
{
    static class Program
    {
        static NetworkStream stream;
        static readonly object SendLocker = new object();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : SimServerApp.Properties.Settings.Default.ServerPort;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("server stand-in listening on 127.0.0.1:" + port);
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length != 3 || words[0] != "send")
                {
                    Console.WriteLine("commands: send <Type> <file>, quit");
                    continue;
                }
                try
                {
                    Type type = typeof(GlobalNetWorkClass).Assembly.GetType("SimServerApp.Operations." + words[1], true);
                    Send((GlobalNetWorkClass)Serializer.DeSerialiseFromString(type, File.ReadAllText(words[2])));
                    Console.WriteLine("sent " + words[1]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("send failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// One program at a time; a new one once that link ends.
        /// </summary>
        static void Serve(TcpListener listener)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("program linked");
                    stream = client.GetStream();
                    try
                    {
                        BinaryReader reader = new BinaryReader(stream);
                        while (true)
                        {
                            object message = Serializer.ByteArrayToObject(reader.ReadBytes(reader.ReadInt32()));
                            Console.WriteLine("received " + message.GetType().Name + Environment.NewLine + Serializer.SerialiseToString(message));
                            Answer(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("link ended: " + ex.Message);
                    }
                    stream = null;
                }
            }
        }

        static void Answer(object message)
        {
            if (message is LinkSimServer)
            {
                SessionInfo sessionInfo = new SessionInfo { Id = ((LinkSimServer)message).WholesalerID, RandomString = Guid.NewGuid().ToString("N") };
                Send(new LoginResponse { SessionInfo = sessionInfo });
            }
            else if (message is ReconnectFromSIMServer)
            {
                Send(new ConnectedResponse());
            }
            else if (message is PingToServer)
            {
                Send(new PongToClient());
            }
        }

        static void Send(GlobalNetWorkClass message)
        {
            byte[] bytes = Serializer.ObjectToByteArray(message);
            lock (SendLocker)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }
    }
}
