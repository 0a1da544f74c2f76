/*
 * Handles orders for one SIM over AT commands, with the same shape as DjezzyCarte. Orderhandler
 * dispatches on orderType. Orderhandler2 sends two templated USSD steps and judges the result by
 * the balance change, and ReturnBalance queries the balance, parses it and caches it in BalanceD.
 * Order0 only logs, card recharge does nothing, and Order1, Order3 and ReturnBalanceTwo throw
 * NotSupportedException.
 */
using System;
using System.Threading;

namespace SimServerApp.Tools
{
    public partial class Mobilis : BasedSim
    {
        /// <summary>
        /// At most one branch runs because an offer has one orderType. Order0 logs without calling
        /// EndOfServe, so the offer gets no result from it. Order1 and Order3 propagate
        /// NotSupportedException to the caller.
        /// </summary>
        public override void Orderhandler(Offer offer)
        {
            if (offer.orderType == OrderType.Order0)
            {
                Console.WriteLine("order type is 0");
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
        /// Rejects double quotes and control characters, which would end or split the quoted
        /// argument of AT+CUSD; null and empty strings pass.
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
        /// Sends the first two templated USSD codes and sets Yes, No or Error from how the balance
        /// moved between the cached BalanceD and a fresh query, whatever the replies said. Replies
        /// are not logged here.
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
            // The templates are copied so that the substitutions leave the offer's own fields as
            // they were.
            string[] myReportRawListUSSD = new string[2];
            myReportRawListUSSD[0] = offer.firstUSSDCode;
            myReportRawListUSSD[1] = offer.secondtUSSDCode;
            offer.siMnumber = PhoneNumber;
            Balance mybalanceTmp = new Balance();
            mybalanceTmp.CurrentBalance = BalanceD;
            offer.OldBalance = mybalanceTmp.CurrentBalance;
            Console.WriteLine("OLD balance is " + offer.OldBalance.ToString());
            // Clears any open USSD session before the first step.
            SendATGetResponse("AT+CUSD=2", false);
            Balance MybalanceTwo;
            // Stops on an empty reply, or at the 1-based step confirmationNumber when the reply
            // lacks offerHashFinder. Example: with confirmationNumber 1, the second code is sent
            // only if the first reply contains the phrase.
            for (int i = 0; i < myReportRawListUSSD.Length; i++)
            {
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("NUM", offer.targetNumber);
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("PIN", Pin);
                myReportRawListUSSD[i] = myReportRawListUSSD[i].Replace("AMOUNT", offer.amount.ToString());
                string myTmpReport = SendATGetResponse(myReportRawListUSSD[i]);
                if (string.IsNullOrEmpty(myTmpReport))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                else
                {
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
            // The session is closed again before ReturnBalance retries until it reads a balance,
            // which also refreshes BalanceD.
            SendATGetResponse("AT+CUSD=2", false);
            MybalanceTwo = ReturnBalance();
            if (MybalanceTwo.OperationSuccess)
            {
                offer.NewBalance = MybalanceTwo.CurrentBalance;
                // Equal balances mean nothing was taken (No), and a drop of amount within 0.001 is
                // Yes. Example: old 1000, amount 100 and new 850 gives Error.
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
                Console.WriteLine("Failled to get balance");
                offer.offerStatus = Operations.ReportStatusTool.Error;
            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Card recharge is a no-op here: nothing is sent to the modem and no report goes to the
        /// server.
        /// </summary>
        public override void RechargeByCard(Operations.ChargeCarteToSimServer chargeCarteToSimServer)
        {
            return;
        }

        /// <summary>
        /// Retries the balance query once a second. It gives up after NumberOfTries + 1 failed
        /// attempts with NetworkAvailable false, and refreshes the UI either way.
        /// </summary>
        public override Balance ReturnBalance()
        {
            Balance MyBalance = new Balance();
            int i = 0;
            while (!MyBalance.OperationSuccess)
            {
                if (i > 0)
                {
                    Thread.Sleep(1000);
                }
                try
                {
                    SendATGetResponse("AT+CUSD=2", false);
                    double BalanceAsDouble;
                    // PIN is replaced with the SIM's Pin before sending.
                    string BalanceUSSDCode = "AT+CUSD=1,\"*632*01*PIN#\",15";
                    BalanceUSSDCode = BalanceUSSDCode.Replace("PIN", Pin);
                    string MyBalanceAtResp = SendATGetResponse(BalanceUSSDCode);
                     // A null result counts as a failed attempt below.
                     MyBalanceAtResp = AtCommand.MSubstringFromTo(MyBalanceAtResp, "Votre balance Arselli est  ", " DZD.");
                    Console.WriteLine("Sold: " + MyBalanceAtResp);
                    if (MyBalanceAtResp != null)
                    {
                        // The invariant culture's separators ("." decimal, "," group) read the
                        // reply the same on every machine, as for the other operators.
                        if (double.TryParse(MyBalanceAtResp, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out BalanceAsDouble))
                        {
                            MyBalance.CurrentBalance = BalanceAsDouble;
                            BalanceD = BalanceAsDouble;
                            MyBalance.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("balance after parse " + BalanceAsDouble.ToString());
                            // Hands this SIM to OperationManager.UpdateSimBalanceLocal on its own
                            // thread, so the query does not wait for it.
                            Thread myBackgroundBalanceRefresher = new Thread(new ParameterizedThreadStart(OperationManager.UpdateSimBalanceLocal));
                            myBackgroundBalanceRefresher.Start(this);
                        }
                        else
                        {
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
                    // An exception anywhere in the exchange counts as one failed attempt.
                    MyBalance.OperationSuccess = false;
                }

                i++;
                // i was just incremented, so with NumberOfTries 2 the loop stops after the third
                // failure, when i is 3.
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
        public override void Orderhandler1(Offer offer)
        {
            throw new NotSupportedException();
        }
        public override void Orderhandler3(Offer offer)
        {
            throw new NotSupportedException();
        }
        public override Balance ReturnBalanceTwo()
        {
            throw new NotSupportedException();
        }
    }
}
