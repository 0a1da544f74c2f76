using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    /// <summary>
    /// Request to resume an existing session.
    /// </summary>
    public class ReconnectFromSIMServer: GlobalNetWorkClass
    {

        public SessionInfo sessionInfo;


        public override void Exeute()
        {
        }
    }
}
