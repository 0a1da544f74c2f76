/*
 * Runs a SIM's USSD menus through AT commands to list offers, carry out multi-step transfers,
 * redeem recharge codes and read the two balances in the balance reply. The transfer handlers fill
 * the Offer's SIM number and time, substitute NUM, PIN and AMOUNT into each USSD template and send
 * the templates in order. They stop early on an empty reply, a failed confirmation check or a new
 * loan notice, then close the session and re-read a balance to classify the result before
 * EndOfServe. ReturnBalance and ReturnBalanceTwo retry the balance query and cache the parsed
 * value in BalanceD or BalanceTwo. The handlers take their "before" figure from those cached
 * fields, so they rely on an earlier successful read.
 */
using SimServerApp.Operations;
using System;
using System.Linq;

namespace SimServerApp.Tools
{
    /// <summary>
    /// Operator-specific BasedSim whose overrides supply the USSD strings and reply markers; the
    /// serial I/O, cached balances, Pin, PhoneNumber and EndOfServe come from the base class.
    /// </summary>
    public class Ooredoo : BasedSim
    {
        /// <summary>
        /// Dispatches on offer.orderType. Order0 is handled inline as an offer-list query and the
        /// others go to their own handlers; each test is a separate if on the same enum value.
        /// </summary>
        public override void Orderhandler(Offer offer)
        {
            if (offer.orderType == OrderType.Order0)
            {
                //new sim thread is expecting a response of balance 
                SendATGetResponse("AT+CUSD=2", false);
                // The reply to this query can span several pages, which the loop below collects.
                String AtCommandBalance = "AT+CUSD=1,\"*585*NUM#\",15";
                // The template has a NUM placeholder but no PIN, so only the target number changes
                // it; the PIN replacement on the next line leaves the string as it is.
                AtCommandBalance = AtCommandBalance.Replace("NUM", offer.targetNumber);
                AtCommandBalance = AtCommandBalance.Replace("PIN", Pin);
                // Appending nl means a null reply still leaves a non-null string, so the Contains
                // test below cannot throw on the first page.
                offer.ListOfOffersAsString = SendATGetResponse(AtCommandBalance, true) + nl;
                String Respond = offer.ListOfOffersAsString;
                // While the latest page offers "0:Plus", answering "0" inside the open session
                // (mode 1, data coding scheme 15) fetches the next page, which is appended with a
                // trailing nl.
                while (Respond.Contains("0:Plus"))
                {
                    AtCommandBalance = "AT+CUSD=1,\"0\",15";
                    Respond = SendATGetResponse(AtCommandBalance, true);

                    // A null reply ends paging with whatever pages were already collected.
                    if (Respond == null)
                        break;

                    offer.ListOfOffersAsString = offer.ListOfOffersAsString + Respond + nl;

                }
                // Hands the offer, now carrying the joined pages in ListOfOffersAsString, to the
                // base-class completion step; no balance check is made for this order type.
                EndOfServe(offer);
               
            }
            if(offer.orderType == OrderType.Order1)
            {
                Console.WriteLine("orderhandler is 1");
                // In this class Orderhandler1 throws NotSupportedException, so an Order1 offer
                // ends here with that exception.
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
        /// When OperationManager.Noscratch is set, the work goes to OrderHandler2Normal, which
        /// checks the main balance. Otherwise the same two-step sequence runs against the second
        /// balance: BalanceTwo and ReturnBalanceTwo, stored in OldBalanceTwo and NewBalanceTwo.
        /// </summary>
        public override void Orderhandler2(Offer offer)
        {
            if (OperationManager.Noscratch)
            {
                OrderHandler2Normal(offer);
            }
            else
            {
                // Copies of the two templates; placeholders are replaced in this array, so the
                // Offer's own code strings stay unchanged.
                var list = new[] { offer.firstUSSDCode, offer.secondtUSSDCode };

                offer.siMnumber = PhoneNumber;
                offer.DateTimeOfExution = DateTime.Now;
                Balance Operation1Balance = new Balance();
                // The "before" balance is the cached BalanceTwo from the last successful
                // ReturnBalanceTwo, not a fresh query.
                Operation1Balance.CurrentBalance = BalanceTwo;
                offer.OldBalanceTwo = Operation1Balance.CurrentBalance;
                Console.WriteLine("balance :" + offer.OldBalanceTwo.ToString());
                for (int i = 0; i < list.Length; i++)
                {
                    Console.WriteLine("in at loop " + i);
                    // Replace is case-sensitive and touches every occurrence; a template without a
                    // placeholder passes through as it is.
                    list[i] = list[i].Replace("NUM", offer.targetNumber);
                    list[i] = list[i].Replace("PIN", Pin);
                    list[i] = list[i].Replace("AMOUNT", offer.amount.ToString());
                    // The second code is sent into the same session the first one opened, so the
                    // order of the list matters.
                    String Response = SendATGetResponse(list[i], true);
                    // An empty or null reply stops the sequence; the balance check below still
                    // runs and will usually report No.
                    if (String.IsNullOrEmpty(Response))
                    {
                        Console.WriteLine("break loop");
                        break;
                    }
                    // confirmationNumber is 1-based: a value of 2 checks the reply to the second
                    // code, which must contain offerHashFinder or the sequence stops before
                    // further steps.
                    if (i + 1 == offer.confirmationNumber)
                    {
                        if (Response.Contains(offer.offerHashFinder)==false)
                        {
                            Console.WriteLine("offer hash is not the same");
                            break;
                        }
                    }

                    // A reply announcing an unrepaid loan is parsed for the amount between the two
                    // fixed phrases; if TryParse fails, the loan notice is ignored and the loop
                    // goes on.
                    if (Response.Contains("Le client dispose d'un emprunt non-remboursé de"))
                    {
                        String sabaqliAmount = AtCommand.MSubstringFromTo(Response, "Le client dispose d'un emprunt non-remboursé de ", " DA de service SABBAQLI");
                        Double AmountToPay = 0;
                        if (Double.TryParse(sabaqliAmount, out AmountToPay))
                        {
                            Console.WriteLine("sabaqli bool is " + offer.sabaqli);
                            Console.WriteLine("sabaqli amount " + AmountToPay);
                            Console.WriteLine("sabaqli expected amount " + offer.sabaqliExpectedAount);
                            // Only a retry already flagged as sabaqli with the same expected
                            // amount answers "2" in the session and continues. A first sighting,
                            // or a changed amount, records the amount on the offer, reports the
                            // offer to the server in a SabaqliFromSimServer message and stops the
                            // sequence.
                            if (offer.sabaqli && AmountToPay == offer.sabaqliExpectedAount)
                            {
                                Console.WriteLine("SABAQLI will be payed : " + AmountToPay);
                                SendATGetResponse("AT+CUSD=1,\"2\",15", true);
                            }
                            else
                            {
                                Console.WriteLine("SABAQLI detected" + AmountToPay);
                                offer.sabaqli = true;
                                offer.sabaqliExpectedAount = AmountToPay;
                                SabaqliFromSimServer sabaqliFromSimServer = new SabaqliFromSimServer();
                                sabaqliFromSimServer.sessionInfo = UniversalScript.sessionInfo;
                                sabaqliFromSimServer.offer = offer;
                                NetWorkScript.SendData(sabaqliFromSimServer);
                                break;
                            }
                        }
                    }
                }
                // Closes the USSD session before the balance query opens a new one.
                SendATGetResponse("AT+CUSD=2", false);
                // ReturnBalanceTwo retries on its own and refreshes BalanceTwo on success.
                Balance Operation2Balance = ReturnBalanceTwo();
                if (Operation2Balance.OperationSuccess)
                {
                    offer.NewBalanceTwo = Operation2Balance.CurrentBalance;
                    Console.WriteLine("balance second operation success");

                    // Unchanged balance means No; a drop equal to amount plus sabaqliExpectedAount
                    // (within 0.001) means Yes; anything else is Error. Example: old 1000, amount
                    // 200, expected 50, new 750 gives Yes; new 1000 gives No; new 800 gives Error.
                    if (Operation1Balance.CurrentBalance == Operation2Balance.CurrentBalance)
                    {
                        Console.WriteLine("old balance equal to new balance oss 2");
                        offer.offerStatus = ReportStatusTool.No;
                    }

                    else if (Math.Abs(Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance - (offer.amount + offer.sabaqliExpectedAount)) < 0.001)
                    {
                        Console.WriteLine("old balance - new balance = amount oss 1");
                        offer.offerStatus = ReportStatusTool.Yes;
                    }
                    else
                    {
                        Console.WriteLine("unable to perform calculation");
                        Console.WriteLine("old balance:" + Operation1Balance.CurrentBalance.ToString());
                        Console.WriteLine("new balance:" + Operation2Balance.CurrentBalance.ToString());
                        Console.WriteLine("different balance:" + (Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance).ToString());
                        Console.WriteLine("Amount:" + offer.amount.ToString());
                        offer.offerStatus = ReportStatusTool.Error;
                    }
                }

                else
                {
                    Console.WriteLine("balance second operation failed oss 0");
                    // A failed final balance read makes the outcome Error even if the USSD steps
                    // went through.
                    offer.offerStatus = ReportStatusTool.Error;
                }
                EndOfServe(offer);
            }
        }
        /// <summary>
        /// Same two-step flow as the other branch of Orderhandler2, but it first rewrites the
        /// "*581" prefix of firstUSSDCode on the Offer itself to "*580". It then checks the main
        /// balance, using BalanceD, ReturnBalance, OldBalance and NewBalance.
        /// </summary>
        public void OrderHandler2Normal(Offer offer)
        {
            //replace
            offer.firstUSSDCode = offer.firstUSSDCode.Replace("*581", "*580");
            var list = new[] { offer.firstUSSDCode, offer.secondtUSSDCode };

            offer.siMnumber = PhoneNumber;
            offer.DateTimeOfExution = DateTime.Now;
            Balance Operation1Balance = new Balance();
            // The "before" figure is the cached BalanceD set by the last successful ReturnBalance.
            Operation1Balance.CurrentBalance = BalanceD;
            offer.OldBalance = Operation1Balance.CurrentBalance;
            Console.WriteLine("balance :" + offer.OldBalance.ToString());
            for (int i = 0; i < list.Length; i++)
            {
                Console.WriteLine("in at loop " + i);
                list[i] = list[i].Replace("NUM", offer.targetNumber);
                list[i] = list[i].Replace("PIN", Pin);
                list[i] = list[i].Replace("AMOUNT", offer.amount.ToString());
                // Each code, after the first, goes into the session left open by the previous one;
                // there is no AT+CUSD=2 between steps.
                String Response = SendATGetResponse(list[i], true);
                if (String.IsNullOrEmpty(Response))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                if (i + 1 == offer.confirmationNumber)
                {
                    if (Response.Contains(offer.offerHashFinder) == false)
                    {
                        Console.WriteLine("offer hash is not the same");
                        break;
                    }
                }

                if (Response.Contains("Le client dispose d'un emprunt non-remboursé de"))
                {
                    String sabaqliAmount = AtCommand.MSubstringFromTo(Response, "Le client dispose d'un emprunt non-remboursé de ", " DA de service SABBAQLI");
                    Double AmountToPay = 0;
                    if (Double.TryParse(sabaqliAmount, out AmountToPay))
                    {
                        Console.WriteLine("sabaqli bool is " + offer.sabaqli);
                        Console.WriteLine("sabaqli amount " + AmountToPay);
                        Console.WriteLine("sabaqli expected amount " + offer.sabaqliExpectedAount);
                        // Floating-point equality against the amount stored on the earlier attempt
                        // decides whether this is the confirmed retry that answers "2".
                        if (offer.sabaqli && AmountToPay == offer.sabaqliExpectedAount)
                        {
                            Console.WriteLine("SABAQLI will be payed : " + AmountToPay);
                            SendATGetResponse("AT+CUSD=1,\"2\",15", true);
                        }
                        else
                        {
                            Console.WriteLine("SABAQLI detected" + AmountToPay);
                            offer.sabaqli = true;
                            offer.sabaqliExpectedAount = AmountToPay;
                            SabaqliFromSimServer sabaqliFromSimServer = new SabaqliFromSimServer();
                            sabaqliFromSimServer.sessionInfo = UniversalScript.sessionInfo;
                            sabaqliFromSimServer.offer = offer;
                            NetWorkScript.SendData(sabaqliFromSimServer);
                            break;
                        }
                    }
                }
            }
            // The session is cancelled whether the loop finished or stopped early, so
            // ReturnBalance starts from a closed session.
            SendATGetResponse("AT+CUSD=2", false);
            Balance Operation2Balance = ReturnBalance();
            if (Operation2Balance.OperationSuccess)
            {
                offer.NewBalance = Operation2Balance.CurrentBalance;
                Console.WriteLine("balance second operation success");

                // Classification as in Orderhandler2: sabaqliExpectedAount is always added to the
                // expected drop here, whatever offer.sabaqli holds.
                if (Operation1Balance.CurrentBalance == Operation2Balance.CurrentBalance)
                {
                    Console.WriteLine("old balance equal to new balance oss 2");
                    offer.offerStatus = ReportStatusTool.No;
                }

                else if (Math.Abs(Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance - (offer.amount + offer.sabaqliExpectedAount)) < 0.001)
                {
                    Console.WriteLine("old balance - new balance = amount oss 1");
                    offer.offerStatus = ReportStatusTool.Yes;
                }
                else
                {
                    Console.WriteLine("unable to perform calculation");
                    Console.WriteLine("old balance:" + Operation1Balance.CurrentBalance.ToString());
                    Console.WriteLine("new balance:" + Operation2Balance.CurrentBalance.ToString());
                    Console.WriteLine("different balance:" + (Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance).ToString());
                    Console.WriteLine("Amount:" + offer.amount.ToString());
                    offer.offerStatus = ReportStatusTool.Error;
                }
            }

            else
            {
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = ReportStatusTool.Error;
            }
            EndOfServe(offer);
        }
        /// <summary>
        /// Three-step transfer checked against the main balance. Unlike the two-step handlers, each
        /// step's reply is followed through its "0:Plus" pages before the checks, and the expected
        /// drop includes the loan amount only when offer.sabaqli is set.
        /// </summary>
        public override void Orderhandler3(Offer offer)
        {
            // A null thirdUSSDCode would make Replace throw, so this handler needs all three codes
            // set.
            var list = new[] { offer.firstUSSDCode, offer.secondtUSSDCode, offer.thirdUSSDCode };

            offer.siMnumber = PhoneNumber;
            offer.DateTimeOfExution = DateTime.Now;
            Balance Operation1Balance = new Balance();
            Operation1Balance.CurrentBalance = BalanceD;
            offer.OldBalance = Operation1Balance.CurrentBalance;

            Console.WriteLine("balance :" + offer.OldBalance.ToString());
            for (int i = 0; i < list.Length; i++)
            {
                Console.WriteLine("in at loop " + i);
                list[i] = list[i].Replace("NUM", offer.targetNumber);
                list[i] = list[i].Replace("PIN", Pin);
                list[i] = list[i].Replace("AMOUNT", offer.amount.ToString());
                // The first page is kept in Response, and later pages are appended with nl after
                // each.
                string Response = SendATGetResponse(list[i], true);

                // Get others +
                string AdditionalResponses = Response;
                // Paging stops on a null reply or on the first page without "0:Plus". The
                // confirmation and loan checks below then see the joined text of all pages.
                while (AdditionalResponses != null && AdditionalResponses.Contains("0:Plus"))
                {
                    var AtCommandBalance = "AT+CUSD=1,\"0\",15";
                    AdditionalResponses = SendATGetResponse(AtCommandBalance, true);

                    if (AdditionalResponses == null)
                        break;

                    Response = Response + AdditionalResponses + nl;
                }
                // Get others -
                if (String.IsNullOrEmpty(Response))
                {
                    Console.WriteLine("break loop");
                    break;
                }
                // Same 1-based confirmation rule as the other handlers, applied to the joined
                // pages of that step.
                if (i + 1 == offer.confirmationNumber)
                {
                    if (Response.Contains(offer.offerHashFinder) == false)
                    {
                        Console.WriteLine("offer hash is not the same");
                        break;
                    }
                }

                if (Response.Contains("Le client dispose d'un emprunt non-remboursé de"))
                {
                    String sabaqliAmount = AtCommand.MSubstringFromTo(Response, "Le client dispose d'un emprunt non-remboursé de ", " DA de service SABBAQLI");
                    Double AmountToPay = 0;
                    if (Double.TryParse(sabaqliAmount, out AmountToPay))
                    {
                        Console.WriteLine("sabaqli bool is "+offer.sabaqli);
                        Console.WriteLine("sabaqli amount " + AmountToPay);
                        Console.WriteLine("sabaqli expected amount " + offer.sabaqliExpectedAount);
                        if(offer.sabaqli==true && AmountToPay ==offer.sabaqliExpectedAount)
                        {
                            Console.WriteLine("SABAQLI will be payed : " + AmountToPay);
                            SendATGetResponse("AT+CUSD=1,\"2\",15", true);
                        }
                        else
                        {
                            Console.WriteLine("SABAQLI detected"+AmountToPay);
                            offer.sabaqli = true;
                            offer.sabaqliExpectedAount = AmountToPay;
                            SabaqliFromSimServer sabaqliFromSimServer = new SabaqliFromSimServer();
                            sabaqliFromSimServer.sessionInfo = UniversalScript.sessionInfo;
                            sabaqliFromSimServer.offer = offer;
                            NetWorkScript.SendData(sabaqliFromSimServer);
                            break;
                        }
                    }
                }
            }
            SendATGetResponse("AT+CUSD=2", false);
            Balance Operation2Balance = ReturnBalance();
            if (Operation2Balance.OperationSuccess)
            {
                offer.NewBalance = Operation2Balance.CurrentBalance;
                Console.WriteLine("balance second operation success");
                // With a loan flagged, the expected drop is amount plus sabaqliExpectedAount;
                // otherwise it is amount alone. Example: old 500, amount 100 and no loan gives Yes
                // at new 400 and Error at new 350.
                if (offer.sabaqli)
                {
                    if (Operation1Balance.CurrentBalance == Operation2Balance.CurrentBalance)
                    {
                        Console.WriteLine("old balance equal to new balance oss 2");
                        offer.offerStatus = ReportStatusTool.No;
                    }
                    else if (Math.Abs(Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance - (offer.amount + offer.sabaqliExpectedAount)) < 0.001)
                    {
                        Console.WriteLine("old balance - new balance = amount oss 1");
                        offer.offerStatus = ReportStatusTool.Yes;
                    }
                    else
                    {
                        Console.WriteLine("unable to perform calculation");
                        Console.WriteLine("old balance:"+Operation1Balance.CurrentBalance.ToString());
                        Console.WriteLine("new balance:" + Operation2Balance.CurrentBalance.ToString());
                        Console.WriteLine("different balance:" + (Operation1Balance.CurrentBalance- Operation2Balance.CurrentBalance ).ToString());
                        offer.offerStatus = ReportStatusTool.Error;
                    }
                }


                 else
                {
                    // Without a loan flag, any drop other than exactly amount (within 0.001) is
                    // reported as Error.
                    if (Operation1Balance.CurrentBalance == Operation2Balance.CurrentBalance)
                    {
                        Console.WriteLine("old balance equal to new balance oss 2");
                        offer.offerStatus = ReportStatusTool.No;
                    }
                    else if (Math.Abs(Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance - offer.amount) < 0.001)
                    {
                        Console.WriteLine("old balance - new balance = amount oss 1");
                        offer.offerStatus = ReportStatusTool.Yes;
                    }
                    else
                    {
                        Console.WriteLine("unable to perform calculation");
                        Console.WriteLine("old balance:" + Operation1Balance.CurrentBalance.ToString());
                        Console.WriteLine("new balance:" + Operation2Balance.CurrentBalance.ToString());
                        Console.WriteLine("different balance:" + (Operation1Balance.CurrentBalance - Operation2Balance.CurrentBalance).ToString());
                        offer.offerStatus = ReportStatusTool.Error;
                    }
                }
            }

            else
            {
                Console.WriteLine("balance second operation failed oss 0");
                offer.offerStatus = ReportStatusTool.Error;
            }
            EndOfServe(offer);
        }

        /// <summary>
        /// Redeems a recharge code by USSD and reports the code, the balances before and after and
        /// their difference to the server in a ChargeCarteReportToServer.
        /// </summary>
        public override void RechargeByCard(ChargeCarteToSimServer chargeCarteToSimServer)
        {
            // Holding SerialLocker keeps callers that take the same lock from interleaving AT
            // commands with this balance, recharge, balance sequence.
            lock (SerialLocker)
            {
                //balance before
                double BalanceBefore = BalanceTwo;
                // The "before" figure is the cached BalanceTwo, so nothing is queried before the
                // session is cleared and the code is sent.
                SendATGetResponse("AT+CUSD=2", false);
                Console.WriteLine("oldbalance " + BalanceBefore.ToString());
                //recharge

                SendATGetResponse("AT+CUSD=1,\"" + chargeCarteToSimServer.codeRecharge + "\",15", true);

                //balance after
                Balance balanceAfter = ReturnBalanceTwo();
                // If the balance read fails, the after value falls back to the before value, so
                // Amount reports 0. Example: before 100 and a read of 600 gives Amount 500; a
                // failed read gives Amount 0 with state Error.
                double BalanceAfter = balanceAfter.OperationSuccess ? balanceAfter.CurrentBalance : BalanceBefore;
                Console.WriteLine("new balance " + BalanceAfter.ToString());

                //recharge recodes
                ChargeCarteReportToServer chargeCarteReportToServer = new ChargeCarteReportToServer();
                chargeCarteReportToServer.SessionInfo = UniversalScript.sessionInfo;
                chargeCarteReportToServer.SimNumber = chargeCarteToSimServer.SimNumber;
                chargeCarteReportToServer.opt = chargeCarteToSimServer.opt;
                chargeCarteReportToServer.Amount = BalanceAfter - BalanceBefore;
                chargeCarteReportToServer.codeRecharge = chargeCarteToSimServer.codeRecharge;
                chargeCarteReportToServer.ExpectedAmount = chargeCarteToSimServer.ExpectedAmount;
                chargeCarteReportToServer.oldSolde = BalanceBefore;
                chargeCarteReportToServer.NewSold = BalanceAfter;
                // state is set only on failure; on success it keeps whatever default
                // ChargeCarteReportToServer has.
                if (!balanceAfter.OperationSuccess)
                    chargeCarteReportToServer.state = ReportStatusTool.Error;
                NetWorkScript.SendData(chargeCarteReportToServer);
            }
        }

        /// <summary>
        /// Reads the main balance with the *200*PIN# query and retries until a parse succeeds or
        /// the retry limit is passed. On success it updates BalanceD and NetworkAvailable and
        /// starts a background balance update; the UI refresh runs on every outcome.
        /// </summary>
        public override Balance ReturnBalance()
        {
            Balance ret = new Balance();
            int TryCount = 0;
            while (ret.OperationSuccess == false)
            {
                // No delay before the first attempt; each retry waits one second.
                if (TryCount > 0)
                    System.Threading.Thread.Sleep(1000);
                try
                {
                    // Cancels any open session first, since a new USSD request needs no menu
                    // pending.
                    SendATGetResponse("AT+CUSD=2", false);

                    Double Balance;
                    String atCmnd = "AT+CUSD=1,\"*200*PIN#\",15";
                    atCmnd = atCmnd.Replace("PIN", Pin);
                    String SoldString = SendATGetResponse(atCmnd, true);
                    Console.WriteLine(SoldString);
                    // Keeps only the text between the two fixed phrases; if that yields null, the
                    // attempt counts as failed.
                    SoldString = AtCommand.MSubstringFromTo(SoldString, "storm-credit est ", " Dinar, votre");
                    Console.WriteLine("Sold: " + SoldString);
                    if (SoldString != null)
                    {
                        try
                        {
                            // A fixed NumberFormatInfo makes parsing independent of the machine's
                            // culture: "1,234.50" reads as 1234.5 with ',' as group separator and
                            // '.' as decimal separator.
                            System.Globalization.NumberFormatInfo local = new System.Globalization.NumberFormatInfo();
                            local.NumberDecimalSeparator = ".";
                            local.NumberGroupSeparator = ",";
                            Balance = Convert.ToDouble(SoldString, local);
                            ret.CurrentBalance = Balance;
                            // Caching into BalanceD is what the transfer handlers later read as
                            // their "before" balance.
                            BalanceD = Balance;
                            ret.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("----------------------------balance after parse " + Balance.ToString());
                            // OperationManager.UpdateSimBalanceLocal runs on a new thread with
                            // this SIM as its argument, so this method does not wait for it.
                            System.Threading.Thread UpdateSim = new System.Threading.Thread(OperationManager.UpdateSimBalanceLocal);
                            UpdateSim.Start(this);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("-----------------------------Could Not get the ballance---------------------");
                            ret.OperationSuccess = false;
                        }
                    }
                    else
                    {
                        ret.OperationSuccess = false;
                    }
                }
                catch
                {
                    // Any exception from the AT exchange or the text extraction is treated as one
                    // failed attempt instead of leaving the method.
                    ret.OperationSuccess = false;
                }
                TryCount++;
                // TryCount is counted after the attempt, so up to NumberOfTries + 1 attempts are
                // made. Example: NumberOfTries 3 allows 4 attempts and 3 one-second waits, then
                // NetworkAvailable is set false.
                if (ret.OperationSuccess == false && TryCount > NumberOfTries)
                {
                    ret.OperationSuccess = false;
                    NetworkAvailable = false;
                    break;
                }

            }
            // Runs after both success and give-up, so the UI always shows the latest cached value.
            UpdateBalanceInTheUI();

            return ret;
        }


        /// <summary>
        /// Same retry, parse and cache flow as ReturnBalance, but it reads the second figure in the
        /// same *200 reply and stores it in BalanceTwo, refreshing the UI through
        /// UpdateBalanceInTheUITwo.
        /// </summary>
        public override Balance ReturnBalanceTwo()
        {
            Balance ret = new Balance();
            int TryCount = 0;
            while (ret.OperationSuccess == false)
            {
                if (TryCount > 0)
                    System.Threading.Thread.Sleep(1000);
                try
                {
                    SendATGetResponse("AT+CUSD=2",false);

                    Double Balance;
                    String atCmnd = "AT+CUSD=1,\"*200*PIN#\",15";
                    atCmnd = atCmnd.Replace("PIN", Pin);
                    String SoldString = SendATGetResponse(atCmnd, true);
                    Console.WriteLine(SoldString);
                    // First narrows the reply to the part after the first amount's " Dinar," and
                    // before a later fixed word, so the second extraction cannot match text in the
                    // first figure.
                    SoldString = AtCommand.MSubstringFromTo(SoldString, " Dinar,", "Fidélité");
                    Console.WriteLine(SoldString);
                    // Extracts the second amount from the narrowed text; a null from either stage
                    // makes the attempt fail.
                    SoldString = AtCommand.MSubstringFromTo(SoldString, " votre credit Storm-Scratch est ", " Dinar");
                    Console.WriteLine(SoldString);
                    Console.WriteLine("Sold 2: " + SoldString);
                    if (SoldString != null)
                    {
                        try {
                            System.Globalization.NumberFormatInfo local = new System.Globalization.NumberFormatInfo();
                            local.NumberDecimalSeparator = ".";
                            local.NumberGroupSeparator = ",";
                            Balance = Convert.ToDouble(SoldString, local);
                            ret.CurrentBalance = Balance;
                            // BalanceTwo is the cached "before" value used by Orderhandler2's
                            // second-balance path and by RechargeByCard.
                            BalanceTwo = Balance;
                            ret.OperationSuccess = true;
                            NetworkAvailable = true;
                            Console.WriteLine("----------------------------balance after parse " + Balance.ToString());
                            System.Threading.Thread UpdateSim = new System.Threading.Thread(OperationManager.UpdateSimBalanceLocal);
                            UpdateSim.Start(this);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("-----------------------------Could Not get the ballance---------------------");
                            ret.OperationSuccess = false;
                        }
                    }
                    else
                    {
                        ret.OperationSuccess = false;
                    }
                }
                catch
                {
                    ret.OperationSuccess = false;
                }
                TryCount++;
                // Same limit as ReturnBalance: at most NumberOfTries + 1 attempts before
                // NetworkAvailable is cleared.
                if (ret.OperationSuccess == false && TryCount > NumberOfTries)
                {
                    ret.OperationSuccess = false;
                    NetworkAvailable = false;
                    break;
                }

            }
            UpdateBalanceInTheUITwo();

            return ret;
        }
        /// <summary>
        /// Order1 offers are not handled by this class; the dispatcher's call lands on this
        /// exception.
        /// </summary>
        public override void Orderhandler1(Offer offer)
        {
            throw new NotSupportedException();
        }
    }
}
