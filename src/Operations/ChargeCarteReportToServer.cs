using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    /// <summary>
    /// Outcome of a card load; RechargeByCard sets state to Error only when the balance after the
    /// load could not be read, and then reports the old balance and an Amount of 0.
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

        public override void Execute()
        {
        }
    }
}
