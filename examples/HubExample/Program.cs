/*
 * Connects four SignalR clients to the trinetra_HUB hub at the address built from appSettings. It
 * registers two of them through openConnection and two through openConnection_portal, then runs a
 * fixed sequence of hub calls. Finally it prints every acknowledge message each client collected
 * and stops each connection. Each User owns one connection whose acknowledge handler fills that
 * user's Received list. Call blocks until each invocation completes, so the server gets the calls
 * in the order written.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;

namespace HubExample
{
    /// <summary>
    /// A client of the running DCL's trinetra_HUB: one connection per user, each listening to
    /// acknowledge, makes the app's and the portal's calls, then the example prints what each
    /// connection received.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Bundles one connection, its hub proxy and the acknowledge messages that reached it; the
        /// constructor returns only after the connection has started, so Id is set from then on.
        /// </summary>
        class User
        {
            public readonly HubConnection Connection;
            public readonly IHubProxy Hub;
            public readonly List<string> Received = new List<string>();

            public User(string url)
            {
                Connection = new HubConnection(url);
                Hub = Connection.CreateHubProxy("trinetra_HUB");
                // The handler runs on SignalR's receive thread, so additions are locked; it is
                // registered before Start so messages sent right after connecting are kept.
                Hub.On<string>("acknowledge", message => { lock (Received) Received.Add(message); });
                Connection.Start().Wait();
            }

            public string Id { get { return Connection.ConnectionId; } }

            public void Call(string method, params object[] args)
            {
                try
                {
                    // Wait surfaces a hub error as an AggregateException; printing its inner
                    // message and returning lets the rest of the script carry on.
                    Hub.Invoke(method, args).Wait();
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine(method + ": " + ex.InnerException.Message);
                }
            }
        }

        static void Main()
        {
            string url = "http://" + ConfigurationManager.AppSettings["DCLIPAddress"] + ":" + ConfigurationManager.AppSettings["HubPortNo"] + "/";
            User truck7 = new User(url), truck8 = new User(url), alice = new User(url), bob = new User(url);

            truck7.Call("openConnection", truck7.Id, "TRUCK-7", "ORG1");
            truck8.Call("openConnection", truck8.Id, "TRUCK-8", "ORG1");
            alice.Call("openConnection_portal", alice.Id, "alice", "ORG1", "TRUCK-7", 1);
            bob.Call("openConnection_portal", bob.Id, "bob", "ORG1", "TRUCK-7", 2);

            truck8.Call("messageTransfer", truck8.Id, "TRUCK-7", "IsGroup 1: TRUCK-8 to TRUCK-7");
            truck7.Call("messageTransfer", truck7.Id, "alice", "IsGroup 2: TRUCK-7 to its group");
            truck7.Call("messageTransfer", truck7.Id, "TRUCK-8", "IsGroup 3: TRUCK-7 to TRUCK-8 and its group");
            alice.Call("messageTransfer_fms", "TRUCK-7", "fms: whole group TRUCK-7", new StringBuilder("1,2"));
            alice.Call("messageTransfer_fms", "TRUCK-7", "fms: user 2 of group TRUCK-7", new StringBuilder("2"));
            truck8.Call("messageTransfer", truck8.Id, "nobody", "to a user who is not online");

            truck8.Call("closeConnection", truck8.Id, "TRUCK-8");
            bob.Call("closeConnection_portal", bob.Id, "bob", "TRUCK-7");
            truck7.Call("messageTransfer", truck7.Id, "alice", "after bob left the group");

            // Gives acknowledge messages still in flight time to arrive before the Received lists
            // are read and printed.
            Thread.Sleep(1000);
            foreach (KeyValuePair<string, User> user in new Dictionary<string, User> { { "truck7", truck7 }, { "truck8", truck8 }, { "alice", alice }, { "bob", bob } })
            {
                Console.WriteLine(user.Key + " (" + user.Value.Id + "):");
                foreach (string message in user.Value.Received)
                {
                    Console.WriteLine("  acknowledge(" + message + ")");
                }
                user.Value.Connection.Stop();
            }
        }
    }
}
