/*
 * Implements one operator's SIM, whose orders are USSD sessions sent as AT+CUSD commands through
 * the base SendATGetResponse. Orderhandler dispatches on the order type. Type 0 runs one templated
 * query and sends its text back. Types 2 and 3 run two or three templated USSD steps and judge
 * success by comparing balances before and after. Type 1 and the second balance throw
 * NotSupportedException. Sessions are bracketed by "AT+CUSD=2" sent without reading. ReturnBalance
 * retries the balance query and updates BalanceD and NetworkAvailable, and it is reused by the
 * order handlers and by card recharge.
 */
using SimServerApp.Operations;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SimServerApp.Tools
{
    public class Djezzy : BasedSim
    {
        /// <summary>
        /// The four checks are independent. An order type outside 0–3 does nothing and never
        /// reaches EndOfServe, so the SIM is not released.
        /// </summary>
        public override  void Orderhandler(Offer offer)
        {
            if (offer.orderType == OrderType.Order0)
            {
                // AT+CUSD=2 cancels any open USSD session, so the new query starts fresh.
                SendATGetResponse(@"AT+CUSD=2",false);
                // NUM and PIN are placeholders, replaced by the order's target number and this
                // SIM's Pin. An empty reply still goes to the server, as a lone newline.
                string AtGetBalance = @"AT+CUSD=1,""*760*NUM*PIN#"",15";
                AtGetBalance = AtGetBalance.Replace("NUM", offer.targetNumber);
                AtGetBalance = AtGetBalance.Replace("PIN", Pin);
                offer.ListOfOffersAsString = SendATGetResponse(AtGetBalance, true) + nl;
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
        public override void Orderhandler1(Offer offer)
        {
            throw new NotSupportedException();
        }
        public override void Orderhandler2(Offer offer)
        {      
            // Placeholders are replaced in this local array, so the offer's own USSD code fields
            // stay unchanged.
            string[] ATarray = new string[] { offer.firstUSSDCode, offer.secondtUSSDCode};
            offer.siMnumber = PhoneNumber;
            Balance oldBalancee = new Balance();
            // The old balance comes from the cached BalanceD, not from a fresh query.
            oldBalancee.CurrentBalance = BalanceD;
            offer.OldBalance = oldBalancee.CurrentBalance;

            Console.WriteLine("OLD balance is " + offer.OldBalance.ToString());
            SendATGetResponse("AT+CUSD=2", false);
            for (int i = 0; i < ATarray.Length; i++)
            {
                ATarray[i] = ATarray[i].Replace("NUM", offer.targetNumber);
                ATarray[i] = ATarray[i].Replace("PIN", Pin);
                ATarray[i] = ATarray[i].Replace("AMOUNT", offer.amount.ToString());
                Console.WriteLine("at to send from loop is:" + ATarray[i]);

                // An empty reply stops the remaining steps, but the balance comparison below still
                // runs and decides the status.
                string result = SendATGetResponse(ATarray[i], true);
                if (string.IsNullOrEmpty(result))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                Console.WriteLine(result);
                // confirmationNumber counts steps from 1. With a value of 2, the second reply must
                // contain offerHashFinder, otherwise the remaining steps are skipped.
                if ((i + 1) == offer.confirmationNumber)
                {
                    if (result.Contains(offer.offerHashFinder) == false)
                    {
                        Console.WriteLine("offer hash is not the same");
                        break;
                    }
                }
            }
            // The session is closed before the balance query, which opens its own USSD exchange.
            SendATGetResponse("AT+CUSD=2", false);
            var b = ReturnBalance();
            if (b.OperationSuccess == true)
            {
                offer.NewBalance = b.CurrentBalance;
                // Exact equality means nothing was charged (No). A drop equal to amount within
                // 0.001 means Yes. Anything else is Error. Example with old 500 and amount 100:
                // new 400 gives 500−400−100=0, so Yes; new 450 gives −50, so Error; new 500 gives
                // No.
                if (oldBalancee.CurrentBalance == b.CurrentBalance)
                {
                    Console.WriteLine("Operation Fail");
                    offer.offerStatus = ReportStatusTool.No;
                }
                else if (Math.Abs(oldBalancee.CurrentBalance - b.CurrentBalance - offer.amount) < 0.001)
                {
                    Console.WriteLine("Operation Success");
                    offer.offerStatus = ReportStatusTool.Yes;
                }
                else
                {
                    Console.WriteLine("unable to perform calculation");
                    Console.WriteLine("old balance:" + oldBalancee.CurrentBalance.ToString());
                    Console.WriteLine("new balance:" + b.CurrentBalance.ToString());
                    Console.WriteLine("different balance:" + (oldBalancee.CurrentBalance - b.CurrentBalance).ToString());
                    offer.offerStatus=ReportStatusTool.Error;

                }
            }
            else
            {
                // If the balance cannot be read after its retries, the outcome is unknown and is
                // reported as Error.
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = ReportStatusTool.Error;
            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Same flow as Orderhandler2 with a third step and a recorded execution time. A reply
        /// containing "Choix non disponible" also stops the steps. Exceptions are caught so that
        /// EndOfServe still runs and releases the SIM; offerStatus then keeps whatever value it had
        /// when the exception occurred.
        /// </summary>
        public override void Orderhandler3(Offer offer)
        {
            try
            {
                string[] ATarray = new string[] { offer.firstUSSDCode, offer.secondtUSSDCode, offer.thirdUSSDCode };
                offer.siMnumber = PhoneNumber;
                offer.DateTimeOfExution = DateTime.Now;
                Balance oldBalancee = new Balance();
                oldBalancee.CurrentBalance = BalanceD;
                offer.OldBalance = oldBalancee.CurrentBalance;
                Console.WriteLine("balance first operation success");
            
                SendATGetResponse("AT+CUSD=2", false);
                for (int i = 0; i < ATarray.Length; i++)
                {
                    ATarray[i] = ATarray[i].Replace("NUM", offer.targetNumber);
                    ATarray[i] = ATarray[i].Replace("PIN", Pin);
                    ATarray[i] = ATarray[i].Replace("AMOUNT", offer.amount.ToString());

                    Console.WriteLine("from loop " + i.ToString());
                    string result = SendATGetResponse(ATarray[i], true);
                    if (string.IsNullOrEmpty(result) || result.Contains("Choix non disponible"))
                    {
                        if (result.Contains("Choix non disponible"))
                        {
                            Console.WriteLine("Choix non disponibleS");
                        }
                        Console.WriteLine("break loop");
                        break;
                    }
                    Console.WriteLine(result);

                    // Same 1-based confirmation check as in Orderhandler2. With three steps, a
                    // value of 1 or 2 lets a mismatch skip the later steps.
                    if ((i + 1) == offer.confirmationNumber)
                    {
                        if (result.Contains(offer.offerHashFinder) == false)
                        {
                            Console.WriteLine("offer hash is not the same");
                            break;
                        }
                    }
                }
                SendATGetResponse("AT+CUSD=2", false);
                var b = ReturnBalance();    
                if (b.OperationSuccess == true)
                {
                    offer.NewBalance = b.CurrentBalance;
                    Console.WriteLine("balance second operation success");
                  
                    // Same three-way decision as Orderhandler2: unchanged means No, a drop of
                    // amount means Yes, anything else means Error.
                    if (oldBalancee.CurrentBalance == b.CurrentBalance)
                    {
                        Console.WriteLine("old balance equal to new balance oss 2");
                        offer.offerStatus = ReportStatusTool.No;
                      
                    }
                    else if (Math.Abs(oldBalancee.CurrentBalance - b.CurrentBalance - offer.amount) < 0.001)
                    {
                        Console.WriteLine("old balance - new balance = amount oss 1");
                        offer.offerStatus = ReportStatusTool.Yes;                  
                    }
                    else
                    {
                        Console.WriteLine("unable to perform calculation");
                        Console.WriteLine("old balance:" + oldBalancee.CurrentBalance.ToString());
                        Console.WriteLine("new balance:" + b.CurrentBalance.ToString());
                        Console.WriteLine("different balance:" + (oldBalancee.CurrentBalance - b.CurrentBalance).ToString());
                        offer.offerStatus = ReportStatusTool.Error;
                    }
                }
                else
                {
                    Console.WriteLine("balance second operation failed oss 0");
                    offer.offerStatus = ReportStatusTool.Error;
                }
      
            }
            catch (Exception ex)
            {
                Console.WriteLine("djezzyorder2 error " + ex.ToString());
            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Holds SerialLocker across the whole sequence, so no other thread's command can run
        /// between sending the recharge code and reading the new balance. The nested locks inside
        /// SendATGetResponse and ReturnBalance re-enter on the same thread.
        /// </summary>
        public override void RechargeByCard(ChargeCarteToSimServer chargeCarteToSimServer)
        {
            lock (SerialLocker)
            {
                double oldbalance = BalanceD;
                Console.WriteLine("oldbalance " + oldbalance.ToString());

                // The recharge code is sent as the command text itself. Its reply is ignored, and
                // the result is judged only from the balance change.
                SendATGetResponse(chargeCarteToSimServer.codeRecharge, true);
                Balance balanceAfter = ReturnBalance();
                // A failed read uses the old balance, so Amount becomes 0 and state is Error.
                // Example: old 200 and new 300 give Amount 100.
                double newBalance = balanceAfter.OperationSuccess ? balanceAfter.CurrentBalance : oldbalance;
                Console.WriteLine("new balance " + newBalance.ToString());

                ChargeCarteReportToServer chargeCarteReportToServer = new ChargeCarteReportToServer();
                chargeCarteReportToServer.SessionInfo = UniversalScript.sessionInfo;
                chargeCarteReportToServer.SimNumber = chargeCarteToSimServer.SimNumber;
                chargeCarteReportToServer.opt = chargeCarteToSimServer.opt;
                chargeCarteReportToServer.Amount = newBalance - oldbalance;
                chargeCarteReportToServer.codeRecharge = chargeCarteToSimServer.codeRecharge;
                chargeCarteReportToServer.ExpectedAmount = chargeCarteToSimServer.ExpectedAmount;
                chargeCarteReportToServer.oldSolde = oldbalance;
                chargeCarteReportToServer.NewSold = newBalance;
                // On success, state is left at whatever default ChargeCarteReportToServer has.
                if (!balanceAfter.OperationSuccess)
                    chargeCarteReportToServer.state = ReportStatusTool.Error;
                NetWorkScript.SendData(chargeCarteReportToServer);
            }
        }

        /// <summary>
        /// Tries the balance query repeatedly. With NumberOfTries 2 the counter goes 1, 2, 3, so
        /// there are three attempts with a 1-second sleep before the second and third. After the
        /// last failure NetworkAvailable is set to false. A successful parse updates BalanceD, sets
        /// NetworkAvailable to true and starts a background update.
        /// </summary>
        public override Balance ReturnBalance()
        {
            Balance balance = new Balance();
            int numberOfRetry = 0;
            // try to get balance until succeess in case of error
            while (balance.OperationSuccess == false)
            {
                if (numberOfRetry > 0)
                {
                    Thread.Sleep(1000);
                }

                try
                {
                    SendATGetResponse("AT+CUSD=2", false);
                    double SimBalance;
                    string AtGetBalance = @"AT+CUSD=1,""*766#"",15";
                    string inc = SendATGetResponse(AtGetBalance, true);
                    Console.WriteLine(inc);
                    // Keeps only the text between "VOTRE SOLDE EST " and " DA". A null result
                    // counts as a failed attempt.
                    inc = AtCommand.MSubstringFromTo(inc, "VOTRE SOLDE EST ", " DA");
                    Console.WriteLine("Sold: " + inc);
                    if (inc != null)
                        try
                        {
                            // Fixed separators make parsing independent of the machine's culture.
                            // For example, "1,234.50" parses to 1234.5.
                            NumberFormatInfo nfi = new NumberFormatInfo();
                            nfi.NumberDecimalSeparator = ".";
                            nfi.NumberGroupSeparator = ",";
                            SimBalance = Convert.ToDouble(inc, nfi);
                            balance.CurrentBalance = SimBalance;
                            this.BalanceD = SimBalance;
                            balance.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("----------------------------balance after parse " + SimBalance.ToString());
                            // The update runs on a separate thread with this SIM as its argument,
                            // so ReturnBalance returns without waiting for it.
                            Thread thread = new Thread(new ParameterizedThreadStart(OperationManager.UpdateSimBalanceLocal));
                            thread.Start(this);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("-----------------------------Could Not get the ballance---------------------");
                            balance.OperationSuccess = false;
                        }
                    else
                    {
                        balance.OperationSuccess = false;
                    }
                }
                catch
                {
                    balance.OperationSuccess = false;
                }
                numberOfRetry++;
                if (balance.OperationSuccess == false && numberOfRetry > NumberOfTries)
                {
                    balance.OperationSuccess = false;
                    NetworkAvailable = false;
                    break;
                }
            }
            // update the ui no matter if there was an error or not 
            UpdateBalanceInTheUI();
            return balance;
        }
        /// <summary>
        /// Not supported for this operator. SetNewBalance asks for a second balance for one other
        /// operator only.
        /// </summary>
        public override Balance ReturnBalanceTwo()
        {
            throw new NotSupportedException();
        }
    }
}
