/*
 * When the reconnect reply arrives, this sends the current SIM list back to the server together
 * with the stored session. It does this by sending a SendListOfAllsimsToServer message.
 */
using SimServerApp.Tools;

namespace SimServerApp.Operations
{
    [System.Serializable]
    public class ConnectedResponse : GlobalNetWorkClass
    {

        public override void Execute()
        {
            System.Console.WriteLine("reconnected success going to send all sim to server");
            // If the SIM list is empty, nothing is sent.
            if (OperationManager.sms.Count > 0)
            {
                SendListOfAllsimsToServer sendListOfAllsimsToServer = new SendListOfAllsimsToServer();
                sendListOfAllsimsToServer.SessionInfo = UniversalScript.sessionInfo;
                sendListOfAllsimsToServer.sms = OperationManager.sms;
                NetWorkScript.SendData(sendListOfAllsimsToServer);
            }
            
        }
    }
}
