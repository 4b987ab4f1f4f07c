using System.Messaging;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    public class ParseMessagesIn35Tests
    {
        [Fact]
        public void StandardGpsFrameIsQueuedWithLabelAndVeryLowPriority()
        {
            Message[] queued = Parse35(Standard('$'));

            Message message = Assert.Single(queued);
            string record = (string)message.Body;
            Assert.StartsWith("seqN:1, boxID:1234, origTime:", record);
            Assert.Contains("msg:GPS-001, comm1:127.0.0.1, comm2:40001, protocolType:3.5, commMode:GPRS, lat:12.576130, lon:77.205760", record);
            Assert.StartsWith("IP$127.0.0.1#Port$40001#Date$", message.Label);
            Assert.Equal(MessagePriority.VeryLow, message.Priority);
        }
    }
}
