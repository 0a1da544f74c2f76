/*
 * A plain SIM record holding operator, two balances, modem identity, port, number and PIN, plus an
 * Active flag. It is built either from explicit values or copied from a BasedSim through
 * GetInstanceFromBasedSim.
 */
namespace SimServerApp.Tools
{
    public class SIMNotReady
    {
        public Operator SimOperator;
        public double Balance;
        public double BalanceTwo;
        public string Cgn = string.Empty;
        public string PhoneNumber = string.Empty;
        public string Port = string.Empty;
        public string Pin = string.Empty;
        /// <summary>
        /// Every new instance starts as active, including those made by GetInstanceFromBasedSim,
        /// which does not set this field.
        /// </summary>
        public bool Active = true;
        /// <summary>
        /// Sets only operator, port, Cgn and phone number. The balances stay 0, Pin stays empty and
        /// Active stays true.
        /// </summary>
        public SIMNotReady(Operator simoperator, string portName, string cgn, string phoneNumber)
        {
            SimOperator = simoperator;
            Port = portName;
            Cgn = cgn;
            PhoneNumber = phoneNumber;
        }
        public SIMNotReady()
        { }
        /// <summary>
        /// Copies the field values of a BasedSim at call time. Balance is taken from BalanceD.
        /// Active is not copied and keeps its default of true.
        /// </summary>
        public static SIMNotReady GetInstanceFromBasedSim(BasedSim basedSim)
        {
            SIMNotReady sIMNotReady = new SIMNotReady();
            sIMNotReady.Balance = basedSim.BalanceD;
            sIMNotReady.BalanceTwo = basedSim.BalanceTwo;
            sIMNotReady.PhoneNumber = basedSim.PhoneNumber;
            sIMNotReady.Cgn = basedSim.Cgn;
            sIMNotReady.Port = basedSim.Port;
            sIMNotReady.SimOperator = basedSim.SimOperator;
            sIMNotReady.Pin = basedSim.Pin;
            return sIMNotReady;


        }
        /// <summary>
        /// For example, number "0600", operator Pix, port "COM3" and Cgn "35" give "0600 Pix, Port:
        /// COM3, IMEI:  35", with two spaces after "IMEI:".
        /// </summary>
        public override string ToString()
        {
            return PhoneNumber + " " + SimOperator.ToString() + ", Port: " + Port + ", IMEI:  " + Cgn;
        }

    }
}
