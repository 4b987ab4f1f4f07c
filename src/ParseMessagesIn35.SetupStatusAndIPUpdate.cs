/*
 * Turns device packets into comma-separated "MSG_IN" log lines for fuel settings, geozone lists,
 * box setup, box status, IP updates, acknowledgements and combined multi-record packets. Every
 * parser reads the shared udpIn array, where each element is one packet byte written as a binary
 * string. Each parser also takes sequenceNo, epSender, protocolName and messageCharacters from the
 * rest of the class, so udpIn must hold the current packet before any of them runs. The Parse
 * methods log their line and set the shared deviceMessagePriority field. All of them except
 * ParseCombinedMessage return the line without queuing it. ParseCombinedMessage splits one packet
 * into per-record arrays, hands each record to another parser by its command character, and queues
 * every resulting line itself.
 */
using System;
using System.Linq;
using System.Text;
using System.Messaging;
using log4net;
using System.Net;

namespace TP_DCL_Application
{
    public partial class ParseMessagesIn35 : IDisposable
    {
        #region Parse Command Methods
       
        /// <summary>
        /// Builds the line for a fuel-parameter reply. The header matches the other single-record
        /// parsers, and the position fields are fixed constants because nothing in this packet is
        /// read for them.
        /// </summary>
        private StringBuilder ParseSendFuelParameters(char cmd)
        {
            StringBuilder logLine = new StringBuilder();
            logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            // Bytes 1 to 6 form the device ID as six ASCII characters; byte 0 and byte 7 are not
            // read by this method.
            logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            // Both origTime and recvTime are the current UTC time because no timestamp is read
            // from the packet here. The hh and tt pattern writes 12-hour time with an AM/PM
            // marker.
            logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            // The messageCharacters indexer is used without a ContainsKey check, so cmd must
            // already be a known key. A missing CommunicationMode setting concatenates as an empty
            // commMode.
            logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            StringBuilder tmpUDP = new StringBuilder();
            UInt32 iVal = 0;
            // The reporting interval is a 24-bit little-endian value: byte 10 supplies the high
            // bits and byte 8 the low bits. Example: bytes 8, 9 and 10 = 00101100, 00000001 and
            // 00000000 concatenate to 300, which is inside 30..86400 and is written through
            // CommonFunctions.GetDuration.
            tmpUDP.Append(udpIn[10] + udpIn[9] + udpIn[8]);
            iVal = Convert.ToUInt32(tmpUDP.ToString(), 2);
            // Zero prints Disabled. Only 30 to 86400 is formatted as a duration; 1 to 29 and
            // anything above 86400 print Reserved.
            if (iVal == 0)
                logLine.Append("Reporting Interval=" + "Disabled" + ";");
            else if (iVal >= 30 && iVal <= 86400)
                logLine.Append("Reporting Interval=" + CommonFunctions.GetDuration((int)iVal) + ";");
            else
                logLine.Append("Reporting Interval=" + "Reserved" + ";");

            // Bytes 11, 12 and 13 are single-byte percentages that share one rule: 0 is Disabled,
            // 1 to 100 prints the number with a % sign, and 101 to 255 is Reserved.
            iVal = Convert.ToUInt32(udpIn[11], 2);
            if (iVal == 0)
                logLine.Append("Fuel Drain Rate=" + "Disabled" + ";");
            else if (iVal > 100)
                logLine.Append("Fuel Drain Rate=" + "Reserved" + ";");
            else
                logLine.Append("Fuel Drain Rate=" + iVal.ToString() + " %" + ";");

            iVal = Convert.ToUInt32(udpIn[12], 2);
            if (iVal == 0)
                logLine.Append("Fuel Low Level Threshold=" + "Disabled" + ";");
            else if (iVal > 100)
                logLine.Append("Fuel Low Level Threshold=" + "Reserved" + ";");
            else
                logLine.Append("Fuel Low Level Threshold=" + iVal.ToString() + " %" + ";");

            iVal = Convert.ToUInt32(udpIn[13], 2);
            if (iVal == 0)
                logLine.Append("Fuel High Level Threshold=" + "Disabled" + ";");
            else if (iVal > 100)
                logLine.Append("Fuel High Level Threshold=" + "Reserved" + ";");
            else
                logLine.Append("Fuel High Level Threshold=" + iVal.ToString() + " %" + ";");


            // The line is logged here as well as returned, and VeryLow stays in
            // deviceMessagePriority after the method ends.
            log.Info("MSG_IN : " + logLine.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logLine;
        }
        /// <summary>
        /// Lists the geozone IDs reported by a device. Byte 8 holds the count, and each ID follows
        /// as a two-byte little-endian value starting at byte 9, written after Param: with a
        /// trailing comma.
        /// </summary>
        private StringBuilder ParseSendGeozoneIDs(char cmd)
        {
            StringBuilder logLine = new StringBuilder();            
            logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            // A count of zero leaves Param: empty. The loop needs udpIn to hold at least 9 + 2 ×
            // count elements.
            int geofenc_count = Convert.ToInt32(udpIn[8], 2);

            int index = 9;
            for (int i = 1; i <= geofenc_count; i++)
            {
                // udpIn[index + 1] comes first in the concatenation, so it forms the high byte.
                // Example: count 2 with bytes 9 to 12 = 00000001, 00000000, 00101100 and 00000001
                // gives Param:1,300,.
                logLine.Append(Convert.ToInt32(udpIn[index + 1] + udpIn[index], 2));
                index += 2;
                logLine.Append(",");
            }

            log.Info("MSG_IN : " + logLine.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logLine;
        }
        /// <summary>
        /// Decodes a box-setup reply. It covers the reporting interval in distance or time mode,
        /// the speed threshold, the sensor-message bits and the geofence value.
        /// </summary>
        private StringBuilder ParseSendBoxSetup(char cmd)
        {
            StringBuilder logLine = new StringBuilder();
            logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            StringBuilder tmpUDP = new StringBuilder();
            UInt32 iVal = 0;
            // The top bit of byte 10, the first character of its binary string, selects distance
            // mode. Otherwise all 24 bits form a time interval read exactly as in
            // ParseSendFuelParameters.
            if (udpIn[10][0] == '1')
            {
                // In distance mode the flag bit is dropped, leaving a 23-bit value from the low
                // seven bits of byte 10 followed by bytes 9 and 8. Example: bytes 10, 9 and 8 =
                // 10000000, 00000011 and 11101000 give 1000. That is inside 250..10000, so the
                // line gets Reporting Interval=1000;ReportingIn=Distance(Meters);.
                tmpUDP.Append(udpIn[10].Substring(1, 7));
                tmpUDP.Append(udpIn[9] + udpIn[8]);
                iVal = Convert.ToUInt32(tmpUDP.ToString(), 2);
                // Distance values are printed as raw numbers, not through GetDuration; 1 to 249
                // and anything above 10000 print Reserved.
                if (iVal == 0)
                    logLine.Append("Reporting Interval=" + "Disabled" + ";");
                else if (iVal >= 250 && iVal <= 10000)
                    logLine.Append("Reporting Interval=" + iVal.ToString() + ";");
                else
                    logLine.Append("Reporting Interval=" + "Reserved" + ";");
                logLine.Append("ReportingIn=Distance(Meters);");
            }
            else
            {
                tmpUDP.Append(udpIn[10] + udpIn[9] + udpIn[8]);
                iVal = Convert.ToUInt32(tmpUDP.ToString(), 2);
                if (iVal == 0)
                    logLine.Append("Reporting Interval=" + "Disabled" + ";");
                else if (iVal >= 30 && iVal <= 86400)
                    logLine.Append("Reporting Interval=" + CommonFunctions.GetDuration((int)iVal) + ";");
                else
                    logLine.Append("Reporting Interval=" + "Reserved" + ";");
                logLine.Append("ReportingIn=TimeBased;");
            }
            // Byte 11 is printed as a plain number with no range rule.
            logLine.Append("Speed Threshold=" + Convert.ToInt16(udpIn[11], 2).ToString() + ";");
            // Byte 12 is appended as its raw binary string, so each sensor bit appears as a 0 or 1
            // character.
            logLine.Append("SensorMessages=" + udpIn[12] + ";");
            // The geofence value is 16 bits, little-endian, from bytes 13 and 14. Zero writes
            // GeoFence=0;, values 1 to 100 and 65535 append nothing so the field is absent, and
            // 101 to 65534 are written as they are.
            iVal = Convert.ToUInt32(udpIn[14] + udpIn[13], 2);
            if (iVal == 0)
                logLine.Append("GeoFence=0;");
            else if (iVal <= 100 || iVal >= 65535)
                logLine.Append("");
            else
                logLine.Append("GeoFence=" + iVal + ";");

            log.Info("MSG_IN : " + logLine.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logLine;
        }
        /// <summary>
        /// Decodes a box-status reply. It reads the sensor mask and armed flag from fixed bit
        /// positions, then two four-character battery readings, then five text fields that each end
        /// with '|'.
        /// </summary>
        private StringBuilder ParseSendBoxStatus(char cmd)
        {

            StringBuilder logLine = new StringBuilder();
            logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:");
            // snsMask is the low nibble of byte 10 followed by the low nibble of byte 11, written
            // as eight binary digits. Substring(4, 4) takes the last four characters of each
            // eight-character string.
            logLine.Append(udpIn[10].Substring(4, 4) + udpIn[11].Substring(4, 4));
            // isArmed is the least significant bit of byte 8, which is the last character of its
            // binary string.
            logLine.Append(", isArmed:" + ((udpIn[8][7] == '1') ? "1" : "0") + ", priority:0, Param:");
            // Each battery reading is four ASCII characters: bytes 13 to 16 for the main battery
            // and 17 to 20 for the backup. Each byte is converted to one char.
            logLine.Append("Main Battery=" + Convert.ToChar(Convert.ToUInt16(udpIn[13], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[14], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[15], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[16], 2)) + ";");
            logLine.Append("Backup Battery=" + Convert.ToChar(Convert.ToUInt16(udpIn[17], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[18], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[19], 2)) + Convert.ToChar(Convert.ToUInt16(udpIn[20], 2)) + ";");
            logLine.Append("S.No=");
            // Byte 21 is skipped, and the text fields start at byte 22. Each loop copies
            // characters until it reaches a '|' byte, and the index then steps over that
            // delimiter. Every field, including the last, must therefore end with '|' inside
            // udpIn.
            int index = 22;

            while (!(Convert.ToChar(Convert.ToUInt16(udpIn[index], 2))).Equals('|'))
            {
                logLine.Append(Convert.ToChar(Convert.ToUInt16(udpIn[index++], 2)));
            }
            logLine.Append(";");
            index += 1;
            logLine.Append("Version=");
            while (!(Convert.ToChar(Convert.ToUInt16(udpIn[index], 2))).Equals('|'))
            {
                logLine.Append(Convert.ToChar(Convert.ToUInt16(udpIn[index++], 2)));
            }
            logLine.Append(";");
            index += 1;
            logLine.Append("Memory=");
            while (!(Convert.ToChar(Convert.ToUInt16(udpIn[index], 2))).Equals('|'))
            {
                logLine.Append(Convert.ToChar(Convert.ToUInt16(udpIn[index++], 2)));
            }
            logLine.Append(";");
            index += 1;
            StringBuilder simNoORESNo = new StringBuilder();
            while (!(Convert.ToChar(Convert.ToUInt16(udpIn[index], 2))).Equals('|'))
            {
                simNoORESNo.Append(Convert.ToChar(Convert.ToUInt16(udpIn[index++], 2)));
            }

            // More than 12 characters labels the field SIM No; otherwise it is ESN No. Example: a
            // 19-character value becomes SIM No=..., while an 11-character value becomes ESN
            // No=....
            logLine.Append((simNoORESNo.Length > 12 ? "SIM No" : "ESN No") + "=" + simNoORESNo.ToString());
            logLine.Append(";");
            simNoORESNo = null;
            index += 1;
            // Cell No is the final field, so its closing '|' ends the loop but is not stepped
            // over.
            logLine.Append("Cell No=");
            while (!(Convert.ToChar(Convert.ToUInt16(udpIn[index], 2))).Equals('|'))
            {
                logLine.Append(Convert.ToChar(Convert.ToUInt16(udpIn[index++], 2)));
            }
            logLine.Append(";");

            log.Info("MSG_IN : " + logLine.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logLine;
        }
       
        /// <summary>
        /// Formats an error line for a packet that failed to parse, pairing the reason with the
        /// packet dump, the current UTC time and the sender endpoint. It sets deviceMessagePriority
        /// to Lowest but neither logs nor queues the line; ParseCombinedMessage does both after
        /// calling it.
        /// </summary>
        private StringBuilder FrameInvalidDataMessage(StringBuilder dataPacket, string errorMessage, IPEndPoint epSender)
        {
            deviceMessagePriority = MessagePriority.Lowest;
            StringBuilder errorBuilder = new StringBuilder();
            errorBuilder.Append(errorMessage);
            errorBuilder.Append(" , DataPacket:");
            errorBuilder.Append(dataPacket);
            errorBuilder.Append(" , DateTimeReceived:");
            errorBuilder.Append(DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt"));
            errorBuilder.Append(" , CommInfo1:");
            // The epSender parameter hides the class member of the same name, so the endpoint
            // written here is the one passed in.
            errorBuilder.Append(epSender.Address.ToString());
            errorBuilder.Append(" , CommInfo2:");
            errorBuilder.Append(epSender.Port.ToString());
            // The ?? operator writes an empty commMode when the CommunicationMode setting is
            // absent.
            errorBuilder.Append(" , commMode:" + (System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] ?? ""));
            return errorBuilder;
        }
        /// <summary>
        /// Decodes an IP-update packet. Here comm1 and comm2 come from addresses carried inside the
        /// packet rather than from epSender, and a destinationIP:port field is added. priority:9 is
        /// a fixed text value. deviceMessagePriority becomes VeryHigh only when every step
        /// succeeds. On any exception the error is logged, the priority is left unchanged, and the
        /// partly built line is returned.
        /// </summary>
        private StringBuilder ParseIPAddress(char cmd)
        {
            StringBuilder logLine = new StringBuilder();
            try
            {
                logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
                logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                // Bytes 8 to 15 hold the reported IP as four pairs of ASCII hex digits, and bytes
                // 16 to 19 hold the port as four ASCII hex digits.
                logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + GetIPAddress(new string[] { udpIn[8], udpIn[9], udpIn[10], udpIn[11], udpIn[12], udpIn[13], udpIn[14], udpIn[15] }) + ", comm2:" + GetPortNo(new string[] { udpIn[16], udpIn[17], udpIn[18], udpIn[19] }) + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
                logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:9");
                // The destination uses the same layout: bytes 20 to 27 for the address and bytes
                // 28 to 31 for the port.
                logLine.Append(", destinationIP:" + GetIPAddress(new string[] { udpIn[20], udpIn[21], udpIn[22], udpIn[23], udpIn[24], udpIn[25], udpIn[26], udpIn[27] }));
                logLine.Append(":");
                logLine.Append(GetPortNo(new string[] { udpIn[28], udpIn[29], udpIn[30], udpIn[31] }));
                // Bytes 32 and 33 are single binary values for the IP reason code and the modem
                // signal strength.
                logLine.Append(", Param:IPReason=" + Convert.ToInt16(udpIn[32], 2) + ";Modem Signal Strength=" + Convert.ToUInt16(udpIn[33], 2));
                log.Info("MSG_IN : " + logLine.ToString());
                deviceMessagePriority = MessagePriority.VeryHigh;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in parsing the IP Packet : {0}", ex.Message);
            }
            return logLine;
        }
        /// <summary>
        /// Converts six binary-string bytes to bytes and reads them as ASCII, giving a
        /// six-character device ID. Encoding.ASCII turns any byte above 127 into '?', and a string
        /// that is not valid binary for one byte throws.
        /// </summary>
        private string GetDeviceIDForCommandByte7(string deviceDigit1, string deviceDigit2, string deviceDigit3, string deviceDigit4, string deviceDigit5, string deviceDigit6)
        {
            byte[] deviceID = { Convert.ToByte(deviceDigit1, 2), Convert.ToByte(deviceDigit2, 2), Convert.ToByte(deviceDigit3, 2), Convert.ToByte(deviceDigit4, 2), Convert.ToByte(deviceDigit5, 2), Convert.ToByte(deviceDigit6, 2) };
            return Encoding.ASCII.GetString(deviceID);
        }
        /// <summary>
        /// Builds a dotted IPv4 string from eight bytes that are ASCII hex digits, two per octet.
        /// Example: bytes spelling "C0A8010A" give 192.168.1.10. A non-hex character makes
        /// Convert.ToInt32 throw, and the catch rethrows it unchanged to the caller's handler.
        /// </summary>
        private string GetIPAddress(string[] ipAddressValues)
        {
            try
            {
                return Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[0], 2), Convert.ToByte(ipAddressValues[1], 2) }), 16) + "." +
                Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[2], 2), Convert.ToByte(ipAddressValues[3], 2) }), 16) + "." +
                Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[4], 2), Convert.ToByte(ipAddressValues[5], 2) }), 16) + "." +
                Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(ipAddressValues[6], 2), Convert.ToByte(ipAddressValues[7], 2) }), 16);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Reads four ASCII hex digits as one number, most significant digit first. Example: "1F90"
        /// gives 8080.
        /// </summary>
        private int GetPortNo(string[] portValues)
        {
            return Convert.ToInt32(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(portValues[0], 2), Convert.ToByte(portValues[1], 2), Convert.ToByte(portValues[2], 2), Convert.ToByte(portValues[3], 2) }), 16);
        }
        /// <summary>
        /// Builds the line for an acknowledgement, which has no parameters beyond the header.
        /// IsAckOrResponse is set before the try block, so it stays true even when parsing fails.
        /// On failure the error is logged, the priority is left unchanged, and the partial line is
        /// returned.
        /// </summary>
        private StringBuilder ParseAckPacket(char cmd)
        {
            IsAckOrResponse = true;
            
            StringBuilder logLine = new StringBuilder();
            try
            {
                logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
                logLine.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
                logLine.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address + ", comm2:" + epSender.Port + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
                logLine.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0");
                logLine.Append(", Param:Nothing");
                log.Info("MSG_IN : " + logLine.ToString());
                deviceMessagePriority = MessagePriority.VeryLow;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in parsing the IP Packet : {0}", ex.Message);
            }
            return logLine;
        }
        /// <summary>
        /// Handles a packet that bundles several records. It first logs and queues a line for the
        /// container. It then rebuilds each record as a standalone 32-element packet, dispatches it
        /// to the matching parser, and queues that parser's line.
        /// </summary>
        private void ParseCombinedMessage(char cmd)
        {
            StringBuilder logLine = new StringBuilder();
            logLine.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            int bID = 0;
            // Unlike the other parsers, the box ID here is numeric: bytes 1 to 3 read as a 24-bit
            // little-endian number. Example: bytes 1, 2 and 3 = 00111001, 00110000 and 00000000
            // give 12345.
            logLine.Append("boxID:" + Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2) + ", ");
            bID = Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2);
            // The origin time comes from bytes near the end of the packet and is passed to
            // GetOriginDateTime in the order length-7, length-6, length-5, length-3, length-4.
            logLine.Append("origTime:" + GetOriginDateTime(udpIn[udpIn.Length - 7], udpIn[udpIn.Length - 6], udpIn[udpIn.Length - 5], udpIn[udpIn.Length - 3], udpIn[udpIn.Length - 4]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logLine.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:Nothing");
            log.Info("MSG_IN : " + logLine.ToString());
            if (cmd.Equals('L')) //URGENT MESSAGES
                deviceMessagePriority = MessagePriority.High; //Priority 5
            else
                deviceMessagePriority = MessagePriority.VeryLow; //Priority 1
            // The container line is queued only when ReadFaultyDeviceXML returns false for this
            // box ID; the same test gates each record line below.
            if (!ReadFaultyDeviceXML(bID))
                CommonFunctions.LogMessageInQueue(logLine.ToString(), deviceMessagePriority, epSender, log);

            // Byte 5 is the record count and byte 6 the size of each record in bytes. Records
            // start at byte 7 and sit back to back.
            int noOfRecords = Convert.ToInt32(udpIn[5], 2);
            int recordSize = Convert.ToInt32(udpIn[6], 2);
            log.InfoFormat("---> INTERNAL REC#=" + noOfRecords + " RECSIZE=" + recordSize + "", null);
            string[] localUDPIn = new string[30];
            StringBuilder packetMessage = new StringBuilder();
            logLine = new StringBuilder();
            for (int i = 0; i < noOfRecords; i++)
            {
                // Each record gets a fresh 32-element array. Slots 0 to 3 copy the outer packet's
                // first four bytes and slots from 4 onward hold the record. Slot 30 holds a
                // recomputed XOR value and slot 31 the outer packet's last byte. Slots after the
                // record and before slot 30 stay null.
                localUDPIn = new string[32];
                int recordStart = 7 + (i * recordSize);
                // A record must fit in slots 4 to 29, so at most 26 bytes, and must lie wholly
                // inside udpIn. The first record that fails either test is logged and ends the
                // loop, so any later records are not processed. Example: RECSIZE=20 and i=2 give
                // recordStart 47, so udpIn needs at least 67 elements.
                if (recordSize > localUDPIn.Length - 6 || recordStart + recordSize > udpIn.Length)
                {
                    log.Error("---> INTERNAL record " + i + " of " + noOfRecords + " with RECSIZE=" + recordSize + " does not fit in packet of length " + udpIn.Length);
                    break;
                }
                Array.Copy(udpIn, 0, localUDPIn, 0, 4);
                Array.Copy(udpIn, recordStart, localUDPIn, 4, recordSize);
                // XorStrings is applied to the rebuilt array, so slot 30 is computed from this
                // record's array rather than copied from the outer packet.
                ushort calcXOR = XorStrings(localUDPIn, 0);
                localUDPIn[30] = CommonFunctions.ToBitArray(calcXOR);
                localUDPIn[31] = udpIn[udpIn.Length - 1];
                logLine = null;
                packetMessage = new StringBuilder();
                for (int j = 0; j < localUDPIn.Length; j++)
                {
                    // Each slot is written as a two-digit uppercase hex byte followed by a space,
                    // producing the dump logged on the next line.
                    packetMessage.Append(Convert.ToUInt16(localUDPIn[j], 2).ToString(string.Format("X{0}", 2)));
                    packetMessage.Append(" ");
                }
                log.Info("---> INTERNAL " + remoteIP.ToString() + "<-" + epSender.Address.ToString() + "." + epSender.Port.ToString() + ":<" + packetMessage + ">");

                try
                {
                    // Slot 4 holds the record's command character, and only characters known to
                    // messageCharacters are dispatched. Each listed special character goes to its
                    // own parser, and every other known character goes to
                    // ParseStdAndPositionUpdateMessages. All of them receive true as their boolean
                    // argument.
                    if (messageCharacters.ContainsKey(Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2))))
                    {
                        if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('O'))
                        {
                            logLine = ParseRFIDMessage(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('c'))
                        {
                            logLine = ParseSendVoiceCallInfo(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('%'))
                        {
                            logLine = ParseSendAllSpeed(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('^'))
                        {
                            logLine = ParseMurphyParameters(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('/'))
                        {
                            logLine = ParseADOR_Precicon_III(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('\\'))
                        {
                            logLine = ParseADOR_Precicon_R(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('='))
                        {
                            logLine = ParseADOR_Precicon_R_Setting(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else if (Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).Equals('?'))
                        {
                            logLine = ParseDemoMessages(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true, log);
                        }
                        else
                        {
                            logLine = ParseStdAndPositionUpdateMessages(localUDPIn, Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)), true);
                        }
                    }
                    else
                    {
                        deviceMessagePriority = MessagePriority.Lowest;
                        // The error frame uses the class member packetMessage, not the local
                        // per-record dump built above.
                        logLine = FrameInvalidDataMessage(this.packetMessage, "Reason:Invalid Command " + Convert.ToChar(Convert.ToInt32(localUDPIn[4], 2)).ToString(), epSender);
                        log.Error(logLine);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from a record parser becomes an error line with Lowest
                    // priority, so the record is still queued below and the loop continues with
                    // the next record.
                    deviceMessagePriority = MessagePriority.Lowest;
                    StringBuilder invMsg = new StringBuilder();
                    invMsg.Append("Reason:");
                    invMsg.Append(ex.Message);
                    logLine = FrameInvalidDataMessage(this.packetMessage, "Reason:"+ex.Message, epSender);
                    log.Error(ex.Message);
                }
                // Each record line is queued with whatever priority the dispatched parser or the
                // error path left in deviceMessagePriority.
                if (!ReadFaultyDeviceXML(bID))
                    CommonFunctions.LogMessageInQueue(logLine.ToString(), deviceMessagePriority, epSender, log);
                logLine = null;
                packetMessage = null;
                localUDPIn = null;
            }
            logLine = null;
            packetMessage = null;
        }
        #endregion
    }// End of Class
} //End of NameSpace
