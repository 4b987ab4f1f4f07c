/*
 * Decodes external sensor status, voice call, default dial number, RFID or fingerprint punch, and
 * keep-alive interval frames into the record format. Each parser builds the head fields, decodes
 * position and flag bits where the frame has them, appends its Param pairs, logs the line and sets
 * deviceMessagePriority. ParseRFIDMessage can raise that priority to High and also clears
 * IsAckOrResponse. ParseSendVoiceCallInfo and ParseRFIDMessage read the array passed to them,
 * which hides the udpIn field, and prefix their log line with "--" when isCombined is set. The
 * other parsers read the udpIn field. The voice-call parser leaves origTime empty and fills it by
 * a Replace once the time stamp's offset is known.
 */
using log4net;
using System;
using System.Configuration;
using System.Linq;
using System.Messaging;
using System.Text;
using TP_MessageFraming;

namespace TP_DCL_Application
{   public partial class ParseMessagesIn35 : IDisposable
    {
        private StringBuilder ParseSendAllExternalSensorStatus(char cmd)
        {
            StringBuilder dataToSend = new StringBuilder();

            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2) + ", ");
            // origTime stays empty in this record; no device time stamp is read from the frame.
            dataToSend.Append("origTime:" + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");

            // Sensor records are 9 bytes long, starting at index 5, and are read while a record
            // ends before the last two entries. With 25 entries, records start at 5 and 14, and a
            // start at 23 stops the loop.
            for (int i = 5; i + 8 < udpIn.Length-2; i = i + 9)
            {
                uint SensorNumber = Convert.ToUInt32(udpIn[i], 2);
                dataToSend.Append("ExSensorNo=" + SensorNumber + ";");

                // Bytes i+3, i+2, i+1 form a 24-bit interval, most significant first. A value of 0
                // is Disabled, 1 is Enabled, 30 to 86400 goes through GetDuration, and anything
                // else is Reserved.
                uint sensingInterval = Convert.ToUInt32(udpIn[i+3] + udpIn[i+2] + udpIn[i+1], 2);
                dataToSend.Append("Reporting Interval=" + (sensingInterval == 0 ? "Disabled" : (sensingInterval == 1 ? "Enabled" : (sensingInterval >= 30 && sensingInterval <= 86400 ? CommonFunctions.GetDuration((int)sensingInterval) : "Reserved"))) + ";");

                if (SensorNumber == 0)
                {
                    // The first bit of byte i+4 is the sign, '0' meaning positive; its other 7
                    // bits and byte i+5 form hundredths. "10000001" and "00110001" give 305, so
                    // the result is -3.05.
                    dataToSend.Append("Current Temp1=" + ((decimal)Convert.ToInt32(udpIn[i + 4].Substring(1, 7) + udpIn[i + 5], 2) / 100 * (udpIn[i + 4][0] == '0' ? 1 : -1)) + " degree Celsius;");
                    // Low and high limits are 7-bit whole numbers with a sign bit in front:
                    // "10000101" is -5. Multiplying the uint by an int yields a long, so the
                    // negative sign survives.
                    dataToSend.Append("Low Temp1=" + (Convert.ToUInt32(udpIn[i + 6].Substring(1, 7), 2) * (udpIn[i + 6][0] == '0' ? 1 : -1)) + ";");
                    // Each sensor's group of values ends with "|" rather than ";".
                    dataToSend.Append("High Temp1=" + (Convert.ToUInt32(udpIn[i + 7].Substring(1, 7), 2) * (udpIn[i + 7][0] == '0' ? 1 : -1)) + "|");

                }
                else if (SensorNumber == 1)
                {
                    // Fuel level in millivolts is byte i+5 high and i+4 low, the percentage is
                    // byte i+6, then come single-byte low and drain levels. Sensor numbers above 4
                    // get only their number and interval.
                    dataToSend.Append("Current Fuel Level=" + (Convert.ToInt32(udpIn[i + 5] + udpIn[i + 4], 2)) + " mV;");
                    dataToSend.Append("Fuel=" + (Convert.ToInt32(udpIn[i + 6], 2)) + "%;");
                    dataToSend.Append("Low Fuel Level=" + (Convert.ToUInt32(udpIn[i + 7], 2)) + ";");
                    dataToSend.Append("Fuel Drain Level=" + (Convert.ToUInt32(udpIn[i + 8], 2)) + "|");
                }

                else if (SensorNumber == 2)
                {
                    // Sensors 2, 3 and 4 decode exactly as sensor 0 does, under the keys Temp2,
                    // Temp3 and Temp4.
                    dataToSend.Append("Current Temp2=" + ((decimal)Convert.ToInt32(udpIn[i + 4].Substring(1, 7) + udpIn[i + 5], 2) / 100 * (udpIn[i + 4][0] == '0' ? 1 : -1)) + " degree Celsius;");
                    dataToSend.Append("Low Temp2=" + (Convert.ToUInt32(udpIn[i + 6].Substring(1, 7), 2) * (udpIn[i + 6][0] == '0' ? 1 : -1)) + ";");
                    dataToSend.Append("High Temp2=" + (Convert.ToUInt32(udpIn[i + 7].Substring(1, 7), 2) * (udpIn[i + 7][0] == '0' ? 1 : -1)) + "|");
                }
                else if (SensorNumber == 3)
                {
                    dataToSend.Append("Current Temp3=" + ((decimal)Convert.ToInt32(udpIn[i + 4].Substring(1, 7) + udpIn[i + 5], 2) / 100 * (udpIn[i + 4][0] == '0' ? 1 : -1)) + " degree Celsius;");
                    dataToSend.Append("Low Temp3=" + (Convert.ToUInt32(udpIn[i + 6].Substring(1, 7), 2) * (udpIn[i + 6][0] == '0' ? 1 : -1)) + ";");
                    dataToSend.Append("High Temp3=" + (Convert.ToUInt32(udpIn[i + 7].Substring(1, 7), 2) * (udpIn[i + 7][0] == '0' ? 1 : -1)) + "|");

                }
                else if (SensorNumber == 4)
                {
                    dataToSend.Append("Current Temp4=" + ((decimal)Convert.ToInt32(udpIn[i + 4].Substring(1, 7) + udpIn[i + 5], 2) / 100 * (udpIn[i + 4][0] == '0' ? 1 : -1)) + " degree Celsius;");
                    dataToSend.Append("Low Temp4=" + (Convert.ToUInt32(udpIn[i + 6].Substring(1, 7), 2) * (udpIn[i + 6][0] == '0' ? 1 : -1)) + ";");
                    dataToSend.Append("High Temp4=" + (Convert.ToUInt32(udpIn[i + 7].Substring(1, 7), 2) * (udpIn[i + 7][0] == '0' ? 1 : -1)) + "|");
                }
                
            }
            
         

            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        /// <summary>
        /// Voice Call Information
        /// </summary>
        private StringBuilder ParseSendVoiceCallInfo(string[] udpIn, char cmd, bool isCombined)
        {
            StringBuilder dataforDebugging = new StringBuilder();
            // A debug line of the raw binary fields is built and logged on its own, before the
            // record itself.
            dataforDebugging.Append("Box b3 " + udpIn[3].ToString() + ", b2 " + udpIn[2].ToString() + ", b1 " + udpIn[1].ToString());
            dataforDebugging.Append("=> Latitude b8,7,6,5 : " + udpIn[8].Substring(4) + " " + udpIn[7] + " " + udpIn[6] + " " + udpIn[5] + " ; EWNS : " + udpIn[12][5].ToString());
            dataforDebugging.Append("=> Longitude b11,10,9,8 : " + udpIn[11] + " " + udpIn[10] + " " + udpIn[9] + " " + udpIn[8].Substring(0, 4) + " ; EWNS : " + udpIn[12][6].ToString());
            dataforDebugging.Append("=> GPS b12 : " + udpIn[12].ToString() + " ; Value : " + udpIn[12][3].ToString());
            dataforDebugging.Append("=> Call Direction b12 : " + udpIn[12].ToString() + " ; Value : " + ((udpIn[12][7] == '1') ? "In Coming;" : "Out Going;") ?? "");
            // Duration is byte 13 high and byte 14 low, the reverse of the low-byte-first order
            // used for most multi-byte fields here.
            dataforDebugging.Append("=> Call Duration b13,14 : " + udpIn[13].ToString() + " " + udpIn[14].ToString() + " ; value =" + CommonFunctions.GetDuration(Convert.ToInt32(udpIn[13] + udpIn[14], 2)) + ";");
            dataforDebugging.Append("=> Remote number b15-24 : ");
            for (int j = 15; j <= 24; j++)
            {
                dataforDebugging.Append(udpIn[j].ToString()+" ");
            }
            // The same 16-bit value sets the status: any value above 65277 gives "0", so 65535
            // gives "0" and 120 gives "1".
            string callStatus = Convert.ToInt32(udpIn[13] + udpIn[14], 2) > 65277 ? "0" : "1";
            dataforDebugging.Append(";"+"=> Call Status b13-14 : "+callStatus+" ");
            log.Info("Byte Details for send voice call info : " + dataforDebugging.ToString());
            StringBuilder dataToSend = new StringBuilder();
            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2) + ", ");
            dataToSend.Append("origTime:" + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");

            // Position uses the MDT layout shifted down three bytes. Latitude is the low nibble of
            // byte 8, then bytes 7, 6, 5; longitude is bytes 11, 10, 9, then the high nibble of
            // byte 8. The sign and GPS flags sit in byte 12.
            StringBuilder latitude = GetLatOrLon(udpIn[8].Substring(4) + udpIn[7] + udpIn[6] + udpIn[5], (udpIn[12][5] == '1') ? 1 : -1);
            dataToSend.Append("lat:" + latitude + ", ");

            StringBuilder longitude = GetLatOrLon(udpIn[11] + udpIn[10] + udpIn[9] + udpIn[8].Substring(0, 4), (udpIn[12][6] == '1') ? -1 : 1);
            dataToSend.Append("lon:" + longitude + ", ");

            dataToSend.Append("okGPS:");
           
            double dLat = Convert.ToDouble(latitude.ToString());
            double dLon = Convert.ToDouble(longitude.ToString());           
            // Out-of-range or zero coordinates are logged and reported as okGPS 1; otherwise
            // character 3 of byte 12 is used.
            if ((dLat < -90 || dLat > 90) || (dLat == 0) ||
                (dLon < -180 || dLon > 180) || (dLon == 0))
            {
                log.ErrorFormat("Invalid GPS - Latitude:{0}, Longitude:{1}, okGPS:{2} ", latitude.ToString(), longitude.ToString(), udpIn[12][3]);
                dataToSend.Append(1);
            }
            else
            {
                dataToSend.Append(udpIn[12][3]);
            }
            dataToSend.Append(", ");

            // Speed, heading and the other status fields are fixed at 0 for call records.
            dataToSend.Append("speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");

            // The last character of byte 12 set to '1' means In Coming; anything else means Out
            // Going.
            dataToSend.Append("Call Direction=" + ((udpIn[12][7] == '1') ? "In Coming;" : "Out Going;") ?? "");
            dataToSend.Append("Call Duration=" + CommonFunctions.GetDuration(Convert.ToInt32(udpIn[13] + udpIn[14], 2)) + ";");
            dataToSend.Append("Remote Number=");
            
            // Bytes 15 to 24 are ten ASCII characters. The loop leaves i at 25, which is where the
            // time stamp is then read.
            int i = 15;
            while (i <= 24)
            {
                dataToSend.Append(System.Text.Encoding.ASCII.GetString(new[] { Convert.ToByte(udpIn[i], 2) }));
                i++;
            }
            dataToSend.Append(";Call Status=" + callStatus);
            dataToSend.Append(";");
          
            // Fills the empty origTime slot from bytes 25, 26, 27, 29, 28, in the same swapped
            // order the other callers use.
            dataToSend = dataToSend.Replace("origTime:", "origTime:" + GetOriginDateTime(udpIn[i], udpIn[i + 1], udpIn[i + 2], udpIn[i + 4], udpIn[i + 3]) ?? "");

            log.Info((isCombined ? "--" : "") + "MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }
        /// <summary>
        /// Default Dial Number
        /// </summary>
        private StringBuilder ParseSendDefaultDialNo(char cmd)
        {
            StringBuilder dataToSend = new StringBuilder();

            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2) + ", ");
            dataToSend.Append("origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");

            dataToSend.Append("Default Dial Number=");
            
            // Characters are read from byte 5 until a '|' character, which is not written, or
            // until the end of the array.
            int i = 5;
           
            while (i < udpIn.Length && System.Text.Encoding.ASCII.GetString(new[] { Convert.ToByte(udpIn[i], 2) }) != "|")
            {
                dataToSend.Append(System.Text.Encoding.ASCII.GetString(new[] { Convert.ToByte(udpIn[i], 2) }));
                i++;
            }
            dataToSend.Append(";");

            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        /// <summary>
        /// RFID Messages
        /// </summary>
        private StringBuilder ParseRFIDMessage(string[] udpIn, char cmd, bool isCombined)
        {
            // Logs the command character on its own line before the record is built.
            log.Info("RFID IN" + cmd);
            StringBuilder dataToSend = new StringBuilder();


            string punchType = null;

            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + Convert.ToInt32(udpIn[3] + udpIn[2] + udpIn[1], 2) + ", ");
            // RFID frames carry the time stamp at fixed bytes 25 to 29, in the swapped order.
            dataToSend.Append("origTime:" + GetOriginDateTime(udpIn[25], udpIn[26], udpIn[27], udpIn[29], udpIn[28]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");


            // Position decodes from bytes 5 to 12 exactly as in ParseSendVoiceCallInfo.
            StringBuilder latitude = GetLatOrLon(udpIn[8].Substring(4) + udpIn[7] + udpIn[6] + udpIn[5], (udpIn[12][5] == '1') ? 1 : -1);
            dataToSend.Append("lat:" + latitude + ", ");

            StringBuilder longitude = GetLatOrLon(udpIn[11] + udpIn[10] + udpIn[9] + udpIn[8].Substring(0, 4), (udpIn[12][6] == '1') ? -1 : 1);
            dataToSend.Append("lon:" + longitude + ", ");

            dataToSend.Append("okGPS:");

            double dLat = Convert.ToDouble(latitude.ToString());
            double dLon = Convert.ToDouble(longitude.ToString());
            if ((dLat < -90 || dLat > 90) || (dLat == 0) ||
                (dLon < -180 || dLon > 180) || (dLon == 0))
            {
                log.ErrorFormat("Invalid GPS - Latitude:{0}, Longitude:{1}, okGPS:{2} ", latitude.ToString(), longitude.ToString(), udpIn[12][3]);
                dataToSend.Append(1);
            }
            else
            {
                dataToSend.Append(udpIn[12][3]);
            }


            // Ignition is the last character of byte 13, which also holds the punch flags read
            // below.
            dataToSend.Append(", " + "speed:0, heading:0, snsMask:0, Ignition:" + udpIn[13][7].ToString() + ", ");

            // Character 4 of byte 12 gives the armed flag, written before priority.
            dataToSend.Append(((udpIn[12][4] == '1') ? "isArmed:1, " : "isArmed:0, ") + "priority:0, ");

            // The odometer is 24 bits from bytes 24, 23, 22; it is written in the head and again
            // at the end of Param.
            Int64 Odometer = Convert.ToInt64(udpIn[24] + udpIn[23] + udpIn[22], 2);
            dataToSend.Append("Odometer:" + Odometer + ", ");
            dataToSend.Append("Param:");

            // Character 6 of byte 13 set to 1 selects a fingerprint result; otherwise the frame is
            // a card punch. On a match, bytes 20 and 21 become four hex digits, so "00010010" and
            // "00000101" give "1205".
            if (Convert.ToInt32(udpIn[13].Substring(6, 1)) == 1)
            {

                dataToSend.Append("Finger " + (Convert.ToInt32(udpIn[13].Substring(5, 1)) == 1 ? "Matched" : "Not Matched"));
                if (Convert.ToInt32(udpIn[13].Substring(5, 1)) == 1)
                {
                    dataToSend.Append(";FingerID:" + Convert.ToString(Convert.ToInt32(udpIn[20], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[21], 2), 16).PadLeft(2, '0'));
                }
            }
            else
            {
                // With character 5 set, the punch type is characters 1, 2 and 3 copied as digits,
                // such as "011". Otherwise character 4 gives InOutEnable, character 2 set adds
                // "Unauthorized", and character 3 picks IN or OUT, as in "UnauthorizedOUT".
                if (Convert.ToInt32(udpIn[13].Substring(5, 1)) == 1)
                {
                    punchType = Convert.ToInt32(udpIn[13].Substring(1, 1)).ToString() + Convert.ToInt32(udpIn[13].Substring(2, 1)).ToString() + Convert.ToInt32(udpIn[13].Substring(3, 1)).ToString();
                    dataToSend.Append("Punch:" + punchType);
                }
                else
                {
                    string punchtype = null;
                    dataToSend.Append("InOutEnable:" + Convert.ToInt32(udpIn[13].Substring(4, 1)).ToString());
                    punchtype = Convert.ToInt32(udpIn[13].Substring(2, 1)).ToString() == "0" ? "" : "Unauthorized";
                    dataToSend.Append(";Punch:" + (Convert.ToInt32(udpIn[13].Substring(3, 1)).ToString() == "0" ? punchtype + "IN" : punchtype + "OUT"));

                }
                // The card id is bytes 14 to 21 written as 16 lowercase hex digits, with each byte
                // padded to two digits.
                dataToSend.Append(";RF_ID=" + Convert.ToString(Convert.ToInt32(udpIn[14], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[15], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[16], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[17], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[18], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[19], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[20], 2), 16).PadLeft(2, '0') +
                                      Convert.ToString(Convert.ToInt32(udpIn[21], 2), 16).PadLeft(2, '0'));
            }
            dataToSend.Append(";Odometer=" + Odometer + ";");
            log.Info((isCombined ? "--" : "") + "MSG_IN : " + dataToSend.ToString());

            // Priority is High only when a punch type was read and it is not "111"; fingerprint
            // results and the InOutEnable branch stay VeryLow.
            if (!string.IsNullOrEmpty(punchType) && punchType != "111")
                deviceMessagePriority = MessagePriority.High;
            else
                deviceMessagePriority = MessagePriority.VeryLow;

            IsAckOrResponse = false;
            return dataToSend;
        }


        private StringBuilder ParseSendKeepAliveIntervals(char cmd)
        {
            // Writes the long-id head, then byte 8 as the interval and byte 9 as the reporting
            // status, each a single byte from 0 to 255.
            StringBuilder dataToSend = LongIdHead(cmd);

            dataToSend.Append("Interval=" + Convert.ToInt32(udpIn[8], 2) + ";");
            dataToSend.Append("Reporting Status=" + Convert.ToInt32(udpIn[9], 2) + ";");
            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }
    }
}
