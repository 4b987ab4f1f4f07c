using System;
using System.Text;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using TP_DCL_Application;

namespace HubExample
{
    /// <summary>
    /// Plays the SignalR host for trinetra_HUB: each client call gets a new hub with the calling
    /// connection in Context and the stand-in's Clients and Groups, then the example prints what
    /// each connection received.
    /// </summary>
    class Program
    {
        static readonly HubContext context = GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>();

        static trinetra_HUB Hub(string connectionId)
        {
            return new trinetra_HUB { Context = new HubCallerContext(connectionId), Clients = context.Clients, Groups = context.Groups };
        }

        static void Main()
        {
            Hub("conn-truck7").openConnection("conn-truck7", "TRUCK-7", "ORG1");
            Hub("conn-truck8").openConnection("conn-truck8", "TRUCK-8", "ORG1");
            Hub("conn-alice").openConnection_portal("conn-alice", "alice", "ORG1", "TRUCK-7", 1);
            Hub("conn-bob").openConnection_portal("conn-bob", "bob", "ORG1", "TRUCK-7", 2);

            Hub("conn-truck8").messageTransfer("conn-truck8", "TRUCK-7", "IsGroup 1: TRUCK-8 to TRUCK-7");
            Hub("conn-truck7").messageTransfer("conn-truck7", "alice", "IsGroup 2: TRUCK-7 to its group");
            Hub("conn-truck7").messageTransfer("conn-truck7", "TRUCK-8", "IsGroup 3: TRUCK-7 to TRUCK-8 and its group");
            Hub("conn-alice").messageTransfer_fms("TRUCK-7", "fms: whole group TRUCK-7", new StringBuilder("1,2"));
            Hub("conn-alice").messageTransfer_fms("TRUCK-7", "fms: user 2 of group TRUCK-7", new StringBuilder("2"));
            Hub("conn-truck8").messageTransfer("conn-truck8", "nobody", "to a user who is not online");

            Hub("conn-truck8").closeConnection("conn-truck8", "TRUCK-8");
            Hub("conn-bob").closeConnection_portal("conn-bob", "bob", "TRUCK-7");
            Hub("conn-truck7").messageTransfer("conn-truck7", "alice", "after bob left the group");

            foreach (string connectionId in new[] { "conn-truck7", "conn-truck8", "conn-alice", "conn-bob" })
            {
                Console.WriteLine(connectionId + ":");
                foreach (string call in context.Clients.Received(connectionId))
                {
                    Console.WriteLine("  " + call);
                }
            }
        }
    }
}
