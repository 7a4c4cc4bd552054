/*
 * Reads and writes the SaveDockLocal table over ODBC for DockLocal. GetDockPro selects recent
 * method 1 or 2 rows matching a customer, terminal, unit, trip and type. It converts each row with
 * GetDockObject and keeps only the newest row per ProNo, using lastRecord and getInteger.
 * SetDockPro inserts one record with bound parameters and stamps it with the server's current date
 * and time. Both methods return null on success and a message string on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;


namespace DockMLibrary.Local
{
    class DockUpdateMsLocal
    {
        private static string connstrm { get { return ConfigData.MOBIL_CON; } }
        
        public string GetDockPro(DockLocalObject dl_obj, out List<DockLocalObject> list)
        {
            string strRtn = null;
            list = new List<DockLocalObject>();
            
            DataTable dTable = null;
            DataProMs dPro = new DataProMs();
            // The window starts 48 hours before now. If now is 15:30:00, the cutoff is 15:30:00
            // two days earlier: rows dated after the cutoff day qualify, and so do rows on that
            // day with AddTime 153000 or later. Because the yyyyMMdd and HHmmss strings are fixed
            // width, these text comparisons follow time order.
            DateTime dT = DateTime.Now.AddHours(-48);
            string strDate = dT.ToString("yyyyMMdd");
            string strTime = dT.ToString("HHmmss");

            // Each value goes through EscapeSql before being quoted. A null property concatenates
            // as empty text, so that condition compares the column against ''.
            string strSql = "SELECT * FROM MinovioMobile.dbo.SaveDockLocal WHERE Customer='" + EscapeSql(dl_obj.Customer) + "' AND Trm='" + EscapeSql(dl_obj.Trm)
                    + "' AND  Unit='" + EscapeSql(dl_obj.Unit) + "' AND Trip='" + EscapeSql(dl_obj.Trip) + "' AND Type='"
                    + EscapeSql(dl_obj.Type) + "' AND (Method='1' OR Method='2') AND (AddDate>'" + strDate + "' OR (AddDate='" + strDate + "' AND AddTime>='" + strTime + "')) ORDER BY Guid, ProNo, AddDate DESC, AddTime DESC";

            // A query error message is passed straight back; the list is filled only when a table
            // with rows is returned.
            strRtn = dPro.GetData(connstrm, strSql, out dTable);
            if (dTable != null && dTable.Rows.Count > 0)
            {
                foreach (DataRow dr in dTable.Rows)
                {
                    DockLocalObject obj = this.GetDockObject(dr);
                    //with the same ProNo, must get the last processed event.
                    var existing = list.FirstOrDefault(item => item.ProNo == obj.ProNo);
                    // Rows are ordered by Guid before ProNo, so rows with the same ProNo need not
                    // be adjacent. The whole list is therefore searched for each row. A later row
                    // replaces the kept one in place only when lastRecord finds it strictly newer,
                    // and ties keep the row seen first.
                    if (existing == null)
                    {
                        list.Add(obj);
                    }
                    else if (this.lastRecord(existing, obj))
                    {
                        list[list.IndexOf(existing)] = obj;
                    }
                }
            }

            return strRtn;
        }

        /// <summary>
        /// Doubles each single quote so it reads as a literal quote inside the quoted value; null
        /// is returned as null.
        /// </summary>
        private string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Compares AddDate first and falls back to AddTime only on equal dates. For equal dates, a
        /// new time "101500" against an existing "093000" compares 101500 &gt; 93000 and returns
        /// true.
        /// </summary>
        private bool lastRecord(DockLocalObject extObj, DockLocalObject newObj)
        {
            bool b = false;

            int dt_n = this.getInteger(newObj.AddDate);
            int dt_e = this.getInteger(extObj.AddDate);

            if (dt_n > dt_e)
            {
                b = true;
            }
            else if (dt_n == dt_e)
            {
                if (this.getInteger(newObj.AddTime) > this.getInteger(extObj.AddTime))
                    b = true;
            }

            return b;
            
        }

        /// <summary>
        /// Text that does not parse, such as an empty string, becomes 0, so a record with a bad
        /// date or time counts as oldest.
        /// </summary>
        private int getInteger(string data)
        {
            int i = 0;
            try
            {
                i = Convert.ToInt32(data);
            }
            catch
            {
            }

            return i;
        }

        /// <summary>
        /// Trailing spaces are removed from every value, so ProNo matching and the JSON returned to
        /// callers carry no padding. DBNull values become empty strings, and a missing column
        /// throws, which DockLocal reports as an input error.
        /// </summary>
        private DockLocalObject GetDockObject(DataRow dr)
        {
            DockLocalObject obj = new DockLocalObject();
            obj.Customer = dr["Customer"].ToString().TrimEnd();
            obj.TelNo = dr["TelNo"].ToString().TrimEnd();
            obj.Guid = dr["Guid"].ToString().TrimEnd();
            obj.Trm = dr["Trm"].ToString().TrimEnd();
            obj.User = dr["User"].ToString().TrimEnd();
            obj.Unit = dr["Unit"].ToString().TrimEnd();
            obj.Trip = dr["Trip"].ToString().TrimEnd();
            obj.Type = dr["Type"].ToString().TrimEnd();
            obj.Method = dr["Method"].ToString().TrimEnd();
            obj.ProNo = dr["ProNo"].ToString().TrimEnd();
            obj.DestTrm = dr["DestTrm"].ToString().TrimEnd();
            obj.Pcs = dr["Pcs"].ToString().TrimEnd();
            obj.Skid = dr["Skid"].ToString().TrimEnd();
            obj.Wt = dr["Wt"].ToString().TrimEnd();
            obj.Data = dr["Data"].ToString().TrimEnd();
            obj.AddDate = dr["AddDate"].ToString().TrimEnd();
            obj.AddTime = dr["AddTime"].ToString().TrimEnd();
            return obj;
        }

        /// <summary>
        /// Opens its own connection, which the using block closes on every path, including the
        /// early return after a failed open.
        /// </summary>
        public string SetDockPro(DockLocalObject obj)
        {
            string strResult = null;

            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    Log.WriteLog("Connection String: Driver={SQL Server};Server=dbserver.example;DATABASE=MinovioMobile");
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand insertOb = null;
                try
                {
                    // The stored date and time come from the server clock in local time. Any
                    // AddDate or AddTime sent by the caller is ignored, and these stamps are what
                    // GetDockPro's 48-hour window is measured against.
                    DateTime dT = DateTime.Now;
                    string strDate = dT.ToString("yyyyMMdd");
                    string strTime = dT.ToString("HHmmss");
                    // ODBC binds the ? placeholders by position, not by name, so the
                    // Parameters.Add calls must stay in the same order as the column list. User is
                    // bracketed because it is a reserved word in SQL Server.
                    insertOb = new OdbcCommand(
                        "INSERT INTO MinovioMobile.dbo.SaveDockLocal (Customer, TelNo, Guid, Trm, [User], Unit, Trip, Type, Method, ProNo, DestTrm, Pcs, Skid, Wt, Data, AddDate, AddTime)"
                       + " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", connection);

                    insertOb.Parameters.Add("@Customer", OdbcType.NChar, 20).Value = obj.Customer;
                    insertOb.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = obj.TelNo;
                    insertOb.Parameters.Add("@Guid", OdbcType.NChar, 32).Value = obj.Guid;
                    insertOb.Parameters.Add("@Trm", OdbcType.NChar, 5).Value = obj.Trm;
                    insertOb.Parameters.Add("@User", OdbcType.NChar, 16).Value = obj.User;
                    insertOb.Parameters.Add("@Unit", OdbcType.NChar, 16).Value = obj.Unit;
                    insertOb.Parameters.Add("@Trip", OdbcType.NChar, 3).Value = obj.Trip;
                    insertOb.Parameters.Add("@Type", OdbcType.NChar, 1).Value = obj.Type;
                    insertOb.Parameters.Add("@Method", OdbcType.NChar, 1).Value = obj.Method;
                    insertOb.Parameters.Add("@ProNo", OdbcType.NChar, 16).Value = obj.ProNo;
                    insertOb.Parameters.Add("@DestTrm", OdbcType.NChar, 5).Value = obj.DestTrm;
                    insertOb.Parameters.Add("@Pcs", OdbcType.NChar, 10).Value = obj.Pcs;
                    insertOb.Parameters.Add("@Skid", OdbcType.NChar, 10).Value = obj.Skid;
                    insertOb.Parameters.Add("@Wt", OdbcType.NChar, 16).Value = obj.Wt;
                    insertOb.Parameters.Add("@Data", OdbcType.NChar, 200).Value = obj.Data;
                    insertOb.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = strDate;
                    insertOb.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = strTime;
                    insertOb.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Insert failures are logged with the exception text, and the caller gets a
                    // fixed message.
                    Log.WriteLog("MinovioMobile Database Insert SaveDockMulti Pro Error: Driver={SQL Server};Server=dbserver.example;DATABASE=MinovioMobile");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    strResult = "Error: Insert Data into SaveDockMulti in MinovioMobile Database.";
                }
                finally
                {
                    if (insertOb != null)
                        insertOb.Dispose();
                }
            }
            return strResult;
        }
       
    }
}
