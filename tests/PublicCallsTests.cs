using System.ServiceModel;
using System.Text;
using Xunit;

namespace TP_DCL_Application.Tests
{
    public class PublicCallsTests
    {
        [Fact]
        public void IPUpdateClientReachesTheSlsService()
        {
            using (ServiceHost host = SlsService.IPUpdateProcessor.Open())
            {
                // SLSIPUpdate names an endpoint configuration in App.config. Because the host
                // echoes, the bytes returned are the ASCII of the text sent.
                IPUpdateClient client = new IPUpdateClient("SLSIPUpdate");

                Assert.Equal(Encoding.ASCII.GetBytes("boxID:123456, IPReason=1"), client.ProcessIPUpdate(new StringBuilder("boxID:123456, IPReason=1")));
                Assert.Equal("notify 123456", client.ProcessIncomingNotification("notify 123456").ToString());
                client.Close();
            }
        }

        [Fact]
        public void DistanceInFeetBetweenEiffelTowerAndArcDeTriomphe()
        {
            // The last argument, 0, is a precision: both values are rounded to whole feet before
            // comparing.
            Assert.Equal(5620, CommandList.Calculate_Distance_in_foot(48.8584, 2.2945, 48.8738, 2.2950), 0);
        }

        [Theory]
        [InlineData('K', 343.5)]
        [InlineData('N', 185.4)]
        [InlineData('M', 213.5)]
        [InlineData('X', 213.5)]
        public void DistanceFromParisToLondonInEachUnit(char unit, double expected)
        {
            // 'X' is expected to give the same 213.5 as 'M', and each value is compared to one
            // decimal place.
            Assert.Equal(expected, CommandList.DistanceTo(48.8566, 2.3522, 51.5074, -0.1278, unit), 1);
        }

        [Fact]
        public void DistanceFromAPointToItselfIsZero()
        {
            Assert.Equal(0, CommandList.DistanceTo(89.2739, -65.4876, 89.2739, -65.4876));
        }

        [Fact]
        public void ParseToStringArrayAppendsTheHexTextToTheCallersBuilder()
        {
            StringBuilder packetMessage = new StringBuilder();

            // CommonFunctions is looked up by its full name and ParseToStringArray is invoked as a
            // static method. Each byte is expected as two upper-case hex digits and a space.
            typeof(CommandList).Assembly.GetType("TP_DCL_Application.CommonFunctions").GetMethod("ParseToStringArray").Invoke(null, new object[] { new byte[] { 0x0A, 0xFF }, Support.Log, packetMessage });

            Assert.Equal("0A FF ", packetMessage.ToString());
        }

        [Fact]
        public void Crc16OfTheCheckString()
        {
            Crc16 crc = new Crc16();

            Assert.Equal(0xBB3D, crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
            // The byte form is expected low byte first, so 0xBB3D becomes 3D, BB.
            Assert.Equal(new byte[] { 0x3D, 0xBB }, crc.ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
