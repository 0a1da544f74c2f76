/*
 * Message carrying a wholesaler ID, a password and a server name. Its Execute is empty, so
 * receiving it has no effect here.
 */
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class LinkSimServer: GlobalNetWorkClass
    {
        public int WholesalerID;
        public string Password;
        public string SereverMame;

        public override void Execute()
        {
        }
    }
}
