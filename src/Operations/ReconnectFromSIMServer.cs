/*
 * Carries one SessionInfo. Execute is empty, so receiving it does nothing here.
 */
using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class ReconnectFromSIMServer: GlobalNetWorkClass
    {

        public SessionInfo sessionInfo;


        public override void Execute()
        {
        }
    }
}
