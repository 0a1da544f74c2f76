/*
 * Carries a session and a single Offer. Execute is empty, so receiving it does nothing.
 */
using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class SendListOfOffersToServer: GlobalNetWorkClass
    {

        public SessionInfo SessionInfo;
        public Offer offer;

        public override void Execute()
        {
        }
    }
}
