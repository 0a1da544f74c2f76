/*
 * Matches offers received from the server to SIM cards of four operators and tracks which cards
 * are working. Offers wait in a per-operator queue, and free cards sit in a per-operator list.
 * AddOrder, AddSimToWork and EndOfServe each put an offer or a card in place and then call that
 * operator's CheckOrder method. Under the offer lock, then the card lock, CheckOrder takes the
 * free card with the highest balance and the oldest offer, and moves the card into BusySims. It
 * hands the offer to the card only after both locks are released. When a card finishes, EndOfServe
 * returns it to a free list or starts a reconnect thread, then checks the queue again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SimServerApp.Tools;
using System.ComponentModel.Design;
using System.Threading;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using SimServerApp.Operations;


namespace SimServerApp.Tools
{
    /// <summary>
    /// Holds, for each operator, a queue of pending offers and a list of free cards. A card is
    /// either in its free list or in BusySims while it serves an offer.
    /// </summary>
    public static class OperationManager
    {
        #region properties
        /// <summary>
        /// Read only by CheckOrderOoredoo: while false, a head offer named "Normal Ooredoo" picks
        /// its card by BalanceTwo rather than BalanceD.
        /// </summary>
        public static bool Noscratch = true;
        /// <summary>
        /// When true, Djezzy offers other than "Facture Djezzy" are served from DjezzyCartes
        /// instead of Djezzys; see CheckOrderDjezzy.
        /// </summary>
        public static bool DjezzycarteAvailable = false;
        /// <summary>
        /// Snapshot rows filled by Displaysim; each call appends and keeps earlier rows.
        /// </summary>
        public static List<SimForServer> sms = new List<SimForServer>();
        /// <summary>
        /// Every card built by LoadSimsToLocal, whatever its operator; nothing in this class
        /// removes from it.
        /// </summary>
        public static List<BasedSim> AllSimsReference = new List<BasedSim>();
        /// <summary>
        /// Cards currently serving an offer, guarded by busyLocker. The CheckOrder methods read it
        /// to decide whether to wait for a card or answer No.
        /// </summary>
        public static List<BasedSim> BusySims = new List<BasedSim>();
        public static object busyLocker = new object();


        /// <summary>
        /// For each operator the lock order is offer lock first, then card lock, as taken in
        /// CheckOrderOoredoo; code holding a card lock releases it before calling a CheckOrder
        /// method.
        /// </summary>
        private static object OfferLockerOoredoo = new object();
        private static object SimsLockerOoredoo = new object();
        /// <summary>
        /// Unlike the other operators, the Ooredoo queue and list are plain fields with no locking
        /// property; each change to them in this class is made inside the matching lock statement.
        /// </summary>
        public static Queue<Offer> OffersOoredoo = new Queue<Offer>();
        public static List<Ooredoo> Ooredoos = new List<Ooredoo>();


        private static object OfferLockerDjezzy = new object();
        public static Queue<Offer> OffersDjezzy
        {
            // The lock covers only reading or swapping the reference; callers that enqueue or
            // dequeue take OfferLockerDjezzy themselves around the whole operation.
            get { lock (OfferLockerDjezzy) { return offersDjezzy; } }
            set { lock (OfferLockerDjezzy) { offersDjezzy = value; } }
        }
        private static object SimsLockerDjezzy = new object();
        public static List<Djezzy> Djezzys
        {
            // As with the queue, this lock guards only the reference; adds and removes are wrapped
            // in SimsLockerDjezzy by their callers in this class.
            get { lock (SimsLockerDjezzy) { return djezzys; } }
            set { lock (SimsLockerDjezzy) { djezzys = value; } }
        }
        private static Queue<Offer> offersDjezzy = new Queue<Offer>();
        private static List<Djezzy> djezzys = new List<Djezzy>();



        private static object OfferLockerMobilis = new object();
        public static Queue<Offer> OffersMobilis
        {
            get { lock (OfferLockerMobilis) { return offersMobilis; } }
            set { lock (OfferLockerMobilis) { offersMobilis = value; } }
        }
        private static object SimsLockerMobilis = new object();
        public static List<Mobilis> Mobiliss
        {
            get { lock (SimsLockerMobilis) { return mobiliss; } }
            set { lock (SimsLockerMobilis) { mobiliss = value; } }
        }
        private static Queue<Offer> offersMobilis = new Queue<Offer>();
        private static List<Mobilis> mobiliss = new List<Mobilis>();




        private static object OfferLockerPix = new object();
        public static Queue<Offer> OffersPix
        {
            get { lock (OfferLockerPix) { return offersPix; } }
            set { lock (OfferLockerPix) { offersPix = value; } }
        }
        private static object SimsLockerPix = new object();
        public static List<Pix> Pixs
        {
            get { lock (SimsLockerPix) { return pixs; } }
            set { lock (SimsLockerPix) { pixs = value; } }
        }
        private static Queue<Offer> offersPix = new Queue<Offer>();
        private static List<Pix> pixs = new List<Pix>();



        /// <summary>
        /// Free Djezzy cards in card mode. A card stays here only while free, whereas
        /// DjezzyCartesList keeps it while busy too.
        /// </summary>
        private static object SimsLockerDjezzyCarte = new object();
        public static List<Djezzy> DjezzyCartes
        {
            get { lock (SimsLockerDjezzyCarte) { return djezzyCartes; } }
            set { lock (SimsLockerDjezzyCarte) { djezzyCartes = value; } }
        }
       
        private static List<Djezzy> djezzyCartes = new List<Djezzy>();

        /// <summary>
        /// Every Djezzy card currently in card mode, free or busy. EndOfServe checks membership
        /// here to choose which free list a returning card joins.
        /// </summary>
        public static List<Djezzy> DjezzyCartesList = new List<Djezzy>();

        #endregion

        #region Functions


        /// <summary>
        /// Rebuilds the free lists from the saved file of active cards. Every card goes into
        /// AllSimsReference, but a card whose operator is not one of the four is only logged.
        /// </summary>
        public static void LoadSimsToLocal()
        {
            // Each saved entry becomes a card through BasedSim.GetInstance; the casts below rely
            // on the returned subclass matching its SimOperator.
            var simsBasicData = (List<SIMNotReady>)Serializer.DeSerialiseFromfile(typeof(List<SIMNotReady>), AtCommand.pathForActiveSims);
            foreach (var i in simsBasicData)
            {
                var sim = BasedSim.GetInstance(i.SimOperator, i.Port, i.Cgn, i.PhoneNumber, i.Pin);
                AllSimsReference.Add(sim);
                // No CheckOrder call is made here, so offers already queued are matched against
                // these cards only at the next AddOrder, AddSimToWork or EndOfServe.
                if (sim.SimOperator == Operator.Djezzy)
                {
                    Djezzys.Add((Djezzy)sim);
                }
                else if (sim.SimOperator == Operator.Mobilis)
                {
                    Mobiliss.Add((Mobilis)sim);
                }
                else if (sim.SimOperator == Operator.Ooredoo)
                {
                    Ooredoos.Add((Ooredoo)sim);
                }
                else if (sim.SimOperator == Operator.Pix)
                {
                    Pixs.Add((Pix)sim);
                }
                else
                {
                    // Such a card stays in AllSimsReference but joins no free list, so it never
                    // serves an offer.
                    Console.WriteLine("Invalid sim operator");
                }
                Console.WriteLine("sim added " + i.PhoneNumber);


            }


        }
        /// <summary>
        /// Only the four free lists are gathered, so busy cards and free card-mode cards in
        /// DjezzyCartes are left out. The dashboard is filled before balances are refreshed.
        /// </summary>
        public static void Displaysim()
        {
            List<BasedSim> allbasedsims = new List<BasedSim>();
           
                allbasedsims.AddRange(Djezzys);
                allbasedsims.AddRange(Mobiliss);
                allbasedsims.AddRange(Ooredoos);
                allbasedsims.AddRange(Pixs);
            
            
            
            
            
          UniversalScript.dashBoard.DisplayBasedSims(allbasedsims);
            Console.WriteLine("getting balance for sims");
            foreach (BasedSim i in allbasedsims)
            {

                // Runs one card at a time on this thread; the snapshot loop starts only after
                // every card's refresh call has returned.
                i.SetNewBalance();
               
    
              



            }
            foreach (BasedSim i in allbasedsims)
            {

             
                // Each row copies phone number, both balances and operator as they stand after the
                // refresh.
                sms.Add(new SimForServer { PhoneNumber = i.PhoneNumber, balance = i.BalanceD, balanceTwo = i.BalanceTwo, SimOperator = i.SimOperator });






            }
        }


        public static void UploadsimstoServer()
        {

        }

        /// <summary>
        /// The argument is cast to BasedSim, so any other type throws InvalidCastException.
        /// </summary>
        public static void UpdateSimBalanceLocal(object basedSim)
        {

            UniversalScript.dashBoard.UpdateBasedSim((BasedSim)basedSim);
        }


        public static void UpdateSimBalanceOnTheServer(BasedSim basedSim)
        {
            
           
        }


        /// <summary>
        /// Called when a card finishes an offer. A card with network goes back to its operator's
        /// free list. A card without network leaves BusySims and joins no list here. Either way,
        /// the operator's queue is checked afterwards, once the card lock is released.
        /// </summary>
        public static void EndOfServe(BasedSim basedSim)
        {

            if (basedSim.NetworkAvailable == true)
            {
                if (basedSim.SimOperator == Operator.Ooredoo)
                {
                    lock (SimsLockerOoredoo) Ooredoos.Add((Ooredoo)basedSim);
                }
                else if (basedSim.SimOperator == Operator.Djezzy)
                {
                    // A card in card mode returns to DjezzyCartes; any other Djezzy card returns
                    // to Djezzys. Lock order is Djezzy, then DjezzyCarte, as in MoveSimFromDjezzysToDjezzyCartes.
                    lock (SimsLockerDjezzy) lock (SimsLockerDjezzyCarte)
                    if (DjezzyCartesList.Contains(basedSim))
                    {
                        DjezzyCartes.Add((Djezzy)basedSim);
                    }
                    else
                    {
                        Djezzys.Add((Djezzy)basedSim);
                    }
                    
                }
                else if (basedSim.SimOperator == Operator.Mobilis)
                {
                    lock (SimsLockerMobilis) Mobiliss.Add((Mobilis)basedSim);
                }
                else if (basedSim.SimOperator == Operator.Pix)
                {
                    lock (SimsLockerPix) Pixs.Add((Pix)basedSim);
                }

                // The card re-enters a free list before leaving BusySims, so there is no moment
                // when it is in neither and a concurrent check could answer No for lack of cards.
                RemoveFromBusySims(basedSim);
            }
            else
            {
                RemoveFromBusySims(basedSim);
                // The card is handed to RetryToConnectToNetwork on a new thread. If no other card
                // of this operator is free or busy, the check below answers waiting offers No.
                Thread retryThread = new Thread(basedSim.RetryToConnectToNetwork);
                retryThread.Start();
            }

            Console.WriteLine("End Of Service check if there is new Orders");
            // A returned or removed card may change what the head offer can get, so the queue of
            // the card's operator is checked again.
            if (basedSim.SimOperator == Operator.Ooredoo)
            {
                CheckOrderOoredoo();
            }
            else if (basedSim.SimOperator == Operator.Djezzy)
            {
                CheckOrderDjezzy();
            }
            else if (basedSim.SimOperator == Operator.Mobilis)
            {
                CheckOrderMobilis();
            }
            else if (basedSim.SimOperator == Operator.Pix)
            {
                CheckOrderPix();
            }

        }

        /// <summary>
        /// Puts a card back into its operator's free list and at once checks that operator's queue.
        /// It does not touch BusySims or DjezzyCartes, so a Djezzy card always goes to Djezzys.
        /// </summary>
        public static void AddSimToWork(BasedSim basedSim)
        {
            Console.WriteLine("SIM will be added to work again" + basedSim.PhoneNumber);

            if (basedSim.SimOperator == Operator.Djezzy)
            {
                // CheckOrderDjezzy runs after the card lock is released, since it takes the offer
                // lock first and then the card lock.
                lock (SimsLockerDjezzy)
                {
                    Djezzys.Add((Djezzy)basedSim);
                }
                CheckOrderDjezzy();
            }
            else if (basedSim.SimOperator == Operator.Mobilis)
            {
                lock (SimsLockerMobilis)
                {
                    Mobiliss.Add((Mobilis)basedSim);


                }
                CheckOrderMobilis();
            }
            else if (basedSim.SimOperator == Operator.Ooredoo)
            {
                lock (SimsLockerOoredoo)
                {
                    Ooredoos.Add((Ooredoo)basedSim);

                }
                CheckOrderOoredoo();
            }
            else if (basedSim.SimOperator == Operator.Pix)
            {
                lock (SimsLockerPix)
                {
                    Pixs.Add((Pix)basedSim);


                }
                CheckOrderPix();
            }
            else
            {
                // A card with any other operator joins no list.
                Console.WriteLine("Invalid sim operator");
            }
            Console.WriteLine("sim added " + basedSim.PhoneNumber);






        }

        /// <summary>
        /// ore this part we check qny available offer to give it to available sim
        /// </summary>
        public static void CheckOrderOoredoo()
        {
            // Set under the locks and used after they are released, so Orderhandler never runs
            // while this method holds a lock.
            Ooredoo ooredoo1 = null;
            Offer offer1 = null;

            Console.WriteLine("lock (OfferLockerOoredoo)");
            
            lock (OfferLockerOoredoo)
            {
               
                // An empty queue ends the check at once with nothing dispatched.
                if (OffersOoredoo.Count > 0)
                {
                    Console.WriteLine("Offer count: " + OffersOoredoo.Count.ToString());
                    
                    Console.WriteLine("lock (SimsLockerOoredoo)");
                    
                    lock (SimsLockerOoredoo)
                    {

                        

                        // With both locks held, there are three cases. If a card is free, one
                        // offer is dispatched. If none is free but one is busy, the offer stays
                        // queued. If none is free or busy, the offer is answered No.
                        if (Ooredoos.Count > 0)
                        {
                            Console.WriteLine("Ooredoo sims count " + Ooredoos.Count.ToString());
                            
                            try
                            {
                                double? maxx;
                                // Peek, not Dequeue: the offer leaves the queue only once a card
                                // has been taken for it.
                                Offer neededoffer = OffersOoredoo.Peek();

                                // Example: Noscratch false, head offer "Normal Ooredoo", free
                                // cards with BalanceTwo 10 and 40 give maxx 40. Every other case
                                // compares BalanceD.
                                if( neededoffer.name == "Normal Ooredoo" && !Noscratch)
                                { maxx = Ooredoos.Max(u => u.BalanceTwo);
                                }
                                else
                                {
                                    maxx = Ooredoos.Max(u => u.BalanceD);
                                }

                                // If the highest balance is -1 or lower, no card is taken and the
                                // offer stays queued; only a later AddOrder, AddSimToWork or
                                // EndOfServe call tries it again.
                                if (maxx > -1)
                                {



                                    try
                                    {
                                       
                                       
                                            if (neededoffer.name == "Normal Ooredoo" && !Noscratch)
                                            {
                                                // FirstOrDefault takes the earliest card in list
                                                // order among ties; balances 50, 120, 120 pick the
                                                // second card.
                                                ooredoo1 = Ooredoos.FirstOrDefault(u => u.BalanceTwo ==maxx);
                                        }
                                        else
                                            {
                                                ooredoo1 = Ooredoos.FirstOrDefault(u => u.BalanceD == maxx);
                                        }
                                            
                                        
                                        Console.WriteLine("Ooredoos.Remove(ooredoo1);");
                                        
                                        // Card removal, BusySims entry and Dequeue all happen
                                        // under both locks, so another CheckOrderOoredoo call
                                        // cannot take the same card or offer.
                                        Ooredoos.Remove(ooredoo1);
                                       
                                        AddToBusySims(ooredoo1);
                                       
                                        Console.WriteLine("offer1 = OffersOoredoo.Dequeue();");
                                        offer1 = OffersOoredoo.Dequeue();
                                    }
                                    catch (Exception ex){
                                        // An exception is only logged; steps already done stay
                                        // done and the rest are skipped, and dispatch after the
                                        // locks then needs both card and offer to be set.
                                        Console.WriteLine("Check  order error: " + ex.ToString());


                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                               
                                Console.WriteLine("Check  order error: " + ex.ToString());
                            }



                        }
                        else
                        {
                            Console.WriteLine("No Sim Available Now but there is offers ");


                            // A busy card comes back through EndOfServe, which calls this method
                            // again, so the offer waits for it.
                            if (IsSimInBusyList( Operator.Ooredoo))
                            {
                                Console.WriteLine("there is busy sim in list ######################################");

                            }
                            else {

                                // No card of this operator is free or busy, so the head offer is
                                // removed and reported to the server with status No.
                                offer1 = OffersOoredoo.Dequeue();
                                Console.WriteLine("no sim to perform operartion NO  will be reported to this offer " + offer1.targetNumber + " "+offer1.name);
                                offer1.offerStatus = ReportStatusTool.No;
                                SendReportToServer sendReportToServer = new SendReportToServer();
                                sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                                sendReportToServer.offer = offer1;
             
                                Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");
                            
                                NetWorkScript.SendData(sendReportToServer);





                                // Runs again while both locks are still held; C# locks are
                                // re-entrant for the same thread, so each pass answers one more
                                // offer No until the queue empties or a card appears.
                                CheckOrderOoredoo();
                            }
                           
                        }
                    }
                    Console.WriteLine("Unlock (SimsLockerOoredoo)");
                    
                }

            };
            Console.WriteLine("Unlock (OfferLockerOoredoo)");
            


            if (ooredoo1 == null){

                Console.WriteLine("Ooredoo is null");
            }
            else
            {
                Console.WriteLine("ooredoo is not null ");
            }

            if (offer1 == null)
            {
                Console.WriteLine("offer1 is null ");
            }
            else
            {
                Console.WriteLine("offerone is not null ");
            }

            // Both must be set. After a No report offer1 is set but ooredoo1 is null, so nothing
            // is dispatched.
            if (ooredoo1 != null && offer1 != null)
            {
                Console.WriteLine("ooredoo1.Orderhandler(offer1);");
                // Only one offer is handed out per call; the next one waits for the next AddOrder,
                // AddSimToWork or EndOfServe.
                ooredoo1.Orderhandler(offer1);

            }
            else
            {
                Console.WriteLine("NO more Ooredoo offers");

            }




        }
        /// <summary>
        /// Same steps as CheckOrderOoredoo for Mobilis, always choosing the card by BalanceD.
        /// </summary>
        public static void CheckOrderMobilis()
        {
            Mobilis mobilis1 = null;
            Offer offer1 = null;

            Console.WriteLine("lock (OfferLockerMobilis)");
            lock (OfferLockerMobilis)
            {

                if (OffersMobilis.Count > 0)
                {
                    Console.WriteLine("Offer count: " + OffersMobilis.Count.ToString());
                    Console.WriteLine("lock (SimsLockerMobilis)");


                    lock (SimsLockerMobilis)
                    {





                        if (Mobiliss.Count > 0)
                        {
                            Console.WriteLine("Mobilis sims count " + Mobiliss.Count.ToString());
                            try
                            {
                                // Reads the private field mobiliss, the same list the Mobiliss
                                // property returns.
                                var maxx = mobiliss.Max(u => u.BalanceD);
                                if (maxx > -1)
                                {



                                    try
                                    {
                                        mobilis1 = Mobiliss.FirstOrDefault(u => u.BalanceD == maxx);
                                        Console.WriteLine("Mobiliss.Remove(mobilis1);");
                                        Mobiliss.Remove(mobilis1);
                                        AddToBusySims(mobilis1);
                                        Console.WriteLine("offer1 = OffersMobilis.Dequeue();");
                                        offer1 = OffersMobilis.Dequeue();
                                    }
                                    catch (Exception ex) {
                                        Console.WriteLine("Check  order error: " + ex.ToString());


                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Check  order error: " + ex.ToString());
                            }
                        }
                        else
                        {
                            Console.WriteLine("No Sim Available Now but there is offers ");

                            if (IsSimInBusyList(Operator.Mobilis))
                            {
                                Console.WriteLine("there is busy sim in list ######################################");

                            }
                            else
                            {

                                offer1 = OffersMobilis.Dequeue();
                                Console.WriteLine("no sim to perform operartion NO  will be reported to this offer " + offer1.targetNumber + " " + offer1.name);
                                offer1.offerStatus = ReportStatusTool.No;
                                SendReportToServer sendReportToServer = new SendReportToServer();
                                sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                                sendReportToServer.offer = offer1;

                                Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");

                                NetWorkScript.SendData(sendReportToServer);





                                CheckOrderMobilis();
                            }
                        }
                    }
                    Console.WriteLine("Unlock (SimsLockerMobilis)");
                }

            };
            Console.WriteLine("Unlock (OfferLockerMobilis)");




            if (mobilis1 != null && offer1 != null)
            {
                Console.WriteLine("mobilis1.Orderhandler(offer1);");
                mobilis1.Orderhandler(offer1);

            }
            else
            {
                Console.WriteLine("NO more Ooredoo mobilis");

            }




        }
        /// <summary>
        /// Works like CheckOrderOoredoo, but the head offer decides the card pool. The pool not
        /// chosen is never tried, even if it has free cards.
        /// </summary>
        public static void CheckOrderDjezzy()
        {
            Djezzy djezzy1 = null;
            Offer offer1 = null;
           
            
            Console.WriteLine("lock (OfferLockerDjezzy)");
            lock (OfferLockerDjezzy)
            {
                
                if (OffersDjezzy.Count > 0)
                {
                    Console.WriteLine("Offer count: " + OffersDjezzy.Count.ToString());
                    // Card-mode pool: used while DjezzycarteAvailable is true and the head offer
                    // is not named "Facture Djezzy"; only SimsLockerDjezzyCarte is taken.
                    if (DjezzycarteAvailable && OffersDjezzy.Peek().name != "Facture Djezzy" )
                    {
                        Console.WriteLine("lock (SimsLockerDjezzyCarte)");
                        lock (SimsLockerDjezzyCarte)
                        {

                            if (DjezzyCartes.Count > 0)
                            {
                                Console.WriteLine("DjezzyCarte sims count " + DjezzyCartes.Count.ToString());

                                try
                                {
                                    var maxx = DjezzyCartes.Max(u => u.BalanceD);
                                    if (maxx > -1)
                                    {



                                        try
                                        {
                                            djezzy1 = DjezzyCartes.FirstOrDefault(u => u.BalanceD == maxx);
                                            Console.WriteLine("DjezzyCartes.Remove(djezzyCarte1);");
                                            DjezzyCartes.Remove(djezzy1);
                                            AddToBusySims(djezzy1);
                                            Console.WriteLine("offer1 = OffersDjezzy.Dequeue();");
                                            offer1 = OffersDjezzy.Dequeue();
                                        }
                                        catch (Exception ex) {
                                            Console.WriteLine("Check  order error: " + ex.ToString());


                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Check  order error: " + ex.ToString());
                                }
                            }
                            else
                            {
                                Console.WriteLine("No Sim Available Now but there is offers ");

                                // This check covers every busy Djezzy card, card mode or not, so a
                                // busy regular Djezzy card also keeps a card-mode offer waiting.
                                if (IsSimInBusyList(Operator.Djezzy))
                                {
                                    Console.WriteLine("there is busy sim in list ######################################");

                                }
                                else
                                {

                                    offer1 = OffersDjezzy.Dequeue();
                                    Console.WriteLine("no sim to perform operartion NO  will be reported to this offer " + offer1.targetNumber + " " + offer1.name);
                                    offer1.offerStatus = ReportStatusTool.No;
                                    SendReportToServer sendReportToServer = new SendReportToServer();
                                    sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                                    sendReportToServer.offer = offer1;

                                    Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");

                                    NetWorkScript.SendData(sendReportToServer);





                                    // The repeated call chooses the pool again from the new head
                                    // offer while this thread still holds SimsLockerDjezzyCarte.
                                    CheckOrderDjezzy();
                                }


                            }
                        }
                        Console.WriteLine("Unlock (SimsLockerDjezzyCarte)");
                    }
                    else
                    {
                        Console.WriteLine("lock (SimsLockerDjezzy)");
                        // Regular pool: used for every "Facture Djezzy" offer and for all offers
                        // while DjezzycarteAvailable is false.
                        lock (SimsLockerDjezzy)
                        {
                            

                            if (Djezzys.Count > 0)
                            {
                                Console.WriteLine("Djezzy sims count " + Djezzys.Count.ToString());
                                try
                                {
                                    var maxx = Djezzys.Max(u => u.BalanceD);
                                if (maxx > -1)
                                {



                                    try
                                    {
                                        djezzy1 = Djezzys.FirstOrDefault(u => u.BalanceD == maxx);
                                            Console.WriteLine("Djezzys.Remove(djezzy1);");
                                            Djezzys.Remove(djezzy1);
                                            AddToBusySims(djezzy1);
                                        Console.WriteLine("offer1 = OffersDjezzy.Dequeue();");
                                        offer1 = OffersDjezzy.Dequeue();
                                        }
                                        catch (Exception ex) {
                                            Console.WriteLine("Check  order error: " + ex.ToString());


                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Check  order error: " + ex.ToString());
                                }
                            }
                            else
                            {
                                Console.WriteLine("No Sim Available Now but there is offers ");

                                if (IsSimInBusyList(Operator.Djezzy))
                                {
                                    Console.WriteLine("there is busy sim in list ######################################");

                                }
                                else
                                {

                                    offer1 = OffersDjezzy.Dequeue();
                                    Console.WriteLine("no sim to perform operartion NO  will be reported to this offer " + offer1.targetNumber + " " + offer1.name);
                                    offer1.offerStatus = ReportStatusTool.No;
                                    SendReportToServer sendReportToServer = new SendReportToServer();
                                    sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                                    sendReportToServer.offer = offer1;

                                    Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");

                                    NetWorkScript.SendData(sendReportToServer);





                                    CheckOrderDjezzy();
                                }
                            }
                        }
                        Console.WriteLine("Unlock (SimsLockerDjezzy)");
                    }

                }
            };
            Console.WriteLine("Unlock (OfferLockerDjezzy)");



            if (djezzy1 != null  && offer1 != null)
            {
                Console.WriteLine("djezzy1.Orderhandler(offer1);");
                djezzy1.Orderhandler(offer1);

            }
            else
            {
                Console.WriteLine("NO more djezzy offers");

            }




        }
        /// <summary>
        /// Same steps as CheckOrderMobilis for Pix cards and offers.
        /// </summary>
        public static void CheckOrderPix()
        {
            Pix pix1 = null;
            Offer offer1 = null;

            Console.WriteLine("lock (OfferLockerPix)");
            lock (OfferLockerPix)
            {
               
                if (OffersPix.Count > 0)
                {
                    Console.WriteLine("Offer count: " + OffersPix.Count.ToString());
                    Console.WriteLine("lock (SimsLockerPix)");
                    lock (SimsLockerPix)
                    {

                       

                        if (Pixs.Count > 0)
                        {
                            Console.WriteLine("pix sims count " + Pixs.Count.ToString());
                            try
                            {
                                var maxx = Pixs.Max(u => u.BalanceD);
                                if (maxx > -1)
                                {



                                    try
                                    {
                                        pix1 = Pixs.FirstOrDefault(u => u.BalanceD == maxx);
                                        Console.WriteLine("Pixs.Remove(pix1);");
                                        Pixs.Remove(pix1);
                                        AddToBusySims(pix1);
                                        Console.WriteLine("offer1 = OffersPix.Dequeue();");
                                        offer1 = OffersPix.Dequeue();
                                    }
                                    catch (Exception ex) {
                                        Console.WriteLine("Check  order error: " + ex.ToString());


                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Check  order error: " + ex.ToString());
                            }
                        }
                        else
                        {
                            Console.WriteLine("No Sim Available Now but there is offers ");
                            if (IsSimInBusyList(Operator.Pix))
                            {
                                Console.WriteLine("there is busy sim in list ######################################");

                            }
                            else
                            {

                                offer1 = OffersPix.Dequeue();
                                Console.WriteLine("no sim to perform operartion NO  will be reported to this offer " + offer1.targetNumber + " " + offer1.name);
                                offer1.offerStatus = ReportStatusTool.No;
                                SendReportToServer sendReportToServer = new SendReportToServer();
                                sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                                sendReportToServer.offer = offer1;

                                Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");

                                NetWorkScript.SendData(sendReportToServer);





                                CheckOrderPix();
                            }
                        }
                    }
                    Console.WriteLine("Unlock (SimsLockerPix)");
                }
            };
            Console.WriteLine("Unlock (OfferLockerPix)");





            if (pix1 != null && offer1 != null)
            {
                Console.WriteLine("pix1.Orderhandler(offer1);");
                pix1.Orderhandler(offer1);

            }
            else
            {
                Console.WriteLine("NO more pix offers");

            }




        }
        /// <summary>
        /// this methos we add the order that recived from the server 
        /// </summary>
        /// <param name="offer"></param>
        public static void AddOrder(Offer offer)
        {
            Console.WriteLine("OFFER Name: "+offer.name);
            // The enqueue lock is released before the check runs; the check then takes the offer
            // lock again and the card lock after it.
            if (offer.opt == Operator.Ooredoo)
            {
                Console.WriteLine("OffersOoredoo.Enqueue(offer);");

                lock (OfferLockerOoredoo) OffersOoredoo.Enqueue(offer);
                Console.WriteLine("CheckOrderOoredoo();");
                CheckOrderOoredoo();

            }
            else if (offer.opt == Operator.Djezzy)
            {
                Console.WriteLine("OffersDjezzy.Enqueue(offer);");

                lock (OfferLockerDjezzy) OffersDjezzy.Enqueue(offer);
                Console.WriteLine("CheckOrderDjezzy();();");

                CheckOrderDjezzy();


            }
            else if (offer.opt == Operator.Mobilis)
            {
                Console.WriteLine("OffersMobilis.Enqueue(offer);");
                
                lock (OfferLockerMobilis) OffersMobilis.Enqueue(offer);
                Console.WriteLine("CheckOrderMobilis();");

                CheckOrderMobilis();

            }
            else if (offer.opt == Operator.Pix)
            {
                Console.WriteLine("OffersPix.Enqueue(offer);");

                lock (OfferLockerPix) OffersPix.Enqueue(offer);
                Console.WriteLine("CheckOrderPix();");

                CheckOrderPix();

            }
            else
            {
                // An offer with any other operator is dropped without a report to the server.
                Console.WriteLine("no order added because the operator is wrong or not exist");
            }



        }



        #region SimBusyChecker

        public static void AddToBusySims(BasedSim basedSim)
        {
            lock (busyLocker)
            {
                BusySims.Add(basedSim);
            }
        }
        public static void RemoveFromBusySims(BasedSim basedSim)
        {
            lock (busyLocker)
            {
                // Remove takes out the first matching entry; if the card is not listed, nothing
                // changes.
                BusySims.Remove(basedSim);
               
            }
            Console.WriteLine("Network error SIM Removed from Busy list"+ basedSim.PhoneNumber);


        }
        
        public static bool IsSimInBusyList(Operator opt)
        {
            bool isInList;
           
            lock (busyLocker)
            {
                
                // True if any busy card has this operator; one busy Mobilis card makes the Mobilis
                // check wait instead of answering No.
                if (BusySims.Where(u => u.SimOperator == opt).Any())
                {
                    isInList = true;
                }
                else
                {
                    isInList = false;
                }
                
            }

            return isInList;
        }
        #endregion



        //this Functions for manage tha djezzy and djezzy carte

        public static void MoveSimFromDjezzysToDjezzyCartes(string simNumber)
        {
            // Only a free card can switch, since a busy Djezzy card is not in Djezzys and is
            // reported as not available. Lock order is SimsLockerDjezzy, then
            // SimsLockerDjezzyCarte.
            lock (SimsLockerDjezzy)
            {
                if (Djezzys.Where(x => x.PhoneNumber == simNumber).Any())
                {
                    // SingleOrDefault throws if two free Djezzy cards share this number.
                    var djezzy = Djezzys.Where(x => x.PhoneNumber == simNumber).SingleOrDefault();
                    Djezzys.Remove(djezzy);
                    lock (SimsLockerDjezzyCarte)
                    {


                        // The card joins both the free card-mode list and the card-mode roster; no
                        // CheckOrderDjezzy call follows, so queued offers wait for the next event.
                        DjezzyCartes.Add(djezzy);
                        DjezzyCartesList.Add(djezzy);

                    }
                }
                else
                {
                    Console.WriteLine("Sim Not Available");
                }
            }



            Console.WriteLine("simchanged to djezzycartelist");

        }

        public static void MoveSimFromDjezzyCartesToDjezzys(string simNumber) 
        {
            // A busy card in card mode is only dropped from DjezzyCartesList, so EndOfServe later
            // sends it to Djezzys. A free one is also taken out of DjezzyCartes and passed to
            // AddSimToWork.
            Djezzy movedDjezzy = null;
            lock (SimsLockerDjezzyCarte)
            {
                if (DjezzyCartesList.Where(x => x.PhoneNumber == simNumber).Any())
                {
                    var djezzy = DjezzyCartesList.Where(x => x.PhoneNumber == simNumber).SingleOrDefault();
                    
                    DjezzyCartesList.Remove(djezzy);
                    lock (SimsLockerDjezzyCarte)
                    {
                        // Example: a free card-mode card is found here, removed and moved. A busy
                        // one is not in DjezzyCartes, so movedDjezzy stays null.
                        if (DjezzyCartes.Where(x => x.PhoneNumber == simNumber).Any())
                        {
                            DjezzyCartes.Remove(djezzy);
                            DjezzyCartesList.Remove(djezzy);
                            movedDjezzy = djezzy;
                        }
                        
                    }
                }
                else
                {
                    Console.WriteLine("Sim Not Available");
                }
            }

            if (movedDjezzy != null)
            {
                // Added after the card-mode lock is released, and waiting offers are checked.
                AddSimToWork(movedDjezzy);
            }

            Console.WriteLine("simchanged to djezzycartelist");
        }


        #endregion

    }
}
