/*
 * Tests TPParseMessagesIn35, OTAProcessing and OnlineDeviceIDs, which use their own queue,
 * SLSMSMQEndPoint_TP. The packets here are raw byte layouts filled in by index, not Support's
 * sealed frames: a 145-byte '$' tracking packet, a 45-byte '$' box status packet, '<...>' text
 * frames and bracketed OTA acknowledgements. ParseTP purges that queue, parses one packet from a
 * given or default sender and returns what was queued. The box status test relies on a sender's
 * IMEI, learnt from a tracking packet, carrying over to a later parser instance.
 */
using System;
using System.Data;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Reflection;
using System.Text;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    public class TPParseMessagesIn35Tests
    {
        const string Imei = "864502030405060";

        static Message[] ParseTP(byte[] packet, IPEndPoint sender = null)
        {
            Purge("SLSMSMQEndPoint_TP");
            using (TPParseMessagesIn35 parser = new TPParseMessagesIn35())
            {
                parser.ParseData(packet, sender ?? Device, 1, Log, null);
            }
            return All("SLSMSMQEndPoint_TP");
        }

        /// <summary>A '$' tracking packet: texts, IMEI, IO event, device time, position, cells.</summary>
        static byte[] Tracking(int ioEvent, string imei = Imei)
        {
            DateTime now = DateTime.UtcNow;
            // Day, month and year since 2000 are packed into 16 bits; for day 15, month 3, year 25
            // that is 30720 + 384 + 25 = 31129. Unlike Standard, the high byte goes first, at
            // index 70.
            int date = (now.Day << 11) | (now.Month << 7) | (now.Year - 2000);
            // Both values are written as little-endian 32-bit integers at 73-76 and 77-80.
            // 12345678 is expected as 12.576130, which equals 12 + 34.5678/60, and 77123456 as
            // 77.205760, which equals 77 + 12.3456/60.
            int lat = 12345678, lon = 77123456;
            // The IO event is at 65, the time at 67-69, speed 60 at 82, heading 90 at 84, signal
            // 21 at 106, and MCC 404 as 94 01 at 108-109, low byte first. The IMEI's 15 digits
            // fill 24-38.
            int[] fields = new[] { 0, '$', 65, ioEvent, 67, now.Hour, 68, now.Minute, 69, now.Second, 70, date >> 8, 71, date & 0xFF,
                73, lat & 0xFF, 74, (lat >> 8) & 0xFF, 75, (lat >> 16) & 0xFF, 76, lat >> 24, 77, lon & 0xFF, 78, (lon >> 8) & 0xFF, 79, (lon >> 16) & 0xFF, 80, lon >> 24,
                82, 60, 84, 90, 94, 0x0B, 106, 21, 108, 0x94, 109, 0x01 }
                .Concat(Text(2, "HDR01")).Concat(Text(8, "VENDOR")).Concat(Text(15, "V1.0.0")).Concat(Text(22, "L")).Concat(Text(24, imei))
                .Concat(Text(40, "KA01AB1234")).Concat(Text(51, "OPERATOR01")).Concat(Text(62, "NR")).ToArray();
            byte[] packet = new byte[145];
            // Pairs are written into a zeroed array, so every byte left unset, including the rest
            // of each text field, stays 0.
            for (int i = 0; i < fields.Length; i += 2) packet[fields[i]] = (byte)fields[i + 1];
            return packet;
        }

        /// <summary>
        /// The IO event at byte 65 selects the message. 99 is expected as GPS-001 like event 1, but
        /// with MsgType=GPS instead of Location Update.
        /// </summary>
        [Theory]
        [InlineData(1, "msg:GPS-001", "Param:Charger Status=0;Battery Running Status=0;Odometer=0;Battery Status=000;SensorInfo1=0;SensorInfo2=0;MsgType=Location Update;")]
        [InlineData(7, "msg:Sensor-002", "Param:SENSOR_NUM=3;SENSOR_STATUS=ON;Charger Status=0;")]
        [InlineData(13, "msg:Harsh Braking-014", ":1; Odometer=0;speed1=0;MsgType=Harsh Breaking;")]
        [InlineData(99, "msg:GPS-001", "SensorInfo2=0;MsgType=GPS;")]
        public void TrackingPacketIsQueuedByItsIoEvent(int ioEvent, string message, string param)
        {
            Message queued = Assert.Single(ParseTP(Tracking(ioEvent)));
            string record = (string)queued.Body;

            Assert.Equal(MessagePriority.VeryLow, queued.Priority);
            Assert.StartsWith("seqN:1, boxID:" + Imei + ", origTime:" + DateTime.UtcNow.ToString("dd/MM/yyyy"), record);
            // okGPS is expected as 0 for this packet.
            Assert.Contains(message + ", comm1:127.0.0.1, comm2:40001, protocolType:3.5, commMode:GPRS, lat:12.576130, lon:77.205760, okGPS:0, speed:60, heading:90, ", record);
            Assert.Contains(param, record);
            Assert.Contains("Header=HDR01;VendorID=VENDOR;Version=V1.0.0;PacketStatus=L;VehicleNumber=KA01AB1234;Operator=OPERATOR01;PacketType=NR;", record);
            Assert.Contains(";GSMSignalStrength=21;MCC=404;", record);
        }

        [Fact]
        public void BoxStatusPacketCarriesTheImeiRegisteredFromItsSender()
        {
            // This sender has no IMEI on record until the tracking packet below is parsed from it.
            IPEndPoint sender = new IPEndPoint(IPAddress.Parse("127.0.0.5"), 40005);
            byte[] boxStatus = new byte[45];
            // Only byte 0, byte 8 and the text from index 15 are set; the other bytes of the 45
            // stay 0.
            int[] fields = new[] { 0, '$', 8, 12 }.Concat(Text(15, "STATUS:OK;BATTERY=12.5;ABC")).ToArray();
            for (int i = 0; i < fields.Length; i += 2) boxStatus[fields[i]] = (byte)fields[i + 1];

            Assert.Empty(ParseTP(boxStatus, sender));
            ParseTP(Tracking(1, "864502030405099"), sender);
            Message queued = Assert.Single(ParseTP(boxStatus, sender));

            Assert.Equal(MessagePriority.VeryLow, queued.Priority);
            Assert.StartsWith("seqN:1, boxID:864502030405099, origTime:", (string)queued.Body);
            // The record carries no position, and Param holds only the text: the zero bytes after
            // it do not appear.
            Assert.EndsWith("msg:Send Box Status-022, comm1:127.0.0.5, comm2:40005, protocolType:3.5, commMode:GPRS, lat:0, lon:0, okGPS:0, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:STATUS:OK;BATTERY=12.5;ABC", (string)queued.Body);
        }

        [Fact]
        public void FramedPacketGivesOneRecordPerGoodFrame()
        {
            // Three frames in one datagram, with fields for box id, lat, lon, speed, heading and
            // priority. The third has only three fields and is expected to give no record.
            Message[] queued = ParseTP(Encoding.ASCII.GetBytes("<1001,12.5,77.25,40,90,0><1002,-12.5,-77.25,0,0,1><1003,1,2>"));

            Assert.Equal(2, queued.Length);
            Assert.Equal(MessagePriority.VeryLow, queued[0].Priority);
            Assert.StartsWith("seqN:1, boxID:1001, origTime:", (string)queued[0].Body);
            Assert.EndsWith("msg:GPS-001, comm1:127.0.0.1, comm2:40001, protocolType:3.5, commMode:GPRS, lat:12.5, lon:77.25, okGPS:0, speed:40, heading:90, snsMask:0, isArmed:0, priority:0, Param:, deviceMessagePriority:0", (string)queued[0].Body);
            // Device priority 1 is expected to map to High queue priority, and 0 to VeryLow.
            Assert.Equal(MessagePriority.High, queued[1].Priority);
            Assert.Contains("boxID:1002, ", (string)queued[1].Body);
            Assert.EndsWith("lat:-12.5, lon:-77.25, okGPS:0, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:, deviceMessagePriority:1", (string)queued[1].Body);
        }

        [Fact]
        public void OtherPacketsAreOnlyLogged()
        {
            Message[] queued = null;
            // A packet starting with '#' is only logged at INFO, with the local and sender
            // addresses, and nothing is queued.
            string log = Logged(() => queued = ParseTP(Encoding.ASCII.GetBytes("#HELLO")));
            Assert.Contains("INFO TK_TCP_IN: 127.0.0.1<-127.0.0.1.40001->", log);
            Assert.Empty(queued);

            // An empty packet leads to an index-out-of-range exception that is logged at ERROR,
            // and nothing is queued.
            log = Logged(() => queued = ParseTP(new byte[0]));
            Assert.Contains("ERROR Index was outside the bounds of the array.", log);
            Assert.Empty(queued);
        }

        [Fact]
        public void OtaAcknowledgementWithAGoodChecksumIsQueuedAtHighest()
        {
            // The queue is purged once, so All below collects what all four calls queued.
            Purge("SLSMSMQEndPoint_TP");
            // In the first and last two cases, the byte before ']' is compared with the XOR of the
            // bytes between. 01^02^04 = 07 passes, while 09 fails both against 07 and against
            // 01^02^03 = 00. The packet 5B 5B 40 5D is also expected to pass.
            Assert.True(new OTAProcessing().ParseOTAAck(new byte[] { 0x5B, 0x01, 0x02, 0x04, 0x07, 0x5D }, Log, new IPEndPoint(IPAddress.Loopback, 40001)));
            Assert.True(new OTAProcessing().ParseOTAAck(new byte[] { 0x5B, 0x5B, 0x40, 0x5D }, Log, new IPEndPoint(IPAddress.Loopback, 40001)));
            Assert.False(new OTAProcessing().ParseOTAAck(new byte[] { 0x5B, 0x01, 0x02, 0x04, 0x09, 0x5D }, Log, new IPEndPoint(IPAddress.Loopback, 40001)));
            Assert.False(new OTAProcessing().ParseOTAAck(new byte[] { 0x5B, 0x01, 0x02, 0x03, 0x09, 0x5D }, Log, new IPEndPoint(IPAddress.Loopback, 40001)));

            Message[] queued = All("SLSMSMQEndPoint_TP");
            Assert.Equal(2, queued.Length);
            // Each accepted acknowledgement is queued as its hex dump, with a trailing space, in
            // the order of the calls.
            Assert.Equal("5B 01 02 04 07 5D ", (string)queued[0].Body);
            Assert.Equal("5B 5B 40 5D ", (string)queued[1].Body);
            Assert.All(queued, m => Assert.Equal(MessagePriority.Highest, m.Priority));
            // The label is expected to carry port 5037, not the sender's port 40001.
            Assert.All(queued, m => Assert.StartsWith("IP$127.0.0.1#Port$5037#Date$", m.Label));
        }

        [Fact]
        public void OnlineDeviceRules()
        {
            // OnlineDeviceIDs is static, so entries outlive the test. Adding an id a second time
            // keeps the first address as the one returned, yet the second address still resolves
            // to the id.
            OnlineDeviceIDs.AddOnlineDevices("dev-1", "127.0.0.11", "1001");
            OnlineDeviceIDs.AddOnlineDevices("dev-1", "127.0.0.12", "1002");
            Assert.Equal("127.0.0.11;1001", OnlineDeviceIDs.getOnlineDeviceIPs("dev-1"));
            Assert.Equal("dev-1", OnlineDeviceIDs.getOnlineDeviceID("127.0.0.12"));

            // Update replaces the id's addresses: the new one is returned, and the old .11 no
            // longer resolves.
            OnlineDeviceIDs.UpdateOnlineDevices("dev-1", "127.0.0.13", "1003");
            Assert.Equal("127.0.0.13;1003", OnlineDeviceIDs.getOnlineDeviceIPs("dev-1"));
            Assert.Equal("", OnlineDeviceIDs.getOnlineDeviceID("127.0.0.11"));

            // Removing the id drops every address added under it, including .12. Lookups then give
            // an empty string, not null.
            OnlineDeviceIDs.RemoveOnlineDevices("dev-1");
            Assert.Equal("", OnlineDeviceIDs.getOnlineDeviceIPs("dev-1"));
            Assert.Equal("", OnlineDeviceIDs.getOnlineDeviceID("127.0.0.12"));

            OnlineDeviceIDs.AddOnlineDevices("dev-2", "127.0.0.14", "1004");
            OnlineDeviceIDs.AddOnlineDevices("dev-3", "127.0.0.15", "1005");
            // dtDevices is a private static DataTable reached by reflection. Setting dev-2's
            // dCommunicationTime, stored as a string, to 30 minutes ago makes
            // RemoveInActiveOnlineDevices drop it, while the just-added dev-3 stays.
            DataTable devices = (DataTable)typeof(OnlineDeviceIDs).GetField("dtDevices", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            devices.Select("sDeviceId = 'dev-2'")[0]["dCommunicationTime"] = DateTime.UtcNow.AddMinutes(-30).ToString();
            OnlineDeviceIDs.RemoveInActiveOnlineDevices();
            Assert.Equal("", OnlineDeviceIDs.getOnlineDeviceIPs("dev-2"));
            Assert.Equal("127.0.0.15;1005", OnlineDeviceIDs.getOnlineDeviceIPs("dev-3"));
        }
    }
}
