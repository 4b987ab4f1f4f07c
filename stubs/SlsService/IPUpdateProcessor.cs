// Stand-in for the SLS service that IPUpdateClient calls, which is outside this project: a plain
// WCF service on basicHttpBinding at 127.0.0.1, port from the SLSPortNo setting, implementing
// IIPUpdateProcessor. It answers from what it is given: the packet text's ASCII bytes, and the
// notification text. It runs as its own exe (Main) or is opened by the tests (Open).
using System;
using System.Configuration;
using System.ServiceModel;
using System.Text;
using System.Threading;
using TP_DCL_Application;

namespace SlsService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class IPUpdateProcessor : IIPUpdateProcessor
    {
        public static void Main(string[] args)
        {
            Open();
            Console.WriteLine("SLS stand-in listening on http://127.0.0.1:" + ConfigurationManager.AppSettings["SLSPortNo"] + "/SLS");
            Thread.Sleep(Timeout.Infinite);
        }

        public byte[] ProcessIPUpdate(StringBuilder IPPacket)
        {
            return Encoding.ASCII.GetBytes(IPPacket.ToString());
        }

        public StringBuilder ProcessIncomingNotification(string commandToDeviceInfo)
        {
            return new StringBuilder(commandToDeviceInfo);
        }

        /// <summary>Hosts the service at http://127.0.0.1:SLSPortNo/SLS until the host is closed.</summary>
        public static ServiceHost Open()
        {
            ServiceHost host = new ServiceHost(new IPUpdateProcessor(), new Uri("http://127.0.0.1:" + ConfigurationManager.AppSettings["SLSPortNo"] + "/SLS"));
            host.AddServiceEndpoint(typeof(IIPUpdateProcessor), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }
    }
}
