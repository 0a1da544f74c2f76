using System;

namespace SimServerApp.Tools
{
    /// <summary>
    /// In the shown handlers, the USSD code fields are templates: NUM, PIN and AMOUNT are replaced
    /// before sending. Order2 sends the first two codes and Order3 sends three. confirmationNumber
    /// is the 1-based step whose reply must contain offerHashFinder. Status is Yes only when
    /// OldBalance minus NewBalance equals amount within 0.001. OldBalance comes from the cached balance,
    /// and NewBalance is set only when the fresh query succeeds. A targetNumber containing a double
    /// quote or control character ends the order with Error.
    /// </summary>
    [System.Serializable]
    public class Offer
    {
        /// <summary>
        ///Operator ID
        /// </summary>
        public Operator opt;
        /// <summary>
        /// Offer Type
        /// </summary>
        public OrderType orderType;
        /// <summary>
        /// static offer
        /// </summary>
        public bool IsStatic;
        /// <summary>
        /// report status
        /// </summary>
        public Operations.ReportStatusTool offerStatus;
        /// <summary>
        /// name of the offer
        /// </summary>
        public string name;
        /// <summary>
        /// description of the offer
        /// </summary>
        public string description;
        /// <summary>
        /// fixed ammount of the offer
        /// </summary>
        public bool fixedAmount;
        /// <summary>
        /// amount if not fixed
        /// </summary>
        public int amount;
        /// <summary>
        /// true if offer need confirmation
        /// </summary>
        public bool offerNeedConfirmation;
        /// <summary>
        /// a phareas to check in the response of the second ussd to find the hash character tu confirm
        /// </summary>
        public string offerHashFinder;
        /// <summary>
        /// first ussd code
        /// </summary>
        public string firstUSSDCode;
        /// <summary>
        /// second t ussd code
        /// </summary>
        public string secondtUSSDCode;
        /// <summary>
        /// third USSD code
        /// </summary>
        public string thirdUSSDCode;
        /// <summary>
        /// forth ussd code
        /// </summary>
        public string fourthUSSDCode;
        /// <summary>
        /// fifth ussd code
        /// </summary>
        public string fifthUSSDCode;
        /// <summary>
        /// token number of the ussd used to confirm
        /// </summary>
        public int confirmationNumber;
        /// <summary>
        /// target number of the action
        /// </summary>
        public string targetNumber;
        /// <summary>
        /// id of the order
        /// </summary>
        public int ID;
        /// <summary>
        /// time of the execution of the order
        /// </summary>
        public DateTime DateTimeOfExution;
        /// <summary>
        /// the ballance before the start of execution
        /// </summary>
        public double OldBalanceTwo;
        /// <summary>
        /// the balance after the end of execution
        /// </summary>
        public double NewBalanceTwo;
        /// <summary>
        /// the balance before the start of execution
        /// </summary>
        public double OldBalance;
        /// <summary>
        /// the balance after the end of execution
        /// </summary>
        public double NewBalance;
        /// <summary>
        /// the number of the sim which performed the operation
        /// </summary>
        public string siMnumber;
        /// <summary>
        /// some important opperation with no balance
        /// </summary>
        public string ListOfOffersAsString;
        /// <summary>
        /// the ID of the smallSalerID
        /// </summary>
        public int SmallSalerID;
        /// <summary>
        /// Sabaqli
        /// </summary>
        public bool sabaqli = false;
        /// <summary>
        /// Sabaqli Expected amount
        /// </summary>
        public double sabaqliExpectedAount = 0;
    }
}
