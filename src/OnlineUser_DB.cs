using System;
using System.Data;
using System.IO;
using System.Text;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace TP_DCL_Application
{
    /// <summary>
    /// Holds one shared in-memory table of connections for the whole process. Every method reads or
    /// changes this same table, one call at a time, and nothing is saved anywhere else.
    /// </summary>
    public static class OnlineUser_DB
    {
        private static DataTable dtUser;

        /// <summary>
        /// Add Message in Log File
        /// </summary>
        /// <param name="Message">Input Message</param>
        private static void AddtoLogFile(string Message)
        {

            // The setting is joined straight to the file name, so LogPath must end with a path
            // separator. If the key is missing, ToString throws.
            string strLogPath = ConfigurationManager.AppSettings["LogPath"].ToString();
            // Each local calendar day gets its own file, for example Log_05-03-2024.txt.
            string strLogFile = "Log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
            string AbsolutePath = strLogPath + strLogFile;
            // An existing day file is appended to. The first message of the day creates the file.
            if (File.Exists(AbsolutePath))
            {
                using (StreamWriter writer =
                    new StreamWriter(AbsolutePath, true))
                {
                    writer.WriteLine(DateTime.Now.ToString() + " : " + Message);
                }
            }
            else
            {
                StreamWriter sw = File.CreateText(AbsolutePath);
                sw.WriteLine(DateTime.Now.ToString() + " : " + Message);
                sw.Close();
            }
        }

        /// <summary>
        /// Escape a value for use inside a quoted filter expression
        /// </summary>
        /// <param name="value">Input Value</param>
        /// <returns>Escaped Value</returns>
        private static string EscapeFilterValue(string value)
        {
            // Doubling single quotes keeps the value inside its quoted filter literal. For
            // example, O'Neil becomes O''Neil. Null is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
        static OnlineUser_DB()
        {
            // The flag columns hold 1 or 0 as Int32, and every filter below compares them
            // numerically.
            dtUser = new DataTable();
            DataColumn col = new DataColumn();
            col.ColumnName = "Sno";
            col.DataType = Type.GetType("System.Int32");
            col.AutoIncrement = true;
            col.AutoIncrementSeed = 1;
            col.AutoIncrementStep = 1;

            dtUser.Columns.Add("sConnectionId", typeof(string));
            dtUser.Columns.Add("nUserId", typeof(long));
            dtUser.Columns.Add("sName", typeof(string));
            dtUser.Columns.Add("dOpenTime", typeof(DateTime));
            dtUser.Columns.Add("bIsActive", typeof(Int32));
            dtUser.Columns.Add("dCommunicationTime", typeof(DateTime));
            dtUser.Columns.Add("sOrgCode", typeof(string));
            dtUser.Columns.Add("bIsGroup", typeof(Int32));
            dtUser.Columns.Add("sGroupName", typeof(string));
            dtUser.Columns.Add("bIsAsset", typeof(Int32));
        }

        /// <summary>
        /// Add Online User in Data Table 
        /// </summary>
        /// <param name="strConnectionId">User Connection Id</param>
        /// <param name="strUserName">User Login Name</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void AddOnlineUser(string strConnectionId, string strUserName, string orgCode, string grpName, int isAsset, long userId)
        {
            AddtoLogFile("Step ---> " + strConnectionId + "," + strUserName + "," + orgCode + "," + grpName + "," + isAsset + "," + userId + "," + DateTime.UtcNow);            
            // A connection id is never checked for an existing row. Duplicates are flagged
            // inactive only when updateDuplicateUserName is called.
            DataRow row = dtUser.NewRow();
            row["sConnectionId"] = strConnectionId;
            row["nUserId"] = userId;
            row["sName"] = strUserName;
            // The timestamps are stored as strings, and the DataTable converts them to DateTime
            // when they are assigned. All times are UTC.
            row["dOpenTime"] = DateTime.UtcNow.ToString();
            row["sOrgCode"] = orgCode;
            row["bIsActive"] = "1";
            row["dCommunicationTime"] = DateTime.UtcNow.ToString();
            row["bIsAsset"] = isAsset;
            // With a null or empty group, sGroupName stays DBNull, so group filters never match
            // this row.
            if (!string.IsNullOrEmpty(grpName))
            {
                row["sGroupName"] = grpName;
                row["bIsGroup"] = "1";
            }
            else
            {
                row["bIsGroup"] = "0";
            }
            
            dtUser.Rows.Add(row);
        }

        /// <summary>
        /// Remove Online User From Data Table 
        /// </summary>
        /// <param name="strConnectionId">User Connection Id</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void RemoveOnlineUser(string strConnectionId)
        {
            // Only active rows are removed here. Rows already marked inactive stay until
            // RemoveInActiveOnlineUser runs.
            DataRow[] rows = dtUser.Select("sConnectionId = '" + EscapeFilterValue(strConnectionId) + "' AND bIsActive = 1");

            // Select returns a separate array, so removing rows while looping over it is allowed.
            foreach (DataRow dr in rows)
            {
                dtUser.Rows.Remove(dr);
            }

            dtUser.AcceptChanges();
        }

        /// <summary>
        /// Method to Remove User from DataTable if he is Inactive for set of time
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void RemoveInActiveOnlineUser()
        {
            // First pass: drop every row flagged inactive, whatever its age.
            DataRow[] rows = dtUser.Select("bIsActive = 0");

            foreach (DataRow dr in rows)
            {
                dtUser.Rows.Remove(dr);
            }

            dtUser.AcceptChanges();

            foreach (DataRow dr in dtUser.Select())
            {
                // A DBNull value gives an empty string here, so rows with no communication time
                // are never expired.
                if (dr["dCommunicationTime"] != null && dr["dCommunicationTime"].ToString() != string.Empty)
                {
                    DateTime currDate = DateTime.Now.ToUniversalTime();
                    DateTime commDate = Convert.ToDateTime(dr["dCommunicationTime"].ToString());
                    TimeSpan minDiff = currDate - commDate;
                    // Rows idle for 30 minutes or more are dropped. For example, a last contact at
                    // 10:00 UTC is removed by a run at 10:30 UTC.
                    if (minDiff.TotalMinutes >= 30)
                    {
                        dtUser.Rows.Remove(dr);
                    }
                }
            }

            dtUser.AcceptChanges();
        }

        /// <summary>
        /// GEt online User Connection Id using User Name
        /// </summary>
        /// <param name="username">User Name</param>
        /// <returns>CONNECTION ID</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string getOnlineUserId(string username)
        {
            string connId = string.Empty;
            // If several active rows share the name, only the first match's connection id is
            // returned. An empty string means none was found.
            DataRow[] row = dtUser.Select("sName = '" + EscapeFilterValue(username) + "' AND bIsActive = 1");
            if (row.Length > 0)
            {
                connId = row[0]["sConnectionId"].ToString();
            }
            return connId;
        }

        /// <summary>
        /// GEt online User Connection Ids using Group Name and User Id List
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <param name="UserList">Comma separated User Ids</param>
        /// <returns>CONNECTION IDS</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static StringBuilder getOnlineConnectionIds(string groupName, StringBuilder UserList)
        {
            StringBuilder connId = new StringBuilder();
            // UserList goes into the filter unescaped, so it must be a comma-separated list of
            // numeric ids such as "4,7".
            DataRow[] row = dtUser.Select("sGroupName = '" + EscapeFilterValue(groupName) + "' AND bIsActive = 1 AND nUserId IN (" + UserList.ToString() + ")");
            for (int i = 0; i < row.Length; i++)
            {
                connId.Append(row[i]["sConnectionId"].ToString());
                // Every id is followed by a comma, giving "a,b,". The result is empty when nothing
                // matches.
                connId.Append(",");
            }
            return connId;
        }

        /// <summary>
        /// GEt online User Connection Ids using Group Name
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <returns>CONNECTION IDS</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static StringBuilder getGroupOnlineConnectionIds(string groupName)
        {
            StringBuilder connId = new StringBuilder();
            DataRow[] row = dtUser.Select("sGroupName = '" + EscapeFilterValue(groupName) + "' AND bIsActive = 1");
            for (int i = 0; i < row.Length; i++)
            {
                connId.Append(row[i]["sConnectionId"].ToString());
                connId.Append(",");
            }
            return connId;
        }

        /// <summary>
        /// Method to get User Name using Connection Id
        /// </summary>
        /// <returns>UseR Name</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string getOnlineUserName(string connId)
        {
            string userName = string.Empty;
            DataRow[] row = dtUser.Select("sConnectionId = '" + EscapeFilterValue(connId) + "' AND bIsActive = 1");
            if (row.Length > 0)
            {
                userName = row[0]["sName"].ToString();
            }
            return userName;
        }

        /// <summary>
        /// GEt online Assets Connection Ids and Names using Org Code 
        /// </summary>
        /// <param name="orgCode">Org Code</param>
        /// <param name="username">Asset Name</param>
        /// <returns>Asset state, or CONNECTION IDS and names</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string getOnlineAssets(string orgCode, string username)
        {
            // A named asset yields "online" or "offline". Without a name, the result lists every
            // active asset in the org as "conn : name,", or is empty.
            string assetState = "offline";
            if (!string.IsNullOrEmpty(username))
            {
                DataRow[] row = dtUser.Select("sOrgCode = '" + EscapeFilterValue(orgCode) + "' AND sName = '" + EscapeFilterValue(username) + "' AND bIsActive = 1 AND bIsAsset = 1");
                if (row.Length > 0)
                {
                    assetState = "online";
                }
            }
            else
            {
                assetState = string.Empty;
                DataRow[] row = dtUser.Select("sOrgCode = '" + EscapeFilterValue(orgCode) + "' AND bIsActive = 1 AND bIsAsset = 1");
                if (row.Length > 0)
                {
                    foreach (DataRow dr in row)
                    {
                        assetState = assetState + dr["sConnectionId"].ToString() + " : " + dr["sName"].ToString() + ",";
                    }
                }
            }
            return assetState;
        }


        /// <summary>
        /// Validate given name is a user  and group
        /// case 2 : If Given Name is group
        /// case 1 : If given name is user, or if both not exits
        /// case 3 : if given name is user and group both exits
        /// </summary>
        /// <param name="username">Tokenid/Username</param>
        /// <param name="tousername">Group/Username</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static int validateGroupUsers(string username, string tousername)
        {
            // Stays 1 when neither a user nor a group is found.
            int returnValue = 1;

            // tousername is checked against non-group user rows, while username is checked against
            // group names.
            DataRow[] userRows = dtUser.Select("sName = '" + EscapeFilterValue(tousername) + "' AND bIsActive = 1 AND bIsGroup = 0");
            DataRow[] groupRows = dtUser.Select("sGroupName = '" + EscapeFilterValue(username) + "' AND bIsActive = 1");

            if (userRows.Length > 0 && groupRows.Length > 0)
            {
                returnValue = 3;
            }
            else if (userRows.Length == 0 && groupRows.Length > 0)
            {
                returnValue = 2;
            }
            else if (userRows.Length > 0 && groupRows.Length == 0)
            {
                returnValue = 1;
            }

            return returnValue;
        }

        /// <summary>
        /// Update Made User Inactive when same tokenid is logged from another machine.
        /// </summary>
        /// <param name="username">Tokenid/UserName</param>
        /// <param name="orgCode">Organization Code</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void updateDuplicateUserName(string username, string orgCode)
        {
            // Without an org code, matching rows in every org are deactivated.
            string strQuery = !string.IsNullOrEmpty(orgCode) ? "sName = '" + EscapeFilterValue(username) + "' AND sOrgCode = '" + EscapeFilterValue(orgCode) + "' AND bIsActive = 1" : "sName = '" + EscapeFilterValue(username) + "' AND bIsActive = 1";

            AddtoLogFile("Step ---> " + strQuery);

            DataRow[] row = dtUser.Select(strQuery);

            foreach (DataRow dr in row)
            {
                dr["dCommunicationTime"] = DateTime.UtcNow.ToString();
                // Deactivated rows stay in the table with a fresh timestamp until the next
                // RemoveInActiveOnlineUser run deletes them.
                dr["bIsActive"] = "0";
            }

            dtUser.AcceptChanges();
        }

        /// <summary>
        /// Method to Update Communication Date
        /// </summary>
        /// <param name="fromConnId">Sender connection ID</param>
        /// <param name="toConnId">Receiver connection ID</param>
        /// <param name="grpName">Group Name</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void UpdateCommunicationDate(string fromConnId, string toConnId, string grpName)
        {
            // The parentheses make the active check apply to both sides of the OR. Example:
            // (sConnectionId IN ('a','b') OR sGroupName = 'g') AND bIsActive = 1.
            DataRow[] row = dtUser.Select("(sConnectionId IN ('" + EscapeFilterValue(fromConnId) + "','" + EscapeFilterValue(toConnId) + "')" + (!string.IsNullOrEmpty(grpName) ? " OR sGroupName = '" + EscapeFilterValue(grpName) + "')" : ")") + " AND bIsActive = 1");

            foreach (DataRow dr in row)
            {
                dr["dCommunicationTime"] = DateTime.UtcNow.ToString();
                dr["bIsActive"] = "1";
            }

            dtUser.AcceptChanges();
        }
    }
}
