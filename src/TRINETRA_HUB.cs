/*
 * Relays text messages between SignalR clients and records each connection in OnlineUser_DB so
 * that user names can be resolved to connection ids. Clients call openConnection or
 * openConnection_portal first; portal connections also join one SignalR group per listed group
 * name. messageTransfer resolves the sender and recipient from those records and sends to one
 * client, a group, or both, depending on the code validateGroupUsers returns. messageTransfer_fms
 * pushes a message to a group's online connections through the global hub context. The close
 * methods drop the record, and every step is appended to a daily text file under the same lock
 * OnlineUser_DB holds.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using System.Configuration;
using System.IO;

namespace TP_DCL_Application
{
/// <summary>
/// Clients build their proxy against this hub name rather than the class name.
/// </summary>
[HubName("trinetra_HUB")]
    public class trinetra_HUB : Hub
    {
        private static readonly ILog log = LogManager.GetLogger("ServiceLog");
        private static readonly ILog Errorlog = LogManager.GetLogger("ErrorLog");

        /// <summary>
        /// Returns the task of the last send started, or null when no branch sends: a code other
        /// than 1–3, or code 1 with no recipient connection.
        /// </summary>
        public Task messageTransfer(string fromConnectionId, string toUserName, string message)
        {
            Task taskMessage = null;
            // The sender is the calling connection, whatever id the client passes.
            fromConnectionId = Context.ConnectionId;
            // The sender's user name is looked up from the stored record for the calling
            // connection.
            string fromUserName = OnlineUser_DB.getOnlineUserName(fromConnectionId);
            // An unknown recipient is expected back as an empty string, which the log line and
            // branch 1 test for.
            string toConnectionId = OnlineUser_DB.getOnlineUserId(toUserName);
            // The returned code picks the route: 1 sends to the recipient only, 2 to the group
            // named after the sender, 3 to both, and any other value sends nothing.
            int IsGroup = OnlineUser_DB.validateGroupUsers(fromUserName, toUserName);
            string groupForwardName = fromUserName;


            // For example, "alice (c1) -> bob (c2) > hi", or "alice (c1) -> unknown > hi" when the
            // recipient id is empty.
            AddtoLogFile(fromUserName + " (" + fromConnectionId + ") -> " + (toConnectionId != String.Empty ? (toUserName + " (" + toConnectionId + ")") : "unknown") + " > " + message);

            try
            {
                var replyMessage = "Message reached successsfully to user <" + toUserName.ToString() + "> & message : <" + message + ">";

                if (IsGroup == 1)
                {
                    if (toConnectionId != String.Empty)
                    {
                        // An empty recipient id is checked only in this branch; without a
                        // connection, nothing is sent or updated.
                        taskMessage = Clients.Client(toConnectionId).acknowledge(message);
                        OnlineUser_DB.UpdateCommunicationDate(fromConnectionId, toConnectionId, String.Empty);
                    }
                }
                else if (IsGroup == 2)
                {
                    // The communication date is updated before the group send, with the group name
                    // as the third argument, where branch 1 passes an empty string.
                    OnlineUser_DB.UpdateCommunicationDate(fromConnectionId, toConnectionId, groupForwardName);
                    taskMessage = Clients.Group(groupForwardName).acknowledge(message);
                }
                else if (IsGroup == 3)
                {
                    OnlineUser_DB.UpdateCommunicationDate(fromConnectionId, toConnectionId, groupForwardName);
                    // The direct send's task is not kept; only the group send's task is returned.
                    Clients.Client(toConnectionId).acknowledge(message);
                    taskMessage = Clients.Group(groupForwardName).acknowledge(message);
                }
                
            }
            catch (Exception ex)
            {
                // Only failures inside the try are caught; the three lookups above run before it
                // and are not covered.
                AddtoLogFile("Message Transfer Error ---> " + ex.Message.ToString());

                if (fromConnectionId != String.Empty)
                {
                    // fromConnectionId was replaced with the caller's own id, so the error text
                    // goes back to the sender.
                    taskMessage = Clients.Client(fromConnectionId).acknowledge(ex.Message.ToString());
                }
            }

            return taskMessage;
        }

        /// <summary>
        /// When userList selects every online member of the group, one group broadcast is sent;
        /// otherwise each selected connection is sent to on its own. For example, group ids
        /// "c1,c2,c3" with selected "c1,c3" give counts 2 and 3, so c1 and c3 each get a direct
        /// send.
        /// </summary>
        public void messageTransfer_fms(string groupName, string message, StringBuilder userList)
        {
            AddtoLogFile("Step ---> " + groupName + "," + message);

            StringBuilder listConnectionId = OnlineUser_DB.getOnlineConnectionIds(groupName, userList);

            StringBuilder groupconnectionId = OnlineUser_DB.getGroupOnlineConnectionIds(groupName);

            try
            {
                AddtoLogFile("Step 2 ---> " + (listConnectionId == null ? "empty" : listConnectionId.ToString()));

                var replyMessage = "Message reached successsfully to user <" + groupName.ToString() + "> & message : <" + message + ">";

                if (!string.IsNullOrEmpty(listConnectionId.ToString()))
                {
                    AddtoLogFile("Step 3 ---> ");

                    string[] userConnectionIds = listConnectionId.ToString().Split(',');

                    string[] grouptotalconnids = groupconnectionId.ToString().Split(',');

                    // Sends go through the context obtained from GlobalHost, not through this
                    // instance's Clients.
                    var hubContext = GlobalHost.ConnectionManager.GetHubContext<trinetra_HUB>();

                    // Equal counts are taken to mean the whole group is targeted. Only the number
                    // of entries is compared, not the ids themselves.
                    if (userConnectionIds.Length == grouptotalconnids.Length)
                    {
                        for (var i = 0; i < userConnectionIds.Length; i++)
                        {
                            string connectionid = userConnectionIds[i].ToString();

                            if (!string.IsNullOrEmpty(connectionid))
                            {
                                // "data" is passed in the sender position in place of a connection
                                // id.
                                OnlineUser_DB.UpdateCommunicationDate("data", connectionid, groupName);
                            }
                        }

                        if (hubContext.Clients.Group(groupName) != null)
                        {
                            AddtoLogFile("Step 4.2 ---> "); 

                            hubContext.Clients.Group(groupName).acknowledge(message);
                        }
                    }
                    else
                    {
                        for (var i = 0; i < userConnectionIds.Length; i++)
                        {
                            string connectionid = userConnectionIds[i].ToString();

                            // Empty entries, such as those from a trailing comma, get no update
                            // and no send.
                            if (!string.IsNullOrEmpty(connectionid))
                            {
                                AddtoLogFile("Step 4 ---> Start");

                                OnlineUser_DB.UpdateCommunicationDate("data", connectionid, groupName);

                                AddtoLogFile("Step 4.1 ---> ");

                                hubContext.Clients.Client(connectionid).acknowledge(message);

                                AddtoLogFile("Step 4 ---> End");
                            }
                        }
                    }

                    AddtoLogFile("Step 5");
                    }
                AddtoLogFile("Step 6");
            }
            catch (Exception ex)
            {
                AddtoLogFile("Message Transfer Error ---> " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// The duplicate-name and inactive-user cleanups run before the insert. The record is
        /// stored with an empty group name, 1 and user id 0, while the portal variant stores each
        /// group name, 0 and the caller's id.
        /// </summary>
        public void openConnection(string connId, string username, string orgCode)
        {
            // Whatever id the client passes is discarded in favour of the calling connection's id.
            connId = Context.ConnectionId;
            AddtoLogFile("connection established ---> connection id <" + connId + "> user <" + username + "> org <" + orgCode + ">");

            try
            {
                OnlineUser_DB.updateDuplicateUserName(username, orgCode);

                OnlineUser_DB.RemoveInActiveOnlineUser();

                OnlineUser_DB.AddOnlineUser(connId, username, orgCode, string.Empty, 1, 0);
            }
            catch (Exception ex)
            {
                AddtoLogFile("Open Connection Mobile Error ---> " + ex.Message.ToString());
            }
        }

        public void openConnection_portal(string connId, string username, string orgCode, string groupName, Int64 userId)
        {
            connId = Context.ConnectionId;
            AddtoLogFile("connection established ---> connection id <" + connId + "> user <" + username + "> org <" + orgCode + ">");

            try
            {
                OnlineUser_DB.updateDuplicateUserName(username, orgCode);

                OnlineUser_DB.RemoveInActiveOnlineUser();

                // A comma list such as "g1,g2" gives two records for the same connection and two
                // group joins. The task returned by Groups.Add is not awaited.
                string[] grpids = groupName.Split(',');

                for (int i = 0; i < grpids.Length; i++)
                {
                    OnlineUser_DB.AddOnlineUser(connId, username, orgCode, grpids[i].ToString(), 0, userId);
                    Groups.Add(connId, grpids[i].ToString());
                }
            }
            catch (Exception ex)
            {
                AddtoLogFile("Open Connection Portal Error ---> " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// username is used only in the closing log line.
        /// </summary>
        public void closeConnection(string connId, string username)
        {
            connId = Context.ConnectionId;
            try
            {
                OnlineUser_DB.RemoveOnlineUser(connId);
            }
            catch (Exception ex)
            {
                AddtoLogFile("Close Connection Mobile Error ---> " + ex.Message.ToString());
            }

            AddtoLogFile("connection closed ---> connection id <" + connId + "> user <" + username + ">");
        }

        public void closeConnection_portal(string connId, string username, string groupName)
        {
            connId = Context.ConnectionId;
            try
            {
                OnlineUser_DB.RemoveOnlineUser(connId);
                // groupName is used here as one group name, whereas openConnection_portal splits
                // it on commas.
                Groups.Remove(connId, groupName);
            }
            catch (Exception ex)
            {
                AddtoLogFile("Close Connection Portal Error ---> " + ex.Message.ToString());
            }

            AddtoLogFile("connection closed ---> connection id <" + connId + "> user <" + username + ">");
        }

        public void AddtoLogFile(string Message)
        {
            // If the LogPath setting is missing, ToString throws. Callers that log outside their
            // try, such as messageTransfer, would then fail.
            string logpath = ConfigurationManager.AppSettings["LogPath"].ToString();

            String FileName = "Log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";

            // The file name is appended with no separator, so LogPath must end with one, for
            // example a directory path ending in a backslash, giving ...\Log_dd-MM-yyyy.txt.
            String logfilepath = logpath + FileName;

            // OnlineUser_DB's synchronized methods hold this same lock while they write this file.
            lock (typeof(OnlineUser_DB))
            {
                // Both branches write the same timestamped line; the check only decides between
                // appending to the file and creating it.
                if (File.Exists(logfilepath))
                {
                    using (StreamWriter writer = new StreamWriter(logfilepath, true))
                    {
                        writer.WriteLine(DateTime.Now.ToString() + " : " + Message);
                    }
                }
                else
                {
                    StreamWriter writer = File.CreateText(logfilepath);
                    writer.WriteLine(DateTime.Now.ToString() + " : " + Message);
                    writer.Close();
                }
            }
        }
    }
}
