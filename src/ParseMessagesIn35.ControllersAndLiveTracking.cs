/*
 * Builds the text records for keep-alive, harsh-threshold, live-track-parameter,
 * keep-alive-interval and controller-parameter frames, and for live tracking. Each parser starts
 * from a shared head that writes fixed placeholder position fields and ends at "Param:".
 * StandardHead takes a three-byte box id; LongIdHead takes the id from GetDeviceIDForCommandByte7
 * over bytes 1 to 6. The parser then appends its own key=value pairs, logs the line and sets the
 * deviceMessagePriority field to VeryLow. The four controller parsers all share
 * ParseControllerPayload. ParseLiveTracking reuses the standard position parser and also pushes
 * the result to SignalR clients.
 */
using log4net;
using Microsoft.AspNet.SignalR;
using System;
using System.Configuration;
using System.Messaging;
using System.Text;

namespace TP_DCL_Application
{
    public partial class ParseMessagesIn35 : IDisposable
    {
        /// <summary>
        /// Keep Alive: a standard frame with no payload to read.
        /// </summary>
        private StringBuilder ParseKeepAlivePacket(char cmd)
        {
            // Reads the udpIn field rather than a parameter, so the field must already hold the
            // current frame.
            StringBuilder dataToSend = StandardHead(udpIn, cmd);

            dataToSend.Append("Nothing");
            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        private StringBuilder ParseSendHarshThresholds(char cmd)
        {
            StringBuilder dataToSend = LongIdHead(cmd);

            // Each frame entry is one byte written as binary digits; Convert.ToByte with base 2
            // reads "00010100" as 20. The four threshold bytes sit at 8 to 11, after the long box
            // id.
            dataToSend.Append("HB=" + Convert.ToByte(udpIn[8], 2) + ";");
            dataToSend.Append("EB=" + Convert.ToByte(udpIn[9], 2) + ";");
            dataToSend.Append("HA=" + Convert.ToByte(udpIn[10], 2) + ";");
            dataToSend.Append("EA=" + Convert.ToByte(udpIn[11], 2) + ";");
            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        private StringBuilder ParseSendLiveTrackParameters(char cmd)
        {
            StringBuilder dataToSend = LongIdHead(cmd);

            dataToSend.Append("LiveTrackReportMeters=" + Convert.ToInt32(udpIn[8], 2) + ";");
            dataToSend.Append("TrackPeriod=" + Convert.ToInt32(udpIn[9], 2) + ";");
            dataToSend.Append("IsLiveTrack=" + Convert.ToInt32(udpIn[10], 2) + ";");
            log.Info("MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        /// <summary>
        /// Head of a long-id reply, up to "Param:".
        /// </summary>
        private StringBuilder LongIdHead(char cmd)
        {
            StringBuilder dataToSend = new StringBuilder();

            // Depends on sequenceNo, udpIn, messageCharacters, epSender and protocolName already
            // describing the current frame. Both times are server UTC, formatted on a 12-hour
            // clock with an AM/PM marker.
            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            dataToSend.Append("boxID:" + GetDeviceIDForCommandByte7(udpIn[1], udpIn[2], udpIn[3], udpIn[4], udpIn[5], udpIn[6]) + ", ");
            dataToSend.Append("origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            // Position and status fields are fixed placeholders such as okGPS:2, so these records
            // carry the same field list as records that have a position.
            dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            return dataToSend;
        }

        private StringBuilder ParseDemoMessages(string[] udp, char cmd, bool isCombined, ILog log)
        {
            return ParseStdAndPositionUpdateMessages(udp, cmd, isCombined);
        }

        private StringBuilder ParseMurphyParameters(string[] udp, char cmd, bool isCombined, ILog log)
        {
            return ParseControllerPayload(udp, cmd, isCombined, log);
        }

        private StringBuilder ParseADOR_Precicon_III(string[] udp, char cmd, bool isCombined, ILog log)
        {
            return ParseControllerPayload(udp, cmd, isCombined, log);
        }

        private StringBuilder ParseADOR_Precicon_R(string[] udp, char cmd, bool isCombined, ILog log)
        {
            return ParseControllerPayload(udp, cmd, isCombined, log);
        }

        private StringBuilder ParseADOR_Precicon_R_Setting(string[] udp, char cmd, bool isCombined, ILog log)
        {
            return ParseControllerPayload(udp, cmd, isCombined, log);
        }

        /// <summary>
        /// Controller parameters: the payload, from byte 5 up to the checksum, is passed through as
        /// hex, two digits and a space per byte.
        /// </summary>
        private StringBuilder ParseControllerPayload(string[] udp, char cmd, bool isCombined, ILog log)
        {
            StringBuilder dataToSend = StandardHead(udp, cmd);

            // Skips head bytes 0 to 4 and the last two entries: a 10-entry frame yields entries 5,
            // 6 and 7, printed like "0A 1F 03 " with a trailing space.
            for (int i = 5; i < udp.Length - 2; i++)
            {
                // X2 only pads to at least two digits; ToUInt16 accepts up to 16 binary digits, so
                // an entry longer than eight digits prints wider.
                dataToSend.Append(Convert.ToUInt16(udp[i], 2).ToString(string.Format("X{0}", 2)));
                dataToSend.Append(" ");
            }

            // The "--" prefix marks lines parsed as part of a combined frame.
            log.Info((isCombined ? "--" : "") + "MSG_IN : " + dataToSend.ToString());

            deviceMessagePriority = MessagePriority.VeryLow;
            return dataToSend;
        }

        /// <summary>
        /// Head of a standard-frame reply with no position, as ParseSendDefaultDialNo writes it (box
        /// id from bytes 3, 2, 1, server UTC for both times), up to "Param:".
        /// </summary>
        private StringBuilder StandardHead(string[] udp, char cmd)
        {
            StringBuilder dataToSend = new StringBuilder();

            dataToSend.Append("seqN:" + Convert.ToString(sequenceNo) + ", ");
            // The box id is bytes 3, 2, 1 joined most significant first: "00000000", "00000001",
            // "00000010" give binary 100000010, which is 258.
            dataToSend.Append("boxID:" + Convert.ToInt32(udp[3] + udp[2] + udp[1], 2) + ", ");
            dataToSend.Append("origTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", recvTime:" + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt") + ", ");
            dataToSend.Append("msg:" + messageCharacters[cmd].ToString() + ", comm1:" + epSender.Address.ToString() + ", comm2:" + epSender.Port.ToString() + ", protocolType:" + protocolName + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"] + ", ");
            dataToSend.Append("lat:0, lon:0, okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:");
            return dataToSend;
        }

        /// <summary>
        /// Live tracking: the standard message, pushed to the hub group named by the box id and
        /// written to the hub's day log.
        /// </summary>
        private StringBuilder ParseLiveTracking(string[] udp, char cmd, bool isCombined, ILog log, trinetra_HUB objHub)
        {
            StringBuilder dataToSend = ParseStdAndPositionUpdateMessages(udp, cmd, isCombined);
            // Recomputes the box id the way StandardHead does, as a decimal string. That string is
            // the SignalR group name, so only clients in group "258" receive box 258.
            string boxId = Convert.ToInt32(udp[3] + udp[2] + udp[1], 2).ToString();

            // GetHubContext reaches connected clients from outside a hub call; acknowledge is the
            // client method that the HubExample users subscribe to.
            GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>().Clients.Group(boxId).acknowledge(dataToSend.ToString());
            objHub.AddtoLogFile("Live Tracking ---> " + boxId + " > " + dataToSend.ToString());

            return dataToSend;
        }
    }
}
