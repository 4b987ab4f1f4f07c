using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Messaging;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    /// <summary>Calls trinetra_HUB as the SignalR host does: a new hub per call, with the calling
    /// connection in Context and the stand-in's Clients and Groups.</summary>
    public class TrinetraHubTests
    {
        static readonly HubContext context = GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>();

        static trinetra_HUB Hub(string connectionId)
        {
            return new trinetra_HUB { Context = new HubCallerContext(connectionId), Clients = context.Clients, Groups = context.Groups };
        }

        static string Received(string connectionId)
        {
            return string.Join("|", context.Clients.Received(connectionId));
        }

        static string DayLog()
        {
            return File.ReadAllText(ConfigurationManager.AppSettings["LogPath"] + "Log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt");
        }

        static DataTable Registry()
        {
            return (DataTable)typeof(OnlineUser_DB).GetField("dtUser", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void OpenConnectionsRegisterAssetsAndPortalUsersInTheirGroups()
        {
            Hub("open-c1").openConnection("open-c1", "open-asset", "ORG-OPEN");
            Hub("open-p1").openConnection_portal("open-p1", "open-user", "ORG-OPEN", "open-g1,open-g2", 7);
            context.Clients.Group("open-g2").acknowledge("to g2");

            Assert.Equal("open-c1", OnlineUser_DB.getOnlineUserId("open-asset"));
            Assert.Equal("online", OnlineUser_DB.getOnlineAssets("ORG-OPEN", "open-asset"));
            Assert.Equal("open-p1,", OnlineUser_DB.getGroupOnlineConnectionIds("open-g1").ToString());
            Assert.Equal("acknowledge(to g2)", Received("open-p1"));
            Assert.Contains("connection established ---> connection id <open-p1> user <open-user> org <ORG-OPEN>", DayLog());

            // A client passing another connection's id registers and joins groups as itself.
            Hub("open-p2").openConnection_portal("open-c1", "open-user2", "ORG-OPEN", "open-g3", 8);
            Assert.Equal("open-p2,", OnlineUser_DB.getGroupOnlineConnectionIds("open-g3").ToString());
        }

        [Fact]
        public void MessageTransferRoutesToTheUserTheGroupOrBoth()
        {
            Hub("mt-a").openConnection("mt-a", "MT-A", "ORG-MT");
            Hub("mt-b").openConnection("mt-b", "MT-B", "ORG-MT");
            Hub("mt-u").openConnection_portal("mt-u", "mt-user", "ORG-MT", "MT-A", 1);

            Hub("mt-b").messageTransfer("mt-b", "MT-A", "one");
            Hub("mt-a").messageTransfer("mt-a", "mt-user", "two");
            Hub("mt-a").messageTransfer("mt-a", "MT-B", "three");
            Assert.Null(Hub("mt-b").messageTransfer("mt-b", "mt-nobody", "four"));

            Assert.Equal("acknowledge(one)", Received("mt-a"));
            Assert.Equal("acknowledge(three)", Received("mt-b"));
            Assert.Equal("acknowledge(two)|acknowledge(three)", Received("mt-u"));
            Assert.Contains("MT-B (mt-b) -> unknown > four", DayLog());

            // The sender is the calling connection, not the id the client passes.
            Hub("mt-b").messageTransfer("mt-a", "mt-nobody", "five");
            Assert.Contains("MT-B (mt-b) -> unknown > five", DayLog());
        }

        [Fact]
        public void FmsBroadcastReachesTheWholeGroupOrOnlyTheListedUsers()
        {
            Hub("fms-1").openConnection_portal("fms-1", "fms-user1", "ORG-FMS", "fms-group", 101);
            Hub("fms-2").openConnection_portal("fms-2", "fms-user2", "ORG-FMS", "fms-group", 102);

            Hub("fms-1").messageTransfer_fms("fms-group", "all", new StringBuilder("101,102"));
            Hub("fms-1").messageTransfer_fms("fms-group", "part", new StringBuilder("102"));

            Assert.Equal("acknowledge(all)", Received("fms-1"));
            Assert.Equal("acknowledge(all)|acknowledge(part)", Received("fms-2"));
        }

        [Fact]
        public void ClosingConnectionsRemovesUsersAndGroupMembership()
        {
            Hub("close-c").openConnection("close-c", "close-asset", "ORG-CLOSE");
            Hub("close-p").openConnection_portal("close-p", "close-user", "ORG-CLOSE", "close-group", 1);

            Hub("close-c").closeConnection("close-c", "close-asset");
            Hub("close-p").closeConnection_portal("close-p", "close-user", "close-group");
            context.Clients.Group("close-group").acknowledge("after close");

            Assert.Equal("", OnlineUser_DB.getOnlineUserId("close-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName("close-p"));
            Assert.Equal("", Received("close-p"));
            Assert.Contains("connection closed ---> connection id <close-p> user <close-user>", DayLog());
        }

        [Fact]
        public void LiveTrackingFrameReachesTheGroupOfItsBoxIdAndIsNotQueued()
        {
            Hub("live-p").openConnection_portal("live-p", "live-user", "ORG-LIVE", "7777", 1);

            Message[] queued = Parse35(Standard('R', 7777));

            Assert.Empty(queued);
            Assert.StartsWith("acknowledge(seqN:1, boxID:7777, ", Received("live-p"));
            Assert.Contains("msg:LiveTrackingMsg-025", Received("live-p"));
            Assert.Contains("Live Tracking ---> 7777 > seqN:1, boxID:7777, ", DayLog());
        }

        [Fact]
        public void ConcurrentConnectionsKeepEveryRowAndLogLine()
        {
            Parallel.For(0, 200, i => Hub("par-" + i).openConnection_portal("par-" + i, "par-user" + i, "ORG-PAR", "par-group", i));

            string log = DayLog();
            for (int i = 0; i < 200; i++)
            {
                Assert.Equal("par-user" + i, OnlineUser_DB.getOnlineUserName("par-" + i));
                Assert.Contains("connection established ---> connection id <par-" + i + ">", log);
            }
        }

        [Fact]
        public void RegistryRules()
        {
            // A second login of the same user and org marks the first inactive; the next
            // openConnection removes it, and rows silent for 30 minutes.
            Hub("reg-1").openConnection("reg-1", "reg-asset", "ORG-REG");
            Hub("reg-2").openConnection("reg-2", "reg-asset", "ORG-REG");
            Assert.Equal("reg-2", OnlineUser_DB.getOnlineUserId("reg-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName("reg-1"));
            Hub("reg-silent").openConnection("reg-silent", "reg-silent", "ORG-REG");
            Registry().Select("sConnectionId = 'reg-silent'")[0]["dCommunicationTime"] = DateTime.UtcNow.AddMinutes(-31).ToString();
            Hub("reg-3").openConnection("reg-3", "reg-other", "ORG-REG");
            Assert.Empty(Registry().Select("sConnectionId IN ('reg-1', 'reg-silent')"));
            Assert.Equal("reg-2 : reg-asset,reg-3 : reg-other,", OnlineUser_DB.getOnlineAssets("ORG-REG", null));
            Assert.Equal("offline", OnlineUser_DB.getOnlineAssets("ORG-REG", "reg-silent"));

            // Portal users: connection ids by group and by user id list.
            Hub("reg-p1").openConnection_portal("reg-p1", "reg-user1", "ORG-REG", "reg-group", 11);
            Hub("reg-p2").openConnection_portal("reg-p2", "reg-user2", "ORG-REG", "reg-group", 12);
            Assert.Equal("reg-p2,", OnlineUser_DB.getOnlineConnectionIds("reg-group", new StringBuilder("12")).ToString());
            Assert.Equal("reg-p1,reg-p2,", OnlineUser_DB.getGroupOnlineConnectionIds("reg-group").ToString());

            // validateGroupUsers: 1 user (or nothing found), 2 group, 3 both.
            Assert.Equal(1, OnlineUser_DB.validateGroupUsers("reg-asset", "reg-other"));
            Assert.Equal(1, OnlineUser_DB.validateGroupUsers("reg-nobody", "reg-nobody"));
            Assert.Equal(2, OnlineUser_DB.validateGroupUsers("reg-group", "reg-user1"));
            Assert.Equal(3, OnlineUser_DB.validateGroupUsers("reg-group", "reg-asset"));
        }
    }
}
