/*
 * Runs orders for one SIM over AT commands. It sends USSD strings built from offer templates and
 * judges each result by how the SIM balance moved. Orderhandler dispatches on orderType.
 * Orderhandler2 and Orderhandler3 take the old balance from the cached BalanceD, send two or three
 * USSD steps, then call ReturnBalance, which queries the operator, refreshes BalanceD and reports
 * whether it managed to read a balance. RechargeByCard holds SerialLocker while it sends a card
 * code and reports the balance difference to the server. Orders 0, 2 and 3 hand the offer to
 * EndOfServe when they return, with offerStatus carrying the verdict.
 */
using System;
using System.Threading;

namespace SimServerApp.Tools
{
    public partial class DjezzyCarte : BasedSim
    {
        /// <summary>
        /// The checks are separate ifs, but an offer has one orderType, so at most one branch runs.
        /// Order1 reaches a handler that throws NotSupportedException, which propagates to the
        /// caller. A type matching none of the four returns without calling EndOfServe.
        /// </summary>
        public override void Orderhandler(Offer offer)
        {
            if (offer.orderType == OrderType.Order0)
            {
                // A double quote or control character in the target number would end or split the
                // quoted USSD argument of the AT command, so the order ends with Error before
                // anything is sent.
                if (!IsAtArgument(offer.targetNumber))
                {
                    Console.WriteLine("invalid target number");
                    offer.offerStatus = Operations.ReportStatusTool.Error;
                    EndOfServe(offer);
                    return;
                }
                // Cancels any USSD session still open on the modem, which is what AT+CUSD=2 does
                // in the standard AT command set, so the request below starts a fresh session.
                SendATGetResponse("AT+CUSD=2", false);
                // NUM and PIN are placeholders: with target T and Pin P the quoted code becomes
                // *760*T*P#.
                string MyOrder = "AT+CUSD=1,\"*760*NUM*PIN#\",15";
                MyOrder = MyOrder.Replace("NUM", offer.targetNumber);
                MyOrder = MyOrder.Replace("PIN", Pin);
                // The raw reply plus nl becomes the order's result text. offerStatus is not set on
                // this path, so it keeps the value the offer arrived with.
                offer.ListOfOffersAsString = SendATGetResponse(MyOrder) + nl;
                EndOfServe(offer);
            }
            if (offer.orderType == OrderType.Order1)
            {

                Console.WriteLine("orderhandler is 1");
                Orderhandler1(offer);
            }
            if (offer.orderType == OrderType.Order2)
            {
                Console.WriteLine("orderhandler is 2");
                Orderhandler2(offer);
            }
            if (offer.orderType == OrderType.Order3)
            {
                Console.WriteLine("orderhandler is 3");
                Orderhandler3(offer);
            }
        }

        /// <summary>
        /// Returns true for null or empty input and for any string free of double quotes and
        /// control characters; char.IsControl covers CR and LF. Callers here run targetNumber and
        /// codeRecharge through it before splicing them into quoted AT arguments.
        /// </summary>
        private static bool IsAtArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            foreach (char c in value)
            {
                if (c == '"' || char.IsControl(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a two-step USSD order and takes the status from the balance change rather than from
        /// the replies. However the loop ends, the balance is queried afresh and compared with the
        /// cached value read before sending.
        /// </summary>
        public override void Orderhandler2(Offer offer)
        {
            if (!IsAtArgument(offer.targetNumber))
            {
                Console.WriteLine("invalid target number");
                offer.offerStatus = Operations.ReportStatusTool.Error;
                EndOfServe(offer);
                return;
            }
            // Copies the templates into a local array, so the substitutions below leave the
            // offer's own firstUSSDCode and secondtUSSDCode untouched.
            string[] myReportRawListUSSD = new string[2];
            myReportRawListUSSD[0] = offer.firstUSSDCode;
            myReportRawListUSSD[1] = offer.secondtUSSDCode;
            offer.siMnumber = PhoneNumber;
            Balance mybalanceTmp = new Balance();
            // The old balance is the cached BalanceD from the last successful ReturnBalance, not a
            // fresh query, so the verdict assumes nothing else moved the balance since that query.
            mybalanceTmp.CurrentBalance = BalanceD;
            offer.OldBalance = mybalanceTmp.CurrentBalance;
            Console.WriteLine("OLD balance is " + offer.OldBalance.ToString());
            SendATGetResponse("AT+CUSD=2", false);
            Balance MybalanceTwo;
            // Each template has NUM, PIN and AMOUNT replaced and is sent in order. An empty or
            // null reply stops the loop. So does a reply at the 1-based step confirmationNumber
            // that lacks offerHashFinder. Example: with confirmationNumber 1, the second code is
            // sent only if the first reply contains the phrase. A confirmationNumber of 0 or above
            // 2 skips the check.
            for (int i = 0; i < myReportRawListUSSD.Length; i++)
            {
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("NUM", offer.targetNumber);
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("PIN", Pin);
                // amount is an int, so it is written without decimals; for example 100 becomes
                // "100".
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("AMOUNT", offer.amount.ToString());
                Console.WriteLine("at to send from loop is:" + myReportRawListUSSD[i]);
                string myTmpReport = SendATGetResponse(myReportRawListUSSD[i]);
                if (string.IsNullOrEmpty(myTmpReport))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                else
                {
                    Console.WriteLine(myTmpReport);
                    if ((i + 1) == offer.confirmationNumber)
                    {
                        if (!myTmpReport.Contains(offer.offerHashFinder))
                        {
                            Console.WriteLine("offer hash is not the same");
                            break;
                        }
                    }
                }
            }
            // Closes the session left open by the last step before ReturnBalance opens its own.
            SendATGetResponse("AT+CUSD=2", false);
            // ReturnBalance retries until it parses a balance or runs out of tries, and on success
            // it also updates BalanceD.
            MybalanceTwo = ReturnBalance();
            if (MybalanceTwo.OperationSuccess)
            {
                offer.NewBalance = MybalanceTwo.CurrentBalance;
                // Unchanged balance is No, a drop of exactly amount is Yes, and anything else,
                // including a rise, is Error. The drop is compared within 0.001. Example with old
                // 1000 and amount 100: new 900 gives Yes, new 950 gives Error, new 1000 gives No.
                if (mybalanceTmp.CurrentBalance == MybalanceTwo.CurrentBalance)
                {
                    Console.WriteLine("Operation Fail");
                    offer.offerStatus = Operations.ReportStatusTool.No;
                }
                else if (Math.Abs(mybalanceTmp.CurrentBalance - MybalanceTwo.CurrentBalance - offer.amount) < 0.001)
                {
                    Console.WriteLine("Operation Success");
                    offer.offerStatus = Operations.ReportStatusTool.Yes;
                }
                else
                {
                    Console.WriteLine("unable to perform calculation");
                    Console.WriteLine("old balance:" + mybalanceTmp.CurrentBalance.ToString());
                    Console.WriteLine("new balance:" + MybalanceTwo.CurrentBalance.ToString());
                    Console.WriteLine("different balance:" + (mybalanceTmp.CurrentBalance - MybalanceTwo.CurrentBalance).ToString());
                    offer.offerStatus = Operations.ReportStatusTool.Error;
                }
            }
            else
            {
                // Without a fresh balance the outcome is unknown, so the order is Error and
                // NewBalance is not set by this call.
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = Operations.ReportStatusTool.Error;
            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Follows the same flow as Orderhandler2 but with three USSD steps. It also stamps
        /// DateTimeOfExution and stops when a reply contains "Choix non disponible". The work is
        /// wrapped in a try, so an exception is logged and EndOfServe still runs with offerStatus
        /// as last set.
        /// </summary>
        public override void Orderhandler3(Offer offer)
        {
            if (!IsAtArgument(offer.targetNumber))
            {
                Console.WriteLine("invalid target number");
                offer.offerStatus = Operations.ReportStatusTool.Error;
                EndOfServe(offer);
                return;
            }
            try
            {
                string[] myReportRawListUSSD = new string[3];
                myReportRawListUSSD[0] = offer.firstUSSDCode;
                myReportRawListUSSD[1] = offer.secondtUSSDCode;
                myReportRawListUSSD[2] = offer.thirdUSSDCode;
                offer.siMnumber = PhoneNumber;
                offer.DateTimeOfExution = DateTime.Now;
                Balance mybalanceTmp = new Balance();
                mybalanceTmp.CurrentBalance = BalanceD;
                offer.OldBalance = mybalanceTmp.CurrentBalance;
                Console.WriteLine("balance first operation success");
                SendATGetResponse("AT+CUSD=2", false);
                Balance MybalanceTwo;
                for (int i = 0; i < myReportRawListUSSD.Length; i++)
                {
                    myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("NUM", offer.targetNumber);
                    myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("PIN", Pin);
                    myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("AMOUNT", offer.amount.ToString());
                    Console.WriteLine("from loop " + i.ToString());
                    string myTmpReport = SendATGetResponse(myReportRawListUSSD[i]);
                    // The || short-circuits, so Contains runs only on a non-empty reply. The inner
                    // check repeats the test only to log which of the two cases stopped the loop.
                    if (string.IsNullOrEmpty(myTmpReport) || myTmpReport.Contains("Choix non disponible"))
                    {
                        if (!string.IsNullOrEmpty(myTmpReport) && myTmpReport.Contains("Choix non disponible"))
                        {
                            Console.WriteLine("Choix non disponibleS");
                        }
                        Console.WriteLine("break loop");
                        break;
                    }
                    else
                    {
                        Console.WriteLine(myTmpReport);
                        // Example: with confirmationNumber 2, the first reply is only checked for
                        // emptiness, and the second must contain offerHashFinder before the third
                        // code is sent.
                        if ((i + 1) == offer.confirmationNumber)
                        {
                            if (!myTmpReport.Contains(offer.offerHashFinder))
                            {
                                Console.WriteLine("offer hash is not the same");
                                break;
                            }
                        }
                    }
                }
                SendATGetResponse("AT+CUSD=2", false);
                MybalanceTwo = ReturnBalance();
                if (MybalanceTwo.OperationSuccess)
                {
                    offer.NewBalance = MybalanceTwo.CurrentBalance;
                    Console.WriteLine("balance second operation success");
                    // Uses the same three-way verdict as Orderhandler2: equal balances give No, a
                    // drop of exactly amount gives Yes, and anything else gives Error.
                    if (mybalanceTmp.CurrentBalance == MybalanceTwo.CurrentBalance)
                    {
                        Console.WriteLine("old balance equal to new balance oss 2");
                        offer.offerStatus = Operations.ReportStatusTool.No;
                    }
                    else if (Math.Abs(mybalanceTmp.CurrentBalance - MybalanceTwo.CurrentBalance - offer.amount) < 0.001)
                    {
                        Console.WriteLine("old balance - new balance = amount oss 1");
                        offer.offerStatus = Operations.ReportStatusTool.Yes;
                    }
                    else
                    {
                        Console.WriteLine("unable to perform calculation");
                        Console.WriteLine("old balance:" + mybalanceTmp.CurrentBalance.ToString());
                        Console.WriteLine("new balance:" + MybalanceTwo.CurrentBalance.ToString());
                        Console.WriteLine("different balance:" + (mybalanceTmp.CurrentBalance - MybalanceTwo.CurrentBalance).ToString());
                        offer.offerStatus = Operations.ReportStatusTool.Error;
                    }
                }
                else
                {
                    Console.WriteLine("balance second operation failed oss 0");
                    offer.offerStatus = Operations.ReportStatusTool.Error;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("djezzyorder2 error " + ex.ToString());

            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Queries the balance by USSD and parses the number between "VOTRE SOLDE EST " and " DA"
        /// in the reply, retrying until it succeeds. Attempts continue while i stays within
        /// NumberOfTries: with NumberOfTries 3 there are four attempts (i = 0 to 3), then it gives
        /// up with OperationSuccess false and NetworkAvailable false. Either way the UI balance is
        /// refreshed before returning.
        /// </summary>
        public override Balance ReturnBalance()
        {
            Balance MyBalance = new Balance();
            int i = 0;
            while (!MyBalance.OperationSuccess)
            {
                // There is no delay before the first attempt, and each retry waits one second.
                if (i > 0)
                {
                    Thread.Sleep(1000);
                }
                try
                {
                    SendATGetResponse("AT+CUSD=2", false);
                    double BalanceAsDouble;


                    string BalanceUSSDCode = "AT+CUSD=1,\"*766#\",15";
                    string MyBalanceAtResp = SendATGetResponse(BalanceUSSDCode);
                    Console.WriteLine(MyBalanceAtResp);
                    // A null result is treated as a failed attempt below.
                    MyBalanceAtResp = AtCommand.MSubstringFromTo(MyBalanceAtResp, "VOTRE SOLDE EST ", " DA");
                    Console.WriteLine("Sold: " + MyBalanceAtResp);
                    if (MyBalanceAtResp != null)
                    {
                        try
                        {
                            // Fixed separators make parsing independent of the machine's culture:
                            // "1,234.50" reads as 1234.5. Text that is not a number throws and
                            // counts as a failed attempt.
                            System.Globalization.NumberFormatInfo myFormatInfo = new System.Globalization.NumberFormatInfo();
                            myFormatInfo.NumberDecimalSeparator = ".";
                            myFormatInfo.NumberGroupSeparator = ",";
                            BalanceAsDouble = System.Convert.ToDouble(MyBalanceAtResp, myFormatInfo);
                            MyBalance.CurrentBalance = BalanceAsDouble;
                            
                            // BalanceD is the cache that Orderhandler2, Orderhandler3 and
                            // RechargeByCard read as the old balance.
                            BalanceD = BalanceAsDouble;
                            MyBalance.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("----------------------------balance after parse " +BalanceAsDouble.ToString());
                            // Hands this SIM to OperationManager.UpdateSimBalanceLocal on a new
                            // thread, so ReturnBalance returns without waiting for it.
                            Thread myBackgroundBalanceRefresher = new Thread(new ParameterizedThreadStart(OperationManager.UpdateSimBalanceLocal));
                            myBackgroundBalanceRefresher.Start(this);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("-----------------------------Could Not get the ballance---------------------");
                            MyBalance.OperationSuccess = false;
                        }                      
                    }
                    else
                    {
                        MyBalance.OperationSuccess = false;
                    }
                }
                catch
                {
                    // Any exception while sending or reading, including one from
                    // SendATGetResponse, counts as one failed attempt.
                    MyBalance.OperationSuccess = false;
                }

                i++;
                if (!MyBalance.OperationSuccess && i > NumberOfTries)
                {
                    MyBalance.OperationSuccess = false;
                    NetworkAvailable = false;
                    break;
                }
            }

            UpdateBalanceInTheUI();
            return MyBalance;
        }

        /// <summary>
        /// Loads a recharge card code and reports the resulting credit change to the server. An
        /// invalid code returns without sending a report. The whole exchange runs under
        /// SerialLocker, so other holders of that lock wait, including through ReturnBalance's
        /// retries of a second each.
        /// </summary>
        public override void RechargeByCard(Operations.ChargeCarteToSimServer chargeCarteToSimServer)
        {
            if (!IsAtArgument(chargeCarteToSimServer.codeRecharge))
            {
                Console.WriteLine("invalid recharge code");
                return;
            }
            lock (SerialLocker)
            {
                double balanceold = BalanceD;
                Console.WriteLine("oldbalance " + balanceold.ToString());
                 // Sends the card code as a USSD request, then sends "1" as a second USSD request.
                 SendATGetResponse("AT+CUSD=1,\"" + chargeCarteToSimServer.codeRecharge + "\",15",true);
                 SendATGetResponse("AT+CUSD=1,\"1\",15", true);
                Balance balanceAfter = ReturnBalance();
                // If the balance cannot be read, the old value is reused as the new one, so Amount
                // is reported as 0 and state is set to Error below.
                double balancenew = balanceAfter.OperationSuccess ? balanceAfter.CurrentBalance : balanceold;
                Console.WriteLine("new balance " + balancenew.ToString());
                Operations.ChargeCarteReportToServer chargeCarteReportToServer = new Operations.ChargeCarteReportToServer();
                chargeCarteReportToServer.SessionInfo = UniversalScript.sessionInfo;
                chargeCarteReportToServer.SimNumber = chargeCarteToSimServer.SimNumber;
                chargeCarteReportToServer.opt = chargeCarteToSimServer.opt;
                // Amount is the measured change, not ExpectedAmount: for example, old 500 and new
                // 1500 give 1000. ExpectedAmount is passed through as received.
                chargeCarteReportToServer.Amount = balancenew - balanceold;
                chargeCarteReportToServer.codeRecharge = chargeCarteToSimServer.codeRecharge;
                chargeCarteReportToServer.ExpectedAmount = chargeCarteToSimServer.ExpectedAmount;
                chargeCarteReportToServer.oldSolde = balanceold;
                chargeCarteReportToServer.NewSold = balancenew;
                // On success, state is not set here, so it keeps whatever value a new report
                // object starts with.
                if (!balanceAfter.OperationSuccess)
                    chargeCarteReportToServer.state = Operations.ReportStatusTool.Error;
                NetWorkScript.SendData(chargeCarteReportToServer);
            }
        }
        /// <summary>
        /// Order1 and ReturnBalanceTwo are not supported for this SIM type, so an Order1 offer
        /// makes Orderhandler throw.
        /// </summary>
        public override void Orderhandler1(Offer offer)
        {
            throw new NotSupportedException();
        }
        public override Balance ReturnBalanceTwo()
        {
            throw new NotSupportedException();
        }
    }
}
