/*
 * Starts three UDP listeners and a SignalR web host, then keeps the process alive. Each listener
 * reads its port from config, binds to the same DCLIPAddress, and runs a blocking receive loop on
 * its own background thread. Every datagram on every port draws the next number from one shared
 * counter, then goes to that port's parse delegate. The hub is started last, after all three
 * listeners have bound.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using log4net.Config;
using Microsoft.Owin.Hosting;
using Owin;

namespace TP_DCL_Application
{
    /// <summary>
    /// Starts the DCL: one UDP listener per port setting, bound to DCLIPAddress, each datagram
    /// handed to a new parser, and the trinetra_HUB SignalR host on HubPortNo. It runs until stopped.
    /// </summary>
    public class Program
    {
        private static readonly ILog log = LogManager.GetLogger("ServiceLog");
        /// <summary>
        /// Shared by all receiver threads and incremented with Interlocked, so numbers are distinct
        /// across ports and start at 1.
        /// </summary>
        private static long seqNo = 0;
        private static IDisposable hubHost;

        public static void Main(string[] args)
        {
            Start();
            log.Info("DCL STARTED");
            // Receiver threads are background threads and would end with the process if Main
            // returned, so Main blocks forever.
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start()
        {
            // Logging is configured before any listener starts, since the listeners log as soon as
            // they bind.
            XmlConfigurator.Configure();

            Listen("PortNo", (data, clientIP, seq) =>
            {
                ReceivedMessages received = new ReceivedMessages { dataReceived = data, clientIP = clientIP };
                using (ParseMessagesIn35 parser = new ParseMessagesIn35())
                {
                    parser.ParseData(received.dataReceived, received.clientIP, seq, log);
                }
            });
            Listen("TPPortNo", (data, clientIP, seq) =>
            {
                TPReceivedMessages received = new TPReceivedMessages { dataReceived = data, clientIP = clientIP };
                using (TPParseMessagesIn35 parser = new TPParseMessagesIn35())
                {
                    parser.ParseData(received.dataReceived, received.clientIP, seq, log, null);
                }
            });
            // The OTA handler ignores the sequence number it is given.
            Listen("OTAPortNo", (data, clientIP, seq) => new OTAProcessing().ParseOTAAck(data, log, clientIP));

            string hubUrl = "http://" + ConfigurationManager.AppSettings["DCLIPAddress"] + ":" + ConfigurationManager.AppSettings["HubPortNo"] + "/";
            hubHost = WebApp.Start<Startup>(hubUrl);
            log.Info("HUB LISTENING ON " + hubUrl);
        }

        private static void Listen(string portSetting, Action<byte[], IPEndPoint, long> parse)
        {
            IPAddress dclIPAddress = IPAddress.Parse(ConfigurationManager.AppSettings["DCLIPAddress"]);
            // Convert.ToInt32 of a missing setting gives 0, which binds to an ephemeral port.
            int portNo = Convert.ToInt32(ConfigurationManager.AppSettings[portSetting]);
            UdpClient listener = new UdpClient(new IPEndPoint(dclIPAddress, portNo));
            log.Info("LISTENING ON " + dclIPAddress + ":" + portNo + " (" + portSetting + ")");

            Thread receiver = new Thread(() =>
            {
                while (true)
                {
                    // Receive overwrites this endpoint with the sender's address and port.
                    IPEndPoint clientIP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = listener.Receive(ref clientIP);
                    try
                    {
                        // Parsing runs on the receiver thread, so the next datagram on this port
                        // waits until it returns; the catch keeps one bad datagram from ending the
                        // loop.
                        parse(data, clientIP, Interlocked.Increment(ref seqNo));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error in datagram on " + portSetting + " from " + clientIP + " : " + ex.Message);
                    }
                }
            });
            receiver.IsBackground = true;
            receiver.Start();
        }
    }

    /// <summary>The OWIN start of the hub host: SignalR at /signalr.</summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
