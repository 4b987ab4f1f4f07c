using System;
using System.Configuration;
using System.Linq;
using System.Messaging;
using System.Net;
using log4net;

namespace TP_DCL_Application.Tests
{
    /// <summary>Builds device packets and reads the queues that App.config names.</summary>
    static class Support
    {
        public static readonly ILog Log = LogManager.GetLogger("ServiceLog");
        public static readonly IPEndPoint Device = new IPEndPoint(IPAddress.Loopback, 40001);

        /// <summary>A 32-byte standard frame: box id, command, position, today's device time.</summary>
        public static byte[] Standard(char cmd, int boxId = 1234, params int[] bytesAt)
        {
            byte[] b = new byte[32];
            b[0] = 0x5B;
            b[1] = (byte)boxId; b[2] = (byte)(boxId >> 8); b[3] = (byte)(boxId >> 16);
            b[4] = (byte)cmd;
            int lat = 12345678, lon = 77123456;
            b[5] = (byte)lat; b[6] = (byte)(lat >> 8); b[7] = (byte)(lat >> 16);
            b[8] = (byte)(((lat >> 24) & 0x0F) | ((lon & 0x0F) << 4));
            b[9] = (byte)(lon >> 4); b[10] = (byte)(lon >> 12); b[11] = (byte)(lon >> 20);
            b[12] = 30; b[13] = 90; b[14] = 0x14; b[15] = 0x04;
            DateTime now = DateTime.UtcNow;
            b[25] = (byte)now.Hour; b[26] = (byte)now.Minute; b[27] = (byte)now.Second;
            int date = (now.Day << 11) | (now.Month << 7) | (now.Year - 2000);
            b[29] = (byte)(date >> 8); b[28] = (byte)date;
            for (int i = 0; i + 1 < bytesAt.Length; i += 2) b[bytesAt[i]] = (byte)bytesAt[i + 1];
            return Seal(b);
        }

        /// <summary>A long-id frame: six ASCII digits, the command in byte 7, then the payload.</summary>
        public static byte[] LongId(char cmd, string deviceId, params byte[] payload)
        {
            byte[] b = new byte[10 + payload.Length];
            b[0] = 0x5B;
            for (int i = 0; i < 6; i++) b[1 + i] = (byte)deviceId[i];
            b[7] = (byte)cmd;
            payload.CopyTo(b, 8);
            return Seal(b);
        }

        /// <summary>Writes the XOR of bytes 1..n-3 into byte n-2 and ']' into the last byte.</summary>
        public static byte[] Seal(byte[] b)
        {
            byte x = 0;
            for (int i = 1; i < b.Length - 2; i++) x ^= b[i];
            b[b.Length - 2] = x;
            b[b.Length - 1] = 0x5D;
            return b;
        }

        public static MessageQueue Queue(string endPointName)
        {
            MessageQueue queue = new MessageQueue(ConfigurationManager.AppSettings[endPointName]);
            queue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
            queue.MessageReadPropertyFilter.Priority = true;
            return queue;
        }

        public static void Purge(string endPointName = "SLSMSMQEndPoint")
        {
            using (MessageQueue queue = Queue(endPointName))
            {
                while (Next(queue, 200) != null) { }
            }
        }

        /// <summary>The next message on the queue, or null when none comes in time.</summary>
        public static Message Next(MessageQueue queue, int milliseconds = 3000)
        {
            try
            {
                return queue.Receive(TimeSpan.FromMilliseconds(milliseconds));
            }
            catch (MessageQueueException)
            {
                return null;
            }
        }

        /// <summary>Every message now on the queue.</summary>
        public static Message[] All(string endPointName = "SLSMSMQEndPoint")
        {
            using (MessageQueue queue = Queue(endPointName))
            {
                return Enumerable.Range(0, 100).Select(i => Next(queue, 500)).TakeWhile(m => m != null).ToArray();
            }
        }

        /// <summary>Parses one packet as the program does and returns what it queued.</summary>
        public static Message[] Parse35(byte[] packet, string endPointName = "SLSMSMQEndPoint")
        {
            Purge(endPointName);
            using (ParseMessagesIn35 parser = new ParseMessagesIn35())
            {
                parser.ParseData(packet, Device, 1, Log);
            }
            return All(endPointName);
        }
    }
}
