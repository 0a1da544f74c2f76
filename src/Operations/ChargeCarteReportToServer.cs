using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    /// <summary>
    /// Outcome of a card load; the state field is never set by RechargeByCard.
    /// </summary>
    [System.Serializable]
    public class ChargeCarteReportToServer: GlobalNetWorkClass
    {

        public SessionInfo SessionInfo;
        public string SimNumber;  
        public ReportStatusTool state;
        public Operator opt;
        public string codeRecharge;
        public double Amount;
        public double ExpectedAmount;
        public double oldSolde;
        public double NewSold;

        public override void Exeute()
        {
        }
    }
}
