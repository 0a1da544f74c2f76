/*
 * Defines the report states and a session-plus-offer message. Pix sets Yes, No or Error. Added, as
 * the first member, is the default value of an unset state.
 */
using SimServerApp.Tools;

namespace SimServerApp.Operations
{
    public enum ReportStatusTool
    {
        Added,
        Yes,
        No,
        Error
    }
     [System.Serializable]
     public class SendReportToServer: GlobalNetWorkClass
    {
        public SessionInfo SessionInfo;
        public Offer offer;

        public override void Execute()
        {
        }
    }
}
