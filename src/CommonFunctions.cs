/*
 * Sends parsed device packets as transactional MSMQ messages through a WCF client, and turns raw
 * packet bytes into hex and bit-string text. The four queue methods share one body and differ only
 * in the endpoint configuration name they pass to MessageProcessorClient. Each one logs the port
 * and endpoint and wraps the text in an MsmqMessage whose label records the sender address, port
 * and local send time. It then submits the message inside a TransactionScope and closes the
 * client. On failure it logs the error, closes the client if one was created, and rethrows to the
 * caller. GetDuration formats a count of seconds for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using log4net;
using System.ServiceModel;
using System.ServiceModel.MsmqIntegration;
using System.Configuration;
using System.Messaging;
using System.ServiceModel.Security;
using System.Transactions;
using System.Data.SqlClient;

namespace TP_DCL_Application
{
    class CommonFunctions
    {

        /// <summary>
        /// Queues through the "SLSMSMQEndPoint" configuration. msgPriority is copied onto the
        /// message unchanged, and clientIP supplies only the label text, not the destination.
        /// </summary>
        internal static void LogMessageInQueue(string parsedMessage, MessagePriority msgPriority, System.Net.IPEndPoint clientIP, ILog log)
        {
            MessageProcessorClient client = null;
            try
            {
                log.Info("PORT NO : " + clientIP.Port.ToString());
                string endPointName = "SLSMSMQEndPoint";
                log.Info("END POINT NAME : " + endPointName.ToString());


                client = new MessageProcessorClient(endPointName);

                // The EnableDetailLog app setting must exist: a missing key gives null, ToString
                // then throws, and the catch logs and rethrows before anything is sent. Only the
                // exact value "1" turns on logging of the message body.
                if (ConfigurationManager.AppSettings["EnableDetailLog"].ToString() == "1")
                {
                    log.Info("PARSED MESSAGE : " + parsedMessage.ToString());
                }

                MsmqMessage<string> message = new MsmqMessage<string>(parsedMessage.ToString());
                // For a sender at address A on port 5000, the label reads "IP$A#Port$5000#Date$"
                // followed by the server's local time in the current culture's default format.
                string msg = "IP$" + clientIP.Address + "#Port$" + clientIP.Port + "#Date$" + DateTime.Now.ToString();
                message.Priority = msgPriority;
                message.Label = msg;

                log.Info("MESSAGE LABEL : " + msg.ToString());



                // Required joins any ambient transaction or starts a new one, so the queue write
                // commits only once this scope, and any enclosing one, completes. Leaving the
                // block without Complete rolls the send back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    ////Module to write to Queue
                    log.Info("MESSAGE SENT START");
                    log.Info("MESSAGE SENT : " + message.ToString());
                    client.SubmitStringMessage(message);
                    // Complete must follow SubmitStringMessage: if the submit throws, Complete is
                    // skipped and disposing the scope aborts the transaction.
                    scope.Complete();
                    log.Info("MESSAGE SENT COMPLETE");
                }



                // On an exception the catch below closes the client.
                client.Close();
                client = null;
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message when there is one, and otherwise the
                // exception's own message; only one level is unwrapped.
                log.Info("MESSAGE SENT EXCEPTION >> " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                // client is still null when the constructor or anything before it failed, so only
                // a client that was created gets closed.
                if (client != null)
                    client.Close();
                throw ex;
            }
        }
        /// <summary>
        /// Same steps as LogMessageInQueue, but sends through the "SLSMSMQEndPoint_TK"
        /// configuration.
        /// </summary>
        internal static void LogMessageInQueue_tk(string parsedMessage, MessagePriority msgPriority, System.Net.IPEndPoint clientIP, ILog log)
        {
            MessageProcessorClient client = null;
            try
            {
                log.Info("PORT NO : " + clientIP.Port.ToString());
                string endPointName = "SLSMSMQEndPoint_TK";
                log.Info("END POINT NAME : " + endPointName.ToString());


                client = new MessageProcessorClient(endPointName);

                if (ConfigurationManager.AppSettings["EnableDetailLog"].ToString() == "1")
                {
                    log.Info("PARSED MESSAGE : " + parsedMessage.ToString());
                }

                MsmqMessage<string> message = new MsmqMessage<string>(parsedMessage.ToString());
                string msg = "IP$" + clientIP.Address + "#Port$" + clientIP.Port + "#Date$" + DateTime.Now.ToString();
                message.Priority = msgPriority;
                message.Label = msg;

                log.Info("MESSAGE LABEL : " + msg.ToString());



                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    ////Module to write to Queue
                    log.Info("MESSAGE SENT START");
                    log.Info("MESSAGE SENT : " + message.ToString());
                    client.SubmitStringMessage(message);
                    scope.Complete();
                    log.Info("MESSAGE SENT COMPLETE");
                }



                client.Close();
                client = null;
            }
            catch (Exception ex)
            {
                log.Info("MESSAGE SENT EXCEPTION >> " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                if (client != null)
                    client.Close();
                throw ex;
            }
        }


        /// <summary>
        /// Same steps as LogMessageInQueue, through "SLSMSMQEndPoint_TP". OTAProcessing.ParseOTAAck
        /// queues accepted OTA frames here at Highest priority.
        /// </summary>
        internal static void LogMessageInQueue_TP(string parsedMessage, MessagePriority msgPriority, System.Net.IPEndPoint clientIP, ILog log)
        {
            MessageProcessorClient client = null;
            try
            {
                log.Info("PORT NO : " + clientIP.Port.ToString());
                string endPointName = "SLSMSMQEndPoint_TP";
                log.Info("END POINT NAME : " + endPointName.ToString());


                client = new MessageProcessorClient(endPointName);

                if (ConfigurationManager.AppSettings["EnableDetailLog"].ToString() == "1")
                {
                    log.Info("PARSED MESSAGE : " + parsedMessage.ToString());
                }

                MsmqMessage<string> message = new MsmqMessage<string>(parsedMessage.ToString());
                string msg = "IP$" + clientIP.Address + "#Port$" + clientIP.Port + "#Date$" + DateTime.Now.ToString();
                message.Priority = msgPriority;
                message.Label = msg;

                log.Info("MESSAGE LABEL : " + msg.ToString());



                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    ////Module to write to Queue
                    log.Info("MESSAGE SENT START");
                    log.Info("MESSAGE SENT : " + message.ToString());
                    client.SubmitStringMessage(message);
                    scope.Complete();
                    log.Info("MESSAGE SENT COMPLETE");
                }



                client.Close();
                client = null;
            }
            catch (Exception ex)
            {
                log.Info("MESSAGE SENT EXCEPTION >> " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                if (client != null)
                    client.Close();
                throw ex;
            }
        }

        /// <summary>
        /// Same steps as LogMessageInQueue, through the "SLSMSMQEndPoint_RT" configuration.
        /// </summary>
        internal static void LogMessageInQueue_rt(string parsedMessage, MessagePriority msgPriority, System.Net.IPEndPoint clientIP, ILog log)
        {
            MessageProcessorClient client = null;
            try
            {
                log.Info("PORT NO : " + clientIP.Port.ToString());
                string endPointName = "SLSMSMQEndPoint_RT";
                log.Info("END POINT NAME : " + endPointName.ToString());


                client = new MessageProcessorClient(endPointName);

                if (ConfigurationManager.AppSettings["EnableDetailLog"].ToString() == "1")
                {
                    log.Info("PARSED MESSAGE : " + parsedMessage.ToString());
                }

                MsmqMessage<string> message = new MsmqMessage<string>(parsedMessage.ToString());
                string msg = "IP$" + clientIP.Address + "#Port$" + clientIP.Port + "#Date$" + DateTime.Now.ToString();
                message.Priority = msgPriority;
                message.Label = msg;

                log.Info("MESSAGE LABEL : " + msg.ToString());



                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    ////Module to write to Queue
                    log.Info("MESSAGE SENT START");
                    log.Info("MESSAGE SENT : " + message.ToString());
                    client.SubmitStringMessage(message);
                    scope.Complete();
                    log.Info("MESSAGE SENT COMPLETE");
                }



                client.Close();
                client = null;
            }
            catch (Exception ex)
            {
                log.Info("MESSAGE SENT EXCEPTION >> " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                if (client != null)
                    client.Close();
                throw ex;
            }
        }

        /// <summary>
        /// Appends the hex text of the packet to the caller's packetMessage; the bit strings are
        /// discarded.
        /// </summary>
        public static void ParseToStringArray(byte[] dataToBeParsed, ILog log, StringBuilder packetMessage)
        {

            string[] strDataToBeParsed = new string[dataToBeParsed.Length];
            try
            {
                for (int i = 0; i < dataToBeParsed.Length; i++)
                {
                    uint byteValue = Convert.ToUInt16(dataToBeParsed[i]);
                    strDataToBeParsed[i] = CommonFunctions.ToBitArray(byteValue);
                    // Format "X2" gives two uppercase hex digits per byte, each followed by a
                    // space, so bytes 10, 255 and 1 append "0A FF 01 " with a trailing space.
                    packetMessage.Append(byteValue.ToString(String.Format("X{0}", 2)));
                    packetMessage.Append(" ");
                }
            }
            catch (Exception ex)
            {
                // A failure is logged but not rethrown, so the caller's builder keeps whatever was
                // appended before it.
                log.Error(ex.Message);
            }

        }

        /// <summary>
        /// Renders the low 8 bits of the value, most significant first; for example, 5 gives
        /// "00000101". Higher bits are ignored, so 0x105 gives the same text.
        /// </summary>
        public static String ToBitArray(uint dataInHex)
        {
            int c = 8;/* Declare Bit Length*/
            StringBuilder sb = new StringBuilder();
            // The mask starts at 2^7 = 128, the top bit of an 8-bit value, and shifts right one
            // place per pass until it tests bit 0.
            uint dataBit = Convert.ToUInt32(Math.Pow(2, (c - 1))); /* The first bit checking is depend on Bit length*/
            for (int k = c - 1; k >= 0; --k)
            {
                if ((dataInHex & dataBit) != 0)/*                 * Bitwise AND to find bit and add to string.                 */
                {
                    sb.Append("1");
                }
                else
                {
                    sb.Append("0");
                }
                dataBit >>= 1; /* Shift by one bit so that next bit can be checked               */
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits the seconds into days, hours, minutes and seconds. For example, 90061 gives "1
        /// day 01$$01$$01" and 200000 gives "2 days 07$$33$$20". Anything under a day omits the day
        /// part, so 3661 gives "01$$01$$01".
        /// </summary>
        public static string GetDuration(int durationInSeconds)
        {
            // For non-negative input, hours stay within 0–23 because whole days are split off into
            // t.Days, so two-digit padding fits hours, minutes and seconds.
            TimeSpan t = new TimeSpan(0, 0, durationInSeconds);
            return (t.Days == 0 ? "" : (t.Days > 1 ? t.Days.ToString() + " days " : t.Days.ToString() + " day ")) + t.Hours.ToString().PadLeft(2, '0') + "$$" + t.Minutes.ToString().PadLeft(2, '0') + "$$" + t.Seconds.ToString().PadLeft(2, '0');
        }
    }
}
