/*
 * Plays the server in tests. It starts a loopback listener on the same ServerPort setting that
 * NetWorkScript.Connect dials, so the program links to it. It then starts the program's
 * ReceiveData on Receiver and a background Read loop on the accepted socket. Read answers each
 * ping itself and queues every other message for Next, while Send writes frames in the same
 * length-then-bytes form as NetWorkScript.SendData. Parallel tests are off because NetWorkScript
 * and UniversalScript are static and every FakeServer binds the same port.
 */
using SimServerApp.Operations;
using SimServerApp.Tools;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimServerApp.Tests
{
    /// <summary>
    /// Plays the server on loopback at the ServerPort setting: links NetWorkScript to itself, runs
    /// the program's ReceiveData, answers pings and keeps every other message it receives.
    /// </summary>
    sealed class FakeServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Properties.Settings.Default.ServerPort);
        readonly BlockingCollection<GlobalNetWorkClass> received = new BlockingCollection<GlobalNetWorkClass>();
        public readonly TcpClient Client;
        public readonly Thread Receiver = new Thread(NetWorkScript.ReceiveData);

        public FakeServer()
        {
            // Gives a LoginResponse a file to save to, which LoginResponseIsSavedAndReadBack reads
            // back.
            if (UniversalScript.pathLoginData == null)
            {
                UniversalScript.pathLoginData = Path.GetTempFileName();
            }
            // The listener must be up before Connect; otherwise Connect catches the failure and
            // returns with no link.
            listener.Start();
            NetWorkScript.Connect();
            // Connect has already completed, so the pending connection is queued and this returns
            // at once.
            Client = listener.AcceptTcpClient();
            // Started only after Connect set the stream, since ReceiveData returns at once when
            // there is none.
            Receiver.Start();
            new Thread(Read) { IsBackground = true }.Start();
        }

        void Read()
        {
            BinaryReader reader = new BinaryReader(Client.GetStream());
            try
            {
                while (true)
                {
                    var message = (GlobalNetWorkClass)Serializer.ByteArrayToObject(reader.ReadBytes(reader.ReadInt32()));
                    // Answering pings here keeps LastConnectedTime fresh, so KeepAlive does not
                    // close the link during a test. Pings never reach Next.
                    if (message is PingToServer)
                        Send(new PongToClient());
                    else
                        received.Add(message);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Send(GlobalNetWorkClass message)
        {
            byte[] bytes = Serializer.ObjectToByteArray(message);
            BinaryWriter writer = new BinaryWriter(Client.GetStream());
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// The next message of type T, passing over others.
        /// </summary>
        public T Next<T>(int seconds = 60) where T : GlobalNetWorkClass
        {
            var clock = Stopwatch.StartNew();
            GlobalNetWorkClass message;
            // The timeout shrinks as time passes, so the whole wait stays within the limit. With
            // the default of 60 s and 45 s gone, the next TryTake waits 15 s. Messages of other
            // types are dropped, not queued again.
            while (received.TryTake(out message, TimeSpan.FromSeconds(seconds) - clock.Elapsed))
            {
                if (message is T)
                    return (T)message;
            }
            throw new TimeoutException("no " + typeof(T).Name + " from the program");
        }

        public static void Eventually(Func<bool> condition, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // Checked every 50 ms; fails the test once the condition is still false after the
                // limit.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Closes the program's side, then this side, so ReceiveData's blocked read fails and
            // Receiver can end within the 5 s join.
            NetWorkScript.DisconnectIfConnectionLost();
            Client.Close();
            listener.Stop();
            Receiver.Join(5000);
        }
    }
}
