/*
 * Drives one SIM over AT commands. Orders are carried out as USSD code sequences, card loads are
 * performed, and the balance is read with retries. Orderhandler chooses a handler by order type.
 * Each handler takes the old balance from the cached BalanceD, sends its codes, then calls
 * ReturnBalance and sets the offer's status from the difference between the two balances. Finally
 * it passes the offer to EndOfServe. ReturnBalance is what refreshes BalanceD and
 * NetworkAvailable, so the "old" balance in each handler is simply the last value it stored.
 * RechargeByCard holds SerialLocker for its whole exchange and ends by sending a
 * ChargeCarteReportToServer.
 */
using SimServerApp.Operations;
using System;
using System.Threading;
namespace SimServerApp.Tools
{
    public class Pix : BasedSim
    {
        /// <summary>
        /// The checks are separate ifs, but an offer has a single orderType, so at most one branch
        /// runs. Order4 and Order5 fall through every check and do nothing.
        /// </summary>
        public override void Orderhandler(Offer offer)
        {
            // Order0 is only logged. No command is sent and EndOfServe is not called.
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
            // Orderhandler3 throws NotSupportedException, so an Order3 offer makes Orderhandler
            // throw as well.
            if (offer.orderType == OrderType.Order3)
            {
                Console.WriteLine("orderhandler is 3");
                Orderhandler3(offer);
            }
        }

        /// <summary>
        /// Runs a one-code order. It records the SIM number and old balance on the offer, sends the
        /// code between two session-closing commands, then re-reads the balance to set offerStatus.
        /// </summary>
        public override void Orderhandler1(Offer offer)
        {
            string[] ussds = new string[] { offer.firstUSSDCode };
            offer.siMnumber = PhoneNumber;
            Balance balance1 = new Balance();
            // The old balance is not queried here. It is whatever the last successful
            // ReturnBalance stored in BalanceD.
            balance1.CurrentBalance = BalanceD;
            offer.OldBalance = balance1.CurrentBalance;
            Console.WriteLine("OLD balance is " + offer.OldBalance);
            // AT+CUSD=2 cancels any USSD session still open, so the order's code does not land
            // inside a leftover menu.
            SendATGetResponse("AT+CUSD=2",false);
            for (int i = 0; i < ussds.Length; i++)
            {
                // The target number is checked before any code is sent. A quote or control
                // character stops the loop, but the session is still closed, the balance is still
                // read and EndOfServe still runs.
                if (!IsUssdText(offer.targetNumber))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                // The placeholders are replaced in order NUM, PIN, AMOUNT. For example, the
                // template "*1*NUM*AMOUNT*PIN#" with target "0600", amount 100 and Pin "1234"
                // becomes "*1*0600*100*1234#". The resulting text is passed to SendATGetResponse
                // unchanged.
                ussds[i] = ussds[i].Replace("NUM", offer.targetNumber);
                ussds[i] = ussds[i].Replace("PIN", Pin);
                ussds[i] = ussds[i].Replace("AMOUNT", offer.amount.ToString());
                Console.WriteLine("at to send from loop is:" + ussds[i]);
                string reponse = SendATGetResponse(ussds[i]);
                // A null or empty reply ends the sequence early.
                if (string.IsNullOrEmpty(reponse))
                {
                    Console.WriteLine("break loop");
                    break;//somthing wrong happen
                }

                Console.WriteLine(reponse);
                // confirmationNumber is 1-based and compared with i + 1, so a value of 1 checks
                // the reply to the first code. If that reply lacks offerHashFinder, the loop stops
                // before any later code.
                if (offer.offerNeedConfirmation == true)
                {
                    if ((i + 1) == offer.confirmationNumber)
                    {
                        if (reponse.Contains(offer.offerHashFinder) == false)
                        {
                            Console.WriteLine("offer hash is not the same");
                            break;
                        }                       
                    }
                }
                                           
            }            
            // The session is closed again before reading the balance, because the balance query
            // sends its own USSD code.
            SendATGetResponse("AT+CUSD=2", false);

            // ReturnBalance retries up to its own limit and also updates BalanceD,
            // NetworkAvailable and the UI.
            Balance balance2 = ReturnBalance();
            if (balance2.OperationSuccess == true)
            {
                offer.NewBalance = balance2.CurrentBalance;
                Console.WriteLine("balance second operation success" + offer.NewBalance);
                // The status comes from old minus new balance, compared exactly as doubles. Old
                // 1000 and new 1000 gives No. Old 1000 and new 890 with amount 100 gives a
                // difference of 110, which equals amount + 10, so Yes. New 900 gives a difference
                // of 100, so Error.
                if (balance1.CurrentBalance == balance2.CurrentBalance)
                {
                    Console.WriteLine("old balance equal to new balance oss 2");
                    offer.offerStatus = ReportStatusTool.No;
                }
                else if (balance1.CurrentBalance - balance2.CurrentBalance == offer.amount + 10) //10 is parrain amount
                {
                    Console.WriteLine("old balance - new balance = amount oss 1");
                    offer.offerStatus = ReportStatusTool.Yes;
                }
                else
                {
                    Console.WriteLine("unable to perform calculation");
                    Console.WriteLine("old balance:" + balance1.CurrentBalance);
                    Console.WriteLine("new balance:" + balance2.CurrentBalance);
                    Console.WriteLine("different balance:" + (balance1.CurrentBalance - balance2.CurrentBalance));
                    offer.offerStatus = ReportStatusTool.Error;
                }

            }
            else
            {
                // When the balance read fails, the status is Error and NewBalance is left as it
                // was.
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = ReportStatusTool.Error;
            }
            // Every path through this method reaches EndOfServe with offerStatus already set.
            EndOfServe(offer);
        }
        /// <summary>
        /// Same flow as Orderhandler1, but with two codes sent in order. With confirmationNumber 1,
        /// a first reply that lacks offerHashFinder stops the loop, so secondtUSSDCode is never
        /// sent. The balance is still re-read and classified.
        /// </summary>
        public override void Orderhandler2(Offer offer)
        {
            string[] ussds = new string[] { offer.firstUSSDCode, offer.secondtUSSDCode };
            offer.siMnumber = PhoneNumber;
            Balance balance1 = new Balance();
            balance1.CurrentBalance = BalanceD;
            offer.OldBalance = balance1.CurrentBalance;
            Console.WriteLine("OLD balance is " + offer.OldBalance);
            SendATGetResponse("AT+CUSD=2", false);
            for (int i = 0; i < ussds.Length; i++)
            {
                if (!IsUssdText(offer.targetNumber))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                // Both codes get the same NUM, PIN and AMOUNT values.
                ussds[i] = ussds[i].Replace("NUM", offer.targetNumber);
                ussds[i] = ussds[i].Replace("PIN", Pin);
                ussds[i] = ussds[i].Replace("AMOUNT", offer.amount.ToString());
                Console.WriteLine("at to send from loop is:" + ussds[i]);
                string reponse = SendATGetResponse(ussds[i]);
                if (string.IsNullOrEmpty(reponse))
                {
                    Console.WriteLine("break loop");
                    break;//somthing wrong happen
                }

                Console.WriteLine(reponse);
                if (offer.offerNeedConfirmation == true)
                {
                    // With confirmationNumber 2, the check applies to the reply to the second
                    // code. Since that is the last code, a mismatch only logs and ends the loop.
                    if ((i + 1) == offer.confirmationNumber)
                    {
                        if (reponse.Contains(offer.offerHashFinder) == false)
                        {
                            Console.WriteLine("offer hash is not the same");
                            break;
                        }
                    }
                }

            }
            SendATGetResponse("AT+CUSD=2", false);

            Balance balance2 = ReturnBalance();
            if (balance2.OperationSuccess == true)
            {
                offer.NewBalance = balance2.CurrentBalance;
                Console.WriteLine("balance second operation success" + offer.NewBalance);
                if (balance1.CurrentBalance == balance2.CurrentBalance)
                {
                    Console.WriteLine("old balance equal to new balance oss 2");
                    offer.offerStatus = ReportStatusTool.No;
                }
                else if (balance1.CurrentBalance - balance2.CurrentBalance == offer.amount + 10) //10 is parrain amount
                {
                    Console.WriteLine("old balance - new balance = amount oss 1");
                    offer.offerStatus = ReportStatusTool.Yes;
                }
                else
                {
                    Console.WriteLine("unable to perform calculation");
                    Console.WriteLine("old balance:" + balance1.CurrentBalance);
                    Console.WriteLine("new balance:" + balance2.CurrentBalance);
                    Console.WriteLine("different balance:" + (balance1.CurrentBalance - balance2.CurrentBalance));
                    offer.offerStatus = ReportStatusTool.Error;
                }

            }
            else
            {
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = ReportStatusTool.Error;
            }
            // EndOfServe runs in every path, including a sequence that was cut short.
            EndOfServe(offer);
        }

        /// <summary>
        /// Loads a card code and reports the result. It reads the cached old balance, sends the
        /// code, re-reads the balance and sends a ChargeCarteReportToServer with both balances and
        /// their difference.
        /// </summary>
        public override void RechargeByCard(ChargeCarteToSimServer chargeCarteToSimServer)
        {

            // The lock covers the whole load, balance read and report. Other code that locks
            // SerialLocker waits until the report is sent, so it cannot interleave AT commands
            // between the load and the balance read.
            lock (SerialLocker)
            {
                SendATGetResponse("AT+CUSD=2", false);
                // As in the order handlers, the old balance is the cached BalanceD, not a fresh
                // query.
                double oldBalance = BalanceD;
                Console.WriteLine("oldbalance " + oldBalance);
                // A rejected code sends no load command, but the balance is still read and a
                // report is still sent.
                if (IsUssdText(chargeCarteToSimServer.codeRecharge))
                {
                    // The code goes inside the quoted argument of AT+CUSD=1,"...",15. This is why
                    // IsUssdText must first rule out quotes and control characters.
                    SendATGetResponse("AT+CUSD=1,\"" + chargeCarteToSimServer.codeRecharge + "\",15");
                }
                else
                {
                    Console.WriteLine("recharge code rejected");
                }
                // ReturnBalance retries itself; if every try fails the old balance stands, so
                // Amount is 0 and the report's state is Error.
                Balance balanceAfter = ReturnBalance();
                double newBalance = balanceAfter.OperationSuccess ? balanceAfter.CurrentBalance : oldBalance;
                Console.WriteLine("new balance " + newBalance);
                ChargeCarteReportToServer chargeCarteReportToServer = new ChargeCarteReportToServer();
                chargeCarteReportToServer.SessionInfo = UniversalScript.sessionInfo;                
                chargeCarteReportToServer.SimNumber = chargeCarteToSimServer.SimNumber;
                chargeCarteReportToServer.opt = chargeCarteToSimServer.opt;
                // For example, an old balance of 500 and a new balance of 1500 give an Amount of
                // 1000. A failed read makes the new balance equal the old one, which gives 0.
                chargeCarteReportToServer.Amount = newBalance - oldBalance;
                chargeCarteReportToServer.codeRecharge = chargeCarteToSimServer.codeRecharge;
                chargeCarteReportToServer.ExpectedAmount = chargeCarteToSimServer.ExpectedAmount;
                chargeCarteReportToServer.oldSolde = oldBalance;
                chargeCarteReportToServer.NewSold = newBalance;
                // On a successful read, state is never assigned, so it keeps its default value,
                // Added.
                if (!balanceAfter.OperationSuccess)
                    chargeCarteReportToServer.state = ReportStatusTool.Error;
                // The report is sent while the lock is still held.
                NetWorkScript.SendData(chargeCarteReportToServer);
            }


        }
        /// <summary>
        /// Queries the balance with the *222# USSD code, retrying until a reply parses as a number
        /// or the retry limit is passed. On success it updates BalanceD, sets NetworkAvailable and
        /// starts a background balance update. On final failure it clears NetworkAvailable. Either
        /// way it refreshes the UI.
        /// </summary>
        public override Balance ReturnBalance()
        {
            Balance balance = new Balance();
            // Tries are counted from 0. The loop stops once tryCount exceeds NumberOfTries, so up
            // to NumberOfTries + 1 queries are made. For example, NumberOfTries 3 allows 4 queries
            // with 3 waits.
            int tryCount = 0;
            while (balance.OperationSuccess == false)
            {
                if (tryCount > 0)
                {
                    // There is a one-second wait before every try except the first.
                    Thread.Sleep(1000);
                }
                try
                {
                    // Any open USSD session is closed before each query, including retries.
                    SendATGetResponse("AT+CUSD=2", false);

                    double d;
                    string ussd = "AT+CUSD=1,\"*222#\",15";
                    string reponse = SendATGetResponse(ussd);
                    // AtCommand.MSubstringFromTo picks out the part of the reply marked by "Solde
                    // " and "DA". Its last three characters are then dropped.
                    reponse = AtCommand.MSubstringFromTo(reponse, "Solde ", "DA");
                    // Remove throws if the text is shorter than three characters. The catch below
                    // then counts this as a failed try.
                    reponse = reponse.Remove(reponse.Length - 3);
                    Console.WriteLine("Sold: " + reponse);
                    // Every dot is stripped before parsing. For example, "1.500" becomes "1500"
                    // and parses as 1500.
                    while (reponse.Contains("."))
                    {
                        Console.WriteLine("solde contain point");
                        reponse = reponse.Replace(".", string.Empty);
                    }
                    if (reponse != null)
                    {
                        // Only a successful parse sets OperationSuccess, which ends the retry
                        // loop.
                        if (double.TryParse(reponse, out d))
                        {
                            balance.CurrentBalance = d;
                            BalanceD =d;
                            balance.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("balance after parse " + d);                            
                            // The local balance update runs on its own thread with this SIM as its
                            // argument, so ReturnBalance does not wait for it.
                            Thread thread = new Thread(OperationManager.UpdateSimBalanceLocal);
                            thread.Start(this);
                        }
                        else
                        {
                            balance.OperationSuccess = false;
                        }
                    }
                    else
                    {
                        balance.OperationSuccess = false;
                    }
                }
                catch
                {
                    // Any exception during the query or parsing counts as a failed try rather than
                    // escaping, so the loop goes on to the next try.
                    balance.OperationSuccess = false;
                }
                tryCount++;
                // After the last allowed failure, NetworkAvailable is cleared and the returned
                // Balance has OperationSuccess false.
                if (balance.OperationSuccess == false && tryCount > NumberOfTries)
                {
                    balance.OperationSuccess = false;
                    NetworkAvailable = false;
                    break;
                }

            }

            // The UI is refreshed on both success and final failure.
            UpdateBalanceInTheUI();
            return balance;
        }

        /// <summary>
        /// Checks text that will be placed inside a quoted AT argument. A double quote or a control
        /// character such as CR or LF would end the argument or the command early.
        /// </summary>
        private static bool IsUssdText(string text)
        {
            // Null passes the check. Replace and string concatenation later treat null
            // differently, so callers must not rely on this value being set.
            if (text == null)
                return true;
            foreach (char c in text)
            {
                // A single bad character anywhere rejects the whole text.
                if (c == '"' || char.IsControl(c))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Order3 offers are not supported for this SIM type and throw.
        /// </summary>
        public override void Orderhandler3(Offer offer)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// This SIM type has no second balance and throws when asked for one.
        /// </summary>
        public override Balance ReturnBalanceTwo()
        {
            throw new NotSupportedException();
        }
    }
}
