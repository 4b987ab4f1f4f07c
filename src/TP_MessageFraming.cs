using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace TP_MessageFraming
{
    /// <summary>
    /// Reads a TP packet that starts with '&lt;': ASCII text holding one or more frames
    /// "&lt;boxID,lat,lon,speed,heading,alert&gt;". Each frame gives one record, ending with
    /// "deviceMessagePriority:" and the alert flag; a frame without six fields gives null.
    /// </summary>
    public static class ParseMessage
    {
        public static string[] ParseData(string[] udpIn, IPEndPoint ep, long seqNo)
        {
            StringBuilder packet = new StringBuilder();
            foreach (string byteBits in udpIn)
            {
                packet.Append(Convert.ToChar(Convert.ToUInt32(byteBits, 2)));
            }

            string[] frames = packet.ToString().Split(new[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
            string[] records = new string[frames.Length];
            for (int i = 0; i < frames.Length; i++)
            {
                string[] fields = frames[i].Split('>')[0].Split(',');
                if (fields.Length != 6)
                {
                    continue;
                }

                string serverTime = DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy hh:mm:ss tt");
                records[i] = "seqN:" + Convert.ToString(seqNo) + ", boxID:" + fields[0]
                    + ", origTime:" + serverTime + ", recvTime:" + serverTime
                    + ", msg:GPS-001, comm1:" + ep.Address.ToString() + ", comm2:" + ep.Port.ToString()
                    + ", protocolType:" + ConfigurationManager.AppSettings["ProtocolName"]
                    + ", commMode:" + ConfigurationManager.AppSettings["CommunicationMode"]
                    + ", lat:" + fields[1] + ", lon:" + fields[2] + ", okGPS:0, speed:" + fields[3] + ", heading:" + fields[4]
                    + ", snsMask:0, isArmed:0, priority:0, Param:, deviceMessagePriority:" + fields[5];
            }

            return records;
        }
    }
}
