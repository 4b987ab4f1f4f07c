/*
 * Keeps an in-memory table of connected devices keyed by device ID. Its add, update, remove and
 * lookup methods match rows through DataTable.Select filter expressions. The ID and IP lookups
 * find only active rows (bIsActive = 1) and use just the first match. RemoveInActiveOnlineDevices
 * prunes rows flagged inactive and rows silent for 30 minutes or more. The table is static and
 * nothing here locks it, so callers on several threads must synchronize access themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace TP_DCL_Application
{
    public static class OnlineDeviceIDs
    {
        /* 
         * Store currently connected devices in a table
         * Each row holds [DeviceId ; IP ; PortNo ; IsActive ; CommunicationTime]
         * The communication time is kept in UTC
         */
        private static DataTable dtDevices;
        static OnlineDeviceIDs()
        {
            dtDevices = new DataTable();
            DataColumn column = new DataColumn();
            column.ColumnName = "Sno";
            column.DataType = System.Type.GetType("System.Int32");
            column.AutoIncrement = true;
            column.AutoIncrementSeed = 1;
            column.AutoIncrementStep = 1;
            dtDevices.Columns.Add("sDeviceId", typeof(string));
            dtDevices.Columns.Add("sIP", typeof(string));
            dtDevices.Columns.Add("sPortNo", typeof(string));
            dtDevices.Columns.Add("bIsActive", typeof(int));
            dtDevices.Columns.Add("dCommunicationTime", typeof(DateTime));
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside the quoted filter literal; for example,
        /// a'b becomes a''b. A null value is treated as empty.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Adds a new row without checking for an existing one, so a repeated boxId creates
        /// duplicates, which the lookups resolve to the first match. The DataRow converts the
        /// string "1" and the UTC time text to the int and DateTime column types.
        /// </summary>
        public static void AddOnlineDevices(string boxId, string IP, string portNo)
        {
            DataRow drow = dtDevices.NewRow();
            drow["sDeviceId"] = boxId;
            drow["sIP"] = IP;
            drow["sPortNo"] = portNo;
            drow["bIsActive"] = "1";
            drow["dCommunicationTime"] = DateTime.UtcNow.ToString();
            dtDevices.Rows.Add(drow);
        }

        /// <summary>
        /// Removes every active row for the boxId, duplicates included; inactive rows for it stay
        /// in the table.
        /// </summary>
        public static void RemoveOnlineDevices(string boxId)
        {
            DataRow[] foundRows;
            foundRows = dtDevices.Select("sDeviceId = '" + EscapeFilterValue(boxId) + "' AND bIsActive = 1");

            foreach (DataRow dr in foundRows)
            {
                dtDevices.Rows.Remove(dr);
            }

            dtDevices.AcceptChanges();
        }

        /// <summary>
        /// Changes only the first active row for boxId and refreshes its UTC time. An unknown boxId
        /// adds nothing.
        /// </summary>
        public static void UpdateOnlineDevices(string boxId, string sIP, string sPortNo)
        {
            DataRow[] foundRows;
            foundRows = dtDevices.Select("sDeviceId = '" + EscapeFilterValue(boxId) + "' AND bIsActive = 1");
            if (foundRows.Length != 0)
            {
                foundRows[0]["sIP"] = sIP;
                foundRows[0]["sPortNo"] = sPortNo;
                foundRows[0]["bIsActive"] = "1";
                foundRows[0]["dCommunicationTime"] = DateTime.UtcNow.ToString();
            }
            dtDevices.AcceptChanges();
        }

        public static void RemoveInActiveOnlineDevices()
        {

            //For removing the inactive devices
            DataRow[] foundRows;
            foundRows = dtDevices.Select("bIsActive = 0");

            foreach (DataRow dr in foundRows)
            {
                dtDevices.Rows.Remove(dr);
            }

            dtDevices.AcceptChanges();


            //For removing devices silent for 30 mins or more
            foreach (DataRow dr in dtDevices.Select())
            {
                // The loop runs over the array returned by Select(), so removing rows inside it is
                // allowed, unlike enumerating dtDevices.Rows directly.
                if(dr["dCommunicationTime"]!=null && dr["dCommunicationTime"].ToString()!=string.Empty)
                {
                    DateTime currentDateTime=DateTime.Now.ToUniversalTime();
                    DateTime lastCommunicationTime=Convert.ToDateTime(dr["dCommunicationTime"].ToString());
                    TimeSpan span=currentDateTime-lastCommunicationTime;
                    // A row last heard at 10:00 UTC is removed from 10:30 UTC on, since the span
                    // then reaches 30 minutes.
                    if (span.TotalMinutes >= 30)
                    {
                        dtDevices.Rows.Remove(dr);
                    }
                }
            }
            dtDevices.AcceptChanges();
        }

        public static string getOnlineDeviceIPs(string boxId)
        {
            string ipPortNo = string.Empty;
            DataRow[] foundRows;
            foundRows = dtDevices.Select("sDeviceId = '" + EscapeFilterValue(boxId) + "' AND bIsActive = 1");
            if (foundRows.Length != 0)
            {
                // Returns the IP and port joined by a semicolon, or an empty string when no active
                // row matches.
                ipPortNo = foundRows[0]["sIP"].ToString() + ";" + foundRows[0]["sPortNo"].ToString();
            }
            return ipPortNo;
        }

        public static string getOnlineDeviceID(string sIP)
        {
            string sDeviceId = string.Empty;
            DataRow[] foundRows;
            // Matches on IP alone, so devices sharing an IP on different ports resolve to the
            // first row found.
            foundRows = dtDevices.Select("sIP = '" + EscapeFilterValue(sIP) + "' AND bIsActive = 1");
            if (foundRows.Length != 0)
            {
                sDeviceId = foundRows[0]["sDeviceId"].ToString();
            }
            return sDeviceId;
        }



    }
}
