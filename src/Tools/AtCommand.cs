/*
 * Scans the serial ports for GSM modems and records each modem's IMEI, operator and phone number.
 * It uses AT commands, then either a USSD request or a reply SMS depending on the operator.
 * Scanner runs on a worker thread started by ScanForm: it fills the shared sims list, writes it as
 * XML to pathForSims, then calls back into the form to show the result. The simParser helpers turn
 * raw modem replies into plain text: MSpaceRemover and DataCleaner strip noise, MUssdHumanReadable
 * picks the GSM or UCS-2 part of a USSD reply, and the number parsers cut the number out of it.
 * Each Scanner call starts with an empty sims list and an empty IMEI record, so nothing carries
 * over from an earlier scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace SimServerApp.Tools
{
    public static class AtCommand
    {
        /// <summary>
        /// Set by Scanner from its thread argument and used at the end of the scan to hand the
        /// results to that form.
        /// </summary>
        public static ScanForm ScanForm1;
        /// <summary>
        /// Shared result list for the current scan; Scanner replaces it at the start of every run
        /// before any port is read.
        /// </summary>
        static List<SIMNotReady> sims = new List<SIMNotReady>();
        /// <summary>
        /// Both files sit in the user's ApplicationData folder; Scanner writes pathForSims, and
        /// ScanForm reads it back and writes the chosen sims to pathForActiveSims.
        /// </summary>
        public static readonly string pathForSims = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\NotActivesims.xml";
        public static readonly string pathForActiveSims = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Activesims.xml";

        /// <summary>
        /// Used by MExtractUcs2FromNonCusdBeginning as the two-character pair that marks the start
        /// of a line when walking back through a reply.
        /// </summary>
        static readonly string nl = Environment.NewLine;

        /// <summary>
        /// Runs on the thread started by ScanForm.scanButton_Click, so every modem wait below
        /// blocks that worker thread and not the UI. The argument must be a ScanForm, or the cast
        /// throws before any port is touched.
        /// </summary>
        public static void Scanner(object scanForm)
        {
            ScanForm1 = (ScanForm)scanForm;
            sims = new List<SIMNotReady>();

            Console.WriteLine("path" + pathForSims);
            string eol = System.Environment.NewLine;
            // Character code 26 ends the message body of a text-mode AT+CMGS command, which the
            // Ooredoo branch relies on to send its SMS.
            string ESC = char.ConvertFromUtf32(26);
            // Each IMEI is appended with a trailing ";", for example "111;222;", so a Contains
            // check on "IMEI;" cannot match part of a longer IMEI.
            String seenImeis = string.Empty;
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                Console.WriteLine("foreach loop started ");
                // One SerialPort object per port name, reused by every try on that port and
                // disposed after the retry loop.
                SerialPort serialPort = new SerialPort(port);
                if (serialPort.PortName == "COM1")
                {
                    Console.WriteLine("COM1skeped");
                }
                else
                {
                    // The 30 second timeouts apply to Write; ReadExisting returns at once with
                    // whatever has arrived, so the Sleep calls below set how long each reply can
                    // take.
                    serialPort.DataBits = 8;
                    serialPort.WriteTimeout = 30000;
                    serialPort.ReadTimeout = 30000;
                    serialPort.RtsEnable = true;
                    serialPort.DtrEnable = true;
                    // Up to three tries per port, but several failure paths add an extra i++
                    // before the loop's own increment, so such a failure uses up two tries.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {




                            Console.WriteLine("try loop " + i);
                            // A try can end with the port still open (an unknown operator, a
                            // non-OK SMS listing or an exception), so it is closed here before
                            // reopening.
                            if (serialPort.IsOpen) { serialPort.Close(); }
                            serialPort.Open();
                            Console.WriteLine("serial port opened for" + port);
                            serialPort.Write("AT+CGSN" + eol);
                            // Gives the modem one second to answer before ReadExisting collects
                            // whatever text has arrived.
                            System.Threading.Thread.Sleep(1000);
                            string tempCgn;
                            String reply = serialPort.ReadExisting();
                            // Strips the "OK" status and the echoed command, then all whitespace,
                            // so a reply like "AT+CGSN\r\n123456789012345\r\n\r\nOK\r\n" becomes
                            // "123456789012345".
                            reply = DataCleaner("OK", reply);
                            reply = DataCleaner("AT+CGSN", reply);
                            reply = MSpaceRemover(reply);
                            Console.WriteLine(reply);

                            // Compared after cleaning, so it only matches a reply that held
                            // nothing but the ERROR status and whitespace.
                            if (reply == "ERROR")
                            {

                                Console.WriteLine("incoming data is error");
                                if (serialPort.IsOpen) { serialPort.Close(); }
                                continue;
                            }
                            // Anything other than all digits, or an empty reply, counts as a
                            // failed try.
                            if (reply.Length == 0 || !reply.All(c => c >= '0' && c <= '9'))
                            //Veifying if data obtained is numbers
                            {


                                Console.WriteLine("incomingdata are not numbers");
                                if (serialPort.IsOpen) { serialPort.Close(); }
                                continue;

                            }

                            // seenImeis holds the IMEIs already seen, each ending with ";". A
                            // modem showing on two ports is added once, and i = 3 ends the retries
                            // for this port.
                            if (seenImeis.Contains(reply + ";"))
                            {
                                // Setting i to 3 and continuing makes the loop's i++ reach 4,
                                // which ends the tries for this port. After a successful add the
                                // loop also comes back here on its next try, because the same IMEI
                                // is read again.
                                i = 3;

                                Console.WriteLine("port  already added skepp for the next one");
                                if (serialPort.IsOpen) { serialPort.Close(); }
                                continue ;
                            }
                            // Kept with the ";" until the SIM is accepted, so a port that fails
                            // later is not recorded in seenImeis and a later port with the same
                            // IMEI can still be tried.
                            tempCgn = reply + ";";
                            Console.WriteLine("tempcgn formation: " + tempCgn);

                            // AT+COPS? asks the modem which network it is registered on; the raw
                            // reply is matched below against each operator's name in three casings
                            // or its numeric code.
                            serialPort.Write("AT+COPS?" + eol);
                            System.Threading.Thread.Sleep(1000);
                            reply = serialPort.ReadExisting();
                            if (reply.Contains("djezzy") || reply.Contains("Djezzy") || reply.Contains("DJEZZY")
                                || reply.Contains("60302"))

                            //Filtering data of djezzy 

                            {
                                Console.WriteLine("Djezzy SIM Card phoned");

                                // The first command turns on USSD result reporting, then the USSD
                                // request is sent with coding scheme 15; the five second sleep
                                // waits for the network's answer.
                                serialPort.Write("AT+CUSD=1" + eol);
                                serialPort.Write("AT+CUSD=1,\"*733#\",15" + eol);

                                Console.WriteLine("ussd to check number sent");
                                System.Threading.Thread.Sleep(5000);
                                reply = serialPort.ReadExisting();
                                Console.WriteLine("Row data: " + reply);
                                // The echoed request is removed before whitespace is stripped so
                                // its own quotes and ",15" cannot be mistaken for the answer's
                                // markers.
                                reply = DataCleaner("AT+CUSD=1,\"*733#\",15", reply);

                                reply = MSpaceRemover(reply);

                                reply = MUssdHumanReadable(reply);
                                Console.WriteLine("treated data: " + reply);
                                // Takes the 9 digits after the first "213" and puts "0" in front,
                                // for example "...213551234567..." becomes "0551234567". With no
                                // "213" the result is null.
                                reply = MGetDjezzyNumber(reply);
                                Console.WriteLine("this is the number " + reply);

                                if (reply != null)
                                {
                                    seenImeis += tempCgn;
                                    // The trailing ";" is kept in seenImeis for the duplicate
                                    // check and removed for the stored IMEI.
                                    tempCgn = tempCgn.Remove(tempCgn.Length - 1, 1);
                                   
                                    Console.WriteLine("temp cgn added to the list");
                                    // Built from the operator, the port name, the IMEI without its
                                    // ";" and the parsed number.
                                    SIMNotReady simworker = new SIMNotReady(Operator.Djezzy, port, tempCgn, reply);
                                    sims.Add(simworker);
                                    if (serialPort.IsOpen) { serialPort.Close(); }
                                    // Does not set i to 3, so when tries remain the next one
                                    // reopens the port, finds the IMEI in seenImeis and ends the
                                    // loop there.
                                    continue;


                                }
                                else
                                {
                                    // Together with the loop's own increment this uses two tries,
                                    // so a port that fails at i = 0 gets one more try at i = 2.
                                    i++;

                                    Console.WriteLine("incoming data is null");
                                    if (serialPort.IsOpen) { serialPort.Close(); }
                                    continue;
                                }


                            }
                            else if (reply.Contains("ooredoo") || reply.Contains("Ooredoo") || reply.Contains("OOREDOO")
                                || reply.Contains("60303"))
                            //filter data of ooredoo
                            {

                                Console.WriteLine("Ooredoo SIM Card phoned");


                                // A plain AT first, then both buffers are discarded after each
                                // step, so each ReadExisting holds only the reply to the command
                                // just sent.
                                serialPort.Write("AT" + eol);
                                System.Threading.Thread.Sleep(1000);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine(reply);

                                // Selects the SIM card as the store for reading, writing and
                                // receiving messages, so the delete and list commands below act on
                                // the SIM.
                                serialPort.Write("AT+CPMS=\"SM\",\"SM\",\"SM\"" + eol);
                                System.Threading.Thread.Sleep(1000);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine(reply);

                                // AT+CMGD=1,4 deletes every stored message, so the later unread
                                // listing only holds the operator's reply to this request.
                                serialPort.Write("AT+CMGD=1,4" + eol);
                                System.Threading.Thread.Sleep(1000);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine(reply);

                                serialPort.Write("AT+CMGF=1" + eol);
                                System.Threading.Thread.Sleep(500);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine(reply);

                                // AT+CMGS starts a text message to "333"; the body "Num" is closed
                                // with code 26, and the ten second sleep waits for the reply SMS
                                // to arrive.
                                serialPort.Write("AT+CMGS=\"333\"" + eol);
                                System.Threading.Thread.Sleep(100);
                                serialPort.Write("Num" + ESC);
                                System.Threading.Thread.Sleep(10000);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine(reply);

                             

                                // Lists unread messages in text mode; the reply is read after one
                                // second.
                                serialPort.Write("AT+CMGL=\"REC UNREAD\"" + eol);

                                Console.WriteLine("Num message sent");
                                System.Threading.Thread.Sleep(1000);
                                reply = serialPort.ReadExisting();
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                Console.WriteLine("next is data from sms");
                                Console.WriteLine(reply);
                                Console.WriteLine("last was data from sms");
                                // Clears the SIM's messages again before parsing, so the next scan
                                // starts with an empty store.
                                serialPort.Write("AT+CMGD=1,4" + eol);
                                if (reply.Contains("OK"))
                                {
                                    reply = MSpaceRemover(reply);
                                    reply = MGetOoredooNumber(reply);
                                    Console.WriteLine("this is the number " + reply);
                                    // A valid number is exactly ten digits; anything else, such as
                                    // the parser's output when the marker text is missing, counts
                                    // as a failed try.
                                    if (reply.Length != 10 || !reply.All(c => c >= '0' && c <= '9'))
                                    {

                                        i++;
                                        Console.WriteLine("incoming data is null");
                                        if (serialPort.IsOpen) { serialPort.Close(); }
                                        continue;
                                    }
                                    seenImeis += tempCgn;
                                    tempCgn = tempCgn.Remove(tempCgn.Length - 1, 1);
                                    Console.WriteLine("temp cgn added to the list");
                                    SIMNotReady simworker = new SIMNotReady(Operator.Ooredoo, port, tempCgn, reply);
                                    sims.Add(simworker);
                                    Console.WriteLine("simworker added");

                                    if (serialPort.IsOpen) { serialPort.Close(); }
                                    continue;
                                }
                                else {
                                    // A listing without "OK" falls through to the loop's own
                                    // increment too, costing two tries, and leaves the port open
                                    // for the next try to close.
                                    i++;
                                }







                            }
                            else if (reply.Contains("mobilis") || reply.Contains("Mobilis") || reply.Contains("MOBILIS")||
                                reply.Contains("60301"))
                            //filter data of mobilis
                            {
                                Console.WriteLine("Mobilis SIM Card phoned");
                                serialPort.Write("AT+CUSD=1" + eol);
                                serialPort.Write("AT+CUSD=1,\"*101#\",15" + eol);

                                Console.WriteLine("ussd to check number sent");
                                System.Threading.Thread.Sleep(5000);
                                reply = serialPort.ReadExisting();
                                Console.WriteLine("in data in the next line: pure, human readable, number");
                                Console.WriteLine("pure begin");
                                Console.WriteLine(reply);
                                Console.WriteLine("pure end");

                                // The Mobilis branch sends a different USSD code but decodes and
                                // parses the reply the same way as the Djezzy branch, using the
                                // same "213" number parser.
                                reply = DataCleaner("AT+CUSD=1,\"*101#\",15", reply);

                                reply = MSpaceRemover(reply);

                                reply = MUssdHumanReadable(reply);
                                Console.WriteLine("human begin");
                                Console.WriteLine(reply);
                                Console.WriteLine("human end +++ next get number");
                                reply = MGetDjezzyNumber(reply);
                                Console.WriteLine("this is the number " + reply);

                                if (reply != null)
                                {
                                    seenImeis += tempCgn;
                                    tempCgn = tempCgn.Remove(tempCgn.Length - 1, 1);
                                    Console.WriteLine("temp cgn added to the list");

                                    // Sent only once a number has been found; its reply is decoded
                                    // the same way and written to the console.
                                    serialPort.Write("AT+CUSD=1,\"*222#\",15" + eol);
                                    System.Threading.Thread.Sleep(5000);
                                    string mzadrep = serialPort.ReadExisting();

                                    Console.WriteLine("pure bigin");
                                    Console.WriteLine(mzadrep);
                                    Console.WriteLine("pure end");
                                    mzadrep = DataCleaner("AT+CUSD=1,\"*222#\",15", mzadrep);
                                    Console.WriteLine("after data cleaner: " + mzadrep);
                                    mzadrep = MSpaceRemover(mzadrep);
                                    Console.WriteLine("after mspace remover: " + mzadrep);
                                    mzadrep = MUssdHumanReadable(mzadrep);

                                    Console.WriteLine("Human Readable:" + mzadrep);

                                    // Only a number beginning "0660" is stored as Mobilis; any
                                    // other number from this branch, such as "0550000000", is
                                    // stored as Pix.
                                    SIMNotReady simworker;
                                    //if (0660 mobilis, 0770 ooredoo/ 0550 DJEZZY)
                                    if (reply.StartsWith("0660"))
                                    {
                                        simworker = new SIMNotReady(Operator.Mobilis, port, tempCgn, reply);

                                    }
                                    else
                                    {
                                        simworker = new SIMNotReady(Operator.Pix, port, tempCgn, reply);

                                    }



                                    sims.Add(simworker);
                                    Console.WriteLine("simworker added");
                                    if (serialPort.IsOpen) { serialPort.Close(); }
                                    continue;


                                }
                                else
                                {
                                    i++;

                                    Console.WriteLine("incoming data is null");
                                    if (serialPort.IsOpen) { serialPort.Close(); }
                                    continue;
                                }
                            }
                            else
                            {

                            }

                        }
                        catch (Exception e)

                        {
                            // An exception from any step, such as a port that cannot be opened,
                            // uses two tries: a port failing at i = 0 is tried again at i = 2 and
                            // then given up.
                            i++;
                        }
                    }

                }
                // Closes the port whatever the last try left, so later scans and the SIMs can open it.
                serialPort.Dispose();



            }

            //serialization of the list sims 


            if (File.Exists(pathForSims)) {
                // The old file is removed first so the new list fully replaces it; an empty scan
                // writes an empty list.
                File.Delete(pathForSims);

            }
            Serializer.SerialiseToFile(sims, pathForSims);

            string serialisedSims = Serializer.SerialiseToString(sims);
            Console.WriteLine(serialisedSims);
            Console.WriteLine("Scan end");
            // DisplayScannedSims reads pathForSims back, so this call must come after the file is
            // written.
            ScanForm1.DisplayScannedSims();
        }
        #region simParser
        /// <summary>
        /// Returns the text between the first firstWord and the first lastWord, for example
        /// "+CUSD:0,\"abc\",15" with ",\"" and "\",15" gives "abc". A null text gives null; a
        /// missing marker, or a lastWord found before the start, makes Substring throw, which is
        /// caught and also gives null.
        /// </summary>
        public static string MSubstringFromTo(string text, string firstWord, string lastWord)
        {
            try
            {

                if (text != null)
                {
                    return text.Substring(text.IndexOf(firstWord) + firstWord.Length, text.IndexOf(lastWord) - (text.IndexOf(firstWord) + firstWord.Length));
                }
                else
                {

                    return null;
                }


            }
            catch (Exception e)
            {
                Console.WriteLine("Msubstring ERROR   " + e.ToString());
                return null;
            }

        }
        //for cleaning useless data from imcoming data expl: incomingData.Replace("wordtoremove", String.Emptty);
        public static string DataCleaner(string wordToRemove, string data)
        {
            try
            {
                data = data.Replace(wordToRemove, String.Empty);
                return data;

            }
            catch
            {
                return data;
            }


        }

        // convert ucs 2 to common data used in strings
        public static string MConvertUcs2ToString(string usc2)
        { //Removing space from string   
            usc2 = usc2.Replace(" ", "");
            int utf16len = usc2.Length / 2;
            byte[] utf16 = new byte[utf16len];
            //Character by character conversion of string    
            using (System.IO.StringReader reader = new System.IO.StringReader(usc2))
            {
                for (int i = 0; i < utf16len; ++i)
                    //Converting string to byte and than byte array to character char[]  
                    utf16[i] = Convert.ToByte(new string(new char[] { (char)reader.Read(), (char)reader.Read() }), 16);
            }

            //Constructing the converted string from character array     
            usc2 = System.Text.Encoding.BigEndianUnicode.GetString(utf16, 0, utf16.Length);
            return usc2;
        }

        /// <summary>
        /// /cleaning data _+to extract usc2 data from ussdmessage
        /// </summary>
        /// <param name="ussdMessage"></param>
        /// <returns></returns>
        public static string MExtractUcs2FromString(string ussdMessage)
        {
            // Takes the quoted text before the ",72" coding scheme marker; gives null when either
            // marker is missing.
            ussdMessage = MSubstringFromTo(ussdMessage, ",\"", "\",72");
            return ussdMessage;
        }
        /// <summary>
        /// /cleaning data _+to extract gsm7 data from ussdmessage
        /// </summary>
        /// <param name="ussdMessage"></param>
        /// <returns></returns>
        public static string MExtractGsmFromString(string ussdMessage)
        {
            // Same cut as the UCS-2 version but ending at the ",15" marker, and the text is
            // returned without any further decoding.
            ussdMessage = MSubstringFromTo(ussdMessage, ",\"", "\",15");
            return ussdMessage;
        }
        /// <summary>
        /// Called only when the text contains "\",72". It walks back from that marker until the two
        /// characters before and at i equal nl, or i reaches 0. When the pair is found, its last
        /// character is kept at the start of the result. The marker must not be at index 0, or the
        /// first pair read is out of range.
        /// </summary>
        public static string MExtractUcs2FromNonCusdBeginning(string ussdMessage)
        {

            int position = ussdMessage.IndexOf("\",72");
            int i = position;

            string testpair = ussdMessage[i - 1].ToString() + ussdMessage[i].ToString();
            while (testpair != nl)
            {
                i--;
                if (i == 0) { break; }
                testpair = ussdMessage[i - 1].ToString() + ussdMessage[i].ToString();
            }
            ussdMessage = ussdMessage.Substring(i, position - i);
            return ussdMessage;
        }
        /// <summary>
        /// Never returns null: null input gives an empty string, so callers can use string methods
        /// on the result.
        /// </summary>
        public static string MSpaceRemover(string incomingData)
        {
            if (incomingData != null)
            {
                try
                {
                    incomingData = incomingData.Replace("\n", String.Empty);
                    incomingData = incomingData.Replace("\r", String.Empty);
                    incomingData = incomingData.Replace("\t", String.Empty);
                    incomingData = incomingData.Replace(" ", String.Empty);
                    return incomingData;

                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            else { return string.Empty; }


        }
        /// <summary>
        /// //cleaning data from  _+ xxx and from ucs 2 or from gsm 7 data
        /// </summary>
        /// <param name="ussdNested"></param>
        /// <returns></returns>
        public static string MUssdHumanReadable(string ussdNested)
        {
            if (ussdNested.Contains("\",15") && ussdNested.Contains("+CUSD:"))
            {
                ussdNested = MExtractGsmFromString(ussdNested);

                return ussdNested;
            }
            else if (ussdNested.Contains("\",72") && ussdNested.Contains("+CUSD:"))
            {
                ussdNested = MExtractUcs2FromString(ussdNested);
                ussdNested = MConvertUcs2ToString(ussdNested);
                return ussdNested;
            }
            else if (ussdNested.Contains("\",72") && !ussdNested.Contains("+CUSD:"))
            {
                ussdNested = MExtractUcs2FromNonCusdBeginning(ussdNested);
                ussdNested = MConvertUcs2ToString(ussdNested);

                return ussdNested;
            }
            else
            {
                //if gsm data or ucs_2 data aren't found 


                Console.WriteLine("72 failed data null");
                // This marker text goes on to the number parser, which then finds no "213" and
                // returns null.
                return "72f";
            }


        }
        #endregion
        /// <summary>
        /// methodFormat in name of all number 
        /// </summary>
        /// <param name="incomingData"></param>
        /// <returns></returns>
        public static string MGetDjezzyNumber(string incomingData)
        {
            Console.WriteLine("Get my number invoked");
            Console.WriteLine("datais: " + incomingData);

            incomingData = MSpaceRemover(incomingData);
            if (incomingData.IndexOf("213") < 0)
            {
                return null;
            }
            incomingData = "0" + incomingData.Substring(incomingData.IndexOf("213") + 3, 9);

            return incomingData;

        }
        public static string MGetOoredooNumber(string incomingData)
        {
            Console.WriteLine("Get my number invoked");
            Console.WriteLine("datais: " + incomingData);

            incomingData = MSpaceRemover(incomingData);
            // 26 is the length of the marker text, so the 9 characters read are those right after
            // it, with "0" put in front. When the marker is missing, IndexOf gives -1 and reading
            // starts at position 25 instead of failing.
            incomingData = "0"+ incomingData.Substring(incomingData.IndexOf("formerquevotrenum?roestle0") + 26, 9);

            return incomingData;

        }
    }
}
