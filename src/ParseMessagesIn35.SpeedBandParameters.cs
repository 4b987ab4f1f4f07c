/*
 * Turns one incoming device frame into a comma-separated key:value text record and sets the queue
 * priority for that record. The frame arrives as an array of strings of binary digits, one per
 * byte, and multi-byte numbers are rebuilt by joining those strings before parsing them in base 2.
 * ParseSendAllSpeed first writes a header (sequence number, box ID, origin and receive times,
 * sender endpoint, protocol and configured communication mode). It then writes a position block
 * chosen by the command type and a command-specific parameter block after "Param:". The priority
 * goes into the instance field deviceMessagePriority rather than being returned.
 */
using System;
using System.Linq;
using System.Text;
using System.Messaging;
using System.Net.NetworkInformation;
using log4net;
using System.Configuration;

namespace TP_DCL_Application
{
    public partial class ParseMessagesIn35 : IDisposable
    {
        /// <summary>
        /// Reads the command type from byte 5 and picks the header, position and payload layout
        /// from it. It returns the builder it filled. The advanced-geozone branch returns early, so
        /// the closing log line and the priority step at the end of the method are skipped for it.
        /// Some branches read the instance field udpIn instead of the udp parameter, so those
        /// fields come from whatever frame udpIn holds. isCombined only changes the prefix of the
        /// final log line.
        /// </summary>
        private StringBuilder ParseSendAllSpeed(string[] udp, char cmd, bool isCombined, ILog log)
        {
            StringBuilder dataToSend = new StringBuilder();

            // Byte 5 is parsed as base-2 text, so an element such as "00011110" gives 30; every
            // branch below compares this number with MSGIN_ENUMS values.
            int CmdType = Convert.ToInt32(udp[5], 2);
            log.Info("SendAllSpeedBand CmdID : " + CmdType);
            // The sequence number comes from instance state, not from the frame.
            dataToSend.Append("seqN:" + Convert.ToString(this.sequenceNo) + ", ");

            // SMS Query
            if (Convert.ToInt32(udpIn[5], 2) == (int)MSGIN_ENUMS.ENABLE_COMMAND)
            {
                // SMS-query frames get a fixed box ID of 000, and their origin time comes from
                // bytes 37 to 42 of udpIn through GetOriginDateTimeSMS.
                dataToSend.Append("boxID:000, ");
                dataToSend.Append("origTime:" + GetOriginDateTimeSMS(udpIn[37], udpIn[38], udpIn[39], udpIn[40], udpIn[41], udpIn[42])
                    + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            }
            else if (Convert.ToInt32(udpIn[5], 2) == (int)MSGIN_ENUMS.SEND_ADVANCED_GEOZONE_IDS ||
                CmdType == (int)MSGIN_ENUMS.SEND_SEATBELT_PARAMS ||
                CmdType == (int)MSGIN_ENUMS.SEND_BUZZER_ALERT_PARAMS ||
                CmdType == (int)MSGIN_ENUMS.SEND_DIAG_PARAM)
            {
                // The box ID is three bytes with byte 3 as the most significant, so the strings
                // are joined in reverse order. For example, bytes 1..3 =
                // "00000001","00000000","00000000" join to a 24-digit string worth 1.
                log.Info("boxID:" + Convert.ToInt32(udp[3] + udp[2] + udp[1], 2) + ", ");
                dataToSend.Append("boxID:" + Convert.ToInt32(udp[3] + udp[2] + udp[1], 2) + ", ");
                // Frames in this group carry no origin time, so both origin and receive time are
                // the current UTC clock in 12-hour format with an AM/PM marker.
                dataToSend.Append(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:"
                + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
                log.Info(", origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:"
                + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            }
            else if (!(CmdType == (int)MSGIN_ENUMS.SEND_SEATBELT_PARAMS))
            {
                dataToSend.Append("boxID:" + Convert.ToInt32(udp[3] + udp[2] + udp[1], 2) + ", ");
                // Other frames take their origin time from bytes 25 to 29, with byte 29 passed
                // before byte 28.
                dataToSend.Append("origTime:" + GetOriginDateTime(udp[25], udp[26], udp[27], udp[29], udp[28])
                    + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            }

            // cmd indexes messageCharacters to name the message, and comm1/comm2 are the sender's
            // IP address and port. If the CommunicationMode app setting is missing, AppSettings
            // returns null and the value after commMode: is empty.
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + this.epSender.Address.ToString() + ", comm2:" + this.epSender.Port.ToString() + ", protocolType:" + this.protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");

            String lat = "", lon = "";

            // AVL Plus Parameters
            if ((CmdType >= (int)MSGIN_ENUMS.GEO_SPEED_ALERT && CmdType <= (int)MSGIN_ENUMS.ENGINE_PARAMETERS && CmdType != (int)MSGIN_ENUMS.CAMERA_SETTINGS) ||
                (CmdType >= (int)MSGIN_ENUMS.TRIP_META_DATA && CmdType <= (int)MSGIN_ENUMS.GEOZONE_TIME_LIMIT) ||
                CmdType == (int)MSGIN_ENUMS.SEND_ROUTE_ALERT || CmdType == (int)MSGIN_ENUMS.SEND_INVALID_FIX)
            {
                // Latitude is rebuilt from the upper four digits of byte 9 followed by bytes 8, 7
                // and 6, which make up the most-significant-first digit string. Character 5 of
                // byte 14 gives the sign: "1" means positive, anything else negative.
                lat = GetLatOrLon(udp[9].Substring(4) + udp[8] + udp[7] + udp[6], (((udp[14])[5]).ToString() == "1" ? 1 : -1)).ToString();
                dataToSend.Append("lat:" + lat + ", ");

                // Longitude uses bytes 12, 11 and 10 plus the lower four digits of byte 9, so byte
                // 9 is shared between the two coordinates. Its sign flag is character 6 of byte
                // 14, where "1" means negative.
                lon = GetLatOrLon(udp[12] + udp[11] + udp[10] + udp[9].Substring(0, 4), (((udp[14])[6]).ToString() == "1" ? -1 : 1)).ToString();
                dataToSend.Append("lon:" + lon + ", ");

                // Characters 3 and 4 of byte 14 are copied as single digits for the GPS-fix and
                // armed flags.
                dataToSend.Append("okGPS:" + (udp[14])[3].ToString() + ", ");
                dataToSend.Append("isArmed:" + (udp[14])[4].ToString() + ", ");
                // Only this branch scales speed by 1.609344 and rounds to a whole number. For
                // example, a raw 50 gives 80.4672, written as 80. The lite branches write the raw
                // byte unchanged.
                dataToSend.Append("speed:" + Math.Round(Convert.ToInt32(udp[13], 2) * 1.609344, 0).ToString() + ", ");
                // The line ends with "Param:" so that the payload block below supplies the
                // parameter code and values.
                dataToSend.Append("heading:0, snsMask:0, priority:0, Param:");
            }
            // AVL LITE Non Combined
            else if (CmdType == (int)MSGIN_ENUMS.PERIODIC_DTC_CODES)
            {
                // Periodic DTC frames carry no position, so fixed zeros and okGPS 2 are written
                // and only the raw speed byte is used.
                dataToSend.Append("lat:0, lon:0, okGPS:2, ");
                dataToSend.Append("speed:" + Convert.ToInt32(udp[13], 2).ToString() + ", ");
                dataToSend.Append("heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            }
            // AVL LITE Combined & CC LITE
            else if (CmdType < (int)MSGIN_ENUMS.SEND_ADVANCED_GEOZONE_IDS)
            {
                // Same coordinate decoding as the first position branch, but isArmed is written as
                // a fixed 0 and speed is not scaled.
                lat = GetLatOrLon(udp[9].Substring(4) + udp[8] + udp[7] + udp[6], (((udp[14])[5]).ToString() == "1" ? 1 : -1)).ToString();
                dataToSend.Append("lat:" + lat + ", ");

                lon = GetLatOrLon(udp[12] + udp[11] + udp[10] + udp[9].Substring(0, 4), (((udp[14])[6]).ToString() == "1" ? -1 : 1)).ToString();
                dataToSend.Append("lon:" + lon + ", ");

                dataToSend.Append("okGPS:" + (udp[14])[3].ToString() + ", ");
                dataToSend.Append("speed:" + Convert.ToInt32(udp[13], 2).ToString() + ", ");
                dataToSend.Append("heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            }

            // AVL DIAG DTC CODES
            if (CmdType == (int)MSGIN_ENUMS.DIAG_DTC_CODES)
            {
                // The count is written as sent, but exactly three code slots are always decoded
                // after it, whatever the count says.
                dataToSend.Append("06;No of DTC Codes:" + Convert.ToInt32(udp[6], 2).ToString());
                // Each code is a prefix looked up in dDTCCodes, keyed by the first byte as two
                // uppercase hex digits (10 becomes "0A"), followed by the next three bytes read as
                // ASCII characters.
                dataToSend.Append("; Code 1:" + dDTCCodes[Convert.ToInt32(udp[7], 2).ToString("X2")].ToString() +
                    (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[8], 2), Convert.ToByte(udp[9], 2), Convert.ToByte(udp[10], 2) })));
                dataToSend.Append("; Code 2:" + dDTCCodes[Convert.ToInt32(udp[11], 2).ToString("X2")].ToString() +
                    (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[12], 2), Convert.ToByte(udp[13], 2), Convert.ToByte(udp[14], 2) })));
                dataToSend.Append("; Code 3:" + dDTCCodes[Convert.ToInt32(udp[15], 2).ToString("X2")].ToString() +
                    (Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[16], 2), Convert.ToByte(udp[17], 2), Convert.ToByte(udp[18], 2) })));
            }
            // AVL ODOMETER
            else if (CmdType == (int)MSGIN_ENUMS.ODOMETER_FUEL_CONTROL)
            {
                // Two-byte values are joined with the higher-indexed byte first, so bytes 16 and
                // 15 form one 16-bit number.
                dataToSend.Append("07;Mileage:" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
                dataToSend.Append(";Fuel Consumption:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
                // This one field reads bytes 22 and 23 from udpIn rather than from the udp
                // parameter.
                dataToSend.Append(";Idle Fuel Consumption:" + Convert.ToInt32(udpIn[23] + udpIn[22], 2).ToString());
                // The whole part comes from bytes 20 and 19 and the fraction from byte 21, padded
                // to two digits, so a fraction byte of 5 prints as ".05".
                dataToSend.Append(";Distance Travelled:" + Convert.ToInt32(udp[20] + udp[19], 2).ToString() + "." + Convert.ToInt32(udp[21], 2).ToString().PadLeft(2, '0'));
                log.Info("FuelConsumption(05) : " + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
            }
            // AVL GEOZONE_IN_OUT_OX
            else if (CmdType == (int)MSGIN_ENUMS.GEOZONE_OP)
            {
                // Entry and exit times are built as strings by GetGeozoneDateTime and then parsed
                // by Convert.ToDateTime, so they must be in a format the current culture can
                // parse.
                DateTime geoInDateTime = Convert.ToDateTime(GetGeozoneDateTime(udp[17], udp[18], udp[19], udp[21], udp[20]));
                DateTime geoOutDateTime = Convert.ToDateTime(GetGeozoneDateTime(udp[25], udp[26], udp[27], udp[29], udp[28]));
                dataToSend.Append("GeozoneInOutWithDuration:1;GeozoneID=" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
                // Exit minus entry gives a TimeSpan printed in its default form, for example
                // 01:30:00. It is negative if the exit time is earlier than the entry time.
                dataToSend.Append(";Duration:" + geoOutDateTime.Subtract(geoInDateTime));
                // The odometer is three bytes parsed as Int64, with byte 24 the most significant.
                dataToSend.Append(";Odometer:" + Convert.ToInt64(udp[24] + udp[23] + udp[22], 2).ToString());
            }
            // AVL ENABLE COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.ENABLE_COMMAND)
            {
                String commandName = "";
                // Byte 41 of udpIn picks the command label. A value that matches none of the
                // listed cases leaves the label empty, so the output only gets a bare ";" before
                // the numeric command.
                if (Convert.ToInt32(udpIn[41], 2) == (int)MSGIN_ENUMS.GEOZONE_POS)
                { commandName = "Position Update"; }
                else if (Convert.ToInt32(udpIn[41], 2) == (int)MSGIN_ENUMS.GEOZONE_REP_INT)
                { commandName = "Set Reporting Interval:" + Convert.ToInt32(udpIn[42] + udpIn[43], 2).ToString(); }
                else if (Convert.ToInt32(udpIn[41], 2) == (int)MSGIN_ENUMS.GEOZONE_SPEED_THRESH)
                { commandName = "Set Speed Threshold:" + Convert.ToInt32(udpIn[42] + udpIn[43], 2).ToString(); }
                else if (Convert.ToInt32(udpIn[41], 2) == (int)MSGIN_ENUMS.GEOZONE_HELP)
                { commandName = "Help"; }
                else if (Convert.ToInt32(udpIn[41], 2) == (int)MSGIN_ENUMS.GPS_CMD_RESPONSE_INVALID)
                { commandName = "Invalid Command"; }

                // Twenty bytes, udpIn[6] through udpIn[25], are passed to
                // GetMobileNoForCommandByte7, and the result is trimmed and written as the vehicle
                // name.
                dataToSend.Append("SendSMSQuery:1;VehicleName:" + GetMobileNoForCommandByte7(udpIn[6], udpIn[7], udpIn[8], udpIn[9], udpIn[10],
                    udpIn[11], udpIn[12], udpIn[13], udpIn[14], udpIn[15], udpIn[16], udpIn[17], udpIn[18], udpIn[19], udpIn[20], udpIn[21], udpIn[22], udpIn[23], udpIn[24], udpIn[25]).Trim());
                // Fifteen bytes, udpIn[26] through udpIn[40], are decoded as ASCII and trimmed to
                // give the mobile number.
                dataToSend.Append(";MobileNo:" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udpIn[26], 2), Convert.ToByte(udpIn[27], 2), Convert.ToByte(udpIn[28], 2), Convert.ToByte(udpIn[29], 2),
                Convert.ToByte(udpIn[30], 2), Convert.ToByte(udpIn[31], 2), Convert.ToByte(udpIn[32], 2), Convert.ToByte(udpIn[33], 2), Convert.ToByte(udpIn[34], 2), Convert.ToByte(udpIn[35], 2),
                Convert.ToByte(udpIn[36], 2), Convert.ToByte(udpIn[37], 2), Convert.ToByte(udpIn[38], 2), Convert.ToByte(udpIn[39], 2), Convert.ToByte(udpIn[40], 2)}).Trim());
                dataToSend.Append(";" + commandName);
                // The raw command byte is written after the label so the receiver gets the numeric
                // code as well.
                dataToSend.Append(";Command:" + Convert.ToInt32(udpIn[41], 2));
            }
            // AVL IBUTTON COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.IBUTTON)
            {
                String tempString = "";


                // Each threshold is a two-byte value with the higher-indexed byte first.
                dataToSend.Append("IButtonCommand:1;OverDriveThreshold:" + Convert.ToInt32(udp[10] + udp[9], 2).ToString());
                dataToSend.Append(";OverDistanceThreshold:" + Convert.ToInt32(udp[12] + udp[11], 2).ToString());
                // tempString is never assigned in this branch, so only a bare ";" is added here.
                dataToSend.Append(";" + tempString);

            }
            // AVL GPRS_GPS COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.GPRS_GPS_COMMAND)
            {
                // Each of bytes 15 to 18 is written as a separate decimal code.
                dataToSend.Append("18;GPRS_Code:" + Convert.ToInt32(udp[15], 2).ToString());
                dataToSend.Append(";Roaming_Code:" + Convert.ToInt32(udp[16], 2).ToString());
                dataToSend.Append(";GPSSatellite:" + Convert.ToInt32(udp[17], 2).ToString());
                dataToSend.Append(";Gps_Code:" + Convert.ToInt32(udp[18], 2).ToString());
            }
            // AVL FINGER COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.FINGER_COMMAND)
            {
                String tempString = "";


                dataToSend.Append("FingerPrintCommand:1;FingerCommand:" + Convert.ToInt32(udp[9], 2).ToString());
                dataToSend.Append(";FingerAckType:" + Convert.ToInt32(udp[10], 2).ToString());
                // The finger ID is the decimal text of byte 12 followed by that of byte 11, joined
                // as text rather than added. For example, 1 and 23 give "123".
                dataToSend.Append(";FingerID:" + Convert.ToInt32(udp[12], 2).ToString() + Convert.ToInt32(udp[11], 2).ToString());
                dataToSend.Append(";" + tempString);
            }
            // GEOZONE ALERT COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.GEO_SPEED_ALERT || CmdType == (int)MSGIN_ENUMS.GEO_SPEED_VIOLATION)
            {
                // The command type number itself is written as the parameter code, followed by a
                // label that depends on which of the two alert types this is.
                dataToSend.Append(CmdType + ";" + (CmdType == (int)MSGIN_ENUMS.GEO_SPEED_ALERT ? "GeozoneSpeedAlert" : "GeozoneSpeedViolation"));
                dataToSend.Append(";GeozoneId:" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
                if (CmdType == (int)MSGIN_ENUMS.GEO_SPEED_ALERT)
                {
                    // A speed alert uses a single threshold byte. A violation instead uses bytes
                    // 18 and 17 together as a duration.
                    dataToSend.Append(";SpeedThreshold:" + Convert.ToInt32(udp[17], 2).ToString());
                }
                else
                    dataToSend.Append(";Duration:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
            }
            // AVL CAMERA COMMAND
            else if (CmdType == (int)MSGIN_ENUMS.CAMERA_SETTINGS)
            {
                String tempString = "";

                // A value of 1 in byte 9 means Enabled; any other value means Disabled.
                dataToSend.Append("CameraSettingsAdvanced:1;Camera Feature:" + (Convert.ToInt32(udp[9], 2).ToString() == "1" ? "Enabled" : "Disabled"));
                // Only the upper four digits of byte 10 are tested here, so "0001xxxx" counts as
                // enabled. The lower four digits are tested separately for the periodic click
                // feature.
                dataToSend.Append(";Event Click Feature:" + (Convert.ToInt32(udp[10].Substring(0, 4), 2).ToString() == "1" ? "Enabled" : "Disabled"));
                // Each event flag is one character of byte 11, read from index 7 down to 0, and
                // parsed as a decimal digit. Names after the first are added with a leading comma,
                // so if the Door flag is off the list starts with a comma; for example, Trunk and
                // Panic alone give ",Trunk,Panic".
                if (Convert.ToInt32((udp[11].Substring(7, 1).ToString())) == 1)
                {
                    tempString = "Door";
                }

                if (Convert.ToInt32((udp[11].Substring(6, 1).ToString())) == 1)
                {
                    tempString += ",Trunk";
                }

                if (Convert.ToInt32((udp[11].Substring(5, 1).ToString())) == 1)
                {
                    tempString += ",Panic";
                }

                if (Convert.ToInt32((udp[11].Substring(4, 1).ToString())) == 1)
                {
                    tempString += ",Speed";
                }

                if (Convert.ToInt32((udp[11].Substring(3, 1).ToString())) == 1)
                {
                    tempString += ",Idling";
                }

                if (Convert.ToInt32((udp[11].Substring(2, 1).ToString())) == 1)
                {
                    tempString += ",Ext Idling";
                }

                if (Convert.ToInt32((udp[11].Substring(1, 1).ToString())) == 1)
                {
                    tempString += ",Harsh/Extreme Breaking";
                }
                if (Convert.ToInt32((udp[11].Substring(0, 1).ToString())) == 1)
                {
                    tempString += ",Geofence";
                }

                // Only characters 7 and 6 of byte 12 add two more event names to the list.
                if (Convert.ToInt32((udp[12].Substring(7, 1).ToString())) == 1)
                {
                    tempString += ",Geozone IN";
                }

                if (Convert.ToInt32((udp[12].Substring(6, 1).ToString())) == 1)
                {
                    tempString += ",GPS ANT Open";
                }

                dataToSend.Append(";Events Enabled:" + tempString);
                // The lower four digits of byte 10 must read 0001 for this to show Enabled.
                dataToSend.Append(";Periodic Click Feature:" + (Convert.ToInt32(udp[10].Substring(4, 4), 2).ToString() == "1" ? "Enabled" : "Disabled"));
                // This call has no base argument, so byte 13 is parsed as decimal text. Only a
                // string that reads as the number 1, such as "00000001", gives Enabled.
                dataToSend.Append(";Ignition ON Periodic Feature:" + (Convert.ToInt32(udp[13]).ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Ignition ON Periodic Time:" + Convert.ToInt32(udp[14], 2).ToString() + "Mins");
                // Each half of byte 15 is also parsed as decimal text, so a half reading "0001"
                // gives Enabled.
                dataToSend.Append(";Ignition OFF KMS Feature:" + (Convert.ToInt32(udp[15].Substring(0, 4)).ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Ignition OFF Kms:" + Convert.ToInt32(udp[16], 2).ToString() + "Kms");
                dataToSend.Append(";Ignition OFF Periodic Feature:" + (Convert.ToInt32(udp[15].Substring(4, 4)).ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Ignition OFF Periodic Time:" + Convert.ToInt32(udp[17], 2).ToString() + "Mins");

            }
            // AVL FLASH MEMORY RESPONSE
            else if (CmdType == (int)MSGIN_ENUMS.FLASH_MEMORY_CONTROL)
            {
                // The sub-type in byte 15 is passed to GetFlashParameters and also decides which
                // fields are written below.
                dataToSend.Append("23;Id No:" + GetFlashParameters(1, Convert.ToInt32(udp[15], 2)));
                // Sub-types 3 and 5 report the current block, three block cycle counters and the
                // current page.
                if (Convert.ToInt32(udp[15], 2) == 3 || Convert.ToInt32(udp[15], 2) == 5)
                {
                    dataToSend.Append(";Current Block:" + Convert.ToInt32(udp[22], 2).ToString());
                    dataToSend.Append(";Block 1 Sector Cycles:" + Convert.ToInt32(udp[17] + udp[16], 2).ToString());
                    dataToSend.Append(";Block 2 Sector Cycles:" + Convert.ToInt32(udp[19] + udp[18], 2).ToString());
                    dataToSend.Append(";Block 3 Sector Cycles:" + Convert.ToInt32(udp[21] + udp[20], 2).ToString());
                    dataToSend.Append(";Current Page:" + Convert.ToInt32(udp[24] + udp[23], 2).ToString());
                }
                else if (Convert.ToInt32(udp[15], 2) == 1)
                {
                    // The written block number is the stored value minus one, and any result of
                    // zero or below is written as 3. For example, a stored 1 gives "3" and a
                    // stored 3 gives "2".
                    int blockCount = Convert.ToInt32(udp[19], 2) - 1;
                    dataToSend.Append(";Block :" + (blockCount <= 0 ? "3" : blockCount.ToString()));
                    dataToSend.Append(";Sector Cycles:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
                    dataToSend.Append(";No Of Full Cycles:" + Convert.ToInt32(udp[16], 2).ToString());
                }
                else if (Convert.ToInt32(udp[15], 2) == 2)
                {
                    // Sub-type 2 writes the same block and sector fields as sub-type 1 but omits
                    // the full-cycle count. Any other sub-type writes only the Id line.
                    int blockCount = Convert.ToInt32(udp[19], 2) - 1;
                    dataToSend.Append(";Block :" + (blockCount <= 0 ? "3" : blockCount.ToString()));
                    dataToSend.Append(";Sector Cycles:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
                }
            }
            // AVL ENGINE_PARAMETERS2
            else if (CmdType == (int)MSGIN_ENUMS.ENGINE_PARAMETERS)
            {
                // The alert text comes from GetEngineParameterName for the code in byte 15.
                dataToSend.Append("24;Alert Message:" + GetEngineParameterName(Convert.ToInt32(udp[15], 2)));
                dataToSend.Append(";Engine Temperature:" + Convert.ToInt32(udp[17], 2).ToString() + "°C");
                // Characters 2, 1 and 0 of byte 16 are the abnormal flags for temperature, fuel
                // trim and throttle.
                dataToSend.Append(";Engine Temperature Status:" + (udp[16][2].ToString() == "1" ? "Abnormal" : "Normal"));
                // Fuel trim is a sign and magnitude value. Character 7 of byte 18 is the sign and
                // the first seven characters, with a "0" in front, give the size. For example,
                // "00001011" becomes -5%.
                dataToSend.Append(";Long Fuel Trim:" + ((udp[18][7].ToString() == "1" ? -1 : 1) * Convert.ToInt32("0" + udp[18].Substring(0, 7), 2)).ToString() + "%");
                dataToSend.Append(";Long Fuel Trim Status:" + (udp[16][1].ToString() == "1" ? "Abnormal" : "Normal"));
                dataToSend.Append(";Throttle Position:" + Convert.ToInt32(udp[19], 2).ToString() + "%");
                dataToSend.Append(";Throttle Status:" + (udp[16][0].ToString() == "1" ? "Abnormal" : "Normal"));
            }
            // AVL PERIODIC_DIAG
            else if (CmdType == (int)MSGIN_ENUMS.PERIODIC_DTC_CODES)
            {
                // The counts are written as sent, but exactly three five-character codes are
                // always decoded from bytes 8 to 22.
                dataToSend.Append("25;Total DTC Count:" + Convert.ToInt32(udp[6], 2).ToString());
                dataToSend.Append(";Current DTC Count:" + Convert.ToInt32(udp[7], 2).ToString());

                dataToSend.Append(";DTC 1:" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[8], 2), Convert.ToByte(udp[9], 2), Convert.ToByte(udp[10], 2),
                    Convert.ToByte(udp[11], 2), Convert.ToByte(udp[12], 2) }));

                dataToSend.Append(";DTC 2:" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[13], 2), Convert.ToByte(udp[14], 2), Convert.ToByte(udp[15], 2),
                    Convert.ToByte(udp[16], 2), Convert.ToByte(udp[17], 2) }));

                dataToSend.Append(";DTC 3:" + Encoding.ASCII.GetString(new byte[] { Convert.ToByte(udp[18], 2), Convert.ToByte(udp[19], 2), Convert.ToByte(udp[20], 2),
                    Convert.ToByte(udp[21], 2), Convert.ToByte(udp[22], 2) }));
            }
            // AVL TRIP_META_DATA
            else if (CmdType == (int)MSGIN_ENUMS.TRIP_META_DATA)
            {
                // Byte 15 is the trip state: 2 writes the end-of-trip totals, 1 writes zeroed
                // totals, and any other value writes only a start status.
                dataToSend.Append("26;TripNo:" + Convert.ToInt32(udp[16], 2).ToString());
                if (Convert.ToInt32(udp[15], 2) == 2)
                {
                    // The fraction bytes here are not padded, so a fraction of 5 prints as ".5".
                    // The odometer branch above prints the same fraction as ".05".
                    dataToSend.Append(";Distance Travelled:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString() + "." + Convert.ToInt32(udp[19], 2).ToString());
                    dataToSend.Append(";Total Fare:" + Convert.ToInt32(udp[21] + udp[20], 2).ToString() + "." + Convert.ToInt32(udp[22], 2).ToString());
                    dataToSend.Append(";Fare Per Km:" + Convert.ToInt32(udp[23], 2).ToString());
                    dataToSend.Append(";Status:End");
                }
                else if (Convert.ToInt32(udp[15], 2) == 1)
                {
                    dataToSend.Append(";Distance Travelled:0;Total Fare:0;Fare Per Km:0;Status=Start");
                }
                else
                {
                    dataToSend.Append(";Status=Start");
                }
            }
            // AVL ROUTE COORDINATES
            else if (CmdType == (int)MSGIN_ENUMS.ROUTE_COORDINATES)
            {
                dataToSend.Append("27;RouteId:" + Convert.ToInt32(udp[16], 2).ToString());
                // The stop ID is three bytes with byte 19 the most significant.
                dataToSend.Append(";StopId:" + Convert.ToInt32(udp[19] + udp[18] + udp[17], 2).ToString());
                dataToSend.Append(";IsRouteCompleted:" + Convert.ToInt32(udp[15], 2).ToString());
            }
            else if (CmdType == (int)MSGIN_ENUMS.GEOZONE_TIME_LIMIT)  // Conditional
            {
                // The geozone ID and the duration are each a two-byte value with the
                // higher-indexed byte first.
                dataToSend.Append("28;GeozoneId:" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
                dataToSend.Append(";Duration:" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
            }
            // ADVANCED GEOZONE IDS
            else if (CmdType == (int)MSGIN_ENUMS.SEND_ADVANCED_GEOZONE_IDS)
            {
                log.Info("Send Advanced GeozoneIDs" + CmdType);
                // This branch writes its own fixed position fields and parameter code 153, because
                // none of the position branches above wrote them.
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:153;");

                // Byte 6 holds the declared count of geozone entries.
                Int32 countGeozone = Convert.ToInt32(udp[6], 2);
                // Each geozone entry occupies four bytes starting at index 7
                countGeozone = Math.Min(countGeozone, Math.Max(0, (udpIn.Length - 7) / 4));
                // Three passes over the same entries write three lists, one after another, each
                // item followed by "|" and each list ended by ";": the IDs, then the time limits,
                // then the flags.
                int counter = 7;
                for (int i = 1; i <= countGeozone; i++)
                {
                    // The ID is the entry's first two bytes, with the first byte as the high part.
                    dataToSend.Append(Convert.ToInt32(udpIn[counter] + udpIn[counter + 1], 2));
                    counter = counter + 4;
                    dataToSend.Append("|");
                }

                dataToSend.Append(";");
                log.Info("GeozoneIds : " + dataToSend.ToString());

                // The counter must go back to 7 before each pass, because every pass walks the
                // same entries from the start.
                counter = 7;
                for (int i = 1; i <= countGeozone; i++)
                {
                    // The time limit is 12 bits: the lower four digits of the entry's third byte,
                    // then its fourth byte.
                    dataToSend.Append(Convert.ToInt32(udpIn[counter + 2].Substring(4, 4) + udpIn[counter + 3], 2));
                    counter = counter + 4;
                    dataToSend.Append("|");
                }

                dataToSend.Append(";");
                log.Info("TimeLimit : " + dataToSend.ToString());

                counter = 7;
                for (int i = 1; i <= countGeozone; i++)
                {
                    // The flag is character 3 of the entry's third byte, copied as a single digit.
                    dataToSend.Append(udpIn[counter + 2][3].ToString());
                    counter = counter + 4;
                    dataToSend.Append("|");
                }

                dataToSend.Append(";,");
                log.Info("MSG_IN : " + dataToSend.ToString());
                // The priority is set here because the early return skips the shared priority step
                // at the end of the method.
                deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
                return dataToSend;
            }
            // Speed By Band Control Types (30-33)
            else if (CmdType == (int)MSGIN_ENUMS.SEND_SEATBELT_PARAMS)
            {
                log.Info("SendSeatBeltParam" + CmdType);
                // Like the other settings replies below, this branch writes zero position fields,
                // then its own parameter code, then its values.
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:30;");
                dataToSend.Append("Threshold Speed:" + Convert.ToInt32(udp[6], 2).ToString());
                dataToSend.Append(";Threshold Time:" + Convert.ToInt32(udp[7], 2).ToString());
                // The extended duration is bytes 9 and 8 joined, with byte 9 the high part.
                dataToSend.Append(";ExtDuration:" + Convert.ToInt32(udp[9] + udp[8], 2).ToString());
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_BUZZER_ALERT_PARAMS)
            {
                log.Info("SendBuzzerAlertParam" + CmdType);
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:31;");
                // Each flag is one character of udpIn[6], read from index 7 down to 0.
                dataToSend.Append("Speed Alert buzzer: " + (udpIn[6][7].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Geozone Speed Alert: " + (udpIn[6][6].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Restricted Geozone: " + (udpIn[6][5].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Geozone Time limit alert: " + (udpIn[6][4].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Extended Idling: " + (udpIn[6][3].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Seat Belt alert disable/Door: " + (udpIn[6][2].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Immobilizer: " + (udpIn[6][1].ToString() == "1" ? "Enabled" : "Disabled"));
                dataToSend.Append(";Ibutton/Card Reader: " + (udpIn[6][0].ToString() == "1" ? "Enabled" : "Disabled"));
                // Bytes 7 and 8 are written as plain numbers with their unit labels.
                dataToSend.Append(";Alert Duration : " + Convert.ToInt32(udpIn[7], 2).ToString() + "Sec");
                dataToSend.Append(";Punch Time : " + Convert.ToInt32(udpIn[8], 2).ToString() + "Mint");
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_DIAG_PARAM)
            {
                log.Info("Send Parmas" + CmdType);
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:32;");
                dataToSend.Append("Param Type: " + Convert.ToInt32(udp[6], 2).ToString());
                dataToSend.Append(";Temperature Duration: " + Convert.ToInt32(udp[7], 2).ToString());
                dataToSend.Append(";Temperature Variance: " + Convert.ToInt32(udp[8], 2).ToString());
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_DRIVER_IDS)
            {
                log.Info("Send Driver IDs" + CmdType);
                // Each driver record takes ten bytes starting at index 7. The first two bytes of a
                // record are skipped and the other eight become the RF ID.
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:33;");
                dataToSend.Append("Count: " + Convert.ToInt32(udp[6], 2).ToString());
                dataToSend.Append(";RF_ID=");
                // The loop stops at whichever comes first: the declared count or the end of the
                // frame. For example, a count of 2 visits i = 7 and 17 and stops at 27, and a
                // count of 0 writes no records.
                for (int i = 7; i < 10 * Convert.ToInt32(udp[6], 2) && i + 9 < udpIn.Length; i = i + 10)
                {
                    // Each of the eight bytes becomes two lowercase hex digits with a leading zero
                    // if needed, so each RF ID is 16 characters, and every ID is followed by a
                    // comma.
                    dataToSend.Append(Convert.ToString(Convert.ToInt32(udpIn[i + 2], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 3], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 4], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 5], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 6], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 7], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 8], 2), 16).PadLeft(2, '0') + Convert.ToString(Convert.ToInt32(udpIn[i + 9], 2), 16).PadLeft(2, '0'));
                    dataToSend.Append(",");
                }
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_ROUTE_ALERT)
            {
                String msg = string.Empty;

                log.Info("Route Alerts" + CmdType);
                // Route, stop and next stop IDs are each two bytes with the higher-indexed byte
                // first.
                dataToSend.Append("34;RouteID=" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
                dataToSend.Append(";StopID=" + Convert.ToInt32(udp[18] + udp[17], 2).ToString());
                dataToSend.Append(";NxtStopID=" + Convert.ToInt32(udp[20] + udp[19], 2).ToString());
                // Duration and distance join their bytes in rising index order, so byte 21 and
                // byte 23 are the high parts.
                dataToSend.Append(";Duration(Mints)=" + Convert.ToInt32(udp[21] + udp[22], 2).ToString());
                dataToSend.Append(";Distance=" + Convert.ToInt32(udp[23] + udp[24], 2).ToString());
                // The alert code is the first three characters of byte 14, kept as text, for
                // example "101".
                msg = udp[14][0].ToString() + udp[14][1].ToString() + udp[14][2].ToString();
                dataToSend.Append(";AlertMsg=" + msg);

                // Codes 101, 110 and 111 raise the priority to High and any other code sets
                // VeryLow. The final step of the method leaves this value in place for route
                // alerts.
                if (!string.IsNullOrEmpty(msg) && (msg == "101" || msg == "110" || msg == "111"))
                {
                    deviceMessagePriority = System.Messaging.MessagePriority.High;
                }
                else
                {
                    deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
                }
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_INVALID_FIX) // Conditional
            {
                log.Info("Invalid Fix" + CmdType);
                // The invalid-fix duration is bytes 16 and 15 joined, with byte 16 the high part.
                dataToSend.Append("35;InvalidFixDuration=" + Convert.ToInt32(udp[16] + udp[15], 2).ToString());
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_CAMERASETTINGS_LIVE_TRACK) // Conditional
            {
                log.Info("Send Live Track" + CmdType);
                // Each of bytes 6 to 8 is written as a separate decimal setting.
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:36;");
                dataToSend.Append("LiveTrackReportMeters=" + Convert.ToInt32(udp[6], 2).ToString());
                dataToSend.Append(";TrackPeriod=" + Convert.ToInt32(udp[7], 2).ToString());
                dataToSend.Append(";IsLiveTrack=" + Convert.ToInt32(udp[8], 2).ToString());
            }
            else if (CmdType == (int)MSGIN_ENUMS.SEND_EXTENDED_REPORT_INTERVAL)
            {
                log.Info("Send Extended Report Interval" + CmdType);
                dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:37;");
                // Only byte 6 is read, as the extended report count.
                dataToSend.Append("ExtendedReportCount=" + Convert.ToInt32(udp[6], 2).ToString());
            }

            // isCombined only adds a "--" prefix to this log line.
            log.Info((isCombined ? "--" : "") + "MSG_IN : " + dataToSend.ToString());
            // Every command type except a route alert ends with VeryLow priority here, so the
            // value a route alert chose above is kept.
            if (CmdType != (int)MSGIN_ENUMS.SEND_ROUTE_ALERT)
            {
                deviceMessagePriority = System.Messaging.MessagePriority.VeryLow;
            }

            return dataToSend;
        }
    }
}
