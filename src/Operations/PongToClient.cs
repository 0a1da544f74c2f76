/*
 * On a pong reply, only stores the current time in NetWorkScript.LastConnectedTime.
 */
using SimServerApp.Tools;
using System;

namespace SimServerApp.Operations
{
    [System.Serializable]
    public class PongToClient : GlobalNetWorkClass
    {

        public override void Execute()
        {
            NetWorkScript.LastConnectedTime = DateTime.Now;
        }
    }
}
