/*
 * Shows a text sent by the server: logs it to the console, then passes it to
 * UniversalScript.SendMessagebox.
 */
using System;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class StringMessage: GlobalNetWorkClass
    {

        public string Message;


        public override void Execute()
        {
            Console.WriteLine("message from server:" + Message);
            UniversalScript.SendMessagebox(Message);
        }
    }
}
