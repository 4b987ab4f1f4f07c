/*
 * Turns raw device packets into text records and queues them. ParseData is the entry point: it
 * copies the packet, endpoint and sequence number into fields, turns every byte into a base-2
 * string in udpIn and a hex dump in packetMessage, then dispatches on the first byte. A '$' packet
 * goes to ParseTPPacket, which reads fixed byte offsets into a "key:value, ...,
 * Param:Name=value;..." record. For a '<' packet, TP_MessageFraming returns ready-made strings,
 * and each is queued with a priority read from its own text. Records reach the queue through
 * CommonFunctions.LogMessageInQueue_TP, while the lookup tables, logger and date helpers come from
 * ParseMessagesBase. Per-packet state lives in instance fields, so each ParseData call overwrites
 * what the previous call left.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using log4net;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Messaging;

namespace TP_DCL_Application
{
    /// <summary>
    /// Holds the code tables filled by AddCommands and the per-packet fields that ParseData sets
    /// before any parsing method reads them. IDisposable is met by the public Dispose inherited
    /// from ParseMessagesBase.
    /// </summary>
    public class TPParseMessagesIn35 : ParseMessagesBase, IDisposable
    {
        #region Private Members
        private string ImageHex;
        /// <summary>
        /// Raw bytes of the packet being parsed; replaced on each ParseData call.
        /// </summary>
        private byte[] dataInPacket;
        /// <summary>
        /// Sender of the current packet; its address and port become comm1 and comm2 in each record
        /// and it is passed to the queue call.
        /// </summary>
        private IPEndPoint epSender;
        /// <summary>
        /// Maps the IO event code read from byte 65 of a '$' packet, as decimal text such as "7",
        /// to the MsgType text placed in the record.
        /// </summary>
        private Hashtable IOProperties = new Hashtable();
        /// <summary>
        /// Sequence number supplied by the caller, written as seqN at the start of each record.
        /// </summary>
        private long sequenceNo;
        /// <summary>
        /// Two-digit key to a letter-digit prefix, e.g. "34" gives "C0"; filled in AddCommands.
        /// </summary>
        private Dictionary<string, string> dDTCCodes = new Dictionary<string, string>();
        /// <summary>
        /// Read from the DCLIPAddress setting on each ParseData call and used only in the receive
        /// log line; if the setting is missing, the ToString call there throws and the catch in
        /// ParseData handles it.
        /// </summary>
        private string remoteIP;
        /// <summary>
        /// Read from the ProtocolName setting; written as protocolType in each record.
        /// </summary>
        private string protocolName;
        private bool isAckOrResponse = false;
        /// <summary>
        /// Priority handed to the queue. Each queuing branch sets it just before queuing, and
        /// FrameInvalidDataMessage sets it to Lowest.
        /// </summary>
        private MessagePriority deviceMessagePriority = System.Messaging.MessagePriority.Low;
        private bool isIPUpdate = false;
        #endregion

        #region Public Members
        /// <summary>
        /// One base-2 string per packet byte, at the same index as the byte. The parsers read fixed
        /// positions from it, and ParseTPPacket also reads single characters of an entry as flag
        /// bits.
        /// </summary>
        public string[] udpIn;
        /// <summary>
        /// Hex dump of the packet, two upper-case digits and a space per byte; it becomes the
        /// DataPacket text of an error record.
        /// </summary>
        public StringBuilder packetMessage;

        public bool IsIPUpdate { get { return isIPUpdate; } set { isIPUpdate = value; } }
        /// <summary>
        /// Reset to false at the start of ParseDSEPacket and ParseTPPacket.
        /// </summary>
        public bool IsAckOrResponse { get { return isAckOrResponse; } set { isAckOrResponse = value; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fills the lookup tables once per instance. The base-class tables already exist here
        /// because field initializers run before any constructor body.
        /// </summary>
        public TPParseMessagesIn35()
        {
            AddCommands();
        }

        /// <summary>
        /// Add throws on a repeated key. messageCharacters and IOProperties are cleared first and
        /// so can be refilled, but dDTCCodes and dFlashParameters are not, so this must run only
        /// once per instance, as the constructor does.
        /// </summary>
        private void AddCommands()
        {
            //For parsing DTC codes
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

            //For parsing flash extension parameters
            dFlashParameters.Add("I1", "No Of Full Cycles");
            // Flash keys are a letter plus a number, the form GetFlashParameters builds: type 2
            // with value 3 looks up "C3" and gets "3rd Block".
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

            //To indicate the various IO options
            IOProperties.Clear();
            // Keys are decimal strings because ParseTPPacket looks them up with
            // ioValue.ToString(). A code with no entry, such as 17, yields null, and the record
            // then falls back to MsgType=GPS.
            IOProperties.Add("1", "Location Update");
            IOProperties.Add("2", "Location Update (History)");
            IOProperties.Add("3", "Disconnect from Main Battery");
            IOProperties.Add("4", "Low Battery");
            IOProperties.Add("5", "Internal Battery Charged Again");
            IOProperties.Add("6", "Connected to Main Battery");
            IOProperties.Add("7", "Ignition ON");
            IOProperties.Add("8", "Ignition OFF");
            IOProperties.Add("9", "Box Opened");
            IOProperties.Add("10", "Emergency State ON");
            IOProperties.Add("11", "Emergency State OFF");
            IOProperties.Add("12", "Over the Air Paramerter Change");
            IOProperties.Add("13", "Harsh Breaking");
            IOProperties.Add("14", "Harsh Acceleration");
            IOProperties.Add("15", "Rash Turning");
            IOProperties.Add("16", "Device Tampered");

            //To indicate the various message codes
            messageCharacters.Clear();
            // Keyed by char; the value replaces <#MessageType#> in a record, so '$' gives
            // "GPS-001", 'S' gives "Sensor-002" and 'b' gives "Harsh Braking-014". A char with no
            // entry yields null, and the ToString call on it throws.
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
            // '\\' is the single backslash character.
            messageCharacters.Add('\\', "ADOR_Precicon_R-180");
            messageCharacters.Add('=', "ADOR_Precicon_R_Setting-181");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds udpIn and packetMessage from scratch for every packet. Each byte is stored as
        /// the string CommonFunctions.ToBitArray returns and appended as hex text, so byte 0x2C
        /// adds "2C ". An exception is only logged, so udpIn can be left with null entries from the
        /// failing index on.
        /// </summary>
        private void ParseToStringArray(byte[] dataToBeParsed, log4net.ILog log)
        {
            packetMessage = new StringBuilder();
            udpIn = new string[dataToBeParsed.Length];
            try
            {
                for (int i = 0; i < dataToBeParsed.Length; i++)
                {
                    UInt32 byteValue = Convert.ToUInt16(dataToBeParsed[i]);
                    udpIn[i] = CommonFunctions.ToBitArray(byteValue);
                    packetMessage.Append(byteValue.ToString("X2"));
                    packetMessage.Append(" ");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// XORs the base-2 values from index 1 up to Length-3, leaving out the first entry and the
        /// last two. Example: for five entries where index 1 is 1 and index 2 is 3, only indices 1
        /// and 2 are read, giving 1^3 = 2. A checksumByte of 2 then returns 0, and a checksumByte
        /// of 5 returns 2.
        /// </summary>
        private UInt16 XorStrings(string[] binaryData, UInt16 checksumByte)
        {
            UInt16 result = 0;
            for (int i = 1; i < binaryData.Length - 2; i++)
            {
                result = Convert.ToUInt16(result ^ Convert.ToUInt16(binaryData[i], 2));
            }
            // When checksumByte is 0x40, a computed XOR of 0, 0x5B or 0x5D is reported as 0, the same
            // as a match.
            switch (checksumByte)
            {
                case 0x40:
                    switch (result)
                    {
                        case 0:
                        case 0x5B:
                        case 0x5D:
                            return 0;
                    }
                    break;
                default:
                    break;
            }
            // The result is 0 when it equals checksumByte, and otherwise the raw XOR. A caller can
            // therefore test for 0 to mean "checksum matches".
            return (Convert.ToUInt16(result ^ checksumByte) == 0x00) ? Convert.ToUInt16(result ^ checksumByte) : result;
        }

        /// <summary>
        /// Parses the base-2 text as a 32-bit integer and puts a point seven digits from the right:
        /// 123456789 becomes "12.3456789". A value of seven digits or fewer comes back unchanged.
        /// </summary>
        private StringBuilder GetLatOrLon_t(string byteValues, double directionSpec)
        {
            StringBuilder latOrLon = new StringBuilder();
            latOrLon.Append(Convert.ToInt32(byteValues, 2).ToString());
            if (latOrLon.Length > 7)
            {
                latOrLon.Insert(latOrLon.Length - 7, ".");
            }
            return latOrLon;
        }

        /// <summary>
        /// Turns a base-2 number into signed decimal degrees. The decimal text is split six digits
        /// from the right: the left part is the whole value, and the right six digits are divided
        /// by 600000 and added. Example: 12345678 gives "12.345678", whole part 12, 345678 / 600000
        /// = 0.57613, so with directionSpec -1 the result is "-12.576130". A value of six digits or
        /// fewer is returned as plain digits, without the direction sign.
        /// </summary>
        private StringBuilder GetLatOrLon(string byteValues, double directionSpec)
        {
            StringBuilder latOrLon = new StringBuilder();
            latOrLon.Append(Convert.ToInt32(byteValues, 2).ToString());
            if (latOrLon.Length > 6)
            {
                latOrLon.Insert(latOrLon.Length - 6, ".");
                // After the Insert, Length-6 marks where the last six digits start. The left
                // substring therefore keeps the trailing point ("12." for the example), and the
                // right one is exactly "345678".
                double d = ((Convert.ToDouble(latOrLon.ToString().Substring(0, latOrLon.Length - 6)) + (Convert.ToDouble(latOrLon.ToString().Substring(latOrLon.Length - 6)) / 600000.000000)) * directionSpec);
                // Keeps six decimals and no grouping separator, so the text stays a plain number.
                latOrLon = new StringBuilder(d.ToString("###0.000000"));
            }
            return latOrLon;
        }

        /// <summary>
        /// Returns true only when FaultyDevices.xml exists in the application base directory, has
        /// at least one table, and its first table has a row whose Boxid column equals the given
        /// id. A missing file, a data set with no tables, or any read or filter error yields false;
        /// errors are logged.
        /// </summary>
        private Boolean ReadFaultyDeviceXML(long Boxid)
        {
            try
            {
                log.Info("Read Faulty Device : " + Boxid.ToString());
                DataSet dsFaultyDevices = new DataSet();
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\FaultyDevices.xml"))
                {
                    dsFaultyDevices.ReadXml(AppDomain.CurrentDomain.BaseDirectory + "\\FaultyDevices.xml");
                    if (dsFaultyDevices.Tables.Count > 0)
                    {
                        log.Info("Faulty Device Count: " + dsFaultyDevices.Tables[0].Select("Boxid =" + Boxid).Length.ToString());
                        return dsFaultyDevices.Tables[0].Select("Boxid =" + Boxid).Length != 0;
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
        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point for one packet. The fields must be set first because the parsers read them
        /// rather than parameters. imeiUdpIn is only forwarded on the '$' path. Any exception in
        /// the chain is logged together with an error record framed from the hex dump.
        /// </summary>
        public void ParseData(byte[] packetData, IPEndPoint clientEndPoint, long seqNo, log4net.ILog log, string[] imeiUdpIn)
        {
            StringBuilder errorPacket = new StringBuilder();

            try
            {
                //Parse the packet here
                dataInPacket = packetData;
                epSender = clientEndPoint;
                sequenceNo = seqNo;
                remoteIP = ConfigurationManager.AppSettings["DCLIPAddress"];
                protocolName = ConfigurationManager.AppSettings["ProtocolName"];
                this.log = log;
                // Must run before the first-byte checks, which read udpIn[0]. An empty packet
                // leaves udpIn empty, so that read throws into the catch below.
                ParseToStringArray(dataInPacket, log);

                log.Info("TK_TCP_IN: " + remoteIP.ToString() + "<-" + epSender.Address.ToString() + "." + epSender.Port.ToString() + "->");
                // The first byte's base-2 text is turned back into a char. A first byte other than
                // '$' or '<' produces no record.
                if ((Convert.ToChar(Convert.ToUInt32(udpIn[0], 2)) == '$'))
                {
                    ParseTPPacket('$', udpIn, imeiUdpIn, clientEndPoint);
                }
                else if ((Convert.ToChar(Convert.ToUInt32(udpIn[0], 2)) == '<'))//TP packet
                {
                    // Framing of '<' packets is delegated, and each non-empty string returned is
                    // queued as a complete record.
                    String[] inputMessages = TP_MessageFraming.ParseMessage.ParseData(udpIn, clientEndPoint, seqNo);

                    if (inputMessages.Length > 0)
                    {
                        for (int i = 0; i <= inputMessages.Length - 1; i++)
                        {
                            // Null and empty strings from the framer are skipped, so they never
                            // reach the queue.
                            if (inputMessages[i] != null)
                            {
                                if (inputMessages[i].Length > 0)
                                {
                                    if (inputMessages[i].Contains("deviceMessagePriority"))
                                    {
                                        // Takes the text from the marker to the end, then
                                        // everything after its first colon. A record ending
                                        // "deviceMessagePriority:1" gives value "1" and High
                                        // priority; any other value, or no marker at all, gives
                                        // VeryLow.
                                        string deviceMessagePriorityTemp = inputMessages[i].Substring(inputMessages[i].IndexOf("deviceMessagePriority:"), inputMessages[i].Length - inputMessages[i].IndexOf("deviceMessagePriority:"));
                                        string value = deviceMessagePriorityTemp.Substring(deviceMessagePriorityTemp.IndexOf(":") + 1);
                                        if (value == "1")
                                        {
                                            deviceMessagePriority = MessagePriority.High;
                                        }
                                        else
                                        {
                                            deviceMessagePriority = MessagePriority.VeryLow;
                                        }
                                    }
                                    else
                                    {
                                        deviceMessagePriority = MessagePriority.VeryLow;
                                    }
                                    // Each message is queued with the priority chosen for it just
                                    // above, and every queue call uses the same sender endpoint.
                                    CommonFunctions.LogMessageInQueue_TP(inputMessages[i].ToString(), deviceMessagePriority, epSender, log);
                                }
                            }
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                // On failure the priority drops to Lowest, and the framed error record is only
                // written to the log, not queued.
                deviceMessagePriority = System.Messaging.MessagePriority.Lowest;
                log.Error(ex.Message);

                errorPacket = FrameInvalidDataMessage(packetMessage, "Reason:" + ex.Message, epSender);
                log.Error(errorPacket);
                
            }
        }

        /// <summary>
        /// Computes a CRC four bits at a time, starting from 0. For each byte, the low nibble and
        /// then the high nibble is XORed with the register's low four bits; the register is shifted
        /// right by 4 and that nibble result times 23107 is XORed in. The return keeps only the two
        /// low bytes of the register and swaps them, so a register of 0x1234 comes back as 0x3412.
        /// </summary>
        private long ComputeCRC(byte[] bytes)
        {
            long crcC = 0;   // initial value - 0x0000

            long pn, cn;
            byte byteValue;
            int i;

            for (i = 0; i < bytes.Length; i++)
            {
                byteValue = bytes[i];
                pn = (crcC ^ byteValue) & 0xF;
                crcC = (crcC >> 4) ^ (pn * 23107);
                cn = ((crcC ^ (byteValue >> 4)) & 0xF);
                crcC = (crcC >> 4) ^ (cn * 23107);
            }
            return ((byte)crcC << 8) | ((byte)(crcC >> 8));
        }

        /// <summary>
        /// Fills a fixed Param template. IO ids "155" to "159" set GeozoneID to 1 to 5; any other
        /// id leaves the &lt;#GeoId#&gt; placeholder in the text. &lt;#Odo#&gt; is always left for
        /// the caller to replace.
        /// </summary>
        private string ParseGeozonePackets(string IOId)
        {
            string parmeterData = "GeozoneID=<#GeoId#>;Odometer=<#Odo#>;Battery Status=000;SensorInfo1=4;SensorInfo2= 0;Fuel%=FuelModule;";
            switch (IOId)
            {
                case "155":
                    parmeterData = parmeterData.Replace("<#GeoId#>", "1");
                    break;
                case "156":
                    parmeterData = parmeterData.Replace("<#GeoId#>", "2");
                    break;
                case "157":
                    parmeterData = parmeterData.Replace("<#GeoId#>", "3");
                    break;
                case "158":
                    parmeterData = parmeterData.Replace("<#GeoId#>", "4");
                    break;
                case "159":
                    parmeterData = parmeterData.Replace("<#GeoId#>", "5");
                    break;
            }
            return parmeterData;
        }

        /// <summary>
        /// Decodes space-separated hex byte text into ASCII, e.g. "31 32" gives "12", and blank
        /// input returns "0". Each token passes through a base-2 string and back to a byte, so a
        /// token above FF makes Convert.ToByte throw, and bytes above 7F decode as '?' under
        /// Encoding.ASCII.
        /// </summary>
        public static string GetAscii(string hexArr)
        {
            string[] hexValuesSplit = hexArr.Trim().Split(' ');
            string[] t = new string[hexValuesSplit.Length];

            string asciiValue = string.Empty;
            if (string.IsNullOrEmpty(hexArr.Trim()))
            {
                return "0";
            }
            else
            {
                for (int i = 0; i < hexValuesSplit.Length; i++)
                {
                    t[i] = Convert.ToString(Convert.ToInt32(hexValuesSplit[i].ToString(), 16), 2).PadLeft(8, '0');

                    asciiValue += Encoding.ASCII.GetString(new byte[] { Convert.ToByte(t[i], 2) });
                }

                return asciiValue;
            }

        }

        /// <summary>
        /// Builds a heartbeat record only for a packet whose byte 20 is the character '0' and whose
        /// byte 22 is '2'; any other packet produces nothing. The box id is the 12 ASCII characters
        /// at bytes 24 to 35, and the Param list mixes fixed zero fields with values cut out of
        /// HexValue.
        /// </summary>
        private void ParseDSEPacket(char cmd, string[] udpIn, string HexValue, IPEndPoint oCommIP)
        {
            #region Variable Initialization
            IsAckOrResponse = false;

            string boxID = string.Empty;
            #endregion

            #region Parse IMEI
            for (int i = 24; i <= 35; i++)
            {
                boxID += Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[i], 2) });
            }
            log.Info("BoxID" + boxID.ToString());
            #endregion

            #region Parse DSE Packet
            // Bytes 20 and 22 are compared as ASCII characters, not as numbers.
            if (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[20], 2) }) == "0" && Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[22], 2) }) == "2")
            {
                // '$' makes the message type below "GPS-001".
                cmd = '$';
                StringBuilder dataToSend = new StringBuilder();
                try
                {

                    dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                    dataToSend.Append("boxID:" + boxID);
                    // No device time is read on this path, so origTime and recvTime are both the
                    // current UTC time, on a 12-hour clock with AM/PM.
                    dataToSend.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                    dataToSend.Append("msg:<#MessageType#>, comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + this.protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");

                    String positionStatus = "0";

                    dataToSend.Append("lat:0, ");
                    dataToSend.Append("lon:0, ");
                    dataToSend.Append("okGPS:" + positionStatus + ", speed:0, heading:0, snsMask:00000000, isArmed:0, priority:0");
                    dataToSend.Append(", Param:");

                    // Errors while adding the Param fields are swallowed, so the record is still
                    // queued with whatever fields were added before the failure.
                    try
                    {
                        dataToSend.Append("Charger Status=0;Battery Running Status=0;Odometer=<#Odo#>;Battery Status=000;SensorInfo1=0;SensorInfo2=0;");
                        dataToSend.Append("MsgType=");
                        dataToSend.Append("GPS" + ";");

                        dataToSend.Append("TransMode=");
                        // Given the check above, this switch and the next one always take the "0"
                        // and "2" cases, giving HEART_BEAT_MESSAGE and Running_MODE.
                        switch (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[20], 2) }))
                        {
                            case "0":
                                dataToSend.Append("HEART_BEAT_MESSAGE");
                                break;
                            case "2":
                                dataToSend.Append("ACKNOWLEDGE_RECEIVED_MESSAGE");
                                break;
                            case "3":
                                dataToSend.Append("ALARM_DETAIL_MESSAGE");
                                break;
                            case "4":
                                dataToSend.Append("POWER_UP_RESTART_MESSAGE");
                                break;
                        }
                        dataToSend.Append(";Comm_mode=");
                        switch (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[22], 2) }))
                        {
                            case "0":
                                dataToSend.Append("SLEEP_MODE");
                                break;
                            case "1":
                                dataToSend.Append("STANDBY_MODE");
                                break;
                            case "2":
                                dataToSend.Append("Running_MODE");
                                break;
                            case "3":
                                dataToSend.Append("PERIODIC_MODE");
                                break;
                        }

                        // Drops the first character of HexValue, then splits the rest wherever the
                        // text "2C", the hex of a comma byte, appears. The field positions below
                        // count these pieces from 0; for example, piece 18 becomes GenVolt_LL
                        // after GetAscii turns its hex back into characters.
                        string[] HexValuesSplit = HexValue.Substring(1).Replace("2C", "|").Split('|');
                        for (int i = 0; i < HexValuesSplit.Length; i++)
                        {
                            switch (i)
                            {
                                case 18:
                                    dataToSend.Append(";GenVolt_LL=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 19:
                                    dataToSend.Append(";GenVolt_LN=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 22:
                                    dataToSend.Append(";Gen_Freq=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 30:
                                    dataToSend.Append(";Battery_Volt=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 31:
                                    dataToSend.Append(";Speed=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 32:
                                    dataToSend.Append(";OilPressure=" + GetAscii(HexValuesSplit[i]));
                                    break;
                                case 33:
                                    dataToSend.Append(";CoolantTemp=" + GetAscii(HexValuesSplit[i]));
                                    break;

                                case 37:
                                    dataToSend.Append(";GenCurrent=" + GetAscii(HexValuesSplit[i]));
                                    break;
                            }
                        }
                        log.Info("parsedData" + dataToSend.ToString());
                        
                    }
                    catch (Exception)
                    {
                    }

                    // The placeholders are filled after the inner try, so they are replaced even
                    // when the Param section stopped early. <#Odo#> always becomes 0.
                    dataToSend.Replace("<#MessageType#>", messageCharacters[cmd].ToString());
                    if (dataToSend.ToString().Contains("<#Odo#>"))
                    {
                        dataToSend.Replace("<#Odo#>", "0");
                    }
                    if (dataToSend.ToString().Contains("<#SStatus#>"))
                    {
                        dataToSend.Replace("<#SStatus#>", "0");
                    }
                    if (dataToSend.ToString().Contains("<#Idling#>"))
                    {
                        dataToSend.Replace("<#Idling#>", "0");
                    }
                    this.deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
                    // A record with an empty box id is not queued.
                    if (dataToSend != null && !string.IsNullOrEmpty(boxID))
                    {
                        CommonFunctions.LogMessageInQueue_TP(dataToSend.ToString(), this.deviceMessagePriority, epSender, log);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error in parsing the IP Packet : {0}", ex.Message);
                }
                finally
                {
                }
            }
            #endregion
        }

        /// <summary>
        /// Decodes one '$' packet laid out at fixed byte offsets. If byte 8 equals 12, the packet
        /// is a box-status reply: its text payload is copied as is and its box id comes from the
        /// address registry. Any other packet is read as a position report with time, coordinates,
        /// flags, voltages and cell data. Multi-byte numbers join base-2 strings from the highest
        /// index down, so the byte at the lower offset is the low-order byte.
        /// </summary>
        private void ParseTPPacket(char cmd, string[] udpIn, string[] imeiByte,IPEndPoint oCommIP)
        {
            #region Local Variables
            IsAckOrResponse = false;

            int packetNoOfTimesDataSent = 0;
            int odometerReading = 0;
            int speedDistance = 0;
            int speed = 0;

            // Base sign for both coordinates; flag characters in byte 94 flip it for each axis.
            Int16 latitudeDirectionSpec = -1;
            Int16 longitudeDirectionSpec = -1;
            #endregion

 
            string boxID = string.Empty;
            
            // The box id is the 15 ASCII characters at bytes 24 to 38. The status branch below
            // overwrites it.
            for (int i = 24; i <= 38; i++)
            {
                boxID += Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[i], 2) });
            }
            log.Info("BoxID" + boxID.ToString());

            // Byte 8 is compared as a number here, while the position branch reads it as the first
            // VendorID character.
            if (Convert.ToInt32(udpIn[8], 2) == 12)
            {
                cmd = '%';
                StringBuilder dataToSend = new StringBuilder();
                dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                // Uses the id registered for the sender's IP address by an earlier position
                // packet; the record is queued only when this lookup gives a non-empty id.
                boxID = OnlineDeviceIDs.getOnlineDeviceID(oCommIP.Address.ToString());
                dataToSend.Append("boxID:" + boxID);
                dataToSend.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                dataToSend.Append("msg:<#MessageType#>, comm1:" + epSender.Address + ", comm2:" + epSender.Port + ", protocolType:" + this.protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");

                dataToSend.Append("lat:" + "0" + ", ");
                dataToSend.Append("lon:" + "0" + ", ");
                dataToSend.Append("okGPS:0, ");
                dataToSend.Append("speed:0, heading:0, snsMask:0, isArmed:0, priority:0");

                dataToSend.Append(", Param:");

                string dataParam = string.Empty;

                // Copies every byte from index 15 up to and including Length-5 as a character,
                // leaving out the last four bytes. For a 30-byte packet that is indices 15 to 25.
                for (int i = 15; i <= udpIn.Length - 5; i++)
                {
                    dataParam += Convert.ToChar(Convert.ToUInt32(udpIn[i], 2)).ToString();
                }

                dataToSend.Append(dataParam);

                // The type text is written directly rather than looked up, so it stays "Send Box
                // Status-022" even though cmd is '%'.
                dataToSend = dataToSend.Replace("<#MessageType#>", "Send Box Status-022");
                this.deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
                if (!string.IsNullOrEmpty(boxID))
                {
                    CommonFunctions.LogMessageInQueue_TP(dataToSend.ToString(), this.deviceMessagePriority, epSender, log);
                }
            }
            else
            {
                #region Parse TP Packet
                // The loop below runs exactly once because the count is fixed at 1.
                packetNoOfTimesDataSent = 1;

                //Parse the same data for duplicate packets
                for (int i = 0; i < packetNoOfTimesDataSent; i++)
                {
                    cmd = '$';
                    StringBuilder dataToSend = new StringBuilder();
                    try
                    {
                        // The odometer is a single byte. speedDistance joins byte 85 as the high
                        // byte with byte 84 as the low byte, so 0x01 and 0x2C give 300, and it is
                        // written out as heading.
                        odometerReading = Convert.ToInt32(udpIn[86], 2);
                        speedDistance = Convert.ToInt32(udpIn[85] + udpIn[84], 2);
                        speed = Convert.ToInt32(udpIn[82], 2);
                        dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                        dataToSend.Append("boxID:" + boxID);
                        // Bytes 67 to 71 are passed as hour, minute, second and the two packed
                        // date bytes. GetOriginDateTime returns the current UTC time if they are
                        // invalid or out of its range.
                        dataToSend.Append(", origTime:" + GetOriginDateTime(udpIn[67], udpIn[68], udpIn[69], udpIn[70], udpIn[71]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                        dataToSend.Append("msg:<#MessageType#>, comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + this.protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
                        

                        string latitude = string.Empty;
                        string longitude = string.Empty;
                        string okGPS;
                        // Reads the eighth character of byte 94's bit string: '1' reports okGPS 0
                        // and anything else reports okGPS 1.
                        if (Convert.ToString(udpIn[94][7]) == "1")
                        {
                            okGPS = "0";
                        }
                        else
                        {
                            okGPS = "1";
                        }

                        // Latitude is bytes 76 to 73 joined from high to low. If flag character 6
                        // of byte 94 is '1', the sign is +1, otherwise -1. For longitude, flag
                        // character 5 set to '1' gives -1, otherwise +1. Example: latitude flag
                        // '1' with raw 12345678 gives "12.576130".
                        latitude = GetLatOrLon((udpIn[76] + udpIn[75] + udpIn[74] + udpIn[73]), (udpIn[94][6].ToString() == "1" ? (latitudeDirectionSpec * -1) : latitudeDirectionSpec)).ToString();
                        dataToSend.Append("lat:" + latitude + ", ");
                        longitude = GetLatOrLon((udpIn[80] + udpIn[79] + udpIn[78] + udpIn[77]), (udpIn[94][5].ToString() == "1" ? longitudeDirectionSpec: (longitudeDirectionSpec * -1))).ToString();
                        dataToSend.Append("lon:" + longitude + ", ");
                        dataToSend.Append("okGPS:" + okGPS + ", speed:" + speed.ToString() + ", heading:" + speedDistance.ToString() + ", snsMask:00000000, isArmed:0, priority:0");
                        dataToSend.Append(", Param:");

                        log.Info("TP [" + i.ToString() + "] SP 2 : " + dataToSend.ToString());

                        try
                        {
                            // Errors in this Param block are swallowed. The record is then queued
                            // with the fields added up to the failure, and cmd keeps the value it
                            // had at that point.
                            int ioValue = 0;
                            // Byte 65 is the IO event code looked up in IOProperties.
                            ioValue = Convert.ToInt32(udpIn[65], 2);
                            log.Info("TP [" + i.ToString() + "] SP 3 : " + ioValue.ToString());


                            if (IOProperties[ioValue.ToString()] != null && !string.IsNullOrEmpty(IOProperties[ioValue.ToString()].ToString()))
                            {
                                // Codes 7 and 8 produce a Sensor-002 record with SENSOR_NUM 3 and
                                // a status filled from byte 94 below. Code 13 produces Harsh
                                // Braking-014. Other known codes stay GPS-001.
                                if (ioValue.ToString() == "7" || ioValue.ToString() == "8")
                                {
                                    cmd = 'S';
                                    dataToSend.Append("SENSOR_NUM=3;SENSOR_STATUS=<#SStatus#>;Charger Status=0;Battery Running Status=0;Odometer=<#Odo#>;Battery Status=000;SensorInfo1=0;SensorInfo2= 0;");
                                }
                                else if (ioValue.ToString() == "13")
                                {
                                    cmd = 'b';
                                    dataToSend.Append("<#HBA#>:1; Odometer=<#Odo#>;speed1=0;");
                                }
                                else
                                {
                                    cmd = '$';
                                    dataToSend.Append("Charger Status=0;Battery Running Status=0;Odometer=<#Odo#>;Battery Status=000;SensorInfo1=0;SensorInfo2=0;");
                                }
                                dataToSend.Append("MsgType=");
                                dataToSend.Append(IOProperties[ioValue.ToString()].ToString() + ";");
                            }
                            else
                            {
                                dataToSend.Append("Charger Status=0;Battery Running Status=0;Odometer=<#Odo#>;Battery Status=000;SensorInfo1=0;SensorInfo2=0;");
                                dataToSend.Append("MsgType=");
                                dataToSend.Append("GPS" + ";");
                            }

                            // Text fields are raw ASCII at fixed offsets: header 2 to 6, vendor 8
                            // to 13, version 15 to 20, status 22, vehicle 40 to 49, operator 51 to
                            // 60 and type 62 to 63. Bytes between these ranges, such as 7, 14 and
                            // 21, are not read.
                            dataToSend.Append("Header=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[2], 2), Convert.ToByte(udpIn[3], 2), Convert.ToByte(udpIn[4], 2), Convert.ToByte(udpIn[5], 2), Convert.ToByte(udpIn[6], 2) }));
                            dataToSend.Append(";VendorID=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[8], 2), Convert.ToByte(udpIn[9], 2), Convert.ToByte(udpIn[10], 2), Convert.ToByte(udpIn[11], 2), Convert.ToByte(udpIn[12], 2), Convert.ToByte(udpIn[13], 2) }));
                            dataToSend.Append(";Version=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[15], 2), Convert.ToByte(udpIn[16], 2), Convert.ToByte(udpIn[17], 2), Convert.ToByte(udpIn[18], 2), Convert.ToByte(udpIn[19], 2), Convert.ToByte(udpIn[20], 2) }));
                            dataToSend.Append(";PacketStatus=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[22], 2) }));
                            dataToSend.Append(";VehicleNumber=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[40], 2), Convert.ToByte(udpIn[41], 2), Convert.ToByte(udpIn[42], 2), Convert.ToByte(udpIn[43], 2), Convert.ToByte(udpIn[44], 2), Convert.ToByte(udpIn[45], 2), Convert.ToByte(udpIn[46], 2), Convert.ToByte(udpIn[47], 2), Convert.ToByte(udpIn[48], 2), Convert.ToByte(udpIn[49], 2) }));
                            dataToSend.Append(";Operator=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[51], 2), Convert.ToByte(udpIn[52], 2), Convert.ToByte(udpIn[53], 2), Convert.ToByte(udpIn[54], 2), Convert.ToByte(udpIn[55], 2), Convert.ToByte(udpIn[56], 2), Convert.ToByte(udpIn[57], 2), Convert.ToByte(udpIn[58], 2), Convert.ToByte(udpIn[59], 2), Convert.ToByte(udpIn[60], 2) }));
                            dataToSend.Append(";PacketType=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[62], 2), Convert.ToByte(udpIn[63], 2) }));



                            // Characters 4, 3 and 2 of byte 94's bit string give the sensor,
                            // emergency and main-power states. In each case '0' means OFF or
                            // disconnected.
                            dataToSend = dataToSend.Replace("<#SStatus#>", Convert.ToInt32(udpIn[94].Substring(4, 1), 2) == 0 ? "OFF" : "ON");
                            dataToSend.Append(";Emrstatus=" + (Convert.ToInt32(udpIn[94].Substring(3, 1), 2) == 0 ? "OFF" : "ON"));
                            dataToSend.Append(";MainPwrstatus=" + (Convert.ToInt32(udpIn[94].Substring(2, 1), 2) == 0 ?  "Vehicle Battery disconnected " : "Vehicle Battery reconnected"));
                            dataToSend.Append(";Altitude=" + Convert.ToInt32(udpIn[86], 2).ToString());
                            dataToSend.Append(";NoofSatellites=" + Convert.ToInt32(udpIn[88], 2).ToString());

                            // Each fixed-point value takes its whole part from one byte and its
                            // hundredths from one nibble of a shared byte: the high nibble for the
                            // first value of a pair, the low nibble for the second. Example: byte
                            // 90 = 3, byte 91 = 0x5A and byte 92 = 1 give Pdope 3.05 and hdope
                            // 1.1. A nibble tops out at 15, so the fraction never exceeds 0.15.
                            int wholePart;
                            Decimal fixedPointValue;
                            wholePart = Convert.ToInt32(udpIn[90], 2);

                            fixedPointValue = Convert.ToInt32(udpIn[91].Substring(0, 4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";Pdope=" + fixedPointValue.ToString());


                            wholePart = Convert.ToInt32(udpIn[92], 2);

                            fixedPointValue = Convert.ToInt32(udpIn[91].Substring(4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";hdope=" + fixedPointValue.ToString());

                            wholePart = Convert.ToInt32(udpIn[96], 2);
                            fixedPointValue = Convert.ToInt32(udpIn[97].Substring(0, 4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";MainVoltage=" + fixedPointValue.ToString());

                            wholePart = Convert.ToInt32(udpIn[98], 2);
                            fixedPointValue = Convert.ToInt32(udpIn[97].Substring(4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";InternalVoltage=" + fixedPointValue.ToString());

                            // DigIN is the high nibble of byte 85 and DigOUT the low nibble of
                            // byte 84, the same bytes that form speedDistance above.
                            dataToSend.Append(";DigIN=" + Convert.ToInt32(udpIn[85].Substring(0, 4), 2).ToString());
                            dataToSend.Append(";DigOUT=" + (Convert.ToInt32(udpIn[84].Substring(4), 2) == 0 ? "Disable" : "Enable"));

                            wholePart = Convert.ToInt32(udpIn[102], 2);
                            fixedPointValue = Convert.ToInt32(udpIn[103].Substring(0, 4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";AnalogIN1=" + fixedPointValue.ToString());

                            wholePart = Convert.ToInt32(udpIn[104], 2);
                            fixedPointValue = Convert.ToInt32(udpIn[103].Substring(4), 2) / 100.0M;
                            fixedPointValue += wholePart;
                            dataToSend.Append(";AnalogIN2=" + fixedPointValue.ToString());



                            // Each two-byte value takes the higher index as its high byte; for
                            // example, bytes 108 = 0x2C and 109 = 0x01 give MCC 300.
                            dataToSend.Append(";GSMSignalStrength=" + Convert.ToInt32(udpIn[106], 2).ToString());
                            dataToSend.Append(";MCC=" + Convert.ToInt32(udpIn[109] + udpIn[108], 2).ToString());
                            dataToSend.Append(";MNC=" + Convert.ToInt32(udpIn[112] + udpIn[111], 2).ToString());
                            dataToSend.Append(";LAC=" + Convert.ToInt32(udpIn[114] + udpIn[113], 2).ToString());
                            dataToSend.Append(";CellID=" + Convert.ToInt32(udpIn[116] + udpIn[115], 2).ToString());
                            dataToSend.Append(";CellID1=" + Convert.ToInt32(udpIn[119] + udpIn[118], 2).ToString());
                            dataToSend.Append(";LAC1=" + Convert.ToInt32(udpIn[121] + udpIn[120], 2).ToString());
                            dataToSend.Append(";GSMSignalStrength1=" + Convert.ToInt32(udpIn[122], 2).ToString());
                            dataToSend.Append(";CellID2=" + Convert.ToInt32(udpIn[125] + udpIn[124], 2).ToString());
                            dataToSend.Append(";LAC2=" + Convert.ToInt32(udpIn[127] + udpIn[126], 2).ToString());
                            dataToSend.Append(";GSMSignalStrength2=" + Convert.ToInt32(udpIn[128], 2).ToString());
                            dataToSend.Append(";CellID3=" + Convert.ToInt32(udpIn[131] + udpIn[130], 2).ToString());
                            dataToSend.Append(";LAC3=" + Convert.ToInt32(udpIn[133] + udpIn[132], 2).ToString());
                            dataToSend.Append(";GSMSignalStrength3=" + Convert.ToInt32(udpIn[134], 2).ToString());
                            dataToSend.Append(";CellID4=" + Convert.ToInt32(udpIn[137] + udpIn[136], 2).ToString());
                            dataToSend.Append(";LAC4=" + Convert.ToInt32(udpIn[139] + udpIn[138], 2).ToString());
                            dataToSend.Append(";GSMSignalStrength4=" + Convert.ToInt32(udpIn[140], 2).ToString() + ";");
                        }
                        catch (Exception)
                        {
                        }
                        // The placeholders are filled after the inner try, so they are replaced
                        // even if the Param block failed. <#Odo#> always becomes 0, and
                        // <#SStatus#> becomes 0 if byte 94 was never reached.
                        dataToSend.Replace("<#MessageType#>", messageCharacters[cmd].ToString());
                        if (dataToSend.ToString().Contains("<#Odo#>"))
                        {
                            dataToSend.Replace("<#Odo#>", "0");
                        }
                        if (dataToSend.ToString().Contains("<#SStatus#>"))
                        {
                            dataToSend.Replace("<#SStatus#>", "0");
                        }
                        if (dataToSend.ToString().Contains("<#Idling#>"))
                        {
                            dataToSend.Replace("<#Idling#>", "0");
                        }
                        this.deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
                        if (dataToSend != null && !string.IsNullOrEmpty(boxID))
                        {
                            // The sender is registered under its IMEI, so a later box-status packet
                            // from the same address carries that IMEI.
                            OnlineDeviceIDs.RemoveInActiveOnlineDevices();
                            // Inactive entries are cleared first. The id is then added if no
                            // address is registered for it, or updated with the current address
                            // and port otherwise, before the record is queued.
                            if (OnlineDeviceIDs.getOnlineDeviceIPs(boxID) == string.Empty)
                                OnlineDeviceIDs.AddOnlineDevices(boxID, oCommIP.Address.ToString(), oCommIP.Port.ToString());
                            else
                                OnlineDeviceIDs.UpdateOnlineDevices(boxID, oCommIP.Address.ToString(), oCommIP.Port.ToString());
                            CommonFunctions.LogMessageInQueue_TP(dataToSend.ToString(), this.deviceMessagePriority, epSender, log);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("Error in parsing the IP Packet : {0}", ex.Message);
                    }
                    finally
                    {
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Builds the text written to the log when ParseData fails: the reason, the hex dump, the
        /// current UTC time, the sender's address and port, and the CommunicationMode setting. It
        /// also sets the shared priority to Lowest.
        /// </summary>
        private StringBuilder FrameInvalidDataMessage(StringBuilder dataPacket, string errorMessage, IPEndPoint epSender)
        {
            this.deviceMessagePriority = System.Messaging.MessagePriority.Lowest;
            StringBuilder errorPacket = new StringBuilder();
            errorPacket.Append(errorMessage);
            errorPacket.Append(" , DataPacket:");
            errorPacket.Append(dataPacket);
            errorPacket.Append(" , DateTimeReceived:");
            errorPacket.Append(DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt"));
            errorPacket.Append(" , CommInfo1:");
            errorPacket.Append(epSender.Address.ToString());
            errorPacket.Append(" , CommInfo2:");
            errorPacket.Append(epSender.Port.ToString());
            errorPacket.Append(" , commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] ?? "");
            return errorPacket;
        }

        /// <summary>
        /// Builds an IP-update record from fixed offsets: box id from bytes 1 to 6, reported
        /// address and port from bytes 8 to 19, destination address and port from bytes 20 to 31,
        /// and reason and signal strength from bytes 32 and 33. On error the partly built text is
        /// returned and the priority is left unchanged; on success the priority becomes VeryHigh.
        /// </summary>
        private StringBuilder ParseIPAddress(char cmd)
        {
            StringBuilder dataToSend = new StringBuilder();
            try
            {
                dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                dataToSend.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
                dataToSend.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + GetIPAddress(new[] { udpIn[8], udpIn[9], udpIn[10], udpIn[11], udpIn[12], udpIn[13], udpIn[14], udpIn[15] }) + ", comm2:" + GetPortNo(new[] { udpIn[16], udpIn[17], udpIn[18], udpIn[19] }) + ", protocolType:" + this.protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:9");
                dataToSend.Append(", destinationIP:" + GetIPAddress(new[] { udpIn[20], udpIn[21], udpIn[22], udpIn[23], udpIn[24], udpIn[25], udpIn[26], udpIn[27] }));
                dataToSend.Append(":");
                dataToSend.Append(GetPortNo(new[] { udpIn[28], udpIn[29], udpIn[30], udpIn[31] }));
                dataToSend.Append(", Param:IPReason=" + Convert.ToInt16(udpIn[32], 2) + ";Modem Signal Strength=" + Convert.ToUInt16(udpIn[33], 2));
                log.Info("MSG_IN : " + dataToSend.ToString());
                this.deviceMessagePriority = MessagePriority.VeryHigh;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in parsing the IP Packet : {0}", ex.Message);
            }
            return dataToSend;
        }

        /// <summary>
        /// Six base-2 byte strings read as six ASCII characters.
        /// </summary>
        private string GetDeviceIDForCommandByte7(string deviceDigit1, string deviceDigit2, string deviceDigit3, string deviceDigit4, string deviceDigit5, string deviceDigit6)
        {
            return Encoding.ASCII.GetString(new byte[] { Convert.ToByte(deviceDigit1, 2), Convert.ToByte(deviceDigit2, 2), Convert.ToByte(deviceDigit3, 2), Convert.ToByte(deviceDigit4, 2), Convert.ToByte(deviceDigit5, 2), Convert.ToByte(deviceDigit6, 2) });
        }

        /// <summary>
        /// Each octet is two bytes of ASCII hex text, so "C0" gives 192 and "C0A80001" becomes
        /// 192.168.0.1. A bad hex digit throws to the caller.
        /// </summary>
        private string GetIPAddress(string[] ipAddressValues)
        {
            try
            {
                return Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[0], 2), Convert.ToByte(ipAddressValues[1], 2) }), 16).ToString() +
                "." + Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[2], 2), Convert.ToByte(ipAddressValues[3], 2) }), 16).ToString() +
                "." + Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[4], 2), Convert.ToByte(ipAddressValues[5], 2) }), 16).ToString() +
                "." + Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[6], 2), Convert.ToByte(ipAddressValues[7], 2) }), 16).ToString();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Four ASCII hex characters read as one number: "1F90" gives 8080.
        /// </summary>
        private int GetPortNo(string[] portValues)
        {
            return Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(portValues[0], 2), Convert.ToByte(portValues[1], 2), Convert.ToByte(portValues[2], 2), Convert.ToByte(portValues[3], 2) }), 16);
        }
        #endregion
    }

    /// <summary>
    /// Members that ParseMessagesIn35 and TPParseMessagesIn35 share, with the fields they read.
    /// </summary>
    public abstract class ParseMessagesBase
    {
        /// <summary>
        /// Filled by the derived constructor. Dispose sets it to null, after which every lookup on
        /// it in the parsing methods throws.
        /// </summary>
        protected Hashtable messageCharacters = new Hashtable();
        /// <summary>
        /// Letter-plus-number keys read by GetFlashParameters.
        /// </summary>
        protected Dictionary<string, string> dFlashParameters = new Dictionary<string, string>();
        /// <summary>
        /// Set by ParseData before any parser runs; the date helpers log through it.
        /// </summary>
        protected log4net.ILog log;

        /// <summary>
        /// Joins 20 base-2 byte strings into ASCII text; the overload further down does the same
        /// for 12.
        /// </summary>
        protected string GetMobileNoForCommandByte7(string deviceDigit1, string deviceDigit2, string deviceDigit3, string deviceDigit4, string deviceDigit5, string deviceDigit6, string deviceDigit7, string deviceDigit8, string deviceDigit9, string deviceDigit10, string deviceDigit11, string deviceDigit12, string deviceDigit13, string deviceDigit14, string deviceDigit15, string deviceDigit16, string deviceDigit17, string deviceDigit18, string deviceDigit19, string deviceDigit20)
        {
            return Encoding.ASCII.GetString(new byte[] { Convert.ToByte(deviceDigit1, 2), Convert.ToByte(deviceDigit2, 2), Convert.ToByte(deviceDigit3, 2), Convert.ToByte(deviceDigit4, 2), Convert.ToByte(deviceDigit5, 2), Convert.ToByte(deviceDigit6, 2), Convert.ToByte(deviceDigit7, 2), Convert.ToByte(deviceDigit8, 2), Convert.ToByte(deviceDigit9, 2), Convert.ToByte(deviceDigit10, 2), Convert.ToByte(deviceDigit11, 2), Convert.ToByte(deviceDigit12, 2), Convert.ToByte(deviceDigit13, 2), Convert.ToByte(deviceDigit14, 2), Convert.ToByte(deviceDigit15, 2), Convert.ToByte(deviceDigit16, 2), Convert.ToByte(deviceDigit17, 2), Convert.ToByte(deviceDigit18, 2), Convert.ToByte(deviceDigit19, 2), Convert.ToByte(deviceDigit20, 2) });
        }

        /// <summary>
        /// Same decoding, range window and fallback as GetOriginDateTime below, but it writes
        /// nothing to the log.
        /// </summary>
        protected string GetGeozoneDateTime(string hour, string minutes, string seconds, string datePart1, string datePart2)
        {
            StringBuilder date = new StringBuilder();
            try
            {
                string strDatePart = datePart1 + datePart2;
                if (ConfigurationManager.AppSettings["DateFormat"].ToString() == "ddmmyyyy")
                {
                    date.Append(Convert.ToInt32(strDatePart.Substring(0, 5), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(5, 4), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(9), 2) + 2000);
                    date.Append(" ");
                    date.Append(Convert.ToInt32(hour, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(minutes, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(seconds, 2));
                }
                else
                {
                    date.Append(Convert.ToInt32(strDatePart.Substring(5, 4), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(0, 5), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(9), 2) + 2000);
                    date.Append(" ");
                    date.Append(Convert.ToInt32(hour, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(minutes, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(seconds, 2));
                }
                int year = Convert.ToInt32(strDatePart.Substring(9), 2) + 2000;
                int month = Convert.ToInt32(strDatePart.Substring(5, 4), 2);
                int day = Convert.ToInt32(strDatePart.Substring(0, 5), 2);
                DateTime gpsDate = new DateTime(year, month, day, Convert.ToInt32(hour, 2), Convert.ToInt32(minutes, 2), Convert.ToInt32(seconds, 2));
                date = null;
                TimeSpan ts = DateTime.Now.ToUniversalTime() - gpsDate;
                if (ts.TotalDays < 730 && ts.TotalDays > -30)
                    gpsDate = gpsDate;
                else
                    gpsDate = DateTime.Now.ToUniversalTime();
                return gpsDate.ToString("dd/MM/yyyy hh:mm:ss tt");
            }
            catch
            {
                return DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt");
            }
        }

        /// <summary>
        /// Decodes a packed device time. The two date bytes are joined into one bit string: the
        /// first 5 bits give the day, the next 4 the month, and the remaining bits are added to
        /// 2000 for the year. Example: a string starting 01111 0011 gives day 15 and month 3.
        /// </summary>
        protected string GetOriginDateTime(string hour, string minutes, string seconds, string datePart1, string datePart2)
        {
            StringBuilder date = new StringBuilder();
            try
            {
                //little endian

                string strDatePart = datePart1 + datePart2;

                // A missing DateFormat setting makes ToString throw, which falls to the catch and
                // returns the current time. The text built in either branch only feeds the error
                // log in the catch; the returned value comes from gpsDate.
                if (ConfigurationManager.AppSettings["DateFormat"].ToString() == "ddmmyyyy")
                {
                    date.Append(Convert.ToInt32(strDatePart.Substring(0, 5), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(5, 4), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(9), 2) + 2000);
                    date.Append(" ");
                    date.Append(Convert.ToInt32(hour, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(minutes, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(seconds, 2));
                }
                else
                {
                    date.Append(Convert.ToInt32(strDatePart.Substring(5, 4), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(0, 5), 2));
                    date.Append("/");
                    date.Append(Convert.ToInt32(strDatePart.Substring(9), 2) + 2000);
                    date.Append(" ");
                    date.Append(Convert.ToInt32(hour, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(minutes, 2));
                    date.Append(":");
                    date.Append(Convert.ToInt32(seconds, 2));
                }
                int year = Convert.ToInt32(strDatePart.Substring(9), 2) + 2000;
                int month = Convert.ToInt32(strDatePart.Substring(5, 4), 2);
                int day = Convert.ToInt32(strDatePart.Substring(0, 5), 2);
                // The DateTime constructor throws on an impossible value such as month 0 or day 31
                // in April, and the catch then returns the current UTC time.
                DateTime gpsDate = new DateTime(year, month, day, Convert.ToInt32(hour, 2), Convert.ToInt32(minutes, 2), Convert.ToInt32(seconds, 2));
                log.Info("Date time got from GPS : " + gpsDate.ToString("dd/MM/yyyy hh:mm:ss tt"));
                date = null;
                // A device time 30 or more days ahead of the current UTC time, or 730 or more days
                // behind it, is replaced by the current UTC time.
                TimeSpan ts = DateTime.Now.ToUniversalTime() - gpsDate;
                if (ts.TotalDays < 730 && ts.TotalDays > -30)
                    gpsDate = gpsDate;
                else
                    gpsDate = DateTime.Now.ToUniversalTime();
                // Formatted as day/month/year on a 12-hour clock with AM/PM.
                return gpsDate.ToString("dd/MM/yyyy hh:mm:ss tt");
            }
            catch
            {
                log.Error("Date time got from GPS : " + date);
                return DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt");
            }
        }

        /// <summary>
        /// Maps 1 to 24 onto multiples of 1800: 1 gives 1800, 2 gives 3600 and 24 gives 43200. An
        /// input of 0 indexes -1 and anything above 24 runs past the end, so both throw.
        /// </summary>
        protected string GetRptInterval(uint reportingInterval)
        {
            int[] sampling = new int[24];
            sampling[0] = Convert.ToInt32(1800);
            sampling[1] = Convert.ToInt32(3600);
            sampling[2] = Convert.ToInt32(5400);
            sampling[3] = Convert.ToInt32(7200);
            sampling[4] = Convert.ToInt32(9000);
            sampling[5] = Convert.ToInt32(10800);
            sampling[6] = Convert.ToInt32(12600);
            sampling[7] = Convert.ToInt32(14400);
            sampling[8] = Convert.ToInt32(16200);
            sampling[9] = Convert.ToInt32(18000);
            sampling[10] = Convert.ToInt32(19800);
            sampling[11] = Convert.ToInt32(21600);
            sampling[12] = Convert.ToInt32(23400);
            sampling[13] = Convert.ToInt32(25200);
            sampling[14] = Convert.ToInt32(27000);
            sampling[15] = Convert.ToInt32(28800);
            sampling[16] = Convert.ToInt32(30600);
            sampling[17] = Convert.ToInt32(32400);
            sampling[18] = Convert.ToInt32(34200);
            sampling[19] = Convert.ToInt32(36000);
            sampling[20] = Convert.ToInt32(37800);
            sampling[21] = Convert.ToInt32(39600);
            sampling[22] = Convert.ToInt32(41400);
            sampling[23] = Convert.ToInt32(43200);
            return sampling[(int)reportingInterval - 1].ToString();
        }

        /// <summary>
        /// Builds the key from a type letter (1 gives I, 2 gives C, 3 gives B, 4 gives F) plus the
        /// value, so type 3 with value 1 looks up "B1" and gets "Block Full". Any other type
        /// returns empty, and a missing key throws KeyNotFoundException.
        /// </summary>
        protected string GetFlashParameters(uint type, int value)
        {
            string paramName = string.Empty;
            switch (type)
            {
                case 1://Flash Ext. Info
                    paramName = dFlashParameters["I" + value.ToString()].ToString();
                    break;
                case 2://Current Block
                    paramName = dFlashParameters["C" + value.ToString()].ToString();
                    break;
                case 3://Block Full
                    paramName = dFlashParameters["B" + value.ToString()].ToString();
                    break;
                case 4://Flash Info
                    paramName = dFlashParameters["F" + value.ToString()].ToString();
                    break;
            }
            return paramName;
        }

        /// <summary>
        /// Codes 0 to 3 have names; any other code returns an empty string.
        /// </summary>
        protected string GetEngineParameterName(int value)
        {
            switch (value)
            {
                case 0:
                    return "Send Engine Alert Parameters";
                case 1:
                    return "Engine Temperature";
                case 2:
                    return "Fuel Injection or Manifold Vaccum leak";
                case 3:
                    return "Throttle";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Releases only the message-code table. The instance cannot parse afterwards, because the
        /// lookups on messageCharacters would throw.
        /// </summary>
        public void Dispose()
        {
            if (messageCharacters != null)
                messageCharacters = null;

        }

        /// <summary>
        /// 12-byte overload of the ASCII join above.
        /// </summary>
        protected string GetMobileNoForCommandByte7(string deviceDigit1, string deviceDigit2, string deviceDigit3, string deviceDigit4, string deviceDigit5, string deviceDigit6, string deviceDigit7, string deviceDigit8, string deviceDigit9, string deviceDigit10, string deviceDigit11, string deviceDigit12)
        {
            return Encoding.ASCII.GetString(new byte[] { Convert.ToByte(deviceDigit1, 2), Convert.ToByte(deviceDigit2, 2), Convert.ToByte(deviceDigit3, 2), Convert.ToByte(deviceDigit4, 2), Convert.ToByte(deviceDigit5, 2), Convert.ToByte(deviceDigit6, 2), Convert.ToByte(deviceDigit7, 2), Convert.ToByte(deviceDigit8, 2), Convert.ToByte(deviceDigit9, 2), Convert.ToByte(deviceDigit10, 2), Convert.ToByte(deviceDigit11, 2), Convert.ToByte(deviceDigit12, 2) });
        }

        /// <summary>
        /// Builds "a/b/c h:m:s" text from datePart2, datePart1 and datePart3 + 2000, then parses it
        /// with Convert.ToDateTime, so how the first two numbers are read depends on the current
        /// culture. Unlike the other date helpers it applies no range window; any failure returns
        /// the current UTC time.
        /// </summary>
        protected string GetOriginDateTimeSMS(string hour, string minutes, string seconds, string datePart1, string datePart2, string datePart3)
        {
            StringBuilder date = new StringBuilder();
            try
            {
                string strDatePart = datePart1 + datePart2 + datePart3;
                date.Append(Convert.ToInt32(datePart2, 2));
                date.Append("/");
                date.Append(Convert.ToInt32(datePart1, 2));
                date.Append("/");
                date.Append(Convert.ToInt32(datePart3, 2) + 2000);
                date.Append(" ");
                date.Append(Convert.ToInt32(hour, 2));
                date.Append(":");
                date.Append(Convert.ToInt32(minutes, 2));
                date.Append(":");
                date.Append(Convert.ToInt32(seconds, 2));
                DateTime dt = Convert.ToDateTime(date.ToString());
                // Re-formatted into the same day/month/year 12-hour form the other helpers return.
                return dt.ToString("dd/MM/yyyy hh:mm:ss tt");
            }
            catch
            {
                return DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt");
            }

        }
    }

}
