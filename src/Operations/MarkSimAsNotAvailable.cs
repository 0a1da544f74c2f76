/*
 * Message naming a SIM number along with its session. Execute is empty, so it only carries data.
 */
using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class MarkSimAsNotAvailable: GlobalNetWorkClass
    {
        public SessionInfo SessionInfo;
        public string SimNumber;

        public override void Execute()
        {
        }
    }
}
