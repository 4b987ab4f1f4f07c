using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Messaging;
using System.Reflection;
using System.Text;
using Microsoft.AspNet.SignalR;
using Xunit;
using static TP_DCL_Application.Tests.Support;

namespace TP_DCL_Application.Tests
{
    /// <summary>Calls trinetra_HUB as the SignalR host does: a new hub per call, with the
    /// stand-in's Clients and Groups.</summary>
    public class TrinetraHubTests
    {
        static readonly HubContext context = GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>();

        static trinetra_HUB Hub()
        {
            return new trinetra_HUB { Clients = context.Clients, Groups = context.Groups };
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
            Hub().openConnection("open-c1", "open-asset", "ORG-OPEN");
            Hub().openConnection_portal("open-p1", "open-user", "ORG-OPEN", "open-g1,open-g2", 7);
            context.Clients.Group("open-g2").acknowledge("to g2");

            Assert.Equal("open-c1", OnlineUser_DB.getOnlineUserId("open-asset"));
            Assert.Equal("online", OnlineUser_DB.getOnlineAssets("ORG-OPEN", "open-asset"));
            Assert.Equal("open-p1,", OnlineUser_DB.getGroupOnlineConnectionIds("open-g1").ToString());
            Assert.Equal("acknowledge(to g2)", Received("open-p1"));
            Assert.Contains("connection established ---> connection id <open-p1> user <open-user> org <ORG-OPEN>", DayLog());
        }

        [Fact]
        public void MessageTransferRoutesToTheUserTheGroupOrBoth()
        {
            Hub().openConnection("mt-a", "MT-A", "ORG-MT");
            Hub().openConnection("mt-b", "MT-B", "ORG-MT");
            Hub().openConnection_portal("mt-u", "mt-user", "ORG-MT", "MT-A", 1);

            Hub().messageTransfer("mt-b", "MT-A", "one");
            Hub().messageTransfer("mt-a", "mt-user", "two");
            Hub().messageTransfer("mt-a", "MT-B", "three");
            Assert.Null(Hub().messageTransfer("mt-b", "mt-nobody", "four"));

            Assert.Equal("acknowledge(one)", Received("mt-a"));
            Assert.Equal("acknowledge(three)", Received("mt-b"));
            Assert.Equal("acknowledge(two)|acknowledge(three)", Received("mt-u"));
            Assert.Contains("MT-B (mt-b) -> unknown > four", DayLog());
        }

        [Fact]
        public void FmsBroadcastReachesTheWholeGroupOrOnlyTheListedUsers()
        {
            Hub().openConnection_portal("fms-1", "fms-user1", "ORG-FMS", "fms-group", 101);
            Hub().openConnection_portal("fms-2", "fms-user2", "ORG-FMS", "fms-group", 102);

            Hub().messageTransfer_fms("fms-group", "all", new StringBuilder("101,102"));
            Hub().messageTransfer_fms("fms-group", "part", new StringBuilder("102"));

            Assert.Equal("acknowledge(all)", Received("fms-1"));
            Assert.Equal("acknowledge(all)|acknowledge(part)", Received("fms-2"));
        }

        [Fact]
        public void ClosingConnectionsRemovesUsersAndGroupMembership()
        {
            Hub().openConnection("close-c", "close-asset", "ORG-CLOSE");
            Hub().openConnection_portal("close-p", "close-user", "ORG-CLOSE", "close-group", 1);

            Hub().closeConnection("close-c", "close-asset");
            Hub().closeConnection_portal("close-p", "close-user", "close-group");
            context.Clients.Group("close-group").acknowledge("after close");

            Assert.Equal("", OnlineUser_DB.getOnlineUserId("close-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName("close-p"));
            Assert.Equal("", Received("close-p"));
            Assert.Contains("connection closed ---> connection id <close-p> user <close-user>", DayLog());
        }

        [Fact]
        public void LiveTrackingFrameReachesTheGroupOfItsBoxIdAndIsNotQueued()
        {
            Hub().openConnection_portal("live-p", "live-user", "ORG-LIVE", "7777", 1);

            Message[] queued = Parse35(Standard('R', 7777));

            Assert.Empty(queued);
            Assert.StartsWith("acknowledge(seqN:1, boxID:7777, ", Received("live-p"));
            Assert.Contains("msg:LiveTrackingMsg-025", Received("live-p"));
            Assert.Contains("Live Tracking ---> 7777 > seqN:1, boxID:7777, ", DayLog());
        }

        [Fact]
        public void RegistryRules()
        {
            // A second login of the same user and org marks the first inactive; the next
            // openConnection removes it, and rows silent for 30 minutes.
            Hub().openConnection("reg-1", "reg-asset", "ORG-REG");
            Hub().openConnection("reg-2", "reg-asset", "ORG-REG");
            Assert.Equal("reg-2", OnlineUser_DB.getOnlineUserId("reg-asset"));
            Assert.Equal("", OnlineUser_DB.getOnlineUserName("reg-1"));
            Hub().openConnection("reg-silent", "reg-silent", "ORG-REG");
            Registry().Select("sConnectionId = 'reg-silent'")[0]["dCommunicationTime"] = DateTime.UtcNow.AddMinutes(-31).ToString();
            Hub().openConnection("reg-3", "reg-other", "ORG-REG");
            Assert.Empty(Registry().Select("sConnectionId IN ('reg-1', 'reg-silent')"));
            Assert.Equal("reg-2 : reg-asset,reg-3 : reg-other,", OnlineUser_DB.getOnlineAssets("ORG-REG", null));
            Assert.Equal("offline", OnlineUser_DB.getOnlineAssets("ORG-REG", "reg-silent"));

            // Portal users: connection ids by group and by user id list.
            Hub().openConnection_portal("reg-p1", "reg-user1", "ORG-REG", "reg-group", 11);
            Hub().openConnection_portal("reg-p2", "reg-user2", "ORG-REG", "reg-group", 12);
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
