/*
 * Runs the app's main phase: sets the ApplicationData file paths, loads the cached session or
 * shows the link form, loads the sims, shows the dashboard, then starts the server connection loop
 * on a background thread. The forms, the queue, the session cache and ReconnectEvent are static,
 * so all callers share one copy. globalForm, LinkForm and dashBoard are read by Start but not
 * assigned in this class, so they must be set before Start is called.
 */
using SimServerApp.Operations;
using SimServerApp.Tools;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SimServerApp
{
    public class UniversalScript
    {
        /// <summary>
        /// Auto-reset: one Set lets exactly one wait through and resets, and a Set made before the
        /// loop waits is kept, so that wait returns at once.
        /// </summary>
        public static AutoResetEvent ReconnectEvent = new AutoResetEvent(false);
        public static Queue<GlobalNetWorkClass> Queue1 = new Queue<GlobalNetWorkClass>();
        public static GlobalForm globalForm;
        public static LinkForm LinkForm;
        public static ScanForm scanForm;
        public static DashBoard dashBoard;
        public static string pathLoginData;
        public static string pathDebug;


        static SessionInfo _sessionInfo = null;
        /// <summary>
        /// Loads the session from pathLoginData on first read and caches it; if deserialising
        /// throws, null is returned and nothing is cached, so the next read tries the file again.
        /// Assigning writes the value to the file as well.
        /// </summary>
        public static SessionInfo sessionInfo
        {
            get
            {
                if (_sessionInfo == null)
                {
                    try
                    {
                        _sessionInfo = (SessionInfo)Serializer.DeSerialiseFromfile(typeof(SessionInfo), pathLoginData);
                        return _sessionInfo;
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
                else
                {
                    return _sessionInfo;
                }
            }
            set
            {
                _sessionInfo = value;
                Serializer.SerialiseToFile(value, pathLoginData);
            }
        }
        public static void Start()
        {
            #region debug

            // pathLoginData must be set before sessionInfo is first read, because the getter
            // deserialises from this path.
            pathLoginData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\LoginDataSimServer.txt";
            pathDebug = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DebugFile.txt";
            // The handle from File.Create is disposed at once so the serializer can open the new
            // empty file.
            if (System.IO.File.Exists(pathLoginData) == false)
            { System.IO.File.Create(pathLoginData).Dispose(); };
            if (sessionInfo != null)
            {
                Console.WriteLine("sesion  info is :" + sessionInfo.RandomString);
            }
            else
            {
                // With no session the link form is shown, but Start does not wait for it and goes
                // on to load the sims and show the dashboard.
                globalForm.ShowForm(LinkForm);
            }

            //loading sims
            OperationManager.LoadSimsToLocal();



            globalForm.ShowForm(dashBoard);
            OperationManager.Displaysim();


            #endregion

            // The server loop never returns, so it runs on its own thread to keep the UI thread
            // free; a background thread, so it ends when the windows close.
            Thread thread = new Thread(new ThreadStart(ConnectToserver));
            thread.IsBackground = true;
            thread.Start();





        }
        /// <summary>
        /// One pass per connection: connect, receive, then drop the link if it was lost, then wait
        /// for ReconnectEvent before reconnecting.
        /// </summary>
        public static void ConnectToserver()
        {
            while (true)
            {
                Console.WriteLine("Start connecting to the server");
                // Connect, ReceiveData and DisconnectIfConnectionLost run in this order on each
                // pass; the pass then blocks until some code sets ReconnectEvent.
                NetWorkScript.Connect();
                NetWorkScript.ReceiveData();
                NetWorkScript.DisconnectIfConnectionLost();
                Console.WriteLine("ReconnectEvent wait one");
                ReconnectEvent.WaitOne();
                Console.WriteLine("event set");
            }
        }
        public static void LinkThisSimServer(int id, string password, string serverName)
        {
            // Nothing is sent when password is null; otherwise the link request carries the id,
            // password and server name.
            if (password != null)
            {
                LinkSimServer linkSimServer = new LinkSimServer();
                linkSimServer.WholesalerID = id;
                linkSimServer.Password = password;
                linkSimServer.SereverMame = serverName;

                NetWorkScript.SendData(linkSimServer);

            }
        }
        public void LoginRequest()
        {

        }
        public void LogOutRequest()
        {

        }
        public static void SendMessagebox(string message)
        {
            string caption = "Response";
            MessageBoxButtons buttons = MessageBoxButtons.OK;

            // Blocks the calling thread until the box is closed.
            DialogResult result = MessageBox.Show(message, caption, buttons);
            if (result == DialogResult.OK)
            {
            }

        }
        /// <summary>
        /// Throws InvalidCastException when obj is not a Form; CloseForm below does the same.
        /// </summary>
        public static void ShowForm(Object obj)
        {
            ((Form)obj).Show();
        }
        public static void CloseForm(Object obj)
        {
            ((Form)obj).Close();
        }


    }
}
