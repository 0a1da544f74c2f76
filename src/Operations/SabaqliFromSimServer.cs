/*
 * Carries a session and an offer. Execute is empty, so the class only holds data.
 */
using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class SabaqliFromSimServer: GlobalNetWorkClass
    {

        public SessionInfo sessionInfo;
        public Offer offer;

        public override void Execute()
        {
        }
    }
}
