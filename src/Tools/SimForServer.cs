/*
 * Serializable SIM summary with operator, two balances and phone number, used as an element of the
 * list sent to the server.
 */
using SimServerApp.Operations;

namespace SimServerApp.Tools
{
    [System.Serializable]
    public class SimForServer
    {
        public Operator SimOperator;
        public double balance;
        public double balanceTwo;
        public string PhoneNumber = string.Empty;
    }
}
