/*
 * Starts the whole program once through Support.StartProgram and checks, over real UDP, that a
 * standard frame sent to the PortNo port ends up as a record on the SLSMSMQEndPoint queue.
 */
using System.Configuration;
using System.Messaging;
using System.Net.Sockets;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void DatagramToPortNoReachesTheQueueThroughTheListener()
        {
            Purge();
            StartProgram();
            using (UdpClient device = new UdpClient())
            {
                byte[] tooShort = { 0x01, 0x02 };
                // A 2-byte datagram goes first, and the frame sent after it must still reach the
                // queue within the 10 seconds given to Next.
                device.Send(tooShort, tooShort.Length, "127.0.0.1", int.Parse(ConfigurationManager.AppSettings["PortNo"]));
                byte[] packet = Standard('$', 4321);
                device.Send(packet, packet.Length, "127.0.0.1", int.Parse(ConfigurationManager.AppSettings["PortNo"]));
            }

            using (MessageQueue queue = Queue("SLSMSMQEndPoint"))
            {
                Message message = Next(queue, 10000);
                Assert.NotNull(message);
                Assert.Contains("boxID:4321", (string)message.Body);
            }
        }
    }
}
