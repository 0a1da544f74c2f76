/*
 * Carries the session and SIM list that ConnectedResponse fills in and sends. Execute is empty on
 * this side.
 */
using SimServerApp.Tools;
using System.Collections.Generic;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class SendListOfAllsimsToServer: GlobalNetWorkClass
    {

        public SessionInfo SessionInfo;
        public List<SimForServer> sms;

        public override void Execute()
        {
        }
    }
}
