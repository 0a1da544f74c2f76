using SimServerApp.Tools;
namespace SimServerApp.Operations

{
    /// <summary>
    /// Server order to load a recharge card onto the SIM with the given number.
    /// </summary>
    [System.Serializable]
    public class ChargeCarteToSimServer: GlobalNetWorkClass
    {

        public string SimNumber;        
        public ReportStatusTool state;
        public Operator opt;
        public string codeRecharge;
        public double ExpectedAmount;

        public override void Execute()
        {
            // Find returns null when no SIM has this number; the order is then only logged.
            BasedSim ready = OperationManager.AllSimsReference.Find(x => x.PhoneNumber == this.SimNumber);
            if (ready == null)
            {
                System.Console.WriteLine("no sim with number " + SimNumber);
                return;
            }
            ready.RechargeByCard(this);

        }
    }

   
}
