using System;
using System.Configuration;
using System.Linq;
using System.Messaging;
using System.Net;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace TP_DCL_Application.Tests
{
    /// <summary>Builds device packets and reads the queues that App.config names.</summary>
    static class Support
    {
        public static readonly ILog Log = LogManager.GetLogger("ServiceLog");
        public static readonly IPEndPoint Device = new IPEndPoint(IPAddress.Loopback, 40001);
        static readonly Lazy<bool> started = new Lazy<bool>(() => { Program.Start(); return true; });

        /// <summary>Starts the program's listeners and hub host, once per test run.</summary>
        public static void StartProgram()
        {
            bool unused = started.Value;
        }

        /// <summary>A 32-byte standard frame: box id, command, position, today's device time.</summary>
        public static byte[] Standard(char cmd, int boxId = 1234, params int[] bytesAt)
        {
            DateTime now = DateTime.UtcNow;
            int date = (now.Day << 11) | (now.Month << 7) | (now.Year - 2000);
            int[] frame = { 5, 0x4E, 6, 0x61, 7, 0xBC, 8, 0x00, 9, 0xF8, 10, 0x8C, 11, 0x49, 12, 30, 13, 90, 14, 0x14, 15, 0x04,
                25, now.Hour, 26, now.Minute, 27, now.Second, 28, date & 0xFF, 29, date >> 8 };
            return Frame(32, cmd, boxId, frame.Concat(bytesAt).ToArray());
        }

        /// <summary>A standard frame of any length: '[', box id in bytes 1-3, command in byte 4,
        /// the given (index, value) pairs, checksum and ']'.</summary>
        public static byte[] Frame(int length, char cmd, int boxId, params int[] bytesAt)
        {
            byte[] b = new byte[length];
            b[0] = 0x5B;
            b[1] = (byte)boxId; b[2] = (byte)(boxId >> 8); b[3] = (byte)(boxId >> 16);
            b[4] = (byte)cmd;
            for (int i = 0; i + 1 < bytesAt.Length; i += 2) b[bytesAt[i]] = (byte)bytesAt[i + 1];
            return Seal(b);
        }

        /// <summary>(index, value) pairs that write text into a frame from the given index.</summary>
        public static int[] Text(int index, string text)
        {
            return text.SelectMany((c, i) => new[] { index + i, (int)c }).ToArray();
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

        /// <summary>What the ServiceLog logger writes while the action runs.</summary>
        public static string Logged(Action action)
        {
            MemoryAppender appender = new MemoryAppender();
            Logger logger = (Logger)Log.Logger;
            logger.Level = Level.Info;
            logger.Repository.Configured = true;
            logger.AddAppender(appender);
            try
            {
                action();
            }
            finally
            {
                logger.RemoveAppender(appender);
            }
            return string.Join("\n", appender.GetEvents().Select(e => e.Level + " " + e.RenderedMessage));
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
