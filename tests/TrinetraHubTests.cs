/*
 * Exercises the trinetra_HUB hub end to end over real SignalR connections. Each test builds Client
 * objects that start the program, connect to the configured hub address and record every
 * "acknowledge" message they receive. The tests then call hub methods and check the results three
 * ways: the messages each client received, the static OnlineUser_DB registry, and the current
 * day's log file. The registry is read through its query methods, and RegistryRules also reaches
 * its private dtUser table by reflection to change rows directly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Client;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    /// <summary>Calls trinetra_HUB as the app and the portal do: each user a SignalR client
    /// connection to the program's hub host, listening to acknowledge.</summary>
    public class TrinetraHubTests
    {
        /// <summary>
        /// One user's connection to the hub, whether an asset or a portal user, ready to call
        /// methods once the constructor returns.
        /// </summary>
        class Client
        {
            readonly HubConnection connection;
            readonly IHubProxy hub;
            /// <summary>
            /// Filled by the SignalR callback thread and read by the test thread, so adding and
            /// joining both take the lock.
            /// </summary>
            readonly List<string> received = new List<string>();

            public Client()
            {
                StartProgram();
                connection = new HubConnection("http://" + ConfigurationManager.AppSettings["DCLIPAddress"] + ":" + ConfigurationManager.AppSettings["HubPortNo"] + "/");
                hub = connection.CreateHubProxy("trinetra_HUB");
                // The handler is registered before Start so that no acknowledge sent right after
                // connecting is missed.
                hub.On<string>("acknowledge", message => { lock (received) received.Add(message); });
                // Blocking here means ConnectionId is already set when Id is first read; a failed
                // start throws an AggregateException from the constructor.
                connection.Start().Wait();
            }

            public string Id { get { return connection.ConnectionId; } }

            /// <summary>
            /// Returns the task without waiting so ConcurrentConnectionsKeepEveryRowAndLogLine can
            /// start many calls at once.
            /// </summary>
            public Task Invoke(string method, params object[] args)
            {
                return hub.Invoke(method, args);
            }

            /// <summary>
            /// A hub-side error comes out of Wait as an AggregateException, which the
            /// messageTransfer tests assert with Assert.Throws.
            /// </summary>
            public void Call(string method, params object[] args)
            {
                Invoke(method, args).Wait();
            }

            /// <summary>The messages received, "|"-joined, once at least count have come (10 s at most).</summary>
            public string Received(int count)
            {
                for (int i = 0; i < 100 && received.Count < count; i++) Thread.Sleep(100);
                lock (received) return string.Join("|", received);
            }
        }

        static string DayLog()
        {
            // The file name uses the local date in the form Log_dd-MM-yyyy.txt, so a run that
            // crosses midnight reads the new day's file.
            return File.ReadAllText(ConfigurationManager.AppSettings["LogPath"] + "Log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt");
        }

        static DataTable Registry()
        {
            return (DataTable)typeof(OnlineUser_DB).GetField("dtUser", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void OpenConnectionsRegisterAssetsAndPortalUsersInTheirGroups()
        {
            Client c1 = new Client(), p1 = new Client(), p2 = new Client();
            c1.Call("openConnection", c1.Id, "open-asset", "ORG-OPEN");
            p1.Call("openConnection_portal", p1.Id, "open-user", "ORG-OPEN", "open-g1,open-g2", 7);
            // Sends from the server side through the hub context, so only members of group open-g2
            // should get "to g2".
            GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>().Clients.Group("open-g2").acknowledge("to g2");

            Assert.Equal(c1.Id, OnlineUser_DB.getOnlineUserId("open-asset"));
            Assert.Equal("online", OnlineUser_DB.getOnlineAssets("ORG-OPEN", "open-asset"));
            // Ids come back as one StringBuilder, each id followed by a comma, so a single member
            // reads as "id,".
            Assert.Equal(p1.Id + ",", OnlineUser_DB.getGroupOnlineConnectionIds("open-g1").ToString());
            Assert.Equal("to g2", p1.Received(1));
            Assert.Contains("connection established ---> connection id <" + p1.Id + "> user <open-user> org <ORG-OPEN>", DayLog());

            // A client passing another connection's id registers and joins groups as itself.
            p2.Call("openConnection_portal", c1.Id, "open-user2", "ORG-OPEN", "open-g3", 8);
            Assert.Equal(p2.Id + ",", OnlineUser_DB.getGroupOnlineConnectionIds("open-g3").ToString());
        }

        [Fact]
        public void MessageTransferRoutesToTheUserTheGroupOrBoth()
        {
            Client a = new Client(), b = new Client(), u = new Client();
            a.Call("openConnection", a.Id, "MT-A", "ORG-MT");
            b.Call("openConnection", b.Id, "MT-B", "ORG-MT");
            u.Call("openConnection_portal", u.Id, "mt-user", "ORG-MT", "MT-A", 1);

            b.Call("messageTransfer", b.Id, "MT-A", "one");
            a.Call("messageTransfer", a.Id, "mt-user", "two");
            a.Call("messageTransfer", a.Id, "MT-B", "three");
            // To a user who is not online the hub returns no task, which SignalR reports as an error.
            Assert.Throws<AggregateException>(() => b.Call("messageTransfer", b.Id, "mt-nobody", "four"));

            // Each Call blocks until the hub has finished, so every client's messages arrive in
            // send order.
            Assert.Equal("one", a.Received(1));
            Assert.Equal("three", b.Received(1));
            Assert.Equal("two|three", u.Received(2));
            // The log line for a recipient that is not online reads "sender (sender connection id)
            // -> unknown > message".
            Assert.Contains("MT-B (" + b.Id + ") -> unknown > four", DayLog());

            // The sender is the calling connection, not the id the client passes.
            Assert.Throws<AggregateException>(() => b.Call("messageTransfer", a.Id, "mt-nobody", "five"));
            Assert.Contains("MT-B (" + b.Id + ") -> unknown > five", DayLog());
        }

        [Fact]
        public void FmsBroadcastReachesTheWholeGroupOrOnlyTheListedUsers()
        {
            Client fms1 = new Client(), fms2 = new Client();
            fms1.Call("openConnection_portal", fms1.Id, "fms-user1", "ORG-FMS", "fms-group", 101);
            fms2.Call("openConnection_portal", fms2.Id, "fms-user2", "ORG-FMS", "fms-group", 102);

            // The last argument lists user ids. "101,102" covers both members, while "102" alone
            // leaves fms1 out of the second message.
            fms1.Call("messageTransfer_fms", "fms-group", "all", new StringBuilder("101,102"));
            fms1.Call("messageTransfer_fms", "fms-group", "part", new StringBuilder("102"));

            Assert.Equal("all|part", fms2.Received(2));
            Assert.Equal("all", fms1.Received(1));
        }

        [Fact]
        public void ClosingConnectionsRemovesUsersAndGroupMembership()
        {
            Client c = new Client(), p = new Client(), stays = new Client();
            c.Call("openConnection", c.Id, "close-asset", "ORG-CLOSE");
            p.Call("openConnection_portal", p.Id, "close-user", "ORG-CLOSE", "close-group", 1);
            stays.Call("openConnection_portal", stays.Id, "close-stays", "ORG-CLOSE", "close-group", 2);

            c.Call("closeConnection", c.Id, "close-asset");
            p.Call("closeConnection_portal", p.Id, "close-user", "close-group");
            // Sent after both closes, so only the member still in close-group should receive it.
            GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>().Clients.Group("close-group").acknowledge("after close");

            Assert.Equal("after close", stays.Received(1));
            // The lookups return an empty string, not null, when nothing matches.
            Assert.Equal("", OnlineUser_DB.getOnlineUserId("close-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName(p.Id));
            Assert.Equal("", p.Received(0));
            Assert.Contains("connection closed ---> connection id <" + p.Id + "> user <close-user>", DayLog());
        }

        [Fact]
        public void LiveTrackingFrameReachesTheGroupOfItsBoxIdAndIsNotQueued()
        {
            Client live = new Client();
            // The group is named after box id 7777, which is the group the tracking frame below is
            // routed to.
            live.Call("openConnection_portal", live.Id, "live-user", "ORG-LIVE", "7777", 1);

            // The hub sends the parsed frame to the portal group, and Parse35 returns nothing for
            // it to queue.
            Message[] queued = Parse35(Standard('R', 7777));

            Assert.Empty(queued);
            Assert.StartsWith("seqN:1, boxID:7777, ", live.Received(1));
            // The second Received(1) returns at once because the message is already stored.
            Assert.Contains("msg:LiveTrackingMsg-025", live.Received(1));
            Assert.Contains("Live Tracking ---> 7777 > seqN:1, boxID:7777, ", DayLog());
        }

        [Fact]
        public void ConcurrentConnectionsKeepEveryRowAndLogLine()
        {
            // The 50 clients are built one after another, each one starting the program and
            // connecting before the next.
            Client[] clients = Enumerable.Range(0, 50).Select(i => new Client()).ToArray();
            // All 50 registrations run at once, and WaitAll waits for every one, to check that no
            // registry row or log line is lost.
            Task.WaitAll(clients.Select((client, i) => client.Invoke("openConnection_portal", client.Id, "par-user" + i, "ORG-PAR", "par-group", i)).ToArray());

            string log = DayLog();
            for (int i = 0; i < clients.Length; i++)
            {
                Assert.Equal("par-user" + i, OnlineUser_DB.getOnlineUserName(clients[i].Id));
                Assert.Contains("connection established ---> connection id <" + clients[i].Id + ">", log);
            }
        }

        [Fact]
        public void RegistryRules()
        {
            // A second login of the same user and org marks the first inactive; the next
            // openConnection removes it, and rows silent for 30 minutes.
            Client r1 = new Client(), r2 = new Client(), silent = new Client(), r3 = new Client(), rp1 = new Client(), rp2 = new Client();
            r1.Call("openConnection", r1.Id, "reg-asset", "ORG-REG");
            r2.Call("openConnection", r2.Id, "reg-asset", "ORG-REG");
            Assert.Equal(r2.Id, OnlineUser_DB.getOnlineUserId("reg-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName(r1.Id));
            silent.Call("openConnection", silent.Id, "reg-silent", "ORG-REG");
            Registry().Select("sConnectionId = '" + silent.Id + "'")[0]["dCommunicationTime"] = DateTime.UtcNow.AddMinutes(-31).ToString();
            r3.Call("openConnection", r3.Id, "reg-other", "ORG-REG");
            Assert.Empty(Registry().Select("sConnectionId IN ('" + r1.Id + "', '" + silent.Id + "')"));
            // With a null asset name, each online asset is listed as "id : name,". Neither r1's
            // replaced row nor the silent row is listed.
            Assert.Equal(r2.Id + " : reg-asset," + r3.Id + " : reg-other,", OnlineUser_DB.getOnlineAssets("ORG-REG", null));
            Assert.Equal("offline", OnlineUser_DB.getOnlineAssets("ORG-REG", "reg-silent"));

            // Portal users: connection ids by group and by user id list.
            rp1.Call("openConnection_portal", rp1.Id, "reg-user1", "ORG-REG", "reg-group", 11);
            rp2.Call("openConnection_portal", rp2.Id, "reg-user2", "ORG-REG", "reg-group", 12);
            // Only user id 12 is listed, so only rp2's connection id is returned, even though rp1
            // is in the same group.
            Assert.Equal(rp2.Id + ",", OnlineUser_DB.getOnlineConnectionIds("reg-group", new StringBuilder("12")).ToString());
            Assert.Equal(rp1.Id + "," + rp2.Id + ",", OnlineUser_DB.getGroupOnlineConnectionIds("reg-group").ToString());

            // validateGroupUsers: 1 user (or nothing found), 2 group, 3 both.
            Assert.Equal(1, OnlineUser_DB.validateGroupUsers("reg-asset", "reg-other"));
            Assert.Equal(1, OnlineUser_DB.validateGroupUsers("reg-nobody", "reg-nobody"));
            // reg-group is a group and reg-user1, a portal login, does not count as a user here,
            // which gives 2. The asset reg-asset does count, which gives 3 on the next line.
            Assert.Equal(2, OnlineUser_DB.validateGroupUsers("reg-group", "reg-user1"));
            Assert.Equal(3, OnlineUser_DB.validateGroupUsers("reg-group", "reg-asset"));
        }
    }
}
