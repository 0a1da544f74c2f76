/*
 * Wraps one modem-attached SIM: a factory builds an operator-specific subclass around its own
 * SerialPort, and the base class supplies the locked send-and-read routine for AT commands plus
 * the reporting done when an order ends or the network drops. Subclasses build their order
 * handlers and balance queries on SendATGetResponse and parse the cleaned text it returns. Each
 * exchange opens and closes the port while holding SerialLocker, so threads sharing a SIM take
 * turns on its modem. BalanceD and NetworkAvailable are shared state: balance queries write them,
 * and order handlers and the retry loop read them. EndOfServe reports an order to the server and
 * then hands the SIM back to OperationManager.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace SimServerApp.Tools
{
    /// <summary>
    /// Holds the shared identity, balance and serial-port state for one SIM. Concrete operators add
    /// the USSD sequences through the abstract members.
    /// </summary>
    public abstract class BasedSim : IBasedSIM
    {
        /// <summary>
        /// Starts true. A balance query that gives up after its retries sets it to false.
        /// RetryToConnectToNetwork polls until a successful balance read makes it true again.
        /// </summary>
        public bool NetworkAvailable = true;
        /// <summary>
        /// Appended to every command written to the port and used to separate lines in log output.
        /// </summary>
        public static readonly string nl = Environment.NewLine;
        public Operator SimOperator;
        public string Cgn;
        public string PhoneNumber;
        public string Port;
        public string Pin;
        /// <summary>
        /// Last successfully parsed balance. Order handlers read it as the "old" balance, so it is
        /// only as current as the last balance query.
        /// </summary>
        public double BalanceD;
        /// <summary>
        /// Filled by SetNewBalance for one operator only. The other subclasses are not asked for a
        /// second balance.
        /// </summary>
        public double BalanceTwo;
        public double GlobalBalance;
        /// <summary>
        /// Used as the retry limit in balance queries. With the default of 2, a query gives up once
        /// its attempt counter passes 2, that is after three failed attempts.
        /// </summary>
        public int NumberOfTries = 2;

        /// <summary>
        /// Used as a 100 ms pause between reads in SendATGetResponse. AutoeventSetter can signal it
        /// to end a pending wait early.
        /// </summary>
        public AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        public SerialPort _SerialPort;

        public string SetSimForUssd = "AT+CUSD=1" + Environment.NewLine;
        public string SetUssdType = "AT+CUSD=1,\"*" ;

        /// <summary>
        /// Guards every port exchange. C# lock is reentrant on the same thread, so a subclass can
        /// hold it across several SendATGetResponse calls without deadlocking.
        /// </summary>
        public object SerialLocker = new object();
        /// <summary>
        /// Entry point for an order. The numbered variants handle the individual order types.
        /// </summary>
        public abstract void Orderhandler(Offer offer);
        public abstract void Orderhandler1(Offer offer);
        public abstract void Orderhandler2(Offer offer);
        public abstract void Orderhandler3(Offer offer);
        /// <summary>
        /// Returns a Balance whose OperationSuccess tells whether CurrentBalance was actually read.
        /// SetNewBalance and RetryToConnectToNetwork depend on that flag and expect a non-null
        /// result.
        /// </summary>
        public abstract Balance ReturnBalance();
        public abstract Balance ReturnBalanceTwo();
        public abstract void RechargeByCard(Operations.ChargeCarteToSimServer chargeCarteToSimServer);

        /// <summary>
        /// Maps each of the four Operator values to its subclass and fills the identity fields
        /// through an object initializer. Each instance gets a new SerialPort on portName, which is
        /// not opened here. Any other operator value is logged and yields null, so callers must
        /// check the result.
        /// </summary>
        public static BasedSim GetInstance(Operator simoperator, string portName, string cgn, string phoneNumber, string pin)
        {
            if (simoperator == Operator.Ooredoo)
            {
                return new Ooredoo()
                {
                    SimOperator = Operator.Ooredoo,
                    Port = portName,
                    Cgn = cgn,
                    PhoneNumber = phoneNumber,
                    Pin = pin,
                    _SerialPort = new SerialPort(portName)
                };
            }
            else if (simoperator == Operator.Mobilis)
            {
                return new Mobilis()
                {
                    SimOperator = Operator.Mobilis,
                    Port = portName,
                    Cgn = cgn,
                    PhoneNumber = phoneNumber,
                    Pin = pin,
                    _SerialPort = new SerialPort(portName)
                };
            }
            else if (simoperator == Operator.Djezzy)
            {
                return new Djezzy()
                {
                    SimOperator = Operator.Djezzy,
                    Port = portName,
                    Cgn = cgn,
                    PhoneNumber = phoneNumber,
                    Pin = pin,
                    _SerialPort = new SerialPort(portName)
                };
            }
            else if (simoperator == Operator.Pix)
            {
                return new Pix()
                {
                    SimOperator = Operator.Pix,
                    Port = portName,
                    Cgn = cgn,
                    PhoneNumber = phoneNumber,
                    Pin = pin,
                    _SerialPort = new SerialPort(portName)
                };
            }
            else
            {
                Console.WriteLine("error operator is invalid");
                return null;
            }
        }

        public void SetNewBalance()
        {
            // The first balance is read for every operator. The second read is guarded because at
            // least one subclass throws NotSupportedException from ReturnBalanceTwo.
            BalanceD = ReturnBalance().CurrentBalance;
            if (SimOperator == Operator.Ooredoo)
            {
                BalanceTwo = ReturnBalanceTwo().CurrentBalance;
            }
        }

        public void UpdateBalanceInTheUI()
        {
            UniversalScript.dashBoard.UpdateSimbalanceinvoker(this);
        }
        public void UpdateBalanceInTheUITwo()
        {
            UniversalScript.dashBoard.UpdateSimbalanceinvokerTwo(this);
        }


        /// <summary>
        /// Order0 results carry text, the offer list, so they go out as SendListOfOffersToServer.
        /// Every other order type is sent as a report carrying its status.
        /// OperationManager.EndOfServe is called only after SendData returns, so the SIM is
        /// released after its result has been handed to the network layer.
        /// </summary>
        public void EndOfServe(Offer offer)
        {
            if (offer.orderType == OrderType.Order0)
            {
                Operations.SendListOfOffersToServer sendListOfOffersToServer = new Operations.SendListOfOffersToServer();
                sendListOfOffersToServer.SessionInfo = UniversalScript.sessionInfo;
                sendListOfOffersToServer.offer = offer;
                Console.WriteLine("NetWorkScript.SendData(sendListOfOffersToServer);");
                NetWorkScript.SendData(sendListOfOffersToServer);
            }
            else
            {
                Operations.SendReportToServer sendReportToServer = new Operations.SendReportToServer();
                sendReportToServer.SessionInfo = UniversalScript.sessionInfo;
                sendReportToServer.offer = offer;
                Console.WriteLine("NetWorkScript.SendData(sendReportToServer);");
                NetWorkScript.SendData(sendReportToServer);

            }      
            Console.WriteLine("OperationManager.EndOfServe(this);");
            OperationManager.EndOfServe(this);
        }

        /// <summary>
        /// Blocks the calling thread until the SIM answers again. It first tells the server the SIM
        /// is unavailable, then tries a balance read every 30 seconds, and finally re-adds the SIM
        /// to the work pool and marks it available. If NetworkAvailable is already true on entry,
        /// the loop is skipped and the SIM is re-added at once.
        /// </summary>
        public void RetryToConnectToNetwork()
        {
            Operations.MarkSimAsNotAvailable markSimAsNotAvailable = new Operations.MarkSimAsNotAvailable();
            markSimAsNotAvailable.SessionInfo = UniversalScript.sessionInfo;
            markSimAsNotAvailable.SimNumber = PhoneNumber;
            NetWorkScript.SendData(markSimAsNotAvailable);
            Console.WriteLine("SIM marked as not available" + PhoneNumber);

            while (NetworkAvailable == false)
            {
                // Nothing else holds this new event, so WaitOne simply runs to its 30 000 ms
                // timeout, which acts as a fixed delay between attempts.
                using (AutoResetEvent autoreset = new AutoResetEvent(false))
                    autoreset.WaitOne(30000);

                // Each call may itself retry several times before reporting failure, so one pass
                // of this loop can last well over 30 seconds.
                Balance balance = ReturnBalance();

                if (balance.OperationSuccess == true)
                {
                    Console.WriteLine("balance comes true for sim" + PhoneNumber);
                    NetworkAvailable = true;
                }
            }
            // The SIM goes back into the pool before the server is told it is available again.
            OperationManager.AddSimToWork(this);

            Operations.MarkSimAsAvailable markSimAsAvailable = new Operations.MarkSimAsAvailable();
            markSimAsAvailable.SessionInfo = UniversalScript.sessionInfo;
            markSimAsAvailable.SimNumber = PhoneNumber;
            NetWorkScript.SendData(markSimAsAvailable);
            Console.WriteLine("SIM marked as available" + PhoneNumber);
        }

        /// <summary>
        /// Sends one AT command and optionally collects the reply. With getReponseOrNot false, the
        /// port is closed right after the write and "" is returned without reading. Otherwise the
        /// loop polls until a terminator appears or 10 seconds pass, and the text is then cleaned
        /// by AtCommandResponseTreatment. Any exception or a null cleaned result yields "", which
        /// callers treat as failure.
        /// </summary>
        public string SendATGetResponse(string dataTosend, bool getReponseOrNot = true)
        {
            lock (SerialLocker) //=========================== LOCK
            {
                try
                {
                    // Port settings are reapplied on every call before opening. The 30-second
                    // timeouts bound Write. ReadExisting does not wait for data, so the 10-second
                    // check below is what limits reading.
                    _SerialPort.DataBits = 8;
                    _SerialPort.WriteTimeout = 30000;
                    _SerialPort.ReadTimeout = 30000;
                    _SerialPort.RtsEnable = true;
                    _SerialPort.DtrEnable = true;

                    if (Encoding.Unicode.GetBytes(dataTosend).Length > -1)
                    {
                        try
                        {
                            // Reopening for each command and discarding both buffers stops
                            // leftover bytes from an earlier exchange being read as part of this
                            // reply.
                            if (_SerialPort.IsOpen)
                                _SerialPort.Close();
                            _SerialPort.Open();
                            _SerialPort.DiscardInBuffer();
                            _SerialPort.DiscardOutBuffer();

                            Console.WriteLine("data to send over PORT:" + nl + dataTosend);
                            _SerialPort.Write(dataTosend + nl);
                            DateTime startTime = DateTime.Now;
                            Console.WriteLine(startTime.ToString("dddd/MMMM/yyyy HH:mm:ss"));
                            string response = string.Empty;
                            if (getReponseOrNot == true)
                            {
                                while (true)
                                {
                                    // Output is accumulated across polls, so a reply split over
                                    // several reads is still matched as a whole.
                                    string Data = _SerialPort.ReadExisting();
                                    response += Data;
                                    // Whenever the sent command's text shows up in the buffer, the
                                    // buffer is passed through AtCommand.DataCleaner with that
                                    // command before the terminator checks run.
                                    if (response.Contains(dataTosend))
                                    {
                                        response = AtCommand.DataCleaner(dataTosend, response);
                                    }
                                    // Reading stops when either of the two terminator patterns
                                    // appears anywhere in the accumulated text.
                                    if (response.Contains("\",72"))
                                    {
                                        Console.WriteLine("response end by 72 " + (DateTime.Now - startTime).TotalSeconds.ToString());
                                        break;
                                    }

                                    if (response.Contains("\",15"))
                                    {

                                        Console.WriteLine("response end by 15 " + (DateTime.Now - startTime).TotalSeconds.ToString());

                                        Console.WriteLine(response);
                                        break;
                                    }

                                    // A reply that never contains a terminator is still processed
                                    // after 10 seconds, using whatever text arrived so far.
                                    if ((DateTime.Now - startTime).TotalSeconds > 10)
                                    {
                                        Console.WriteLine("time out 10 seconds");
                                        break;
                                    }
                                    autoResetEvent.WaitOne(100);
                                }

                                Console.WriteLine("raw data:" + nl + response);
                                string x = response;
                                x = dataTosend + x;         // adding the original send data to compare with it 
                                x = this.AtCommandResponseTreatment(dataTosend, x);
                                // A null from the cleaning steps is turned into "", so callers
                                // need only check for an empty string.
                                if (x == null)
                                {
                                    Console.WriteLine("treated data from modem is NUUUUUUUUUUUUUUUUUUUUUUUUL");
                                    _SerialPort.DiscardInBuffer();
                                    _SerialPort.DiscardOutBuffer();
                                    if (_SerialPort.IsOpen)
                                        _SerialPort.Close();
                                    return string.Empty;
                                }
                                Console.WriteLine("************************************************************" + nl);
                                Console.WriteLine("TREATED DATA FROM MODEM:" + nl + x + nl);
                                Console.WriteLine("************************************************************");

                                _SerialPort.DiscardInBuffer();
                                _SerialPort.DiscardOutBuffer();
                                if (_SerialPort.IsOpen)
                                    _SerialPort.Close();

                                return x;
                            }
                            else
                            {
                                // Fire-and-forget commands, such as the session cancels sent by
                                // subclasses, take this branch.
                                _SerialPort.Close();
                                return string.Empty;
                            }

                        }
                        catch (Exception ex)
                        {
                            _SerialPort.Close();
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA " + ex.ToString());
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");
                            Console.WriteLine("ATATAZTATATATATATATATATATATATATATATATATATATATA ");

                            return string.Empty;
                        }
                    }
                    else
                    {
                        Console.WriteLine(" at event eroooooooooooooooooooooooooooooooooooooor");
                        return string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("send at get reponse error " + ex.ToString());
                    return string.Empty;
                }
            }//===================================== LOCK
        }

        /// <summary>
        /// Handler meant for SerialPort.DataReceived. It waits 500 ms, then unsubscribes itself so
        /// it runs once per subscription, and then signals autoResetEvent to wake a waiting read
        /// loop.
        /// </summary>
        public void AutoeventSetter(object sender, SerialDataReceivedEventArgs e)
        {
            Thread.Sleep(500);
            _SerialPort.DataReceived -= new SerialDataReceivedEventHandler(AutoeventSetter);
            autoResetEvent.Set();
        }

        /// <summary>
        /// Three AtCommand steps run in sequence, each taking the previous output.
        /// SendATGetResponse checks the final result for null.
        /// </summary>
        public string AtCommandResponseTreatment(string sentData, string incomingData)
        {
            string erase = AtCommand.DataCleaner(sentData, incomingData);
            erase = AtCommand.MSpaceRemover(erase);
            erase = AtCommand.MUssdHumanReadable(erase);
            return erase;
        }
    }
}
