/*
 * Integration tests for the SIM server. Each test starts one or more fake modems, registers them
 * with OperationManager through Modem.Load, submits orders or recharge cards, and reads what the
 * server side receives from FakeServer.Next<T>. OperationManager keeps its SIM lists, queues and
 * flags in static members, so state carries from test to test. Tests that change a flag put it
 * back in a finally block. The `using` blocks dispose modems and the server at the end of each
 * test. The order is always the same: load the modems, submit the work, then take the matching
 * server message.
 */
using SimServerApp.Operations;
using SimServerApp.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SimServerApp.Tests
{
    /// <summary>
    /// xUnit runs the tests of one class one after another, which matters here because every test
    /// reads and changes the same static OperationManager state.
    /// </summary>
    public class SimJobTests
    {
        /// <summary>
        /// Builds a transfer offer whose three steps are full AT+CUSD commands. NUM, AMOUNT and PIN
        /// stay as literal text in the first code. The order type defaults to Order2, the target
        /// number is fixed, and the reply must contain "Transfert" for the offer to go on. Callers
        /// change single fields afterwards for edge cases.
        /// </summary>
        static Offer Transfer(Operator opt, string code, int amount, OrderType orderType = OrderType.Order2)
        {
            return new Offer
            {
                opt = opt,
                orderType = orderType,
                name = "Flexy",
                amount = amount,
                targetNumber = "0550000000",
                firstUSSDCode = "AT+CUSD=1,\"" + code + "\",15",
                secondtUSSDCode = "AT+CUSD=1,\"1\",15",
                thirdUSSDCode = "AT+CUSD=1,\"1\",15",
                confirmationNumber = 1,
                offerHashFinder = "Transfert"
            };
        }

        /// <summary>
        /// Submits the offer and returns the offer carried by the next report the fake server
        /// receives. Reports are therefore read in the order they arrive, so a test must take any
        /// other pending message first.
        /// </summary>
        static Offer Report(FakeServer server, Offer offer)
        {
            OperationManager.AddOrder(offer);
            return server.Next<SendReportToServer>().offer;
        }

        [Fact]
        public void ScanFindsEachOperatorsSim()
        {
            // Four modems are started, one for each operator. The Pix modem passes "Mobilis" as
            // its second argument, just as it does in every other test.
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000001", "--slow-imei"))
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000002", "--slow-imei"))
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000003", "--slow-imei"))
            using (var pix = new Modem(Operator.Pix, "Mobilis", "0791000004", "--slow-imei"))
            using (var form = new ScanForm())
            {
                form.Show();
                AtCommand.Scanner(form);
                // The scanner records the SIMs it finds in the file at AtCommand.pathForSims, and
                // the test reads that file back to check the result. Each modem must appear
                // exactly once, with its operator, IMEI and port.
                var found = (List<SIMNotReady>)Serializer.DeSerialiseFromfile(typeof(List<SIMNotReady>), AtCommand.pathForSims);
                Assert.Equal(4, found.Count);
                foreach (var modem in new[] { djezzy, ooredoo, mobilis, pix })
                {
                    var sim = found.Single(s => s.PhoneNumber == modem.Number);
                    Assert.Equal(modem.SimOperator, sim.SimOperator);
                    Assert.Equal(modem.Imei, sim.Cgn);
                    Assert.Equal(modem.Port, sim.Port);
                }
                // After the scan the form's only grid must have exactly one column named
                // "isactive". A reply of "Service indisponible" must give no Djezzy number.
                form.DisplayScannedSims();
                var grid = form.Controls.OfType<DataGridView>().Single();
                Assert.Single(grid.Columns.Cast<DataGridViewColumn>(), c => c.Name == "isactive");
                Assert.Null(AtCommand.MGetDjezzyNumber("Service indisponible"));
            }
        }

        [Fact]
        public void DisplaysimReadsEachOperatorsBalances()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000011", "--balance 1500.5"))
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000012", "--balance 800 --balance2 300"))
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000013", "--balance 1200"))
            using (var pix = new Modem(Operator.Pix, "Mobilis", "0791000014", "--balance 900"))
            {
                // Loading fills OperationManager.sms with one entry per modem. Each balance must
                // match the modem's flag: 1500.5 for Djezzy, and 800 plus a second balance of 300
                // for Ooredoo.
                Modem.Load(djezzy, ooredoo, mobilis, pix);
                var sms = OperationManager.sms;
                Assert.Equal(1500.5, sms.Single(s => s.PhoneNumber == djezzy.Number).balance);
                Assert.Equal(800, sms.Single(s => s.PhoneNumber == ooredoo.Number).balance);
                Assert.Equal(300, sms.Single(s => s.PhoneNumber == ooredoo.Number).balanceTwo);
                Assert.Equal(1200, sms.Single(s => s.PhoneNumber == mobilis.Number).balance);
                Assert.Equal(900, sms.Single(s => s.PhoneNumber == pix.Number).balance);
                // Every loaded SIM must read its balance again successfully and report the network
                // as available. The `||` makes only Ooredoo SIMs also check the second balance.
                foreach (var sim in OperationManager.AllSimsReference)
                {
                    sim.NumberOfTries = 0;
                    Assert.True(sim.ReturnBalance().OperationSuccess);
                    Assert.True(sim.SimOperator != Operator.Ooredoo || sim.ReturnBalanceTwo().OperationSuccess);
                    Assert.True(sim.NetworkAvailable);
                }
            }
        }

        [Fact]
        public void DjezzyTransferAndOfferList()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000021", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                // The Djezzy SIM starts at 1000, so a transfer of 100 must be reported as Yes with
                // a new balance of 1000 − 100 = 900.
                var report = Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100));
                Assert.Equal(ReportStatusTool.Yes, report.offerStatus);
                Assert.Equal(djezzy.Number, report.siMnumber);
                Assert.Equal(900, report.NewBalance);

                // An Order0 offer carries only the operator and the target number. It must produce
                // a list of offers instead of a transfer report, and the menu text must include
                // the target number.
                OperationManager.AddOrder(new Offer { opt = Operator.Djezzy, orderType = OrderType.Order0, targetNumber = "0550000000" });
                var list = server.Next<SendListOfOffersToServer>().offer;
                Assert.Contains("Menu *760*0550000000*0000# 1:Suite 0:Plus", list.ListOfOffersAsString);
            }
        }

        [Fact]
        public void MobilisAndPixTransfers()
        {
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000031", "--balance 1000"))
            using (var pix = new Modem(Operator.Pix, "Mobilis", "0791000032", "--balance 1000 --fee 10"))
            using (var server = new FakeServer())
            {
                Modem.Load(mobilis, pix);
                // The Mobilis transfer is checked only for Yes. The Pix modem charges a fee of 10,
                // so a transfer of 200 from 1000 must leave 1000 − 200 − 10 = 790 as the new
                // balance.
                Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Mobilis, "*610*NUM*AMOUNT*PIN#", 200)).offerStatus);
                var report = Report(server, Transfer(Operator.Pix, "*610*NUM*AMOUNT#", 200, OrderType.Order1));
                Assert.Equal(ReportStatusTool.Yes, report.offerStatus);
                Assert.Equal(790, report.NewBalance);
            }
        }

        [Fact]
        public void OoredooTransfersFromEitherBalance()
        {
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000041", "--balance 1000 --balance2 500"))
            using (var server = new FakeServer())
            {
                Modem.Load(ooredoo);
                var normal = Report(server, Transfer(Operator.Ooredoo, "*581*NUM*AMOUNT*PIN#", 100));
                Assert.Equal(ReportStatusTool.Yes, normal.offerStatus);
                // With Noscratch left at true the transfer takes the main balance, 1000 − 100 =
                // 900.
                Assert.Equal(900, normal.NewBalance);
                // Setting Noscratch to false makes the same transfer take the second balance, 500
                // − 100 = 400. The finally block restores true because the flag is static and
                // shared with later tests.
                OperationManager.Noscratch = false;
                try
                {
                    var scratch = Report(server, Transfer(Operator.Ooredoo, "*581*NUM*AMOUNT*PIN#", 100));
                    Assert.Equal(ReportStatusTool.Yes, scratch.offerStatus);
                    Assert.Equal(400, scratch.NewBalanceTwo);
                }
                finally
                {
                    OperationManager.Noscratch = true;
                }
            }
        }

        [Fact]
        public void OoredooLoanIsReportedThenPaidWhenResent()
        {
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000051", "--balance 1000 --loan 50"))
            using (var server = new FakeServer())
            {
                Modem.Load(ooredoo);
                var offer = Transfer(Operator.Ooredoo, "*580*NUM*AMOUNT*PIN#", 100, OrderType.Order3);
                // A confirmation number of 0 is set for this Order3 offer. The test expects a loan
                // notice to reach the server first, then a No report.
                offer.confirmationNumber = 0;
                OperationManager.AddOrder(offer);
                var sabaqli = server.Next<SabaqliFromSimServer>().offer;
                Assert.True(sabaqli.sabaqli);
                // The notice must carry the loan amount of 50 set on the modem.
                Assert.Equal(50, sabaqli.sabaqliExpectedAount);
                Assert.Equal(ReportStatusTool.No, server.Next<SendReportToServer>().offer.offerStatus);

                // Resending the offer returned in the loan notice must succeed. The new balance is
                // expected to be 1000 − 100 − 50 = 850, so the loan is paid together with the
                // transfer.
                var report = Report(server, sabaqli);
                Assert.Equal(ReportStatusTool.Yes, report.offerStatus);
                Assert.Equal(850, report.NewBalance);
            }
        }

        [Fact]
        public void RechargeCardsReportTheCardValue()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000061", "--balance 100"))
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000062", "--balance 100 --balance2 100 --card-value 500"))
            using (var pix = new Modem(Operator.Pix, "Mobilis", "0791000063", "--balance 100"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy, ooredoo, pix);
                // The Djezzy card code is given as a full AT+CUSD command, while the other two are
                // bare USSD strings.
                var cards = new[]
                {
                    new ChargeCarteToSimServer { SimNumber = djezzy.Number, opt = Operator.Djezzy, codeRecharge = "AT+CUSD=1,\"*710*123456789012#\",15" },
                    new ChargeCarteToSimServer { SimNumber = ooredoo.Number, opt = Operator.Ooredoo, codeRecharge = "*100*123456789012#" },
                    new ChargeCarteToSimServer { SimNumber = pix.Number, opt = Operator.Pix, codeRecharge = "*100*123456789012#" }
                };
                foreach (var card in cards)
                {
                    server.Send(card);
                    var report = server.Next<ChargeCarteReportToServer>();
                    Assert.Equal(card.SimNumber, report.SimNumber);
                    // Each card report must name the SIM it was sent to. Its amount must be 500
                    // for Ooredoo, whose modem sets a card value, and 1000 for the others, whose
                    // modems set no card value.
                    Assert.Equal(card.opt == Operator.Ooredoo ? 500 : 1000, report.Amount);
                }
                // With every modem stopped, sending the same cards again must give an Error state
                // and an amount of 0 for each one.
                djezzy.Stop();
                ooredoo.Stop();
                pix.Stop();
                foreach (var card in cards)
                {
                    server.Send(card);
                    var report = server.Next<ChargeCarteReportToServer>();
                    Assert.Equal(ReportStatusTool.Error, report.state);
                    Assert.Equal(0, report.Amount);
                }
            }
        }

        [Fact]
        public void ASimWhoseModemIsLostComesBackWhenItReturns()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000071", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                djezzy.Stop();
                // A transfer on a stopped modem must end with Error, and the server must then be
                // told the SIM is not available.
                Assert.Equal(ReportStatusTool.Error, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100)).offerStatus);
                Assert.Equal(djezzy.Number, server.Next<MarkSimAsNotAvailable>().SimNumber);
                // Once the modem is restarted, the server must be told the SIM is available again,
                // and the next transfer must succeed.
                djezzy.Start();
                Assert.Equal(djezzy.Number, server.Next<MarkSimAsAvailable>(90).SimNumber);
                Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100)).offerStatus);
            }
        }

        [Fact]
        public void CardModeServesOnTheMovedSimAndGivesItBack()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000081", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                var sim = Modem.Sim(djezzy);
                // The SIM is moved from the Djezzy list to the card list, and card mode is
                // switched on. The transfer must still succeed, and the SIM must remain in the
                // card list rather than return to Djezzys. The finally block switches card mode
                // off again for later tests.
                OperationManager.MoveSimFromDjezzysToDjezzyCartes(djezzy.Number);
                OperationManager.DjezzycarteAvailable = true;
                try
                {
                    Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100)).offerStatus);
                    Assert.Contains(sim, OperationManager.DjezzyCartes);
                    Assert.DoesNotContain(sim, OperationManager.Djezzys);
                }
                finally
                {
                    OperationManager.DjezzycarteAvailable = false;
                }
                // Moving the SIM back must reverse both lists.
                OperationManager.MoveSimFromDjezzyCartesToDjezzys(djezzy.Number);
                Assert.Contains(sim, OperationManager.Djezzys);
                Assert.DoesNotContain(sim, OperationManager.DjezzyCartes);
            }
        }

        [Fact]
        public void UnchangedBalanceIsNoAndAnyOtherDropIsError()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000091", "--balance 1000 --fee 5"))
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000092", "--balance 50"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy, mobilis);
                // The Djezzy modem charges a fee of 5, so the balance drops by 105 instead of 100,
                // and the test expects Error. The Mobilis SIM holds only 50, so a transfer of 100
                // leaves its balance unchanged, and the test expects No.
                Assert.Equal(ReportStatusTool.Error, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100)).offerStatus);
                Assert.Equal(ReportStatusTool.No, Report(server, Transfer(Operator.Mobilis, "*610*NUM*AMOUNT*PIN#", 100)).offerStatus);
            }
        }

        [Fact]
        public void ADropOfTheAmountInCentimesIsYes()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000151", "--balance 16.10"))
            using (var ooredoo = new Modem(Operator.Ooredoo, "Ooredoo", "0771000152", "--balance 16.10"))
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000153", "--balance 16.10"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy, ooredoo, mobilis);
                // Each SIM starts at 16.10, a balance with a fractional part, and a transfer of 10
                // must be reported as Yes on all three operators.
                Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 10)).offerStatus);
                Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Ooredoo, "*581*NUM*AMOUNT*PIN#", 10)).offerStatus);
                Assert.Equal(ReportStatusTool.Yes, Report(server, Transfer(Operator.Mobilis, "*610*NUM*AMOUNT*PIN#", 10)).offerStatus);
            }
        }

        [Fact]
        public void AConfirmationReplyWithoutTheHashFinderStopsTheCodes()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000101", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                var offer = Transfer(Operator.Djezzy, "*100#", 100);
                // The first code becomes "*100#", and the transfer code moves to the second step.
                offer.secondtUSSDCode = "AT+CUSD=1,\"*610*NUM*AMOUNT*PIN#\",15";
                offer.offerHashFinder = "Confirmez";
                // Whether the chain continues depends on the hash finder text. With "Confirmez"
                // the offer must end with No; with "Suite" the same offer must go on and end with
                // Yes.
                Assert.Equal(ReportStatusTool.No, Report(server, offer).offerStatus);
                offer.offerHashFinder = "Suite";
                Assert.Equal(ReportStatusTool.Yes, Report(server, offer).offerStatus);
            }
        }

        [Fact]
        public void ATargetNumberWithAQuoteEndsAMobilisOrderWithError()
        {
            using (var mobilis = new Modem(Operator.Mobilis, "Mobilis", "0660000111", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(mobilis);
                var offer = Transfer(Operator.Mobilis, "*610*NUM*AMOUNT*PIN#", 100);
                // A double quote inside the target number must end the Mobilis order with Error.
                offer.targetNumber = "055\"0";
                Assert.Equal(ReportStatusTool.Error, Report(server, offer).offerStatus);
            }
        }

        [Fact]
        public void AnOfferWaitsForTheBusySimAndIsServedWhenItEnds()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000121", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                // The first order runs on its own thread so that the test can wait until the
                // Djezzy SIM is counted busy before submitting the second order.
                new Thread(() => OperationManager.AddOrder(Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100))).Start();
                FakeServer.Eventually(() => OperationManager.IsSimInBusyList(Operator.Djezzy));
                // The second order arrives while the SIM is busy, so it must sit in the Djezzy
                // offer queue. Reports then arrive in order: 1000 − 100 = 900 for the first, and
                // 900 − 200 = 700 for the second.
                OperationManager.AddOrder(Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 200));
                Assert.Equal(1, OperationManager.OffersDjezzy.Count);
                Assert.Equal(900, server.Next<SendReportToServer>().offer.NewBalance);
                var second = server.Next<SendReportToServer>().offer;
                Assert.Equal(ReportStatusTool.Yes, second.offerStatus);
                Assert.Equal(700, second.NewBalance);
            }
        }

        [Fact]
        public void ASimBackAtWorkServesAWaitingOfferWhileAnotherArrives()
        {
            using (var djezzy = new Modem(Operator.Djezzy, "Djezzy", "0551000141", "--balance 1000"))
            using (var server = new FakeServer())
            {
                Modem.Load(djezzy);
                var sim = Modem.Sim(djezzy);
                // The SIM is out of work and counted busy, so the slow offer waits for it.
                OperationManager.Djezzys.Remove((Djezzy)sim);
                OperationManager.AddToBusySims(sim);
                var slow = Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100);
                // The slow offer's first code is a bare "AT", and its report is expected to be No.
                slow.firstUSSDCode = "AT";
                OperationManager.AddOrder(slow);
                // The SIM is taken out of the busy list and put back to work on a background
                // thread. Background threads do not keep the test process alive if they never
                // finish.
                OperationManager.RemoveFromBusySims(sim);
                new Thread(() => OperationManager.AddSimToWork(sim)) { IsBackground = true }.Start();
                // The test waits until the SIM is busy again with the waiting slow offer. Only
                // then does a new order arrive on another thread, so the first report must be the
                // slow offer's No and the second the new order's Yes.
                FakeServer.Eventually(() => OperationManager.IsSimInBusyList(Operator.Djezzy));
                new Thread(() => OperationManager.AddOrder(Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100))) { IsBackground = true }.Start();
                Assert.Equal(ReportStatusTool.No, server.Next<SendReportToServer>().offer.offerStatus);
                Assert.Equal(ReportStatusTool.Yes, server.Next<SendReportToServer>().offer.offerStatus);
            }
        }

        [Fact]
        public void TheRichestSimIsChosen()
        {
            using (var poor = new Modem(Operator.Djezzy, "Djezzy", "0551000131", "--balance 500"))
            using (var rich = new Modem(Operator.Djezzy, "Djezzy", "0551000132", "--balance 900"))
            using (var server = new FakeServer())
            {
                Modem.Load(poor, rich);
                // Of two Djezzy SIMs holding 500 and 900, the transfer must be served by the one
                // holding 900.
                Assert.Equal(rich.Number, Report(server, Transfer(Operator.Djezzy, "*610*NUM*AMOUNT*PIN#", 100)).siMnumber);
            }
        }
    }
}
