using System;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    public class ParseMessagesIn35Tests
    {
        /// <summary>
        /// Used where exactly one record is expected: Assert.Single fails on zero or several
        /// messages, then the priority is checked and the string body is returned.
        /// </summary>
        static string One(byte[] packet, MessagePriority priority)
        {
            Message message = Assert.Single(Parse35(packet));
            Assert.Equal(priority, message.Priority);
            return (string)message.Body;
        }

        /// <summary>
        /// Turns space-separated hex text into bytes, so "3C 00 01" gives 60, 0, 1. Runs of spaces
        /// are dropped, and the empty string of the 'A' case gives an empty payload.
        /// </summary>
        static byte[] Hex(string hex)
        {
            return hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        [Fact]
        public void StandardGpsFrameIsQueuedWithLabelAndVeryLowPriority()
        {
            // Standard('$') uses box id 1234 and stamps the current UTC time and date into bytes
            // 25-29, which is why origTime is expected to begin with today's date.
            Message message = Assert.Single(Parse35(Standard('$')));

            string record = (string)message.Body;
            Assert.StartsWith("seqN:1, boxID:1234, origTime:" + DateTime.UtcNow.ToString("dd/MM/yyyy"), record);
            Assert.Contains("msg:GPS-001, comm1:127.0.0.1, comm2:40001, protocolType:3.5, commMode:GPRS, lat:12.576130, lon:77.205760, okGPS:1, speed:48, heading:90", record);
            Assert.StartsWith("IP$127.0.0.1#Port$40001#Date$", message.Label);
            Assert.Equal(MessagePriority.VeryLow, message.Priority);
        }

        /// <summary>
        /// Each case writes byte 19 and byte 16 over Standard's defaults. For the sensor commands
        /// one byte carries both number and state: 0x27 is expected as SENSOR_NUM=8, ON and 0x00 as
        /// SENSOR_NUM=1, OFF. 'd' is the only case that sets byte 16, and 'L' is the only case
        /// expected at High priority.
        /// </summary>
        [Theory]
        [InlineData('$', 0xC0, 0, "msg:GPS-001", "Charger Status=1;Battery Running Status=1;", MessagePriority.VeryLow)]
        [InlineData('S', 0x27, 0, "msg:Sensor-002", "SENSOR_NUM=8;SENSOR_STATUS=ON;Sensor Name= Vehicle Immobilized;", MessagePriority.VeryLow)]
        [InlineData('D', 0x00, 0, "msg:Sensor Off with duration-003", "SENSOR_NUM=1;SENSOR_STATUS=OFF;", MessagePriority.VeryLow)]
        [InlineData('L', 0x0D, 0, "msg:Alarm - Tamper-041", "SENSOR_NUM=14;", MessagePriority.High)]
        [InlineData('l', 0x08, 0, "msg:Speed Band-113", "Band Name=Speed Band 1;Duration=0;", MessagePriority.VeryLow)]
        [InlineData('d', 0x00, 1, "msg:Key Pad-Start Of Trip-058", "Param:Odometer=0;", MessagePriority.VeryLow)]
        [InlineData('Z', 0x04, 0, "msg:Status Wake Up-033", "Param:Odometer=0;", MessagePriority.VeryLow)]
        [InlineData('P', 0x02, 0, "msg:GPS Antenna Short-030", "Param:Odometer=0;", MessagePriority.VeryLow)]
        [InlineData('f', 0x03, 0, "msg:Analog (Fuel) Sensor Status - HIGH-039", "Fuel_Level=0 mv;Fuel%=0;", MessagePriority.VeryLow)]
        [InlineData('w', 0x06, 0, "msg:Fuel Transition - High to Low-050", "Param:Odometer=0;", MessagePriority.VeryLow)]
        [InlineData('m', 0x02, 0, "msg:Battery status-023", "Battery Name=2;Voltage=0;", MessagePriority.VeryLow)]
        [InlineData('H', 0x00, 0, "msg:Speed with Duration-051", "Param:Speed with Duration:0;", MessagePriority.VeryLow)]
        [InlineData('T', 0x00, 0, "msg:Driver Identification-076", "Driver ID=1404000000000000;", MessagePriority.VeryLow)]
        [InlineData('+', 0x00, 0, "msg:Card Reader-080", "Card ID=1440000000000;", MessagePriority.VeryLow)]
        [InlineData('e', 0x00, 0, "msg:External Sensor Status-078", "ExSensorNo=0;Current Temp=0 degree Celsius;", MessagePriority.VeryLow)]
        [InlineData('!', 0x00, 0, "msg:BioEntry-079", "User Id=0;", MessagePriority.VeryLow)]
        [InlineData('U', 0x00, 0, "msg:Position Update-018", "Param:Odometer=0;", MessagePriority.VeryLow)]
        public void StandardAndPositionMessages(char cmd, int byte19, int byte16, string message, string param, MessagePriority priority)
        {
            string record = One(Standard(cmd, 1234, 19, byte19, 16, byte16), priority);

            Assert.StartsWith("seqN:1, boxID:1234, ", record);
            Assert.Contains(message + ", comm1:", record);
            Assert.Contains(param, record);
        }

        /// <summary>
        /// Payloads start at byte 8 of a long-id frame, after the six-digit id, and multi-byte
        /// numbers are little-endian. In 'N', 3C gives 60 seconds shown as 00$$01$$00, 50 gives
        /// speed 80, 0F gives 00001111 and 2C 01 gives GeoFence 300. In 'V', the leading 02 is
        /// followed by 02 01 and 03 00, giving 258 and 3.
        /// </summary>
        [Theory]
        [InlineData('A', "", "msg:Acknowledgement-020", "Param:Nothing")]
        [InlineData('Q', "01 00 00 00 00 31 32 2E 35 30 33 2E 37 00 53 4E 31 7C 56 32 7C 4D 33 7C 38 39 39 31 7C 39 38 34 35 30 7C", "msg:Send Box Status-022", "isArmed:1, priority:0, Param:Main Battery=12.5;Backup Battery=03.7;S.No=SN1;Version=V2;Memory=M3;ESN No=8991;Cell No=98450;")]
        [InlineData('N', "3C 00 00 50 0F 2C 01", "msg:Send Box Setup-021", "Param:Reporting Interval=00$$01$$00;ReportingIn=TimeBased;Speed Threshold=80;SensorMessages=00001111;GeoFence=300;")]
        [InlineData('V', "02 02 01 03 00", "msg:SendGeoZoneIDs-028", "Param:258,3,")]
        [InlineData('j', "3C 00 00 05 00 65", "msg:Send Fuel Level Parameter-040", "Param:Reporting Interval=00$$01$$00;Fuel Drain Rate=5 %;Fuel Low Level Threshold=Disabled;Fuel High Level Threshold=Reserved;")]
        [InlineData('z', "39 38 37 36 35 34 33 32 31 30 00 00 00 00 00 00 01 00 00 7F AB 13 02 3C 00 00 0F 00 00 00 50 00 00 00 00 00 00 00 00 00 00 00 00 00 00 0A 14 1E 28", "msg:Send Extended BoxSetup-055", "Param:PhNo=9876543210;IPAddress=127.0.0.1;Port=5035;Channel=2;Reporting Interval=00$$01$$00;Speed Threshold=80;")]
        [InlineData('u', "05 00 00 01", "msg:Send Device Sleep And Wakeup Time-054", "Param:Sleep Time=5;Future1=0;Future2=0;Periodic Wakeup=1;")]
        [InlineData('k', "07", "msg:Send External Module-056", "Param:7")]
        [InlineData('W', "01 02 03", "msg:Send EEPROM-053", "Param:01 02 03 ")]
        [InlineData('Y', "03", "msg:Send Backup Battery Settings-073", "Param:Reporting Interval=5400")]
        [InlineData('q', "07 17 54 88 87 8C 86 9C 06 3C 00 00 00 10 27 00 00", "msg:Send Driver ID and Status-075", "Param:iButton=Connected;Driver Number=1;Current Driver ID=175488878c869c06;Driver Current Status=IN;Drive Duration=60;Drive Distance=10000;")]
        [InlineData('q', "B7 17 54 88 87 8C 86 9C 06 3C 00 00 00 10 27 00 00", "msg:Send Driver ID and Status-075", "Param:iButton=Disconnected;Driver Number=13;")]
        [InlineData('&', "00 00 00 00 00 00 00 00 00 00 47 30 31 30 30 31 32 30 41 42 55 30 30 30 31 02 48 69 0A 14 1E 1A 0E", "msg:Send MDT Message to Server-077", "Msg Kind=0;Cancode=AB;User ID=U0001;Message=Hi;Group ID=G01;Outgoing Msg ID=12|G01;12;")]
        [InlineData('*', "47 30 31 54 30 31 30 30 34 32 0A 14 1E 1A 0E", "msg:Device ACK to Server for Incoming Message-099", "Param:Group ID=G01;Type=T01;Incoming Msg ID=0042;")]
        [InlineData('o', "0A 14 1E 28", "msg:Send Harsh Thresholds-097", "Param:HB=10;EB=20;HA=30;EA=40;")]
        [InlineData('J', "30 55 30 30 30 31 0A 14 1E 1A 0E", "msg:MTD User Login Status to Server-098", "Param:Login Status=IN;User ID=U0001;;")]
        [InlineData('t', "64 05 01", "msg:Send Live Track Parameters-104", "Param:LiveTrackReportMeters=100;TrackPeriod=5;IsLiveTrack=1;")]
        [InlineData('p', "3C 01", "msg:Send Keep Alive Interval-105", "Param:Interval=60;Reporting Status=1;")]
        public void LongIdConfigurationReplies(char cmd, string payload, string message, string param)
        {
            // The id "123456" is read as text, so boxID shows the six digits as written rather
            // than a number assembled from bytes.
            string record = One(LongId(cmd, "123456", Hex(payload)), MessagePriority.VeryLow);

            Assert.StartsWith("seqN:1, boxID:123456, origTime:", record);
            Assert.Contains(message + ", comm1:127.0.0.1, comm2:40001, ", record);
            Assert.Contains(param, record);
        }

        [Fact]
        public void LongIdSendAllSpeedIsParsedAsSendAllSpeed()
        {
            // Twenty-four zero bytes follow the id. Only the message name is checked, which shows
            // that '%' is recognised in the long-id form as well.
            string record = One(LongId('%', "123456", new byte[24]), MessagePriority.VeryLow);

            Assert.Contains("msg:Send All Speed Band Parameter-114, ", record);
        }

        [Fact]
        public void CombinedMessageQueuesTheHeaderAndEachInnerRecord()
        {
            // The combined packet starts with '[', box id D2 04 00 (1234, low byte first), command
            // 'y', then 2 and 26, matching two inner records of 26 bytes. Each inner record is
            // bytes 4-29 of a standard frame: command, position, time and date. Bytes 25-29 of the
            // GPS frame follow. The last two zero bytes are where Seal writes the checksum and
            // ']', for 66 bytes in all.
            byte[] gps = Standard('$', 1234), sensor = Standard('S', 1234, 19, 0x27);
            byte[] packet = new byte[] { 0x5B, 0xD2, 0x04, 0x00, (byte)'y', 2, 26 }
                .Concat(gps.Skip(4).Take(26)).Concat(sensor.Skip(4).Take(26)).Concat(gps.Skip(25).Take(5)).Concat(new byte[2]).ToArray();

            string[] records = Parse35(Seal(packet)).Select(m => (string)m.Body).ToArray();

            // Three records are expected: first the combined header with today's date, then one
            // per inner record in packet order.
            Assert.Equal(3, records.Length);
            Assert.Contains("boxID:1234, origTime:" + DateTime.UtcNow.ToString("dd/MM/yyyy"), records[0]);
            Assert.Contains("msg:Combined Standard Message-035", records[0]);
            Assert.Contains("msg:GPS-001", records[1]);
            Assert.Contains("lat:12.576130, lon:77.205760", records[1]);
            Assert.Contains("msg:Sensor-002", records[2]);
            Assert.Contains("SENSOR_NUM=8;SENSOR_STATUS=ON;Sensor Name= Vehicle Immobilized;", records[2]);
        }

        /// <summary>
        /// Byte 5 selects which kind of setting '%' reports; the pairs here override Standard's
        /// defaults, including position bytes. Kind 30 reads ExtDuration 300 (0x012C) from 8=2C,
        /// 9=01. Kind 35 reads the same value from bytes 15-16. Kind 34 reads Distance 500 from
        /// 23=01, 24=F4, high byte first, but RouteID 5 from 15=5, 16=0, low byte first. The two
        /// kind-29 cases share their bytes and check two parts of one record, one expecting an
        /// empty field after boxID.
        /// </summary>
        [Theory]
        [InlineData("okGPS:1, isArmed:0, speed:145, heading:0, snsMask:0, priority:0, Param:8;GeozoneSpeedAlert;GeozoneId:258;SpeedThreshold:60", MessagePriority.VeryLow, new[] { 5, 8, 15, 2, 16, 1, 17, 60 })]
        [InlineData("lat:0, lon:0, okGPS:2, speed:80, heading:0, snsMask:0, isArmed:0, priority:0, Param:25;Total DTC Count:2;Current DTC Count:1;DTC 1:P0123;DTC 2:P0456;DTC 3:B0789", MessagePriority.VeryLow,
            new[] { 5, 25, 6, 2, 7, 1, 8, 'P', 9, '0', 10, '1', 11, '2', 12, '3', 13, 'P', 14, '0', 15, '4', 16, '5', 17, '6', 18, 'B', 19, '0', 20, '7', 21, '8', 22, '9' })]
        [InlineData("Param:07;Mileage:16;Fuel Consumption:5;Idle Fuel Consumption:0;Distance Travelled:12.05", MessagePriority.VeryLow, new[] { 5, 7, 15, 16, 16, 0, 17, 5, 18, 0, 19, 12, 20, 0, 21, 5 })]
        [InlineData("Param:06;No of DTC Codes:3; Code 1:P0123; Code 2:C0456; Code 3:U0789", MessagePriority.VeryLow,
            new[] { 5, 6, 6, 3, 7, 0x30, 8, '1', 9, '2', 10, '3', 11, 0x34, 12, '4', 13, '5', 14, '6', 15, 0x43, 16, '7', 17, '8', 18, '9' })]
        [InlineData("boxID:1234, , origTime:", MessagePriority.VeryLow, new[] { 5, 29, 6, 1, 7, 1, 8, 2, 9, 0x10, 10, 30 })]
        [InlineData("Param:153;258|;30|;1|;,", MessagePriority.VeryLow, new[] { 5, 29, 6, 1, 7, 1, 8, 2, 9, 0x10, 10, 30 })]
        [InlineData("Param:30;Threshold Speed:60;Threshold Time:5;ExtDuration:300", MessagePriority.VeryLow, new[] { 5, 30, 6, 60, 7, 5, 8, 0x2C, 9, 1 })]
        [InlineData("Param:31;Speed Alert buzzer: Enabled;Geozone Speed Alert: Disabled;", MessagePriority.VeryLow, new[] { 5, 31, 6, 0x81, 7, 10, 8, 2 })]
        [InlineData("Param:32;Param Type: 1;Temperature Duration: 15;Temperature Variance: 3", MessagePriority.VeryLow, new[] { 5, 32, 6, 1, 7, 15, 8, 3 })]
        [InlineData("Param:33;Count: 1;RF_ID=175488878c869c06,", MessagePriority.VeryLow, new[] { 5, 33, 6, 1, 9, 0x17, 10, 0x54, 11, 0x88, 12, 0x87, 13, 0x8C, 14, 0x86, 15, 0x9C, 16, 0x06 })]
        [InlineData("34;RouteID=5;StopID=7;NxtStopID=8;Duration(Mints)=15;Distance=500;AlertMsg=101", MessagePriority.High, new[] { 5, 34, 14, 0xA4, 15, 5, 16, 0, 17, 7, 18, 0, 19, 8, 20, 0, 21, 0, 22, 15, 23, 1, 24, 0xF4 })]
        [InlineData("AlertMsg=001", MessagePriority.VeryLow, new[] { 5, 34, 14, 0x24 })]
        [InlineData("Param:35;InvalidFixDuration=300", MessagePriority.VeryLow, new[] { 5, 35, 15, 0x2C, 16, 1 })]
        [InlineData("Param:36;LiveTrackReportMeters=100;TrackPeriod=5;IsLiveTrack=1", MessagePriority.VeryLow, new[] { 5, 36, 6, 100, 7, 5, 8, 1 })]
        [InlineData("Param:37;ExtendedReportCount=4", MessagePriority.VeryLow, new[] { 5, 37, 6, 4 })]
        public void SendAllSpeedCommandTypes(string expected, MessagePriority priority, int[] bytesAt)
        {
            // bytesAt is appended after Standard's default pairs and Frame writes the pairs in
            // order, so a later write to an index wins. Kind 34's two cases differ only at byte 14
            // (A4 against 24), and are expected as AlertMsg 101 at High and AlertMsg 001 at
            // VeryLow.
            string record = One(Standard('%', 1234, bytesAt), priority);

            Assert.Contains("msg:Send All Speed Band Parameter-114, ", record);
            Assert.Contains(expected, record);
        }

        [Fact]
        public void SendAllSpeedSmsQueryReadsVehicleNameAndMobileNumber()
        {
            // Frame is used instead of Standard to get a 46-byte frame. Byte 5 = 1 selects the SMS
            // query, bytes 6-25 hold the 20-character vehicle name field and bytes 26-40 the
            // mobile number field, and byte 41 holds 12, reported as Command:12.
            byte[] packet = Frame(46, '%', 1234, new[] { 5, 1, 41, 12 }.Concat(Text(6, "TRUCK 42            +919876543210  ")).ToArray());

            string record = One(packet, MessagePriority.VeryLow);

            // Bytes 1-3 hold box id 1234, yet the record is expected to show boxID:000 for this
            // form.
            Assert.StartsWith("seqN:1, boxID:000, origTime:", record);
            // The padding spaces of both text fields are not expected in VehicleName or MobileNo.
            Assert.Contains("Param:SendSMSQuery:1;VehicleName:TRUCK 42;MobileNo:+919876543210;Position Update;Command:12", record);
        }

        /// <summary>
        /// More commands on the 32-byte frame. 'O' with byte 13 at 24 gives Punch:010 at High, and
        /// at 74 gives Punch:111 at VeryLow. In 'M', byte 6 = 0 gives Reporting Interval=Disabled
        /// and 3C gives 00$$01$$00, while E8 03 at bytes 9-10 give 1000 mV. '^' adds no bytes, so
        /// its Param is the hex of bytes 5-16 of Standard's defaults, where 1E and 5A are the 30
        /// and 90 at bytes 12 and 13.
        /// </summary>
        [Theory]
        [InlineData('@', MessagePriority.VeryLow, "msg:GPRS Location Update-154", "okGPS:-1, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:MCC:404;MNC:10;LAC:4660;CellID:22136;SS:15|MCC:405;MNC:10;LAC:258;CellID:772;SS:18|MCC:406;MNC:10;LAC:1286;CellID:1800;SS:31|",
            new[] { 5, 0x01, 6, 0x00, 7, 0x0A, 8, 0x94, 9, 0x12, 10, 0x34, 11, 0x56, 12, 0x78, 13, 0x95, 14, 0x01, 15, 0x02, 16, 0x03, 17, 0x04, 18, 0x96, 19, 0x05, 20, 0x06, 21, 0x07, 22, 0x08, 23, 0x3E, 24, 0x5F })]
        [InlineData('O', MessagePriority.High, "msg:RFID Message-100", "Param:Punch:010;RF_ID=", new[] { 13, 0x24 })]
        [InlineData('O', MessagePriority.VeryLow, "msg:RFID Message-100", "Param:Punch:111;RF_ID=", new[] { 13, 0x74 })]
        [InlineData('M', MessagePriority.VeryLow, "msg:Send All External Sensor Status-074", "Param:ExSensorNo=1;Reporting Interval=Disabled;Current Fuel Level=1000 mV;Fuel=50%;Low Fuel Level=10;Fuel Drain Level=5|",
            new[] { 5, 1, 6, 0, 7, 0, 8, 0, 9, 0xE8, 10, 0x03, 11, 50, 12, 10, 13, 5 })]
        [InlineData('M', MessagePriority.VeryLow, "msg:Send All External Sensor Status-074", "Param:ExSensorNo=1;Reporting Interval=00$$01$$00;", new[] { 5, 1, 6, 0x3C, 7, 0, 8, 0 })]
        [InlineData('l', MessagePriority.VeryLow, "msg:MDT Memory Full-112", "Param:SENSOR_NUM=10;SENSOR_STATUS=OFF;Odometer=0;", new[] { 19, 9, 24, 7 })]
        [InlineData('h', MessagePriority.VeryLow, "msg:Send Default Dial Number-095", "Param:Default Dial Number=9876543210;",
            new[] { 5, '9', 6, '8', 7, '7', 8, '6', 9, '5', 10, '4', 11, '3', 12, '2', 13, '1', 14, '0', 15, '|' })]
        [InlineData('K', MessagePriority.VeryLow, "msg:Keep Alive-052", "okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:Nothing", new int[0])]
        [InlineData('^', MessagePriority.VeryLow, "msg:Murphy Critical Parameters-175", "okGPS:2, speed:0, heading:0, snsMask:0, isArmed:0, priority:0, Param:4E 61 BC 00 F8 8C 49 1E 5A 14 04 00 ", new int[0])]
        [InlineData('?', MessagePriority.VeryLow, "msg:Demo Messages-187", "lat:12.576130, lon:77.205760", new int[0])]
        public void OtherStandardFrameCommands(char cmd, MessagePriority priority, string message, string param, int[] bytesAt)
        {
            // An empty bytesAt, as for 'K', '^' and '?', leaves the frame exactly as Standard
            // builds it.
            string record = One(Standard(cmd, 1234, bytesAt), priority);

            Assert.StartsWith("seqN:1, boxID:1234, ", record);
            Assert.Contains(message + ", comm1:", record);
            Assert.Contains(param, record);
        }

        [Fact]
        public void VoiceCallTakesItsOriginTimeFromTheDeviceTime()
        {
            // Bytes 13-14 hold 0 and 90, expected as a call lasting 00$$01$$30, that is 90
            // seconds. Bytes 25-27 set the device time to 01:02:03, and the ten-digit number is
            // written as text into bytes 15-24.
            int[] call = new[] { 12, 0x05, 13, 0, 14, 90, 25, 1, 26, 2, 27, 3 }.Concat(Text(15, "9876543210")).ToArray();

            string record = One(Standard('c', 1234, call), MessagePriority.VeryLow);

            // Standard still writes today's date into bytes 28-29, so origTime combines today's
            // date with the call's own time rather than the time of parsing.
            Assert.Contains("origTime:" + DateTime.UtcNow.ToString("dd/MM/yyyy") + " 01:02:03 AM, ", record);
            Assert.Contains("msg:Send Voice Call Info-094", record);
            Assert.Contains("Param:Call Direction=In Coming;Call Duration=00$$01$$30;Remote Number=9876543210;Call Status=1;", record);
        }

        [Fact]
        public void IpUpdateSendsTheSlsAnswerBackAndQueuesNothing()
        {
            byte[] ipUpdate = LongId('#', "246810", Encoding.ASCII.GetBytes("0A01020313AB7F00000113AB").Concat(new byte[] { 2, 21 }).ToArray());
            // The queue is purged first so that the final All() shows the IP update itself queued
            // nothing.
            Purge();
            // The socket plays the device: it binds an ephemeral loopback port, and its endpoint
            // is passed as the sender, so the SLS answer is expected to arrive on it.
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                IPEndPoint sender = (IPEndPoint)device.Client.LocalEndPoint, from = null;
                using (ServiceHost host = SlsService.IPUpdateProcessor.Open())
                using (ParseMessagesIn35 parser = new ParseMessagesIn35())
                {
                    parser.ParseData(ipUpdate, sender, 1, Log);
                }
                // Receive waits up to 5 seconds and throws a SocketException if nothing arrives,
                // which fails the test.
                device.Client.ReceiveTimeout = 5000;
                string answer = Encoding.ASCII.GetString(device.Receive(ref from));
                Assert.StartsWith("seqN:1, boxID:246810", answer);
                Assert.Contains("msg:IPUpdate-019, comm1:10.1.2.3, comm2:5035, ", answer);
                Assert.EndsWith("destinationIP:127.0.0.1:5035, Param:IPReason=2;Modem Signal Strength=21", answer);

                // The same packet is parsed again, with 2 in place of 1, after the host has been
                // closed. The SLS call now fails and is logged, and the Poll checks that nothing
                // reaches the device within 0.5 s (500000 microseconds).
                string log = Logged(() => { using (ParseMessagesIn35 parser = new ParseMessagesIn35()) parser.ParseData(ipUpdate, sender, 2, Log); });
                Assert.Contains("Error in communicating with the SLS", log);
                Assert.False(device.Client.Poll(500000, SelectMode.SelectRead));
            }
            Assert.Empty(All());
        }

        [Fact]
        public void InvalidPacketsAreReportedAndQueuedOnlyWithABoxId()
        {
            // Two copies of a good frame: one loses its closing ']' at byte 31, the other has bit
            // 0 of its checksum byte 30 flipped. The original checksum is kept to build the
            // expected log text.
            byte[] badEnd = Standard('$'), badChecksum = Standard('$');
            badEnd[31] = 0;
            byte checksum = badChecksum[30];
            badChecksum[30] ^= 1;

            Message[] queued = null;
            // A 3-byte packet fits no frame layout, so it is only logged with its hex dump.
            string log = Logged(() => queued = Parse35(new byte[] { 0x5B, 0x01, 0x5D }));
            Assert.Contains("ERROR Reason:Not According To RVLT Protocol Format5B 01 5D", log);
            Assert.Empty(queued);

            log = Logged(() => queued = Parse35(badEnd));
            Assert.Contains("ERROR Reason:Invalid Start Or End , DataPacket:5B D2 04 00 24", log);
            Assert.Empty(queued);

            log = Logged(() => queued = Parse35(badChecksum));
            // The log is expected to name the checksum computed over the unchanged bytes first and
            // the flipped byte stored in the packet second.
            Assert.Contains("ERROR Reason:Invalid Checksum " + checksum.ToString("X2") + " Vs " + (checksum ^ 1).ToString("X2") + " , DataPacket:", log);
            Assert.Empty(queued);

            // Packets whose long id can be read are queued, not only logged: an unknown command
            // '~' goes to the queue at Lowest priority with the reason and the packet's hex.
            string record = One(LongId('~', "123456"), MessagePriority.Lowest);
            Assert.StartsWith("Reason:Invalid Command ~ , DataPacket:5B 31 32 33 34 35 36 7E ", record);

            // A 'Y' payload of 0, where 03 parses in the configuration test, is expected to give
            // an index error that is likewise queued at Lowest, ending with the sender and comm
            // mode.
            record = One(LongId('Y', "123456", 0), MessagePriority.Lowest);
            Assert.StartsWith("Reason:Index was outside the bounds of the array. , DataPacket:5B 31 32 33 34 35 36 59 00 ", record);
            Assert.EndsWith(" , CommInfo1:127.0.0.1 , CommInfo2:40001 , commMode:GPRS", record);
        }

        [Fact]
        public void FaultyDevicesAreNotQueued()
        {
            // FaultyDevices.xml is read from the test output directory, and its shipped text is
            // kept so the finally block can restore it for later tests.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaultyDevices.xml");
            string shipped = File.ReadAllText(file);
            try
            {
                // Box 999 is appended inside the root element before any parse, so it is only
                // excluded if the list is read after this edit.
                File.WriteAllText(file, shipped.Replace("</FaultyDevices>", "<Device><Boxid>999</Boxid></Device></FaultyDevices>"));

                // The same frame with box 1234 still gives one record, so the missing record for
                // 999 comes from the list and not from the frame.
                Assert.Empty(Parse35(Standard('$', 999)));
                Assert.Single(Parse35(Standard('$', 1234)));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}
