/*
 * Checks an incoming OTA acknowledgement frame against its XOR checksum. When the check passes,
 * the frame is logged as hex text and queued on the TP endpoint at Highest priority. ParseOTAAck
 * drives the steps: XorStrings validates the frame, ParseToStringArray fills the packetMessage
 * field, and CommonFunctions.LogMessageInQueue_TP sends that text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using log4net;

using System.Transactions;
using System.Messaging;
using System.Configuration;
using TP_MessageFraming;
using System.ServiceModel;
using System.ServiceModel.MsmqIntegration;

namespace TP_DCL_Application
{
   public class OTAProcessing
    {
        StringBuilder packetMessage;
        string[] udpIn;
        StringBuilder parsedData = new StringBuilder();

        public OTAProcessing()
        { 
            
        }

        /// <summary>
        /// The second-to-last byte is the checksum. A frame shorter than 2 bytes is not queued.
        /// </summary>
        public bool ParseOTAAck(Byte[] dataReceived, ILog log, IPEndPoint clientIP)
        {
            bool isMsgQueued = false;

            if (dataReceived.Length >= 2 && XorStrings(dataReceived, dataReceived[dataReceived.Length - 2]) == 0)
            {

                ParseToStringArray(dataReceived, log);
                log.Info("OTA_IN : [" + clientIP.Address.ToString() + ":" + clientIP.Port.ToString() + "]<" + packetMessage.ToString() + ">");
                // Overwrites the port on the caller's IPEndPoint object with the OTAPortNo
                // setting. The queued label, and the caller's endpoint afterwards, then carry that
                // port instead of the sender's.
                clientIP.Port = Convert.ToInt32(ConfigurationManager.AppSettings["OTAPortNo"].ToString());
                CommonFunctions.LogMessageInQueue_TP(packetMessage.ToString(), MessagePriority.Highest, clientIP, log);

                isMsgQueued = true;
            }

          

            return isMsgQueued;
        }

        private ushort XorStrings(Byte[] binaryData, ushort checksumByte)  //XOR
        {
            // XORs bytes from index 1 up to but not including the last two, which skips the first
            // byte, the checksum and the final byte. For the frame 7E 01 02 03 7E, this gives
            // 01^02 = 03, which matches checksum 03.
            ushort calculatedXor = 0;

            for (int i = 1; i < (binaryData.Length - 2); i++)
            {
                calculatedXor = Convert.ToUInt16(calculatedXor ^ Convert.ToUInt16(binaryData[i]));
            }

            // With a checksum byte of 0x40, computed values 0x00, 0x5B and 0x5D are all accepted
            // as matches.
            if (checksumByte.Equals(0x40))
            {
                switch (calculatedXor)
                {
                    case (0x00):
                    case (0x5B):
                    case (0x5D):
                        return 0;
                }
            }

            // Returns 0 on a match, otherwise the computed XOR against the checksum byte, which is nonzero.
            return Convert.ToUInt16(calculatedXor ^ checksumByte);
        }

        
        private bool ValidateChecksum(byte[] dataReceived)
        {
            byte checkSum = 0;
            for (int i = 1; i < dataReceived.Length - 1; i++)
            {
                checkSum ^= dataReceived[i];
            }

            return checkSum == 0;
        }

        void ParseToStringArray(Byte[] dataToBeParsed, ILog log)
        {

            // Rebuilt on every call, so packetMessage holds only the most recently parsed frame.
            packetMessage = new StringBuilder();
            udpIn = new string[dataToBeParsed.Length];
            try
            {
                for (int i = 0; i < dataToBeParsed.Length; i++)
                {
                    UInt32 byteValue = Convert.ToUInt16(dataToBeParsed[i]);
                    udpIn[i] = CommonFunctions.ToBitArray(byteValue);
                    packetMessage.Append(byteValue.ToString(String.Format("X{0}", 2)));
                    packetMessage.Append(" ");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

        }

    }
}
