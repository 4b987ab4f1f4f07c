/*
 * Bundles a string array and a StringBuilder into one struct for passing message data; copying the
 * struct copies only the references, so copies share both objects.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Messaging;
using System.ServiceModel.MsmqIntegration;
using System.Transactions;
using System.Text;

namespace TP_DCL_Application
{
    //Structure declaration For message passing
    struct MessageSpec
    {
        public string[] udpIn;
        public StringBuilder packetMessage;
    }
}
