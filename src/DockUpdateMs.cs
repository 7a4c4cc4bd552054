/*
 * Inserts one audit-style row per call into one of three tables on the configured ODBC connection:
 * SaveDockSqlPro, SaveDockMulti or DataDockMulti. All three methods share one pattern. Each opens
 * a fresh connection from ConfigData.MOBIL_CON and binds the caller's values plus the local date
 * and time as positional parameters. It then executes the insert and returns null on success or a
 * fixed message on failure. Nothing is shared between calls apart from the connection string.
 */
using System;
using System.Data.Odbc;

namespace DockMLibrary
{
    /// <summary>
    /// Database Update for microsoft sql server
    /// </summary>
    class DockUpdateMs
    {

        /// <summary>
        /// Read from ConfigData on every access rather than cached here.
        /// </summary>
        private static string connstrm { get { return ConfigData.MOBIL_CON; } }

        /// <summary>
        /// Returns null when the row is inserted. A failed Open returns the connection message,
        /// while a failed insert is logged with the driver message and returns different fixed
        /// text, so callers can tell the two cases apart.
        /// </summary>
        public static string SaveDockSqlPro(string cellno, string ctrl, string prono, string method, string type, string data)
        {
            string error = null;

            using (OdbcConnection dbConn = new OdbcConnection(connstrm))
            {

                try
                {
                    dbConn.Open();
                }
                catch (Exception e1)
                {
                    error = e1.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    // Only this fixed text is logged and returned; the driver message is not.
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    // AddDate and AddTime come from one DateTime.Now reading in local time, so
                    // they always describe the same instant. yyyyMMdd gives eight digits and
                    // HHmmss six, matching the parameter sizes; for example, 2:05:09 pm becomes
                    // "140509".
                    DateTime dt = DateTime.Now;
                    string date_s = dt.ToString("yyyyMMdd");
                    string time_s = dt.ToString("HHmmss");
                    // ODBC binds ? placeholders by position, not by the @ names. The
                    // Parameters.Add calls must therefore stay in the same order as the column
                    // list.
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveDockSqlPro (TelNo, CtrlNo, ProNo, Method, DataType, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?, ?, ?)", dbConn);
             
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = cellno;
                    command.Parameters.Add("@CtrlNo", OdbcType.NChar, 8).Value = ctrl;
                    command.Parameters.Add("@ProNo", OdbcType.NChar, 10).Value = prono;
                    command.Parameters.Add("@Method", OdbcType.NChar, 30).Value = method;
                    command.Parameters.Add("@DataType", OdbcType.NChar, 1).Value = type;
                    // Data is declared at 400 characters here, against 500 in the two multi
                    // methods.
                    command.Parameters.Add("@Data", OdbcType.NChar, 400).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = date_s;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = time_s;

                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Only the driver message is logged here. Neither the bound values nor the SQL
                    // text are written out.
                    Log.WriteLog("FRIMS Database Save Dock SQL Pro Error.");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    error = "Error for saving dock sql into FRIMS Database.";
                }
                finally
                {
                    if (command != null) command.Dispose();
                }
            }

            return error;
        }

        /// <summary>
        /// Same pattern as SaveDockSqlPro, but it adds a Customer column of 20 characters, allows
        /// 500 characters of data and has no DataType. The "customer" parameter is bound to
        /// Customer.
        /// </summary>
        public static string SaveDockMultiPro(string customer, string cellno, string ctrl, string prono, string method, string data)
        {
            string error = null;

            using (OdbcConnection dbConn = new OdbcConnection(connstrm))
            {

                try
                {
                    dbConn.Open();
                }
                catch (Exception e1)
                {
                    error = e1.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string date_s = dt.ToString("yyyyMMdd");
                    string time_s = dt.ToString("HHmmss");
                    // The same positional rule applies, so Customer must come first both in the
                    // column list and in the Add calls.
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveDockMulti (Customer, TelNo, CtrlNo, ProNo, Method, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?, ?, ?)", dbConn);

                    command.Parameters.Add("@Customer", OdbcType.NChar, 20).Value = customer;
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = cellno;
                    command.Parameters.Add("@CtrlNo", OdbcType.NChar, 8).Value = ctrl;
                    command.Parameters.Add("@ProNo", OdbcType.NChar, 10).Value = prono;
                    command.Parameters.Add("@Method", OdbcType.NChar, 30).Value = method;
                    command.Parameters.Add("@Data", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = date_s;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = time_s;

                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The log and returned texts name SaveDockMulti, which separates this failure
                    // from DataDockMultiPro's in the log and for the caller.
                    Log.WriteLog("MinovioMobile Database Insert SaveDockMulti Pro Error.");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    error = "Error: Insert Data into SaveDockMulti in MinovioMobile Database.";
                }
                finally
                {
                    if (command != null) command.Dispose();
                }
            }

            return error;
        }

        /// <summary>
        /// Identical to SaveDockMultiPro in parameters, sizes and order. Only the target table and
        /// the failure messages differ, so a size or column change has to be made in each method
        /// separately.
        /// </summary>
        public static string DataDockMultiPro(string customer, string cellno, string ctrl, string prono, string method, string data)
        {
            string error = null;

            using (OdbcConnection dbConn = new OdbcConnection(connstrm))
            {

                try
                {
                    dbConn.Open();
                }
                catch (Exception e1)
                {
                    error = e1.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string date_s = dt.ToString("yyyyMMdd");
                    string time_s = dt.ToString("HHmmss");
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.DataDockMulti (Customer, TelNo, CtrlNo, ProNo, Method, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?, ?, ?)", dbConn);

                    command.Parameters.Add("@Customer", OdbcType.NChar, 20).Value = customer;
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = cellno;
                    command.Parameters.Add("@CtrlNo", OdbcType.NChar, 8).Value = ctrl;
                    command.Parameters.Add("@ProNo", OdbcType.NChar, 10).Value = prono;
                    command.Parameters.Add("@Method", OdbcType.NChar, 30).Value = method;
                    command.Parameters.Add("@Data", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = date_s;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = time_s;

                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // These messages name DataDockMulti, while the connection failure above uses
                    // the same text as the other two methods.
                    Log.WriteLog("MinovioMobile Database Insert DataDockMulti Pro Error.");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    error = "Error: Insert Data into DataDockMulti in MinovioMobile Database.";
                }
                finally
                {
                    if (command != null) command.Dispose();
                }
            }

            return error;
        }

    }
}
