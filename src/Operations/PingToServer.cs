/*
 * Message with no fields and an empty Execute, so it carries nothing.
 */
namespace SimServerApp.Operations
{
    [System.Serializable]
    public class PingToServer : GlobalNetWorkClass
    {

        public override void Execute()
        {
        }
    }
}
