/*
 * Decodes framed UDP packets from tracking devices into comma-separated text records and passes
 * them to a message queue. ParseData copies the packet into instance fields, turns each byte into
 * a bit string in udpIn and a hex dump in packetMessage, checks the '[' and ']' framing and the
 * XOR checksum, then reads the command character from byte 4 or, when that byte is not a known
 * command, from byte 7. The command picks one parser; the parsers read the shared fields (udpIn,
 * packetMessage, epSender, sequenceNo, protocolName) and set deviceMessagePriority, so one
 * instance should run one ParseData call at a time. The tables that AddCommands fills in the
 * constructor must be in place before ParseData runs, because dispatch looks commands up in
 * messageCharacters. A record goes to the queue only when it has a non-zero box ID, the device is
 * not listed in FaultyDevices.xml, the command is not 'R' and no IP update was handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using log4net;
using log4net.Config;
using System.Configuration;
using System.Data.SqlClient;
using System.Messaging;
using System.Data;
using System.IO;
using System.Xml.Schema;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace TP_DCL_Application
{
    public partial class ParseMessagesIn35 : ParseMessagesBase, IDisposable
    {
        private string ImageHex;
        /// <summary>
        /// Raw bytes of the packet being parsed; ParseData replaces it on every call.
        /// </summary>
        private byte[] dataInPacket;
        /// <summary>
        /// Sender of the current packet; each record writes its address and port as comm1 and
        /// comm2, and the IP-update branch sends the reply back to it.
        /// </summary>
        private IPEndPoint epSender;
        /// <summary>
        /// Sequence number passed in by the caller, written into each record as seqN.
        /// </summary>
        private long sequenceNo;
        /// <summary>
        /// One base-2 string per packet byte, at the same index as the byte, so parsers address
        /// fields by byte position and join strings to build multi-byte values.
        /// </summary>
        public String[] udpIn;
        /// <summary>
        /// Maps two-character codes to two-character prefixes; filled once in AddCommands.
        /// </summary>
        Dictionary<string, string> dDTCCodes = new Dictionary<string, string>();
        /// <summary>
        /// Read from the DCLIPAddress setting on every ParseData call and used only in the UDP_IN
        /// log line.
        /// </summary>
        string remoteIP;
        /// <summary>
        /// Read from the ProtocolName setting on every ParseData call and written into records as
        /// protocolType.
        /// </summary>
        string protocolName;
        //set bool value to identify ack or response
        private bool isAckOrResponse = false;
        /// <summary>
        /// When true, the queue step at the end of ParseData is skipped; the '#' branch sets it.
        /// </summary>
        private bool isIPUpdate = false;
        public bool IsIPUpdate
        {
            get { return isIPUpdate; }
            set { isIPUpdate = value; }
        }
        /// <summary>
        /// Priority handed to LogMessageInQueue; it starts at Low, the parsers in this file set
        /// VeryLow and every rejected packet sets Lowest.
        /// </summary>
        MessagePriority deviceMessagePriority = System.Messaging.MessagePriority.Low;
        public bool IsAckOrResponse
        {
            get { return isAckOrResponse; }
            set { isAckOrResponse = value; }
        }
        /// <summary>
        /// Hex dump of the packet, two uppercase digits and a space per byte (for example "5B 1E 00
        /// "); invalid-data records carry it, and ParseSendEEPROM cuts its payload out of it by
        /// character offset.
        /// </summary>
        public StringBuilder packetMessage;

        /// <summary>
        /// A new hub is created for every 'R' packet and handed to ParseLiveTracking.
        /// </summary>
        trinetra_HUB objHub;

        /// <summary>
        /// The lookup tables must be built here because ParseData decides how to read a packet with
        /// messageCharacters.ContainsKey.
        /// </summary>
        public ParseMessagesIn35()
        {
            AddCommands();

        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key and dDTCCodes is not cleared first, so this may
        /// run only once per instance.
        /// </summary>
        void AddCommands()
        {
            ////Add the Diagnostic Trouble codes
            dDTCCodes.Add("30", "P0");
            dDTCCodes.Add("31", "P1");
            dDTCCodes.Add("32", "P2");
            dDTCCodes.Add("33", "P3");
            dDTCCodes.Add("34", "C0");
            dDTCCodes.Add("35", "C1");
            dDTCCodes.Add("36", "C2");
            dDTCCodes.Add("37", "C3");
            dDTCCodes.Add("38", "B0");
            dDTCCodes.Add("39", "B1");
            dDTCCodes.Add("41", "B2");
            dDTCCodes.Add("42", "B3");
            dDTCCodes.Add("43", "U0");
            dDTCCodes.Add("44", "U1");
            dDTCCodes.Add("45", "U2");
            dDTCCodes.Add("46", "U3");

            ////Add the flash parameters
            dFlashParameters.Add("I1", "No Of Full Cycles");
            dFlashParameters.Add("I2", "Block Full");
            dFlashParameters.Add("I3", "Flash Full");
            dFlashParameters.Add("I4", "Alarm Block Full");
            dFlashParameters.Add("I5", "Send Parameters");
            dFlashParameters.Add("C1", "1st Block");
            dFlashParameters.Add("C2", "2nd Block");
            dFlashParameters.Add("C3", "3rd Block");
            dFlashParameters.Add("C4", "Alarm Block");
            dFlashParameters.Add("B0", "Block Not Full");
            dFlashParameters.Add("B1", "Block Full");
            dFlashParameters.Add("F0", "Flash Not Full");
            dFlashParameters.Add("F1", "Flash Full");


            // Clearing first lets the command table be rebuilt; a character found here at byte 4
            // selects the short packet layout, and its text becomes the record's msg field.
            messageCharacters.Clear();
            messageCharacters.Add('$', "GPS-001");
            messageCharacters.Add('S', "Sensor-002");
            messageCharacters.Add('D', "Sensor Off with duration-003");
            messageCharacters.Add('s', "Speed-004");
            messageCharacters.Add('G', "Geozone In-005");
            messageCharacters.Add('g', "Geozone Out-006");
            messageCharacters.Add('F', "GeoFence-007");
            messageCharacters.Add('_', "Last Valid GPS-008");
            messageCharacters.Add('I', "Idling-009");
            messageCharacters.Add('L', "Alarm-011");
            messageCharacters.Add('C', "Bad Sensor-013");
            messageCharacters.Add('b', "Harsh Braking-014");
            messageCharacters.Add('B', "Extreme Braking-015");
            messageCharacters.Add('a', "Harsh Acceleration-016");
            messageCharacters.Add('E', "Extreme Acceleration-017");
            messageCharacters.Add('U', "Position Update-018");
            messageCharacters.Add('#', "IPUpdate-019");
            messageCharacters.Add('A', "Acknowledgement-020");
            messageCharacters.Add('N', "Send Box Setup-021");
            messageCharacters.Add('Q', "Send Box Status-022");
            messageCharacters.Add('m', "Battery status-023");
            messageCharacters.Add('i', "Extended Idling-024");
            messageCharacters.Add('R', "LiveTrackingMsg-025");
            messageCharacters.Add('r', "RemoteControlDisarm-026");
            messageCharacters.Add('X', "RemoteControlPanic-027");
            messageCharacters.Add('V', "SendGeoZoneIDs-028");
            messageCharacters.Add('y', "Combined Standard Message-035");
            messageCharacters.Add('j', "Send Fuel Level Parameter-040");
            messageCharacters.Add('H', "Speed with Duration-051");
            messageCharacters.Add('K', "Keep Alive-052");
            messageCharacters.Add('W', "Send EEPROM-053");
            messageCharacters.Add('u', "Send Device Sleep And Wakeup Time-054");
            messageCharacters.Add('z', "Send Extended BoxSetup-055");
            messageCharacters.Add('k', "Send External Module-056");
            messageCharacters.Add('Y', "Send Backup Battery Settings-073");
            messageCharacters.Add('M', "Send All External Sensor Status-074");
            messageCharacters.Add('q', "Send Driver ID and Status-075");
            messageCharacters.Add('T', "Driver Identification-076");
            messageCharacters.Add('&', "Send MDT Message to Server-077");
            messageCharacters.Add('e', "External Sensor Status-078");
            messageCharacters.Add('!', "BioEntry-079");
            messageCharacters.Add('+', "Card Reader-080");
            messageCharacters.Add('l', "Non-Alarm-091");
            messageCharacters.Add('c', "Send Voice Call Info-094");
            messageCharacters.Add('h', "Send Default Dial Number-095");
            messageCharacters.Add('n', "Harsh Corner-096");
            messageCharacters.Add('o', "Send Harsh Thresholds-097");
            messageCharacters.Add('J', "MTD User Login Status to Server-098");
            messageCharacters.Add('*', "Device ACK to Server for Incoming Message-099");
            messageCharacters.Add('O', "RFID Message-100");
            messageCharacters.Add('v', "Crash Data-101");
            messageCharacters.Add('t', "Send Live Track Parameters-104");
            messageCharacters.Add('p', "Send Keep Alive Interval-105");
            messageCharacters.Add('%', "Send All Speed Band Parameter-114");
            messageCharacters.Add('Z', "Status");
            messageCharacters.Add('P', "GPS Ant");
            messageCharacters.Add('f', "Analog Sensor Status");
            messageCharacters.Add('w', "Fuel Change");
            messageCharacters.Add('d', "Key Pad Message");
            messageCharacters.Add('@', "GPRS Location Update-154");
            messageCharacters.Add('^', "Murphy Critical Parameters-175");
            messageCharacters.Add('/', "ADOR_Precicon_III-179");
            messageCharacters.Add('\\', "ADOR_Precicon_R-180");
            messageCharacters.Add('=', "ADOR_Precicon_R_Setting-181");
            messageCharacters.Add('?', "Demo Messages-187");
            messageCharacters.Add('x', "Sensor Extended Alert-188");
        }
        /// <summary>
        /// Errors are logged and not rethrown, so ParseData goes on with whatever part of udpIn and
        /// packetMessage was filled.
        /// </summary>
        private void ParseToStringArray(byte[] dataToBeParsed, ILog log)
        {
            packetMessage = new StringBuilder();
            // The array is sized to the packet so udpIn.Length equals the byte count that the
            // later length checks test.
            udpIn = new String[dataToBeParsed.Length];

            try
            {

                for (int charCount = 0; charCount < dataToBeParsed.Length; charCount++)
                {
                    // Each byte is widened and stored twice: as a bit string that the rest of the
                    // file parses with base 2, and as hex text.
                    uint byteValue = System.Convert.ToUInt16(dataToBeParsed[charCount]);
                    udpIn[charCount] = CommonFunctions.ToBitArray(byteValue);
                    // string.Format builds the format "X2", so byte 0x5B appends "5B" and byte
                    // 0x0A appends "0A".
                    packetMessage.Append(byteValue.ToString((string.Format("X{0}", 2))));
                    packetMessage.Append(" ");
                }

            }

            catch (Exception ex)
            {

                log.Error(ex.Message);

            }

        }

        /// <summary>
        /// XOR of all bytes between the start byte and the checksum byte; 0 when it matches the checksum.
        /// </summary>
        private ushort XorStrings(string[] binaryData, ushort checksumByte)
        {
            ushort calculatedXor = 0;
            // Starting at 1 and stopping before Length - 2 skips the start byte, the checksum byte
            // and the end byte; for 5B 01 02 04 07 5D it XORs 01, 02 and 04 to get 07.
            for (int byteIndex = 1; byteIndex < binaryData.Length - 2; byteIndex++)
            {
                calculatedXor = System.Convert.ToUInt16(calculatedXor ^ System.Convert.ToUInt16(binaryData[byteIndex], 2));
            }

            //checksum 0x40 is sent in place of 0x00, '[' and ']'
            if (checksumByte == 64 && (calculatedXor == 0 || calculatedXor == 91 || calculatedXor == 93))
            {
                return 0;
            }

            // An exact match also gives 0: in the example above, 07 XOR a checksum of 07 is 0.
            if (System.Convert.ToUInt16(calculatedXor ^ checksumByte) == 0)
            {
                return 0;
            }

            // ParseData prints this computed value beside the received checksum in the Invalid
            // Checksum reason.
            return calculatedXor;
        }

        /// <summary>
        /// Turns a base-2 coordinate into decimal degrees: the integer's last six digits are
        /// minutes times 10000, so dividing them by 600000 gives the fraction of a degree. For bits
        /// giving 12345678, a point goes in to form "12.345678", the whole part is 12, the fraction
        /// is 345678 / 600000 = 0.57613, and the result is "12.576130" times directionSpec.
        /// </summary>
        private StringBuilder GetLatOrLon(string byteValues, double directionSpec)
        {
            StringBuilder latOrLon = new StringBuilder();
            latOrLon.Append(System.Convert.ToInt32(byteValues, 2).ToString());

            // Values of six digits or fewer are returned as the plain integer text, with no point
            // and without applying directionSpec.
            if (latOrLon.Length > 6)
            {
                latOrLon.Insert(latOrLon.Length - 6, '.');
                // After the point is inserted the first substring runs up to and includes the
                // point ("12."), and the second holds the six digits after it.
                double degrees = (System.Convert.ToDouble(latOrLon.ToString().Substring(0, latOrLon.Length - 6))
                    + System.Convert.ToDouble(latOrLon.ToString().Substring(latOrLon.Length - 6)) / 600000d) * directionSpec;
                latOrLon = new StringBuilder(degrees.ToString("###0.000000"));
            }

            return latOrLon;
        }

        /// <summary>
        /// Reads FaultyDevices.xml from the application folder on every call and looks for rows
        /// whose Boxid equals the given ID; a missing file, an empty data set or any error all give
        /// false, so the message is still queued.
        /// </summary>
        private bool ReadFaultyDeviceXML(long Boxid)
        {
            try
            {
                log.Info("Read Faulty Device : " + Boxid.ToString());
                DataSet faultyDevices = new DataSet();
                string faultyDevicesFile = AppDomain.CurrentDomain.BaseDirectory + "\\FaultyDevices.xml";

                if (File.Exists(faultyDevicesFile))
                {
                    faultyDevices.ReadXml(faultyDevicesFile);
                    if (faultyDevices.Tables.Count > 0)
                    {
                        log.Info("Faulty Device Count: " + faultyDevices.Tables[0].Select("Boxid =" + Boxid).Length.ToString());
                        return faultyDevices.Tables[0].Select("Boxid =" + Boxid).Length != 0;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                log.Error("Error in ReadFaultyDeviceXML : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the whole pipeline for one packet and returns nothing: the result is the text
        /// record in returnString, which the last step either queues with deviceMessagePriority or
        /// drops. Every rejection path also builds a record and logs it as an error.
        /// </summary>
        public void ParseData(byte[] packetData, IPEndPoint clientEndPoint, long seqNo, ILog log)
        {

            StringBuilder returnString;
            // Stays 0 on every rejection path that runs before the box ID is read, which keeps
            // those packets out of the queue at the end.
            int ipBoxID = 0;
            // Starts as '[' so the closing test against 'R' is false when no command was read.
            char ipCmd = '[';
            // Starts empty rather than null; only the combined-message branch sets it to null.
            returnString = new StringBuilder();

            try
            {

                dataInPacket = packetData;
                epSender = clientEndPoint;
                sequenceNo = seqNo;
                // Settings are read again for every packet, so a change to the configuration file
                // takes effect on the next call once ConfigurationManager reloads it.
                remoteIP = ConfigurationManager.AppSettings["DCLIPAddress"];
                protocolName = ConfigurationManager.AppSettings["ProtocolName"];
                // The field has to be set before any parser or ReadFaultyDeviceXML runs, because
                // they log through this.log rather than the parameter.
                this.log = log;

                ParseToStringArray(dataInPacket, log);

                log.Info("UDP_IN: " + remoteIP.ToString() + "<-" + epSender.Address.ToString() + "." + epSender.Port.ToString() + ":<" + packetMessage + ">");



                // Six bytes is the smallest size checked before the frame bytes (up to byte 5) are read.
                if (!(udpIn.Length < 6))
                {

                    // Each frame byte is parsed from its bit string and compared as a character
                    // with the opening and closing brackets.
                    if (System.Convert.ToChar(System.Convert.ToUInt32(udpIn[0], 2)) == '[' && System.Convert.ToChar(System.Convert.ToUInt32(udpIn[udpIn.Length - 1], 2)) == ']')
                    {

                        // The checksum is the byte just before the closing bracket.
                        ushort checksumByte = System.Convert.ToUInt16(udpIn[udpIn.Length - 2], 2);
                        ushort returnValue = XorStrings(udpIn, checksumByte);


                        // Byte 5 equal to 0x10 accepts the packet whatever XorStrings returned.
                        if (System.Convert.ToInt32(udpIn[5], 2) == 16)      //0x10      //ACK
                        {
                            returnValue = 0;
                        }

                        if (returnValue == 0)
                        {

                            // The three bit strings are joined with byte 3 first, so byte 3 is the
                            // most significant: bytes 1 to 3 of 1E 00 00 give 0x00001E = 30.
                            ipBoxID = System.Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2);        //box id
                            ipCmd = System.Convert.ToChar(System.Convert.ToUInt32(udpIn[4], 2));         //command

                            // A known command at byte 4 means the short layout: box ID in bytes 1
                            // to 3 and command in byte 4.
                            if (messageCharacters.ContainsKey(ipCmd))
                            {

                                //if it is combined message.
                                if (ipCmd.Equals('y'))
                                {

                                    // With returnString null, the queue step at the end sends
                                    // nothing for a combined message.
                                    returnString = null;

                                    ParseCombinedMessage(ipCmd);

                                }
                                else if (ipCmd.Equals('K'))
                                {
                                    // Commands whose records are device answers (K, M, h here) set
                                    // isAckOrResponse to true, while event-style records such as
                                    // c, %, @ and the sensor messages set it to false.
                                    returnString = ParseKeepAlivePacket(ipCmd);

                                    isAckOrResponse = true;
                                }
                                else if (ipCmd.Equals('M'))
                                {
                                    returnString = ParseSendAllExternalSensorStatus(ipCmd);

                                    isAckOrResponse = true;
                                }
                                else if (ipCmd.Equals('c'))
                                {
                                    returnString = ParseSendVoiceCallInfo(udpIn, ipCmd, false);

                                    isAckOrResponse = false;

                                }
                                else if (ipCmd.Equals('h'))
                                {
                                    returnString = ParseSendDefaultDialNo(ipCmd);

                                    isAckOrResponse = true;

                                }
                                else if (ipCmd.Equals('O'))
                                {
                                    // This branch does not set isAckOrResponse, so the value from
                                    // the previous packet remains.
                                    returnString = ParseRFIDMessage(udpIn, ipCmd, false);


                                }
                                else if (ipCmd.Equals('%'))
                                {
                                    returnString = ParseSendAllSpeed(udpIn, ipCmd, false,log);

                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('@'))
                                {
                                    returnString = ParseGPRSLocationUpdate(udpIn, ipCmd, false);


                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('^'))
                                {
                                    returnString = ParseMurphyParameters(udpIn, ipCmd, false, log);

                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('/'))
                                {
                                    returnString = ParseADOR_Precicon_III(udpIn, ipCmd, false, log);

                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('\\'))
                                {
                                    returnString = ParseADOR_Precicon_R(udpIn, ipCmd, false, log);

                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('='))
                                {
                                    returnString = ParseADOR_Precicon_R_Setting(udpIn, ipCmd, false, log);

                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('R'))
                                {
                                    // The live-tracking record is built here, but the check at the
                                    // end keeps 'R' records out of the queue.
                                    objHub = new trinetra_HUB();
                                    returnString = ParseLiveTracking(udpIn, ipCmd, false, log, objHub);
                                    isAckOrResponse = false;
                                }
                                else if (ipCmd.Equals('?'))
                                {
                                    returnString = ParseDemoMessages(udpIn, ipCmd, false, log);
                                }
                                else
                                {
                                    // Every other known command, including the position and alert
                                    // characters, goes to the shared standard-message parser.
                                    returnString = ParseStdAndPositionUpdateMessages(udpIn, ipCmd, false);
                                }
                            }
                            else
                            {

                                //updateMessages
                                if (!(udpIn.Length < 8))
                                {
                                    // In this layout the box ID comes from bytes 1 to 6 through
                                    // GetDeviceIDForCommandByte7 instead of bytes 1 to 3.
                                    ipBoxID = System.Convert.ToInt32(GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));    //box id

                                    ipCmd = System.Convert.ToChar(System.Convert.ToUInt32(udpIn[7], 2));         //command


                                    // The command is looked up again; a byte-7 command that has
                                    // none of the branches below leaves returnString empty.
                                    if (messageCharacters.ContainsKey(ipCmd))
                                    {

                                        if (ipCmd == '#')                                   //IPUpdate
                                        {

                                            // Setting this first makes the queue step skip the
                                            // packet even if the exchange below fails.
                                            IsIPUpdate = true;
                                            returnString = ParseIPAddress(ipCmd);

                                            try
                                            {
                                                byte[] sendBytes = null;
                                                log.Info("Parsed Data : " + returnString.ToString());
                                                IPUpdateClient slsClient = new IPUpdateClient("SLSIPUpdate");
                                                // The reply bytes from the IP update client are
                                                // relayed to the device at epSender through a
                                                // UdpClient that the using block disposes; any
                                                // failure is only logged.
                                                sendBytes = slsClient.ProcessIPUpdate(returnString);
                                                slsClient.Close();
                                                using (UdpClient ackClient = new UdpClient())
                                                {
                                                    ackClient.Send(sendBytes, sendBytes.Length, epSender);
                                                }
                                                log.InfoFormat("Sent the ACK to the IP {0} and port {1} by getting it from SLS", epSender.Address.ToString(), epSender.Port.ToString());
                                                sendBytes = null;
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Error("Error in communicating with the SLS : " + ex.Message);
                                            }
                                        }

                                        else if (ipCmd == 'A')                              //acknowledgement
                                        {

                                            // Acknowledgements, like the other device answers in
                                            // this layout, mark the packet with isAckOrResponse
                                            // set to true.
                                            returnString = ParseAckPacket(ipCmd);


                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd == 'Q')
                                        {

                                            returnString = ParseSendBoxStatus(ipCmd);



                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd == 'N')
                                        {

                                            returnString = ParseSendBoxSetup(ipCmd);



                                            isAckOrResponse = true;
                                        }

                                        //response for send geozone ids
                                        else if (ipCmd == 'V')
                                        {

                                            returnString = ParseSendGeozoneIDs(ipCmd);



                                            isAckOrResponse = true;
                                        }

                                        ////response for send fuel parameters
                                        else if (ipCmd == 'j')
                                        {

                                            returnString = ParseSendFuelParameters(ipCmd);



                                            isAckOrResponse = true;
                                        }



                                        //response for send ext box setup
                                        else if (ipCmd == 'z')
                                        {

                                            returnString = ParseSendExBoxSetup(ipCmd);



                                            isAckOrResponse = true;
                                        }

                                        ////response for send  device sleep and wakup durations
                                        else if (ipCmd == 'u')
                                        {

                                            returnString = ParseSendDeviceSleepWakupDurations(ipCmd);



                                            isAckOrResponse = true;
                                        }

                                        ////response for send external module status
                                        else if (ipCmd == 'k')
                                        {

                                            returnString = ParseKFModePacket(ipCmd);


                                            isAckOrResponse = true;
                                        }


                                        else if (ipCmd == 'W')
                                        {

                                            returnString = ParseSendEEPROM(ipCmd);



                                            isAckOrResponse = true;

                                        }
                                        else if (ipCmd == 'Y')
                                        {

                                            returnString = ParseSendBackupBatterySettings(ipCmd);

                                            isAckOrResponse = true;
                                        }


                                        else if (ipCmd == 'q')
                                        {

                                            returnString = ParseSendDriverIDandStatus(ipCmd);



                                            isAckOrResponse = true;

                                        }

                                        else if (ipCmd == '&')
                                        {
                                            returnString = ParseSendMDTMessagetoServer(ipCmd);
                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd == '*')
                                        {
                                            returnString = ParseMDTDeviceACK(ipCmd);
                                            isAckOrResponse = true;
                                        }


                                        else if (ipCmd.Equals('o'))
                                        {


                                            returnString = ParseSendHarshThresholds(ipCmd);

                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd.Equals('J'))
                                        {

                                            // The login-status record is the one answer in this
                                            // layout that sets isAckOrResponse to false.
                                            returnString = ParseSendMTDUserLoginStatus(ipCmd);

                                            isAckOrResponse = false;
                                        }
                                        else if (ipCmd.Equals('t'))
                                        {
                                            returnString = ParseSendLiveTrackParameters(ipCmd);

                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd.Equals('p'))
                                        {

                                            returnString = ParseSendKeepAliveIntervals(ipCmd);

                                            isAckOrResponse = true;
                                        }

                                        else if (ipCmd.Equals('%'))
                                        {

                                            // '%' is handled the same way in both layouts, with
                                            // the same parser and flag.
                                            returnString = ParseSendAllSpeed(udpIn, ipCmd, false, log);

                                            isAckOrResponse = false;
                                        }

                                    }
                                    else
                                    {
                                        // A packet whose byte 4 and byte 7 are both unknown
                                        // commands is rejected with the byte-7 character in the
                                        // reason.
                                        deviceMessagePriority = MessagePriority.Lowest;
                                        returnString = FrameInvalidDataMessage(packetMessage, "Reason:Invalid Command " + ipCmd.ToString(), epSender);

                                        log.Error(returnString);
                                    }
                                }
                                else
                                {
                                    // Reached by packets of six or seven bytes whose byte 4 is not
                                    // a known command.
                                    deviceMessagePriority = MessagePriority.Lowest;
                                    returnString = FrameInvalidDataMessage(packetMessage, "Reason:Not According To RVLT Protocol Format", epSender);
                                    log.Error(returnString);
                                }
                            }
                        }
                        else
                        {
                            deviceMessagePriority = MessagePriority.Lowest;
                            StringBuilder reason = new StringBuilder();
                            reason.Append("Reason:Invalid Checksum ");
                            // The reason shows the computed and received checksums as two hex
                            // digits each, for example "Reason:Invalid Checksum 3A Vs 12".
                            reason.Append(returnValue.ToString((string.Format("X{0}", 2))));

                            reason.Append(" Vs ");
                            reason.Append((System.Convert.ToInt32(checksumByte).ToString((string.Format("X{0}", 2)))));

                            returnString = FrameInvalidDataMessage(packetMessage, reason.ToString(), epSender);
                            log.Error(returnString);

                        }


                    }
                    else
                    {
                        deviceMessagePriority = MessagePriority.Lowest;
                        returnString = FrameInvalidDataMessage(packetMessage, "Reason:Invalid Start Or End", epSender);
                        log.Error(returnString);
                    }
                }
                else
                {
                    // Packets under six bytes get a reason built here instead of through
                    // FrameInvalidDataMessage, with the hex dump appended straight after the text
                    // without a separator.
                    deviceMessagePriority = MessagePriority.Lowest;
                    StringBuilder reason = new StringBuilder();
                    reason.Append("Reason:Not According To RVLT Protocol Format");
                    reason.Append(packetMessage);
                    returnString = reason;
                    log.Error(returnString);


                }


            }

            catch (Exception ex)
            {
                // If the exception happens after ipBoxID was read, this error record still passes
                // the non-zero box ID test below and can be queued; before that point ipBoxID is 0
                // and it is dropped.
                deviceMessagePriority = MessagePriority.Lowest;
                log.Error(ex.Message);
                returnString = FrameInvalidDataMessage(packetMessage, "Reason:" + ex.Message, epSender);
            }





            if (isIPUpdate == false)
            {
                // Null comes only from the combined-message branch, and a zero box ID marks a
                // packet rejected before its ID was read.
                if (returnString != null && ipBoxID != 0)
                {


                    // FaultyDevices.xml is read from disk for each packet that reaches this check.
                    if (ReadFaultyDeviceXML(ipBoxID) == false && ipCmd.Equals('R') == false)
                    {

                        CommonFunctions.LogMessageInQueue(returnString.ToString(), deviceMessagePriority, epSender, log);

                    }
                }
            }




        }

        /// <summary>
        /// Parse and get GPRS cell location info.
        /// </summary>
        /// <param name="udp">string</param>
        /// <param name="cmd">char</param>
        /// <param name="isCombined">bool</param>
        private StringBuilder ParseGPRSLocationUpdate(string[] udp, char cmd, bool isCombined)
        {
            // Builds the record for a cell-location packet: header fields, placeholder GPS values,
            // then three cells in Param, each as MCC;MNC;LAC;CellID;SS and a '|'.
            StringBuilder syncblockData = new StringBuilder();
            log.Info("GPRS Location Update" + cmd.ToString());
            syncblockData.Append("seqN:" + System.Convert.ToString(sequenceNo) + ", ");
            // The box ID uses the short layout, bytes 3, 2 and 1 joined with byte 3 as the high
            // byte.
            syncblockData.Append("boxID:" + System.Convert.ToInt32(udp[3] + udp[2] + udp[1], 2) + ", ");


            // The device time comes from bytes 25 to 29, passed with byte 29 before byte 28; the
            // receive time is UTC in a 12-hour format with an AM or PM marker.
            syncblockData.Append("origTime:" + GetOriginDateTime(udp[25], udp[26], udp[27], udp[29], udp[28]) + ", "
            + "recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            syncblockData.Append("msg:" + messageCharacters[cmd].ToString() + ", "
                                + "comm1:" + epSender.Address.ToString() + ", "
                                + "comm2:" + epSender.Port.ToString() + ", "
                                + "protocolType:" + protocolName + ", "
                                + "commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");


            String ulat = String.Empty;
            String ulon = String.Empty;

            // No GPS fix is carried, so position, speed and heading are zero and okGPS is -1.
            syncblockData.Append("lat:0, lon:0, okGPS:-1, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");

            int count = 3;

            // Each cell's five bytes start at this index, which advances by 5 per cell: 8, 13 and 18.
            int iMCC = 8;


            for (int cell = 1; cell <= count; cell++)
            {
                // MCC joins byte 5 as the high byte with the cell's own byte: bit strings 00000001
                // and 10010100 give 0000000110010100 = 404. MNC comes from bytes 6 and 7 for all
                // three cells. These fields read the udpIn field, not the udp parameter, so both
                // must hold the same packet.
                syncblockData.Append("MCC:" + System.Convert.ToInt32(udpIn[5] + udpIn[iMCC], 2));
                syncblockData.Append(";MNC:" + System.Convert.ToInt32(udpIn[6] + udpIn[7], 2));
                syncblockData.Append(";LAC:" + System.Convert.ToInt32(udpIn[iMCC + 1] + udpIn[iMCC + 2], 2));
                syncblockData.Append(";CellID:" + System.Convert.ToInt32(udpIn[iMCC + 3] + udpIn[iMCC + 4], 2));
                // The three 5-bit signal strengths follow bit 7 of byte 23 in turn: cell 1 in
                // byte 23, cell 2 across bytes 23 and 24, cell 3 in byte 24.
                if (cell == 1)
                    syncblockData.Append(";SS:" + System.Convert.ToInt32(udpIn[23].Substring(1, 5), 2));
                else if (cell == 2)
                    syncblockData.Append(";SS:" + System.Convert.ToInt32(udpIn[23].Substring(6, 2) + udpIn[24].Substring(0, 3), 2));
                else
                    syncblockData.Append(";SS:" + System.Convert.ToInt32(udpIn[24].Substring(3, 5), 2));

                // The separator follows every cell, including the last, so Param ends with '|'.
                syncblockData.Append("|");

                iMCC += 5;
            }



            // The "--" prefix marks log lines written for a part of a combined message.
            log.Info((isCombined ? "--" : "") + "MSG_IN : " + syncblockData.ToString());

            // Set here so that ParseData queues this record at VeryLow.
            deviceMessagePriority = MessagePriority.VeryLow;

            return syncblockData;

        }

        /// <summary>
        /// The packet has no device time, so origTime and recvTime both take the current UTC time.
        /// </summary>
        private StringBuilder ParseSendEEPROM(char cmd)
        {
            StringBuilder syncblockData = new StringBuilder();
            syncblockData.Append("seqN:" + System.Convert.ToString(sequenceNo) + ", ");
            syncblockData.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            syncblockData.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt")
            + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            syncblockData.Append("msg:" + messageCharacters[cmd].ToString() + ", "
                                + "comm1:" + epSender.Address.ToString() + ", "
                                + "comm2:" + epSender.Port.ToString() + ", "
                                + "protocolType:" + protocolName + ", "
                                + "commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");


            // okGPS is 2 in this record, unlike the -1 of the cell-location record.
            syncblockData.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");


            // The payload is cut from the hex dump, three characters per byte: the first 24
            // characters are bytes 0 to 7 (start, six ID bytes, command) and the last 5 are the
            // checksum and end byte. "5B 11 22 33 44 55 66 77 AA BB 40 5D" leaves "AA BB ",
            // keeping a trailing space. A packet under ten bytes makes Remove throw, which
            // ParseData's catch turns into an invalid-data record.
            StringBuilder memory = new StringBuilder(this.packetMessage.ToString().Trim());
            memory.Remove(0, 24);
            memory.Remove(memory.Length - 5, 5);
            syncblockData.Append(memory.ToString());



            log.Info("MSG_IN : " + syncblockData.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;

            return syncblockData;

        }
        /// <summary>
        /// Builds the driver record from the long layout: byte 8 holds packed flags and the driver
        /// number, bytes 9 to 16 the driver ID, and two four-byte counters follow.
        /// </summary>
        private StringBuilder ParseSendDriverIDandStatus(char cmd)
        {
            //"Input Binary Stream = 5B 1E 00 00 01 71 31 36 B7 01 18 01 00 55 00 00 07 95 01 33 00 00 00 07 74 09 5D";

            //Driver and Box details
            //Driver ID as HEX = 17 54 88 87 8C 86 9C 06

            StringBuilder dataToSend = new StringBuilder();
            dataToSend.Append("seqN:" + System.Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            dataToSend.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt")
            + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", "
                                + "comm1:" + epSender.Address.ToString() + ", "
                                + "comm2:" + epSender.Port.ToString() + ", "
                                + "protocolType:" + protocolName + ", "
                                + "commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            // Ignition is the last character of byte 8's bit string, written as the character '0'
            // or '1'.
            dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, Ignition:" + udpIn[8][7] + ", isArmed:0, priority:0, Odometer:0, Param:");
            // The first character of byte 8's bit string is the iButton flag; for the bit string
            // 10110111 it reads Disconnected.
            dataToSend.Append("iButton=" + ((udpIn[8][0] == '1') ? "Disconnected" : "Connected") + ";");
            // The driver number comes from the five characters after the iButton flag in byte 8's
            // bit string.
            dataToSend.Append("Driver Number=" + System.Convert.ToInt32(udpIn[8].Substring(1, 5), 2) + ";");
            // Each of the eight ID bytes becomes two lowercase hex digits, padded with a leading
            // zero, so byte 0x0A adds "0a" and the ID is always 16 characters.
            dataToSend.Append("Current Driver ID=" + System.Convert.ToString(System.Convert.ToInt32(udpIn[9], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[10], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[11], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[12], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[13], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[14], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[15], 2), 16).PadLeft(2, '0') + System.Convert.ToString(System.Convert.ToInt32(udpIn[16], 2), 16).PadLeft(2, '0'));
            // Character 6 of byte 8 gives the status; for 10110111 it is '1', so IN.
            dataToSend.Append(";Driver Current Status=" + ((udpIn[8][6] == '1') ? "IN" : "OUT") +";");
            // The four bytes are joined with byte 20 first, so they are read little-endian: bytes
            // 17 to 20 of 95 01 33 00 give 0x00330195 = 3342741. A top byte with its high bit set
            // makes the 32-bit string parse as a negative number.
            dataToSend.Append("Drive Duration=" + System.Convert.ToInt32(udpIn[20] + udpIn[19] + udpIn[18] + udpIn[17], 2).ToString() + ";");
            // Distance is read the same way from bytes 21 to 24, with byte 24 as the most
            // significant.
            dataToSend.Append("Drive Distance=" + System.Convert.ToInt32(udpIn[24] + udpIn[23] + udpIn[22] + udpIn[21], 2).ToString() + ";");



            log.Info("MSG_IN : " + dataToSend.ToString());

            // Set here so that ParseData queues this answer at VeryLow.
            deviceMessagePriority = MessagePriority.VeryLow;

            return dataToSend;
        }

    }
}
