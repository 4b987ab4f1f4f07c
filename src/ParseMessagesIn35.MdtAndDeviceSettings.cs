/*
 * Turns MDT text messages, MDT acknowledgements, user login status and several device-setting
 * replies into the comma-separated record format. Each reads the current frame from the udpIn
 * field, in which every entry is one byte written as binary digits. Every parser writes the same
 * head: sequence, box id from GetDeviceIDForCommandByte7 over bytes 1 to 6, times, message name,
 * sender address and port, protocol and comm mode. Position fields follow, then the parser's own
 * Param pairs; it then logs the line and sets deviceMessagePriority to VeryLow. Only
 * ParseSendMDTMessagetoServer decodes a real position. The rest write fixed zeros, and those
 * without a device time stamp use server UTC for both times.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Messaging;
using System.Net;
using System.Net.Sockets;

using log4net;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.ServiceModel.Channels;
using System.Transactions;

namespace TP_DCL_Application
{
    public partial class ParseMessagesIn35 : IDisposable
    {
        private StringBuilder ParseSendMDTMessagetoServer(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]) + ", ");
            // origTime is left empty here because the device time stamp sits after the
            // variable-length text; the Replace at the end inserts it once that offset is known.
            logFormat.Append("origTime:" + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            // Latitude is 28 bits: the low nibble of byte 11 (its last four characters, since
            // index 0 is the most significant bit), then bytes 10, 9, 8. Character 5 of byte 17
            // set to '1' makes it positive, otherwise negative.
            StringBuilder lat = GetLatOrLon(udpIn[11].Substring(4) + udpIn[10] + udpIn[9] + udpIn[8], (udpIn[17][5] == '1') ? 1 : -1);
            logFormat.Append("lat:" + lat + ", ");
            // Longitude is bytes 14, 13, 12, then the high nibble of byte 11; here character 6 of
            // byte 17 set to '1' makes it negative.
            StringBuilder lon = GetLatOrLon(udpIn[14] + udpIn[13] + udpIn[12] + udpIn[11].Substring(0, 4), (udpIn[17][6] == '1') ? -1 : 1);
            logFormat.Append("lon:" + lon + ", ");

            logFormat.Append("okGPS:");
            // A latitude outside ±90, a longitude outside ±180, or either value exactly 0 is
            // logged and reported as okGPS 1; otherwise character 3 of byte 17 is copied.
            if ((Convert.ToDouble(lat.ToString()) < -90 || Convert.ToDouble(lat.ToString()) > 90) || (Convert.ToDouble(lat.ToString()) == 0) || (Convert.ToDouble(lon.ToString()) < -180 || Convert.ToDouble(lon.ToString()) > 180) || (Convert.ToDouble(lon.ToString()) == 0))
            {
                log.ErrorFormat("Invalid GPS - Latitude:{0}, Longitude:{1}, okGPS:{2} ", lat.ToString(), lon.ToString(), udpIn[17][3]);
                logFormat.Append("1");
            }
            else
                logFormat.Append(udpIn[17][3]);
            logFormat.Append(", ");
            StringBuilder Advanceparam = new StringBuilder();
            // For these six event commands, speed and heading are written as 0 instead of being
            // read from bytes 15 to 17.
            if (cmd.Equals('I') || cmd.Equals('B') || cmd.Equals('b') || cmd.Equals('i') || cmd.Equals('a') || cmd.Equals('E'))
            {
                Advanceparam.Append((cmd.Equals('I')) ? "Idling:" : ((cmd.Equals('B')) ? "Extreme Braking:" : ((cmd.Equals('b')) ? "Harsh Braking:" : ((cmd.Equals('a')) ? "Harsh Acceleration:" : ((cmd.Equals('i')) ? "Extended Idling:"  : "Extreme Acceleration:" )))));
                Advanceparam.Append(Convert.ToInt32(udpIn[16] + udpIn[15], 2).ToString() + "; ");
                logFormat.Append("speed:0, ");
                logFormat.Append("heading:0, ");
            }
            else
            {
                logFormat.Append("speed:");
                double tempspeed = Convert.ToInt32(udpIn[15], 2);

                // Byte 15 is one byte, so a value over 255 occurs only with more than eight
                // digits, and then 0 is written. 'H' frames keep the raw value. Others are
                // multiplied by 1.609344 and rounded, so 50 becomes 80.4672, written as 80.
                if (tempspeed > 255)
                {
                    log.ErrorFormat("Invalid Speed : {0}", tempspeed);
                    logFormat.Append("0");
                }
                else if (cmd.Equals('H'))
                {
                    tempspeed = Convert.ToInt32(udpIn[15], 2);
                    logFormat.Append(tempspeed);
                }
                else
                {
                    tempspeed = Math.Round((Convert.ToInt32(udpIn[15], 2)) * 1.609344, 0);
                    logFormat.Append(tempspeed);
                }
                logFormat.Append(", ");
                // Heading is 9 bits: the last character of byte 17 placed before byte 16. '1' and
                // "00101101" give 100101101, which is 301.
                logFormat.Append("heading:" + Convert.ToInt32(udpIn[17][7].ToString()+udpIn[16], 2) + ", ");
            }
            logFormat.Append("snsMask:0, ");
            // Character 4 of byte 17 gives the armed flag.
            logFormat.Append((udpIn[17][4].Equals('1')) ? "isArmed:1, " : "isArmed:0, ");
            logFormat.Append("priority:0, Param:");

            // From byte 25 on, each byte is one ASCII character: byte 25 is the kind, bytes 26 and
            // 27 the code, and bytes 28 to 32 the user id.
            logFormat.Append("Msg Kind=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[25], 2) }) + ";"); //decoding from binary to string
            logFormat.Append("Cancode=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[26], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[27], 2) }) + ";");
            logFormat.Append("User ID=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[28], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[29], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[30], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[31], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[32], 2) }) + ";");

            // Byte 33 holds the text length and the text starts at byte 34, so a length of 5
            // covers bytes 34 to 38 and puts the time stamp at byte 39.
            int outgoingMessageIndex = 34 + Convert.ToInt32(udpIn[33], 2);
            // The text is written only when the kind character is "0" or "2"; for other kinds it
            // is skipped, but its length still sets where the time stamp is read.
            if (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[25], 2) }) == "0" || Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[25], 2) }) == "2")
            {
                logFormat.Append("Message=");
                for (int i = 34; i < outgoingMessageIndex; i++)
                    logFormat.Append(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[i], 2) }));
                logFormat.Append(";");
            }
            string groupID = (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[18], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[19], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[20], 2) }));
            logFormat.Append("Group ID=" + groupID + ";");
            // The four characters at bytes 21 to 24 must be digits, or Convert.ToInt16 throws.
            // "0042" becomes 42 and is written as "42|<group id>;42;".
            short OMsgId = Convert.ToInt16(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[21], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[22], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[23], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[24], 2) }));
            logFormat.Append("Outgoing Msg ID=" + OMsgId.ToString() +"|"+ groupID.ToString()+";" + OMsgId.ToString()+";");

            // Offsets 0, 1, 2, 4, 3 are passed in that order, fourth and fifth swapped, as every
            // other caller of GetOriginDateTime here does.
            logFormat.Replace("origTime:", "origTime:" + GetOriginDateTime(udpIn[outgoingMessageIndex], udpIn[outgoingMessageIndex + 1], udpIn[outgoingMessageIndex + 2], udpIn[outgoingMessageIndex + 4], udpIn[outgoingMessageIndex + 3]));

            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseMDTDeviceACK(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]) + ", ");
            // This frame carries its time stamp at fixed bytes 18 to 22, passed in the same
            // swapped order.
            logFormat.Append("origTime:" + GetOriginDateTime(udpIn[18], udpIn[19], udpIn[20], udpIn[22], udpIn[21]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");

            // Group id (bytes 8 to 10), type (11 to 13) and incoming message id (14 to 17) are one
            // ASCII character per byte. All three stay text, unlike the outgoing id that
            // ParseSendMDTMessagetoServer parses as a number.
            logFormat.Append("Group ID=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[8], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[9], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[10], 2) }) + ";");
            logFormat.Append("Type=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[11], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[12], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[13], 2) }) + ";");
            logFormat.Append("Incoming Msg ID=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[14], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[15], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[16], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[17], 2) }) + ";");
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseSendMTDUserLoginStatus(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]) + ", ");
            // The time stamp is at bytes 14 to 18, passed in the same swapped order.
            logFormat.Append("origTime:" + GetOriginDateTime(udpIn[14], udpIn[15], udpIn[16], udpIn[18], udpIn[17]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            // Byte 8 is one ASCII digit: "0" means IN and any other digit OUT, while a non-digit
            // makes Convert.ToInt16 throw.
            Int16 Status = Convert.ToInt16(Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[8], 2) }));

            String loginStatus;
            if (Status == 0)
                loginStatus = "IN";
            else
                loginStatus = "OUT";

            logFormat.Append("Login Status=" + loginStatus + ";");
            logFormat.Append("User ID=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[9], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[10], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[11], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[12], 2) }) + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[13], 2) }) + ";");
            // This adds a second ";" after the user id's own, so the record ends in ";;".
            logFormat.Append(";");
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseSendBackupBatterySettings(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            // The box id is written without its ", "; the next append starts with it, so the head
            // reads the same as in the other parsers.
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logFormat.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            uint reportingInterval = Convert.ToUInt32(udpIn[8], 2);
            // The interval is the single byte 8, and whatever GetRptInterval returns is appended
            // with no closing ";".
            logFormat.Append("Reporting Interval=" + GetRptInterval(reportingInterval));
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseKFModePacket(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logFormat.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            // Byte 8 is written right after "Param:" with no key.
            logFormat.Append(Convert.ToUInt16(udpIn[8], 2));
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseSendDeviceSleepWakupDurations(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();
            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logFormat.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            // Bytes 8 to 11 are single bytes, 0 to 255, written in frame order.
            logFormat.Append("Sleep Time=" + Convert.ToString(Convert.ToUInt16(udpIn[8], 2)) +";");
            logFormat.Append("Future1=" + Convert.ToString(Convert.ToUInt16(udpIn[9], 2)) + ";");
            logFormat.Append("Future2=" + Convert.ToString(Convert.ToUInt16(udpIn[10], 2)) + ";");
            logFormat.Append("Periodic Wakeup=" + Convert.ToString(Convert.ToUInt16(udpIn[11], 2)) + ";");
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }

        private StringBuilder ParseSendExBoxSetup(char cmd)
        {
            StringBuilder logFormat = new StringBuilder();

            logFormat.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            logFormat.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]));
            logFormat.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            logFormat.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + System.Configuration.ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            logFormat.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            // Bytes 8 to 17 are decoded together as ten ASCII characters.
            logFormat.Append("PhNo=" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[8], 2) , Convert.ToByte(udpIn[9], 2) , Convert.ToByte(udpIn[10], 2) , Convert.ToByte(udpIn[11], 2), Convert.ToByte(udpIn[12], 2) ,Convert.ToByte(udpIn[13], 2) ,Convert.ToByte(udpIn[14], 2) ,Convert.ToByte(udpIn[15], 2) ,Convert.ToByte(udpIn[16], 2) ,Convert.ToByte(udpIn[17], 2) }) + ";");
            // The address octets are printed from byte 27 down to byte 24, so byte 27 is the first
            // octet; bytes 18 to 23 are not read.
            logFormat.Append("IPAddress=" + Convert.ToByte(udpIn[27], 2).ToString() + "." + Convert.ToByte(udpIn[26], 2).ToString() + "." + Convert.ToByte(udpIn[25], 2).ToString() + "." + Convert.ToByte(udpIn[24], 2).ToString() + ";");
            // Port is byte 29 high and byte 28 low: 31 and 144 give 31 × 256 + 144 = 8080.
            logFormat.Append("Port=" + Convert.ToInt32(udpIn[29] + udpIn[28], 2) + ";");
            logFormat.Append("Channel=" + Convert.ToInt32(udpIn[30], 2) + ";");
            // The interval is 24 bits from bytes 33, 32, 31. A value of 0 prints Disabled, 30 to
            // 86400 goes through GetDuration, and 1 to 29 or anything above 86400 prints Reserved.
            uint reportingInterval = Convert.ToUInt32(udpIn[33] + udpIn[32] + udpIn[31], 2);
            logFormat.Append("Reporting Interval=" + ((reportingInterval == 0) ? "Disabled" : (((reportingInterval >= 30) && (reportingInterval <= 86400)) ? CommonFunctions.GetDuration((int)(reportingInterval)) : "Reserved")) + ";");
            // The speed threshold comes from byte 38, read ahead of bytes 34 and 37; bytes 35 and
            // 36 are not read.
            logFormat.Append("Speed Threshold=" + Convert.ToInt16(udpIn[38], 2) + ";");
            // Byte 34 is written as its raw binary string, not as a number.
            logFormat.Append("SensorMessages=" + udpIn[34] + ";");
            // The flags are characters 0, 1, 2, 3, 6 and 7 of byte 37, where index 0 is the most
            // significant bit; characters 4 and 5 are not reported.
            logFormat.Append("Turn Packet=" + udpIn[37][0] + ";Tamper=" + udpIn[37][1] + ";Speed Band=" + udpIn[37][2] + ";Live Track=" + udpIn[37][3] + ";Extended Idiling=" + udpIn[37][6] + ";Auto Arm=" + udpIn[37][7] + ";");
            uint geoFence = Convert.ToUInt32(udpIn[52] + udpIn[51], 2);
            // Geofence is byte 52 high and byte 51 low. A value of 0 writes "GeoFence=0;", 101 to
            // 65534 writes the value, and 1 to 100 or 65535 writes nothing.
            logFormat.Append((geoFence == 0) ? "GeoFence=0;" : (((geoFence > 100) && (geoFence < 65535)) ? ("GeoFence=" + geoFence + ";") : ""));
            // These are the same four threshold keys as in ParseSendHarshThresholds, here at bytes
            // 53 to 56.
            logFormat.Append("HB=" + Convert.ToByte(udpIn[53], 2) + ";");
            logFormat.Append("EB=" + Convert.ToByte(udpIn[54], 2) + ";");
            logFormat.Append("HA=" + Convert.ToByte(udpIn[55], 2) + ";");
            logFormat.Append("EA=" + Convert.ToByte(udpIn[56], 2) + ";");
            log.Info("MSG_IN : " + logFormat.ToString());
            deviceMessagePriority = MessagePriority.VeryLow;
            return logFormat;
        }
    }
}
