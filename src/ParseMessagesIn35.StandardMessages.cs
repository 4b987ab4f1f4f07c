/*
 * Turns one device packet, given as an array of eight-character '0'/'1' strings indexed by byte
 * position, into a single text record. The command character decides which bytes are read and how
 * they are read. The record starts with comma-separated "key:value" header fields: sequence, box,
 * times, position, speed, heading, sensors and odometer. It then has a "Param:" section of
 * "key=value;" items. Some commands swap placeholder words that the message name from
 * messageCharacters may contain for a detailed event text. The record is logged, the shared fields
 * deviceMessagePriority and IsAckOrResponse are set from the command, and the builder is returned.
 */
#region Namespace Inclusion
using System.Configuration;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Messaging;
using System;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
#endregion

namespace TP_DCL_Application
{
    /// <summary>
    /// This is ParseMessagesIn35 class handles motorola india 3.5 messages from external gps device
    /// </summary>
    public partial class ParseMessagesIn35 : IDisposable
    {
        /// <summary>
        /// This Function handles 'S','D','X','L','C','F', 'G', 'J','T', '@','d','n' messages from external comm devices
        /// </summary>
        /// <param name="dataPacketBitString"></param>
        /// <param name="cmd"></param>
        private StringBuilder ParseStdAndPositionUpdateMessages(string[] dataPacketBitString, char cmd, bool isCombined)
        {
            // Stays 0 unless the sensor branch below sets it, so the later FrontDoor, FuelDrain
            // and fuel checks can only match for sensor-type commands.
            short sensorNo = 0;
            // Fields are appended in a fixed order, and the Replace calls further down only act on
            // text already in the builder at that point, so moving an Append changes what a
            // Replace can find.
            var messageString = new StringBuilder();
            //Handling Standard
            messageString.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            
            // Multi-byte values are built by joining the higher byte index first, so byte 3 is the
            // most significant part. With bytes 3, 2 and 1 of 00000000, 00000001 and 00000010, the
            // 24-bit box number is 258.
            messageString.Append("boxID:" + Convert.ToInt32(dataPacketBitString[3] + dataPacketBitString[2] + dataPacketBitString[1], 2) + ", ");
            // Bytes 25 to 29 are passed with 29 ahead of 28. The receive time is the current UTC
            // time on a 12-hour clock with an AM/PM marker, so the "tt" part is needed to tell
            // morning from afternoon.
            messageString.Append("origTime:" + GetOriginDateTime(dataPacketBitString[25], dataPacketBitString[26], dataPacketBitString[27], dataPacketBitString[29], dataPacketBitString[28]) + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            // comm1 and comm2 are the address and port of the shared sender endpoint, and commMode
            // comes straight from the CommunicationMode application setting.
            messageString.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            // The latitude is 28 bits: the low nibble of byte 8 followed by bytes 7, 6 and 5. Its
            // sign flag is bit 5 of byte 12 for '+' and 'T' and bit 5 of byte 14 otherwise, where
            // '1' gives +1.
            var latitude = GetLatOrLon(dataPacketBitString[8].Substring(4) + dataPacketBitString[7] + dataPacketBitString[6] + dataPacketBitString[5], (cmd.Equals('+')|| cmd.Equals('T')) ? dataPacketBitString[12][5] == '1' ? 1 : -1 : dataPacketBitString[14][5] == '1' ? 1 : -1);
            messageString.Append("lat:" + latitude + ", ");
            // The longitude is 28 bits: bytes 11, 10 and 9 followed by the high nibble of byte 8,
            // which latitude leaves unused. Its flag is bit 6 of the same status byte, but here
            // '1' gives -1.
            var longitude = GetLatOrLon(dataPacketBitString[11] + dataPacketBitString[10] + dataPacketBitString[9] + dataPacketBitString[8].Substring(0, 4), (cmd.Equals('+') || cmd.Equals('T')) ? dataPacketBitString[12][6] == '1' ? -1 : 1 : dataPacketBitString[14][6] == '1' ? -1 : 1);
            messageString.Append("lon:" + longitude + ", ");
            //Check for valid gps here, if invalid, then send 1 for okGPS
            messageString.Append("okGPS:");
            // A fix counts as unusable when latitude is outside -90 to 90, longitude is outside
            // -180 to 180, or either value is exactly zero.
            if (((Convert.ToDouble(latitude.ToString()) < -90.0 || Convert.ToDouble(latitude.ToString()) > 90.0 || Convert.ToDouble(latitude.ToString()) == 0) ||
                 (Convert.ToDouble(longitude.ToString()) < -180.0 || Convert.ToDouble(longitude.ToString()) > 180.0)) || (Convert.ToDouble(longitude.ToString()) == 0))
            {
                // The log shows the device's own GPS bit even though the record gets "1" in this
                // case.
                log.ErrorFormat("Invalid GPS - Latitude:{0}, Longitude:{1}, okGPS:{2} ", latitude.ToString(), longitude.ToString(), (cmd.Equals('+') || cmd.Equals('T') ? dataPacketBitString[12][3] : dataPacketBitString[14][3]));
                messageString.Append("1"); //Invalid GPS
            }
            else
            {
                // For a usable fix the record carries bit 3 of the status byte, which is byte 12
                // for '+' and 'T' and byte 14 otherwise.
                messageString.Append((cmd.Equals('+') || cmd.Equals('T')) ? dataPacketBitString[12][3] : dataPacketBitString[14][3]);
            }
            messageString.Append(", ");
            // Event values are gathered here and only added after the Param label and any geozone
            // text, further down.
            var paramString = new StringBuilder();
            // Driving-event commands report a 16-bit event value and take speed from another byte
            // than ordinary position messages, and they always report heading as 0.
            if (cmd.Equals('I') || cmd.Equals('B') || cmd.Equals('b') || cmd.Equals('i') || cmd.Equals('a') || cmd.Equals('E') || cmd.Equals('n') || cmd.Equals('x'))
            {
                // 'x' enters this branch but matches no label, so only its number is written.
                paramString.Append((cmd.Equals('I') ? "Idling:" : cmd.Equals('B') ? "Extreme Braking:" : cmd.Equals('b') ? "Harsh Braking:" : cmd.Equals('a')? "Harsh Acceleration:" : cmd.Equals('i') ? "Extended Idling:" : cmd.Equals('n') ? "Harsh Corner:" : cmd.Equals('E') ? "Extreme Acceleration:" : ""));
                // Byte 13 is the high part and byte 12 the low part of the event value, for
                // example 00000001 and 00101100 give 300.
                paramString.Append(Convert.ToInt32(dataPacketBitString[13] + dataPacketBitString[12], 2).ToString()+"; ");
                // Idling events 'I' and 'i' fall to the else branch and report speed 0, while the
                // others read byte 23.
                if(cmd.Equals('B')||cmd.Equals('b')||cmd.Equals('a')||cmd.Equals('E')||cmd.Equals('n')||cmd.Equals('x'))
                {
                    // Byte 23 is in miles per hour and is scaled by 1.609344 and rounded, so a raw
                    // 50 becomes 80.
                    messageString.Append("speed:" + Math.Round((Convert.ToInt32(dataPacketBitString[23], 2) * 1.609344), 0) + ", ");
                }
                else
                {
                    messageString.Append("speed:0, ");
                }
                messageString.Append("heading:0, ");
            }
            else if (cmd.Equals('+') || cmd.Equals('T'))
            {
                // Card and driver messages use bytes 12 to 14 for other data, so speed and heading
                // are fixed at 0.
                messageString.Append("speed:0, ");
                messageString.Append("heading:0, ");
            }
            else
            {
                messageString.Append("speed:");
                // Ordinary position messages take speed from the whole of byte 12.
                double speedKmph = (Convert.ToInt32(dataPacketBitString[12], 2));
                // Values above 255 are logged and written as 0.
                if (speedKmph > 255)
                {
                    log.ErrorFormat("Invalid Speed : {0}", speedKmph);
                    messageString.Append("0");
                }
                else
                {
                    // 'H' writes the raw byte value as it is, while all other commands convert it
                    // from miles to kilometres per hour.
                    if (cmd.Equals('H'))
                    {
                        speedKmph = (Convert.ToInt32(dataPacketBitString[12], 2));
                        messageString.Append(speedKmph); //Not to be converted
                    }
                    else
                    {
                        speedKmph = Math.Round((Convert.ToInt32(dataPacketBitString[12], 2) * 1.609344), 0);
                        messageString.Append(speedKmph);
                    }
                }
                messageString.Append(", ");
                // Heading is a 9-bit value formed from bit 7 of byte 14 as the top bit plus byte
                // 13, so the range is 0 to 511. For example, '1' with 01101000 gives 360.
                messageString.Append("heading:" + Convert.ToInt32(dataPacketBitString[14][7].ToString() + dataPacketBitString[13], 2) + ", ");
            }
            // For commands other than geozone, card and driver messages, the raw bit string of
            // byte 15 is written as the mask, followed by its bit 5 as the ignition flag.
            messageString.Append("snsMask:" + ((cmd.Equals('G') || cmd.Equals('g') || cmd.Equals('F') || cmd.Equals('+') || cmd.Equals('T')) ? "0" : ( dataPacketBitString[15] + ", Ignition:" + dataPacketBitString[15][5]))+", ");
            // Driver messages take ignition from bit 7 of byte 13 instead, since their snsMask is
            // written as 0.
            if (cmd.Equals('T'))
            {
                messageString.Append("Ignition:" + dataPacketBitString[13][7] + ", ");   
            }
            // The armed flag is bit 4 of the same status byte used for the GPS bits above.
            messageString.Append((cmd.Equals('+')|| cmd.Equals('T') ? dataPacketBitString[12][4] : dataPacketBitString[14][4]) == '1' ? "isArmed:1, " : "isArmed:0, ");
            messageString.Append("priority:0, ");
            // Card and driver messages keep the 24-bit odometer in bytes 24, 23 and 22, and all
            // other commands keep it in bytes 22, 21 and 20. The value is written twice, here and
            // again in the Param section.
            var odometer = cmd.Equals('+') || cmd.Equals('T') ? Convert.ToInt64(dataPacketBitString[24] + dataPacketBitString[23] + dataPacketBitString[22], 2) : Convert.ToInt64(dataPacketBitString[22] + dataPacketBitString[21] + dataPacketBitString[20], 2);
            messageString.Append("Odometer:" + odometer + ", ");
            messageString.Append("Param:");
            // Geozone commands write a 16-bit zone number with byte 16 high and byte 15 low.
            messageString.Append((cmd.Equals('G') || cmd.Equals('g') || cmd.Equals('F')) ? "GeozoneID=" + Convert.ToInt32(dataPacketBitString[16] + dataPacketBitString[15], 2) + ";" : "");
            //Key Pad messages
            if (cmd.Equals('d'))
            {
                var keyPadMsg =  string.Empty ;
                // Byte 16 selects the keypad event. Codes named in no case fall to the Reserved
                // text.
                switch(Convert.ToInt16(dataPacketBitString[16], 2))
                {
                    case (int)EnumKeypad.TripEventStartofTrip:
                        keyPadMsg = "Key Pad-Start Of Trip-058";
                        break;
                    case (int)EnumKeypad.TripEventReachTheScene:
                        keyPadMsg = "Key Pad-Reached the Scene-059";
                        break;
                    case (int)EnumKeypad.TripEventStartFromScene:
                        keyPadMsg = "Key Pad-Start from Scene-060";
                        break;
                    case (int)EnumKeypad.TripEventStarFormHospital:
                        keyPadMsg = "Key Pad-Start form Hospital-061";
                        break;
                    case (int)EnumKeypad.TripEventReachHospital:
                        keyPadMsg = "Key Pad-Reached Hospital-062";
                        break;
                    case (int)EnumKeypad.TripEventStopOfTrip:
                        keyPadMsg = "Key Pad-Back to Base-063";
                        break;
                    case (int)EnumKeypad.TripEventRefueling:
                        keyPadMsg = "Key Pad-Refuel-064";
                        break;
                    case (int)EnumKeypad.TripEventDemo:
                        keyPadMsg = "Key Pad-Demo-065";
                        break;
                    case (int)EnumKeypad.TripEventAccident:
                        keyPadMsg = "Key Pad-Accident-066";
                        break;
                    case (int)EnumKeypad.TripEventMaintenance:
                        keyPadMsg = "Key Pad-Maintenance-067";
                        break;
                    case (int)EnumKeypad.TripEventBreakdown:
                        keyPadMsg = "Key Pad-Break Down-068";
                        break;
                    case (int)EnumKeypad.TripEventMakshootarrive:
                        keyPadMsg = "Key Pad-End-069";
                        break;
                    case (int)EnumKeypad.TripEventManualEmergency:
                        keyPadMsg = "Key Pad-SOS-071";
                        break;
                    case (int)EnumKeypad.TripEventUnAuthTrip:
                        keyPadMsg = "Key Pad-Unauthorized Trip-072";
                        break;
                    // The seven future-use codes all share one text.
                    case (int)EnumKeypad.TripEventForFutureUse:
                    case (int)EnumKeypad.TripEventForFutureUse1:
                    case (int)EnumKeypad.TripEventForFutureUse2:
                    case (int)EnumKeypad.TripEventForFutureUse3:
                    case (int)EnumKeypad.TripEventForFutureUse4:
                    case (int)EnumKeypad.TripEventForFutureUse5:
                    case (int)EnumKeypad.TripEventForFutureUse6:
                        keyPadMsg = "Key Pad-For Future Use-070";
                        break;
                    default:
                        keyPadMsg = "Key Pad-Reserved-057";
                        break;
                }
                // The keypad text replaces every occurrence of the placeholder already in the
                // builder. If the message name holds no such placeholder, nothing changes.
                messageString.Replace("Key Pad Message",keyPadMsg);
                keyPadMsg = null;
            }
            // Event values from the driving-event branch land here, after the Param label and any
            // geozone item.
            messageString.Append(paramString.Length>0? paramString.ToString():"");
            if (cmd.Equals('Z'))
            {
                //Handling Status
                switch (Convert.ToInt16(dataPacketBitString[19].Substring(5), 2))
                {
                        // Each case replaces every occurrence of "Status" written so far with the
                        // full status text.
                        case (int)EnumStatus.Sleep:
                        messageString.Replace("Status", "Status Sleep-012");
                        break;
                    case (int)EnumStatus.Ok:
                        messageString.Replace("Status", "Status Ok-032");
                        break;
                    // Both operational codes map to the same text.
                    case (int)EnumStatus.Operatinal:
                        messageString.Replace("Status", "Status - Not Implemented-034");
                        break;
                    case (int)EnumStatus.Operatinal2:
                        messageString.Replace("Status", "Status - Not Implemented-034");
                        break;
                    case (int)EnumStatus.WakeUp:
                        messageString.Replace("Status", "Status Wake Up-033");
                        break;
                }
            }
            //Handling GSP Antenna
            else if (cmd.Equals('P'))
            {
                // The antenna state is also the low three bits of byte 19. A value with no case
                // leaves the "GPS Ant" placeholder as it is.
                switch (Convert.ToInt16(dataPacketBitString[19].Substring(5), 2))
                {
                    case (int)EnumGpsAnt.Ok:
                        messageString.Replace("GPS Ant", "GPS Antenna OK-010");
                        break;
                    case (int)EnumGpsAnt.Open:
                        messageString.Replace("GPS Ant", "GPS Antenna Open-029");
                        break;
                    case (int)EnumGpsAnt.Short:
                        messageString.Replace("GPS Ant", "GPS Antenna Short-030");
                        break;
                    // Unknown and Reserved share one text.
                    case (int)EnumGpsAnt.Unknown:
                        messageString.Replace("GPS Ant", "GPS Ant - Not Implemented-031");
                        break;
                    case (int)EnumGpsAnt.Reserved:
                        messageString.Replace("GPS Ant", "GPS Ant - Not Implemented-031");
                        break;
                }
            }
            //Handling SENSOR_NUM),(SENSOR_STATUS),(Sensor Name),(Sensor state) ,(Sensor Mode),(Voltage)
            else if (cmd.Equals('S') || cmd.Equals('D') || cmd.Equals('L') || cmd.Equals('C') || cmd.Equals('l') || cmd.Equals('x'))
            {
                // The sensor number is the low five bits of byte 19 plus one, so it runs from 1 to
                // 32. It is kept in sensorNo for the checks after this branch.
                sensorNo = Convert.ToInt16(dataPacketBitString[19].Substring(3), 2);
                sensorNo++;
                messageString.Append("SENSOR_NUM=" + (Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1) + ";");

                // Only sensors 4 and 5 report a voltage, read as 16 bits with byte 23 high and
                // byte 24 low, which is the reverse of most other 16-bit fields here.
                if ((Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1) == 4 || (Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1) == 5)
                {
                    messageString.Append("Voltage=" + Convert.ToInt32(dataPacketBitString[23] + dataPacketBitString[24], 2) + ";");
                }
                messageString.Append("SENSOR_STATUS=");
                // Bit 2 of byte 19 is the on/off state for every sensor in this branch.
                messageString.Append(dataPacketBitString[19][2] == '1' ? "ON;" : "OFF;");
                //LowSpeed Alarms,Event Message
                if (cmd.Equals('L'))
                {
                    // Low-speed alarms are chosen by sensor number and replace the "Alarm-011"
                    // placeholder. Numbers with no case leave it unchanged.
                    switch (Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1)
                    {
                        case (int)EnumLowSpeed.TempSensor4ProbeDisconnected:
                            // For temperature sensors the top three bits of byte 19 pick the
                            // state: 000 disconnected, 001 low, 010 medium, 011 high, 100
                            // connected. Any other pattern gives "Unknown State".
                            messageString.Replace("Alarm-011", "Alarm - " + ( dataPacketBitString[19].Substring(0, 3) == "000" ? "Temperature Sensor-4 Probe Disconnected-174" : dataPacketBitString[19].Substring(0, 3) == "001" ? "Temperature Sensor-4 Low-170" : dataPacketBitString[19].Substring(0, 3) == "010" ? "Temperature Sensor-4 Medium-172" : dataPacketBitString[19].Substring(0, 3) == "011" ? "Temperature Sensor-4 High-171" : dataPacketBitString[19].Substring(0, 3) == "100" ? "Temperature Sensor-4 Probe Connected-173" : "Unknown State"));
                            break;
                        case (int)EnumLowSpeed.TempSensor3ProbeDisconnected:
                            messageString.Replace("Alarm-011", "Alarm - " + (dataPacketBitString[19].Substring(0, 3) == "000" ? "Temperature Sensor-3 Probe Disconnected-169" : dataPacketBitString[19].Substring(0, 3) == "001" ? "Temperature Sensor-3 Low-165" : dataPacketBitString[19].Substring(0, 3) == "010" ? "Temperature Sensor-3 Medium-167" : dataPacketBitString[19].Substring(0, 3) == "011" ? "Temperature Sensor-3 High-166" : dataPacketBitString[19].Substring(0, 3) == "100" ? "Temperature Sensor-3 Probe Connected-168" : "Unknown State"));
                            break;
                        case (int)EnumLowSpeed.GpsExitForced:
                            messageString.Replace("Alarm-011", "Geozone Extended Idling-159");
                            break;
                        case (int)EnumLowSpeed.GpsIdling:
                            messageString.Replace("Alarm-011", "Geozone Idling-160");
                            break;
                        case (int)EnumLowSpeed.ThermoDrop:
                            messageString.Replace("Alarm-011", "Sudden Temperature Fall-161");
                            // The temperature change amount is the whole of byte 24.
                            messageString.Append("Variance=" + (Convert.ToInt32(dataPacketBitString[24], 2)) + ";");
                            break;
                        case (int)EnumLowSpeed.ThermoRise:
                            messageString.Replace("Alarm-011", "Sudden Temperature Rise-162");
                            messageString.Append("Variance=" + (Convert.ToInt32(dataPacketBitString[24], 2)) + ";");
                            break;                                                              
                        case (int)EnumLowSpeed.TransGeozon:
                            messageString.Replace("Alarm-011", "Geozone Restricted-152");
                            // Here the zone number is read with byte 15 high and byte 16 low,
                            // which is the opposite order from the geozone field written for G, g
                            // and F.
                            messageString.Append("GeozoneID=" + Convert.ToInt32((dataPacketBitString[15] + dataPacketBitString[16]), 2) + ";");
                            break;
                        case (int)EnumLowSpeed.ImmobilizerActive:
                            messageString.Replace("Alarm-011", "Vehicle Immobilized;");
                            messageString.Append("Immobilized Status=" + dataPacketBitString[19][2] + ";");
                            break;
                        case (int)EnumLowSpeed.FingerPrintDisconnected:
                            messageString.Replace("Alarm-011", dataPacketBitString[19][2] == '1' ? "Finger Print Disconnected-136" : "Finger Print Connected-145");
                            break;
                        // No text is replaced for this sensor. Instead it is reported later as a
                        // fuel level and fuel percentage in place of sensor info and temperatures.
                        case (int)EnumLowSpeed.FrontDoor:
                            break;
                        case (int)EnumLowSpeed.FuelDrain:
                            messageString.Replace("Alarm-011", "Alarm - Vehicle Fuel Drain-090");
                            break;
                        case (int)EnumLowSpeed.TempSensor1ProbeDisconnected:
                            messageString.Replace("Alarm-011", "Alarm - " + (dataPacketBitString[19].Substring(0, 3) == "000" ? "Temperature Sensor-1 Probe Disconnected-083" : dataPacketBitString[19].Substring(0, 3) == "001" ? "Temperature Sensor-1 Low-081" : dataPacketBitString[19].Substring(0, 3) == "010" ? "Temperature Sensor-1 Medium-084" : dataPacketBitString[19].Substring(0, 3) == "011" ? "Temperature Sensor-1 High-082" : dataPacketBitString[19].Substring(0, 3) == "100" ? "Temperature Sensor-1 Probe Connected-106" : "Unknown State"));
                            break;
                        case (int)EnumLowSpeed.TempSensor2ProbeDisconnected:
                            messageString.Replace("Alarm-011", "Alarm - " + (dataPacketBitString[19].Substring(0, 3) == "000" ? "Temperature Sensor-2 Probe Disconnected-087" : dataPacketBitString[19].Substring(0, 3) == "001" ? "Temperature Sensor-2 Low-085" : dataPacketBitString[19].Substring(0, 3) == "010" ? "Temperature Sensor-2 Medium-088" : dataPacketBitString[19].Substring(0, 3) == "011" ? "Temperature Sensor-2 High-086" : dataPacketBitString[19].Substring(0, 3) == "100" ? "Temperature Sensor-2 Probe Connected-107" : "Unknown State"));
                            break;         
                        case (int)EnumLowSpeed.Tamper:
                            messageString.Replace("Alarm-011", "Alarm - Tamper-041");
                            break;
                    }
                }
                else if (cmd.Equals('S') || cmd.Equals('D'))
                {
                    // snsrNo repeats the same calculation as sensorNo.
                    Int32 snsrNo = Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1;
                    if (snsrNo == (int)EnumStandardMessage.Immobilizer)
                    {
                        messageString.Append("Sensor Name= Vehicle Immobilized;");
                        messageString.Append("Immobilized Status=" + dataPacketBitString[19][2] + ";");
                    }
                    // Bits 0 and 1 of byte 19 are written as the charger and battery flags for
                    // every S and D message, whichever sensor is reported.
                    messageString.Append("Charger Status=" + dataPacketBitString[19][0] + ";");
                    messageString.Append("Battery Running Status=" + dataPacketBitString[19][1] + ";");
                }
                else if (cmd.Equals('l'))
                {
                    // Application exceptions are chosen by sensor number and replace the
                    // "Non-Alarm-091" placeholder.
                    switch (Convert.ToInt32(dataPacketBitString[19].Substring(3), 2) + 1)
                    {
                        case (int)EnumAppExceptions.IbuttonNoPunch:
                            messageString.Replace("Non-Alarm-091", "Ibutton NoPunch-157");
                            break;
                        case (int)EnumAppExceptions.CardReaderNoPunch:
                            messageString.Replace("Non-Alarm-091", "CardReader NoPunch-158");
                            break;
                        case (int)EnumAppExceptions.CameraBus:
                            messageString.Replace("Non-Alarm-091", "Camera Busy-135");
                            break;
                        case (int)EnumAppExceptions.CameraMemoryFull:
                            messageString.Replace("Non-Alarm-091", "Camera Memory Full-134");
                            break;
                        case (int)EnumAppExceptions.CameraDisconnected:
                            // In this and the other connect/disconnect cases bit 2 of byte 19
                            // decides the text, but for the immobilizer case '0' means
                            // immobilized.
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '1' ? "Camera Disconnected-130" : "Camera Connected-131");
                            break;
                        case (int)EnumAppExceptions.Immoblizer:
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '0' ? "Vehicle Immobilized-125" : "Vehicle Activated-126");
                            break;
                        case (int)EnumAppExceptions.Obd:
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '1' ? "OBD Disconnected-119" : "OBD Connected-120");
                            break;
                        case (int)EnumAppExceptions.Debug:
                            messageString.Replace("Non-Alarm-091", "Debug Messages-121");
                            // The debug error code is the whole of byte 24.
                            messageString.Append("Error Code=" + (Convert.ToInt32(dataPacketBitString[24], 2).ToString()) + ";");
                            break;
                        case (int)EnumAppExceptions.Speedband:
                            messageString.Replace("Non-Alarm-091", "Speed Band-113");
                            messageString.Append("Band Name=");
                            // The low three bits of byte 24 choose the band, 000 to 101 for bands
                            // 1 to 6. The patterns 110 and 111 write an empty band name.
                            messageString.Append(dataPacketBitString[24].Substring(5, 3) == "000" ? "Speed Band 1;" : dataPacketBitString[24].Substring(5, 3) == "001" ? "Speed Band 2;" : dataPacketBitString[24].Substring(5, 3) == "010" ? "Speed Band 3;" : dataPacketBitString[24].Substring(5, 3) == "011" ? "Speed Band 4;" : dataPacketBitString[24].Substring(5, 3) == "100" ? "Speed Band 5;" : dataPacketBitString[24].Substring(5, 3) == "101" ? "Speed Band 6;" : string.Empty);
                            // Duration is 13 bits: the top five bits of byte 24 followed by byte
                            // 23. With byte 24 of 00010001 and byte 23 of 00000100, the result is
                            // band 2 and a duration of 516.
                            messageString.Append("Duration=" + Convert.ToInt32(dataPacketBitString[24].Substring(0, 5) + dataPacketBitString[23], 2).ToString() + ";");
                            break;
                        case (int)EnumAppExceptions.Mdt:
                            // Byte 24 is compared as uppercase hex text. FF maps to disconnected,
                            // FE to connected, and "07" (two digits) to memory full.
                            messageString.Replace("Non-Alarm-091", Convert.ToInt32(dataPacketBitString[24], 2).ToString("X") == "FF" ? "MDT Disconnected-109" : (Convert.ToInt32(dataPacketBitString[24], 2).ToString("X") == "FE" ? "MDT Connected-110" : (Convert.ToInt32(dataPacketBitString[24], 2).ToString("X2")) == "07" ? "MDT Memory Full-112" : "MDT Error Code-111"));
                            // Only codes other than the three named ones get the numeric error
                            // code, so byte 24 of 00001010 gives "MDT Error Code-111" with Error
                            // Code=10.
                            if (!(Convert.ToInt32(dataPacketBitString[24], 2).ToString("X") == "FF" || Convert.ToInt32(dataPacketBitString[24], 2).ToString("X") == "FE" || Convert.ToInt32(dataPacketBitString[24], 2).ToString("X2") == "07"))
                                messageString.Append("Error Code=" + (Convert.ToInt32(dataPacketBitString[24], 2).ToString()) + ";");
                            break;
                        case (int)EnumAppExceptions.Shutdown:
                            messageString.Replace("Non-Alarm-091", "BB Temperature Shut Off-108");
                            break;
                        case (int)EnumAppExceptions.Ibutton:
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '1' ? "iButton Disconnected-102" : "iButton Connected-103");
                            break;
                        case (int)EnumAppExceptions.FuelFill:
                            messageString.Replace("Non-Alarm-091", "Vehicle Fuel Fill-089");
                            break;
                        case (int)EnumAppExceptions.FuelLow:
                            messageString.Replace("Non-Alarm-091", "Vehicle Fuel Low-092");
                            break;
                        case (int)EnumAppExceptions.FMDisconnected:
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '1' ? "Fuel Module Disconnected-183" : "Fuel Module Connected-182");
                            break;
                        case (int)EnumAppExceptions.FPDisconnected:
                            messageString.Replace("Non-Alarm-091", dataPacketBitString[19][2] == '1' ? "Fuel Probe Disconnected/Not-installed-185" : "Fuel Probe Connected/Installed-184");
                            break;
                    }
                }
            }
            else if (cmd.Equals('$')) //Battery
            {
                // The battery message carries the same charger and battery bits of byte 19 as S
                // and D.
                messageString.Append("Charger Status=" + dataPacketBitString[19][0] + ";");
                messageString.Append("Battery Running Status=" + dataPacketBitString[19][1] + ";");
            }
            else if (cmd.Equals('f'))
            {
                // The last two bits of byte 19 select the fuel sensor level, and all four patterns
                // are covered.
                switch (dataPacketBitString[19][6].ToString() + dataPacketBitString[19][7].ToString())
                {
                    case "00":
                        messageString.Replace("Analog Sensor Status", "Analog (Fuel) Sensor Status - Unknown-036");
                        break;
                    case "01":
                        messageString.Replace("Analog Sensor Status", "Analog (Fuel) Sensor Status - LOW-037");
                        break;
                    case "10":
                        messageString.Replace("Analog Sensor Status", "Analog (Fuel) Sensor Status - MEDIUM-038");
                        break;
                    case "11":
                        messageString.Replace("Analog Sensor Status", "Analog (Fuel) Sensor Status - HIGH-039");
                        break;
                }
            }
            //Fuel Transition
            else if (cmd.Equals('w'))
            {
                // The whole of byte 19 selects the fuel transition. Values 0 to 6 are named, and
                // any other value gives the Reserved text.
                switch (Convert.ToInt32(dataPacketBitString[19], 2))
                {
                    case 0:
                        messageString.Replace("Fuel Change", "Fuel Transition - None-043");
                        break;
                    case 1:
                        messageString.Replace("Fuel Change", "Fuel Transition - Low to Medium-045");
                        break;
                    case 2:
                        messageString.Replace("Fuel Change", "Fuel Transition - Medium  to High-046");
                        break;
                    case 3:
                        messageString.Replace("Fuel Change", "Fuel Transition - Low to High-047");
                        break;
                    case 4:
                        messageString.Replace("Fuel Change", "Fuel Transition - High to Medium-048");
                        break;
                    case 5:
                        messageString.Replace("Fuel Change", "Fuel Transition - Medium to Low-049");
                        break;
                    case 6:
                        messageString.Replace("Fuel Change", "Fuel Transition - High to Low-050");
                        break;
                    default:
                        messageString.Replace("Fuel Change", "Fuel Transition - Reserved-044");
                        break;
                }
            }
            //Static
            messageString.Append(cmd.Equals('H') ? "Speed with Duration:" + Convert.ToInt32(dataPacketBitString[23] + dataPacketBitString[24], 2) + ";" : ""); //Sudden Speed Change,speed
            // This second odometer item uses the same value as the header field.
            messageString.Append("Odometer=" + odometer + ";"); //Odometer        
            // Braking and acceleration events add byte 24 as a second speed, converted to
            // kilometres per hour the same way as byte 23.
            messageString.Append((cmd.Equals('B') || cmd.Equals('b') || cmd.Equals('a')|| cmd.Equals('E')) ? "speed1=" + Math.Round((Convert.ToInt32(dataPacketBitString[24], 2) * 1.609344), 0) + ", " : "");    
            // The top three bits of byte 14 are written as three separate characters, for example
            // "110".
            messageString.Append("Battery Status=" + (dataPacketBitString[14][0]) + (dataPacketBitString[14][1]) + (dataPacketBitString[14][2]) + ";"); 
            if (cmd.Equals('m'))
            {
                // 'm' reports the whole of byte 19 as a battery number and a 16-bit voltage with
                // byte 23 high.
                messageString.Append("Battery Name=" + Convert.ToInt16(dataPacketBitString[19], 2) + ";");
                messageString.Append("Voltage=" + Convert.ToInt32(dataPacketBitString[23] + dataPacketBitString[24], 2) + ";");
            }
            // Nothing is added for H, q, '+' and 'T'. 'D' gets a 16-bit duration with byte 24
            // high. Fuel messages and the FrontDoor low-speed sensor get a 16-bit level in mv.
            // Every other command gets bytes 23 and 24 as two separate numbers.
            messageString.Append((cmd.Equals('H') || cmd.Equals('q') || cmd.Equals('+') || cmd.Equals('T')) ? "" : cmd.Equals('D') ? "SENSOR_DURATION=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + "; " : ((cmd.Equals('f') || (cmd.Equals('L') && sensorNo == (int)EnumLowSpeed.FrontDoor)) ? ("Fuel_Level=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + " mv") : "SensorInfo1=" + Convert.ToInt32(dataPacketBitString[23], 2) + ";SensorInfo2= " + Convert.ToInt32(dataPacketBitString[24], 2) + ";"));
            // The order of tests matters. G, g and a byte 16 of 255 print FuelModule, with no
            // leading semicolon. A value of 254 prints FuelProbe. Any other byte 16 is capped, so
            // 99 stays 99 and 100 to 253 print 100. Fuel messages use byte 17 uncapped, and '+'
            // and 'T' add nothing.
            messageString.Append(((cmd.Equals('+') || cmd.Equals('T'))? "":((cmd.Equals('f') || (cmd.Equals('L') && sensorNo == (int)EnumLowSpeed.FrontDoor)) ? (";Fuel%=" + Convert.ToInt32(dataPacketBitString[17], 2)) : ((cmd.Equals('G') || cmd.Equals('g') || Convert.ToInt32(dataPacketBitString[16], 2) == 255) ? ("Fuel%=FuelModule") : ((Convert.ToInt32(dataPacketBitString[16], 2) != 254) ? (";Fuel%=" + (Convert.ToInt32(dataPacketBitString[16], 2) > 99 ? 100 : Convert.ToInt32(dataPacketBitString[16], 2))) : ";Fuel%=FuelProbe")))));
            messageString.Append(";");
            if (cmd.Equals('T'))
            {
                // The driver number is the top six bits of byte 13.
                messageString.Append("Driver Number=" + Convert.ToInt32(dataPacketBitString[13].Substring(0, 6), 2) + ";");
                // The driver ID is bytes 14 to 21 as lowercase hex, each padded to two digits, so
                // a byte of 10 becomes "0a".
                messageString.Append("Driver ID=" +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[14], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[15], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[16], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[17], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[18], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[19], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[20], 2), 16).PadLeft(2, '0') +
                                     Convert.ToString(Convert.ToInt32(dataPacketBitString[21], 2), 16).PadLeft(2, '0'));
                // The top three bits of byte 12 give the driver record type. 000 adds the in/out
                // status from bit 6 of byte 13, 001 and 010 add an alarm, and other patterns add
                // nothing.
                messageString.Append(dataPacketBitString[12].Substring(0, 3) == "000" ? ";Driver Status=" +
                                                                                         (dataPacketBitString[13][6] == '1'
                                                                                              ? "IN"
                                                                                              : "OUT") + ";" : "");
                messageString.Append(dataPacketBitString[12].Substring(0, 3) == "001"
                                         ? ";Driver Alarm=Over Drive Time;"
                                         : dataPacketBitString[12].Substring(0, 3) == "010"
                                               ? ";Driver Alarm=Over Distance;"
                                               : "");
            }else if(cmd.Equals('e'))
            {
                // For 'e' the whole of byte 19 gives the external sensor number, and 0 means a
                // temperature probe.
                uint sensorNumber = Convert.ToUInt32(dataPacketBitString[19], 2);
                messageString.Append("ExSensorNo=" + sensorNumber + ";");
                
                if(sensorNumber==0)
                {
                    // The temperature is a 15-bit magnitude from the low seven bits of byte 24 and
                    // byte 23, divided by 100 and signed by the top bit of byte 24. Bytes 00001001
                    // and 11000100 give 2500, which is 25 degrees.
                    messageString.Append("Current Temp=" + ((Decimal )Convert.ToInt32(dataPacketBitString[24].Substring(1,7) + dataPacketBitString[23], 2) / 100 * (dataPacketBitString[24][0] == '0' ? 1 : -1)) + " degree Celsius;");
                }
                else
                {
                    messageString.Append("Current Fuel Level=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + " mV;");
                }
            }
            else if(cmd.Equals('!'))
            {
                messageString.Append("User Id=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + ";");
            }else if(cmd.Equals('+'))
            {
                // The card ID joins bytes 14 to 20 in lowercase hex without padding, except that a
                // zero byte is written as "00". So a byte of 5 adds "5", and a byte of 171 adds
                // "ab".
                messageString.Append("Card ID=" + (Convert.ToString(Convert.ToInt32(dataPacketBitString[14], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[14], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[15], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[15], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[16], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[16], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[17], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[17], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[18], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[18], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[19], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[19], 2), 16)) +
                                     (Convert.ToString(Convert.ToInt32(dataPacketBitString[20], 2), 16) == "0" ? "00" : Convert.ToString(Convert.ToInt32(dataPacketBitString[20], 2), 16)));
                messageString.Append(";");
            }
            // The drained amount is 16 bits with byte 24 high. A zero falls back to the bare alarm
            // text.
            if (cmd.Equals('L') && sensorNo == (int)EnumLowSpeed.FuelDrain)
            {
                messageString.Append(Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) > 0 ? "Actual Fuel Drained=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + " litres;" : "Alarm - Vehicle Fuel Drain;");
            }
            // These fuel items rely on sensorNo, so they only appear when the sensor branch ran
            // for an 'l' message.
            if (cmd.Equals('l') && (sensorNo == (int)EnumAppExceptions.FuelDroneDetected || sensorNo == (int)EnumAppExceptions.FuelLow || sensorNo == (int)EnumAppExceptions.FuelFull))
            {
                messageString.Append(sensorNo == (int)EnumAppExceptions.FuelDroneDetected ? "Vehicle Fuel Fill="+Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2)+" litres;" : sensorNo == (int)EnumAppExceptions.FuelLow ? "Vehicle Fuel Low=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + " mV;" : sensorNo == (int)EnumAppExceptions.FuelFull ? "Vehicle Fuel Empty=" + Convert.ToInt32(dataPacketBitString[24] + dataPacketBitString[23], 2) + " mV;" : "");
            }
            // Temperatures 1 and 2 are skipped for fuel messages, the FrontDoor sensor, card
            // messages and driver messages, since those use bytes 17 and 18 for other data.
            if (!cmd.Equals('f') && !(cmd.Equals('L') && sensorNo == (int)EnumLowSpeed.FrontDoor) && !(cmd.Equals('+') || cmd.Equals('T')))
            {
                // In byte 17, 254 means the probe is disconnected and 255 means no reading, which
                // adds nothing.
                if (Convert.ToInt32(dataPacketBitString[17], 2) == 254)
                {
                    messageString.Append("Temperature Sensor-1 Value=Disconnected;");
                }
                else if (Convert.ToInt32(dataPacketBitString[17], 2) != 255)
                {
                    // The top bit is the sign and the low seven bits are whole degrees, so
                    // 10000101 is -5.
                    var tmpSensorVal = Convert.ToInt32(dataPacketBitString[17].Substring(1, 7), 2) * (dataPacketBitString[17][0] == '0' ? 1 : -1);

                    //We are assuming S and D as single message i.e. no concatenation is used, 2 temp readings a part of standard message/driving event 
                    if (!cmd.Equals('H') && !cmd.Equals('D') && !cmd.Equals('!'))
                    {
                        // Tenths come from the low nibble of byte 23 and are added to the signed
                        // whole degrees. With -5 and a nibble of 0011, the result is -5 + 0.3 =
                        // -4.7.
                        Decimal tmpVal = ((Decimal)Convert.ToInt32(dataPacketBitString[23].Substring(4, 4), 2) / 10);
                        tmpVal = tmpVal + tmpSensorVal;
                        messageString.Append("Temperature Sensor-1 Value=" + tmpVal + " degree Celsius;");
                    }
                    else
                    {
                        // H, D and '!' use byte 23 for other values, so only the whole degrees are
                        // written.
                        messageString.Append("Temperature Sensor-1 Value=" + tmpSensorVal + " degree Celsius;");
                    }
                }
                // Sensor 2 follows the same rules using byte 18.
                if (Convert.ToInt32(dataPacketBitString[18], 2) == 254)
                {
                    messageString.Append("Temperature Sensor-2 Value=Disconnected;");
                }
                else if (Convert.ToInt32(dataPacketBitString[18], 2) != 255)
                {
                    var tmpSensorVal = Convert.ToInt32(dataPacketBitString[18].Substring(1, 7), 2) * (dataPacketBitString[18][0] == '0' ? 1 : -1);

                    //We are assuming S and D as single message i.e. no concatenation is used, 2 temp readings a part of standard message/driving event
                    if (!cmd.Equals('H') && !cmd.Equals('D') && !cmd.Equals('!'))
                    {
                        // Sensor 2 takes its tenths from the high nibble of byte 23.
                        Decimal tmpVal = ((Decimal)Convert.ToInt32(dataPacketBitString[23].Substring(0, 4), 2) / 10);
                        tmpVal = tmpVal + tmpSensorVal;
                        messageString.Append("Temperature Sensor-2 Value=" + tmpVal + " degree Celsius;");
                    }
                    else
                    {
                        messageString.Append("Temperature Sensor-2 Value=" + tmpSensorVal + " degree Celsius;");
                    }
                }
                /*Temp Sensor 3 and 4 are concatenated with standard message*/
                if (cmd.Equals('$') && Convert.ToInt32(dataPacketBitString[14].Substring(0, 3), 2) == 7)
                {
                    //Temp Sensor 3 converted in degree Celsius
                    if (Convert.ToInt32(dataPacketBitString[15], 2) == 254)
                    {
                        messageString.Append("Temperature Sensor-3 Value=Disconnected;");
                    }
                    else if (Convert.ToInt32(dataPacketBitString[15], 2) != 255)
                    {
                        var tmpSensorVal = Convert.ToInt32(dataPacketBitString[15].Substring(1, 7), 2) * (dataPacketBitString[15][0] == '0' ? 1 : -1);
                        // Sensor 3 takes its whole degrees from byte 15 and its tenths from the
                        // low nibble of byte 24.
                        Decimal tmpVal = ((Decimal)Convert.ToInt32(dataPacketBitString[24].Substring(4, 4), 2) / 10);
                        tmpVal = tmpVal + tmpSensorVal;
                        messageString.Append("Temperature Sensor-3 Value=" + tmpVal + " degree Celsius;");
                    }
                    if (Convert.ToInt32(dataPacketBitString[16], 2) == 254)
                    {
                        messageString.Append("Temperature Sensor-4 Value=Disconnected;");
                    }
                    else if (Convert.ToInt32(dataPacketBitString[16], 2) != 255)
                    {
                        var tmpSensorVal = Convert.ToInt32(dataPacketBitString[16].Substring(1, 7), 2) * (dataPacketBitString[16][0] == '0' ? 1 : -1);
                        // Sensor 4 takes its whole degrees from byte 16 and its tenths from the
                        // high nibble of byte 24.
                        Decimal tmpVal = ((Decimal)Convert.ToInt32(dataPacketBitString[24].Substring(0, 4), 2) / 10);
                        tmpVal = tmpVal + tmpSensorVal;
                        messageString.Append("Temperature Sensor-4 Value=" + tmpVal + " degree Celsius;");
                    }
                }
            }

            // A "--" prefix marks records parsed as part of a combined packet.
            log.Info((isCombined ? "--" : "") + "MSG_IN : " + messageString.ToString());
            
            // This shared field is overwritten on every call, so it always reflects the last
            // parsed message. Only low-speed alarms get high priority.
            deviceMessagePriority = (cmd.Equals('L') ? MessagePriority.High : MessagePriority.VeryLow);

            // IsAckOrResponse is also overwritten on every call and is true only for 'U'.
            if (cmd.Equals('U'))
            {
                IsAckOrResponse = true;
            }
            else
            {
                IsAckOrResponse = false;
            }
            // The caller gets the builder itself rather than a string.
            return messageString;
        }
    }
}
