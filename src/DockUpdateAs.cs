/*
 * Builds SQL text for the cross-dock header, detail and exception tables and runs it over ODBC,
 * returning null on success or a message string on failure. Each public operation follows the same
 * order. A static builder assembles the statement with every value passed through SqlText, and
 * SqlLibraryCheck may swap the library name by customer. The text is then handed to DockSaveSql,
 * except for header updates and the existence checks, and SetData or DockLoadData executes it. The
 * connection string and customer id come from the BasicUserInfo given to the constructor, and the
 * static TEST flag keeps SetData from opening any connection.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace DockMLibrary
{
    /// <summary>
    /// AS400 Database Update the Data
    /// </summary>
    class DockUpdateAs
    {
        /// <summary>
        /// When true, SetData returns "test" without connecting. Because that value is non-null,
        /// every write method passes it back as if it were an error. The flag is static, so it
        /// applies to all instances at once.
        /// </summary>
        public static bool TEST = false;

        /// <summary>
        /// Set only by the one-argument constructor. Every method that reaches the database reads
        /// Conn_String from it, so those methods need an instance built with that constructor.
        /// </summary>
        BasicUserInfo userObj;

        /// <summary>
        /// The builders hard-code this library text, and SqlLibraryCheck swaps it for VTR_LAB or
        /// KID_LAB by customer. With all three set to the same text the swap leaves the SQL
        /// unchanged, so changing VTR_LAB or KID_LAB is what retargets that customer's statements.
        /// </summary>
        string CLK_LAB = "PRODCTLIBR";
        string VTR_LAB = "PRODCTLIBR";
        string KID_LAB = "PRODCTLIBR";

        /// <summary>
        /// Leaves userObj null, so SqlLibraryCheck returns text unchanged and the builders still
        /// work.
        /// </summary>
        public DockUpdateAs()
        { 
        }

        public DockUpdateAs(BasicUserInfo userInfo) 
        {
            userObj = userInfo;
        }

        /// <summary>
        /// Replaces every occurrence of CLK_LAB: with VTR_LAB for Cust_ID "20" and with KID_LAB for
        /// "39". Any other id, or a null userObj, returns the statement as given.
        /// </summary>
        private string SqlLibraryCheck(string sql)
        {
            string sqlV = sql;

            if (userObj != null)
            {
                if (userObj.Cust_ID == "20")
                {
                    sqlV = sql.Replace(CLK_LAB, VTR_LAB);
                }
                else if (userObj.Cust_ID == "39")
                {
                    sqlV = sql.Replace(CLK_LAB, KID_LAB);
                }
            }

            return sqlV;
        }

        /// <summary>
        /// The header statement goes straight to SetData. Unlike the detail and exception writes,
        /// it is not passed to DockSaveSql first.
        /// </summary>
        public string UpdateHeader(string cellno, DockHeaderObject obj)
        {
            string error = null;

            string sql = UpdateHeaderCheckSql(obj);
            sql = SqlLibraryCheck(sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string UpdateDetail(string cellno, DockDetailObject obj)
        {
            string error = null;

            string sql = UpdateDetailSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            // DockSaveSql receives the statement with code "D" before it runs, so that call
            // happens even when SetData then fails.
            dockSS.Save(cellno, obj.Crdctrl, "D", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string RemoveDetail(string cellno, DockDetailObject obj)
        {
            string error = null;

            string sql = RemoveDetailSql(obj);
            sql = SqlLibraryCheck(sql);
            // The second statement deletes CROSSDOCKE rows keyed by this detail's control and pro
            // numbers, so removing a detail also clears its exceptions.
            string sql2 = RemoveExceptionSql(obj);
            sql2 = SqlLibraryCheck(sql2);
            DockSaveSql dockSS = new DockSaveSql();
            dockSS.Save(cellno, obj.Crdctrl, "R", sql);
            dockSS.Save(cellno, obj.Crdctrl, "R", sql2);
            error = SetData(userObj.Conn_String, sql);
            // The exception delete runs only if the detail statement succeeded. Each SetData call
            // opens its own connection, so if the second call fails the first change stays applied
            // and the second message is returned.
            if (error == null)
            {
                error = SetData(userObj.Conn_String, sql2);
            }

            return error;
        }

        public string UpdateNewDetail(string cellno, DockDetailObject obj)
        {
            string error = null;

            string sql = UpdateNewDetailSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            // Uses code "A", the same code AddDetail passes for an insert.
            dockSS.Save(cellno, obj.Crdctrl, "A", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string UpdateExcept(string cellno, DockExceptObject obj)
        {
            string error = null;

            string sql = GetNewExceptSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            // Exception writes are keyed by Cdecrtl rather than a detail control number. Inserts
            // and updates both use code "E".
            dockSS.Save(cellno, obj.Cdecrtl, "E", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string UpdateExistExcept(string cellno, DockExceptObject obj)
        {
            string error = null;

            string sql = GetUpdateExceptSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            dockSS.Save(cellno, obj.Cdecrtl, "E", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string RemoveExistExcept(string cellno, DockExceptObject obj)
        {
            string error = null;

            string sql = GetRemoveExceptSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            // Uses code "R", the same code RemoveDetail passes for both of its statements.
            dockSS.Save(cellno, obj.Cdecrtl, "R", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        public string AddDetail(string cellno, DockDetailObject obj)
        {
            string error = null;

            string sql = AddDetailSql(obj);
            sql = SqlLibraryCheck(sql);
            DockSaveSql dockSS = new DockSaveSql();
            dockSS.Save(cellno, obj.Crdctrl, "A", sql);
            error = SetData(userObj.Conn_String, sql);

            return error;
        }

        /// <summary>
        /// Runs a SELECT for the detail row and hands back the rows in dt. The returned string
        /// comes from DockLoadData.GetData unchanged, and the caller decides from dt whether the
        /// row exists.
        /// </summary>
        public string CheckExistDetail(DockDetailObject obj, out DataTable dt)
        {
            string error = null;

            dt = null;

            string sql = ExistDetailSql(obj);
            sql = SqlLibraryCheck(sql);

            DockLoadData load = new DockLoadData();
            error = load.GetData(userObj.Conn_String, sql, out dt);

            return error;
        }

        public string CheckExistException(DockExceptObject obj, out DataTable dt)
        {
            string error = null;

            dt = null;

            string sql = ExistExceptionSql(obj);
            sql = SqlLibraryCheck(sql);

            DockLoadData load = new DockLoadData();
            error = load.GetData(userObj.Conn_String, sql, out dt);

            return error;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal: it's becomes
        /// it''s. A null value becomes the empty literal '', and non-string values go through
        /// ToString.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        public static string UpdateHeaderCheckSql(DockHeaderObject obj)
        {

            string sql;

            // A dock-in value of two or more characters selects the dock-in update. A null, empty
            // or one-character value selects the completion and dock-out update instead; for
            // example, Hdockin "A" takes the second branch. Both branches match the same four key
            // columns.
            if (obj.Hdockin != null && obj.Hdockin.Length > 1)
            {
                sql = "UPDATE PRODCTLIBR.CROSSDOCKH SET HDOCKIN='" + SqlText(obj.Hdockin) + "', HDOCKTM='" + SqlText(obj.Hdocktm) + "' WHERE CRHCTRL='" + SqlText(obj.Crhctrl) + "' AND PUHTRM='" + SqlText(obj.Puhtrm) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "' AND PUHTRP='" + SqlText(obj.Puhtrp) + "'";
            }
            else
            {
                // Writes back to the caller's object, so Chkcomp is "" afterwards even if the
                // update later fails.
                if (obj.Chkcomp == null)
                    obj.Chkcomp = "";
                sql = "UPDATE PRODCTLIBR.CROSSDOCKH SET CHKCOMP='" + SqlText(obj.Chkcomp) + "', HDOCKOUT='" + SqlText(obj.Hdockout) + "', HDOCKOUTT='" + SqlText(obj.Hdockoutt) + "' WHERE CRHCTRL='" + SqlText(obj.Crhctrl) + "' AND PUHTRM='" + SqlText(obj.Puhtrm) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "' AND PUHTRP='" + SqlText(obj.Puhtrp) + "'";
            }

            return sql;
        }

        public static string UpdateDetailSql(DockDetailObject obj)
        {

            // A null or empty date and time are stored as "0" on the caller's object. This is the
            // same value RemoveDetailSql writes when it clears a row.
            if (string.IsNullOrEmpty(obj.Crddate))
                obj.Crddate = "0";
            if (string.IsNullOrEmpty(obj.Crdtime))
                obj.Crdtime = "0";

            // Crduser must be non-null, because Length is read before any null handling.
            string user = obj.Crduser;
            // Users longer than 10 characters are cut to their first 10 before ReplaceSpecial
            // runs. For example, "warehouse01" becomes "warehouse0".
            if (user.Length > 10)
            {
                user = user.Substring(0, 10);
            }
            // Truncation comes first, so a listed symbol beyond the tenth character no longer
            // triggers the "999" replacement. For example, "warehouse0#" is cut to "warehouse0"
            // and kept.
            user = ReplaceSpecial(user);

            // Only the user, date, time and device columns change. The row is found by control
            // number, PHPRO# and PUHPUU.
            string sql = "UPDATE PRODCTLIBR.CROSSDOCKD SET CRDUSER='" + SqlText(user) + "', CRDDATE='" + SqlText(obj.Crddate) + "', CRDTIME='" + SqlText(obj.Crdtime) + "', CRDEVICE='" + SqlText(obj.Crdevice) + "' WHERE CRDCTRL='" + SqlText(obj.Crdctrl) + "' AND PHPRO#='" + SqlText(obj.PhproNo) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "'";

            return sql;
        }

        public static string RemoveDetailSql(DockDetailObject obj)
        {

            // By default the row is kept, and its user and device are reset to blank and its date
            // and time to "0".
            string sql = "UPDATE PRODCTLIBR.CROSSDOCKD SET CRDUSER='', CRDDATE='0', CRDTIME='0', CRDEVICE='' WHERE CRDCTRL='" + SqlText(obj.Crdctrl) + "' AND PHPRO#='" + SqlText(obj.PhproNo) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "'";
            // Only a detail whose type is exactly "L" is deleted outright. The comparison is
            // case-sensitive, so "l" or null keeps the reset update.
            if (obj.Crdtype == "L")
            {
                sql = "DELETE FROM PRODCTLIBR.CROSSDOCKD WHERE CRDCTRL='" + SqlText(obj.Crdctrl) + "' AND PHPRO#='" + SqlText(obj.PhproNo) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "'";
            }

            return sql;
        }

        public static string UpdateNewDetailSql(DockDetailObject obj)
        {

            // Same user preparation as UpdateDetailSql: cut to ten characters, then collapsed to
            // "999" if a listed symbol remains.
            string user = obj.Crduser;
            if (user.Length > 10)
            {
                user = user.Substring(0, 10);
            }
            user = ReplaceSpecial(user);

            if (string.IsNullOrEmpty(obj.Crddate))
                obj.Crddate = "0";
            if (string.IsNullOrEmpty(obj.Crdtime))
                obj.Crdtime = "0";

            // Besides the fields UpdateDetailSql sets, this also rewrites OPTNDR, PHTPCS, PHTWGT
            // and CRDTYPE on the row matched by the same three keys.
            string sql = "UPDATE PRODCTLIBR.CROSSDOCKD SET OPTNDR='" + SqlText(obj.Optndr) + "', PHTPCS='" + SqlText(obj.Phtpcs) + "', PHTWGT='" + SqlText(obj.Phtwgt) + "', CRDTYPE='" + SqlText(obj.Crdtype) + "', CRDUSER='" + SqlText(user) + "', CRDDATE='" + SqlText(obj.Crddate) + "', CRDTIME='" + SqlText(obj.Crdtime) + "', CRDEVICE='" + SqlText(obj.Crdevice) + "' WHERE CRDCTRL='" + SqlText(obj.Crdctrl) + "' AND PHPRO#='" + SqlText(obj.PhproNo) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "'";

            return sql;
        }

        public static string GetNewExceptSql(DockExceptObject obj)
        {

            // Cdeuser must be non-null. Unlike the detail update builders, Cdedate and Cdetime get
            // no "0" default, so a null value is inserted as ''.
            string user = obj.Cdeuser;
            if (user.Length > 10)
            {
                user = user.Substring(0, 10);
            }
            user = ReplaceSpecial(user);

            string sql = "INSERT INTO PRODCTLIBR.CROSSDOCKE (CDECRTL,CDEPRO,CDEUNIT,CDELOD,CDEXCOD,CDESKID,CDEPCS,CDEWGT,CDEUSER,CDEDATE,CDETIME,CDEVICE) VALUES ('" + SqlText(obj.Cdecrtl) + "','" + SqlText(obj.Cdepro) + "','" + SqlText(obj.Cdeunit) + "','" + SqlText(obj.Cdelod) + "','" + SqlText(obj.Cdexcod) + "','" + SqlText(obj.Cdeskid) + "','" + SqlText(obj.Cdepcs) + "','" + SqlText(obj.Cdewgt) + "','" + SqlText(user) + "','" + SqlText(obj.Cdedate) + "','" + SqlText(obj.Cdetime) + "','" + SqlText(obj.Cdevice) + "')";

            return sql;
        }

        public static string GetUpdateExceptSql(DockExceptObject obj)
        {

            string user = obj.Cdeuser;
            if (user.Length > 10)
            {
                user = user.Substring(0, 10);
            }
            user = ReplaceSpecial(user);

            // CDECRTL and CDEPRO identify the row and are left out of the SET list, so this
            // statement cannot move an exception to another control or pro number.
            string sql = "UPDATE PRODCTLIBR.CROSSDOCKE SET CDEUNIT='" + SqlText(obj.Cdeunit) + "', CDELOD='" + SqlText(obj.Cdelod) + "', CDEXCOD='" + SqlText(obj.Cdexcod) + "', CDESKID='" + SqlText(obj.Cdeskid) + "', CDEPCS='" + SqlText(obj.Cdepcs) + "', CDEWGT='" + SqlText(obj.Cdewgt) + "', CDEUSER='" + SqlText(user) + "', CDEDATE='" + SqlText(obj.Cdedate) + "', CDETIME='" + SqlText(obj.Cdetime) + "', CDEVICE='" + SqlText(obj.Cdevice) + "' WHERE CDECRTL='" + SqlText(obj.Cdecrtl) + "' AND CDEPRO='" + SqlText(obj.Cdepro) + "'";

            return sql;
        }

        public static string GetRemoveExceptSql(DockExceptObject obj)
        {

            string sql = "DELETE FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL='" + SqlText(obj.Cdecrtl) + "' AND CDEPRO='" + SqlText(obj.Cdepro) + "'";

            return sql;
        }

        public static string RemoveExceptionSql(DockDetailObject obj)
        {

            // Takes a detail object and maps Crdctrl to CDECRTL and PhproNo to CDEPRO. It
            // therefore deletes every exception row for that control and pro pair.
            string sql = "DELETE FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL='" + SqlText(obj.Crdctrl) + "' AND CDEPRO='" + SqlText(obj.PhproNo) + "'";

            return sql;
        }

        public static string AddDetailSql(DockDetailObject obj)
        {

            // Inserts a full detail row. Crddate and Crdtime are not defaulted here, so null
            // values are inserted as ''.
            string user = obj.Crduser;
            if (user.Length > 10)
            {
                user = user.Substring(0, 10);
            }
            user = ReplaceSpecial(user);

            string sql = "INSERT INTO PRODCTLIBR.CROSSDOCKD (CRDCTRL,PUHTRM,CDDTRM,PUHPUU,PUHTRP,PUHDAT,PHPRO#,OPTNDR,PHTPCS,PHTWGT,CRDTYPE,CRDUSER,CRDDATE,CRDTIME,CRDEVICE) VALUES ('" + SqlText(obj.Crdctrl) + "','" + SqlText(obj.Puhtrm) + "','" + SqlText(obj.Cddtrm) + "','" + SqlText(obj.Puhpuu) + "','" + SqlText(obj.Puhtrp) + "','" + SqlText(obj.Puhdat) + "','" + SqlText(obj.PhproNo) + "','" + SqlText(obj.Optndr) + "','" + SqlText(obj.Phtpcs) + "','" + SqlText(obj.Phtwgt) + "','" + SqlText(obj.Crdtype) + "','" + SqlText(user) + "','" + SqlText(obj.Crddate) + "','" + SqlText(obj.Crdtime) + "','" + SqlText(obj.Crdevice) + "')";


            return sql;
        }

        public string ExistDetailSql(DockDetailObject obj)
        {

            // Matches on PUHTRP as well as the three keys the detail updates use, so a row that
            // differs only in PUHTRP is not returned.
            string sql = "SELECT * FROM PRODCTLIBR.CROSSDOCKD WHERE CRDCTRL='" + SqlText(obj.Crdctrl) + "' AND PHPRO#='" + SqlText(obj.PhproNo) + "' AND PUHPUU='" + SqlText(obj.Puhpuu) + "' AND PUHTRP='" + SqlText(obj.Puhtrp) + "'";

            return sql;
        }

        public string ExistExceptionSql(DockExceptObject obj)
        {

            string sql = "SELECT * FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL='" + SqlText(obj.Cdecrtl) + "' AND CDEPRO='" + SqlText(obj.Cdepro) + "'";

            return sql;
        }

        /// <summary>
        /// Opens a new connection per call and runs the statement without reading results. It
        /// returns null on success and a fixed connection message if Open throws. If execution
        /// throws, it logs the SQL and the driver message and returns a fixed operation message.
        /// </summary>
        public string SetData(string connString, string sql)
        {

            if (TEST) return "test";

            string error = null;

            using (OdbcConnection dbConn = new OdbcConnection(connString))
            {

                try
                {
                   dbConn.Open();
                }
                catch (Exception e1)
                {
                    error = e1.Message;
                    Log.WriteLog("AS400 Database Connection Error.");
                    // The caller receives this fixed text, not the driver's message.
                    return "AS400 Database Connection Error.";
                }



                OdbcCommand command = null;
                try
                {
                    command = new OdbcCommand(sql, dbConn);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("AS400 Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    error = "Error for AS400 Database Set Data Operation.";
                }
                finally
                {
                    // The using block closes the connection, and this disposes the command whether
                    // or not execution threw.
                    if (command != null) command.Dispose();
                }
            }

            return error;

        }

        /// <summary>
        /// Returns the input unchanged unless a character is one of the ten listed symbols, in
        /// which case the whole value becomes "999". For example, "dock#1" gives "999" and "dock1"
        /// gives "dock1". An empty input skips the loop and is returned as is.
        /// </summary>
        private static string ReplaceSpecial(string input)
        {
            string[] chars = { "!", "@", "#", "$", "%", "^", "&", "*", "(", ")" };

            string output = input;
            for(int i = 0; i < input.Length; i++)
            {
                string inChar = input.Substring(i, 1);
                // LINQ Contains with a null comparer uses default string equality, so each
                // one-character substring is compared exactly. The first match ends the loop.
                if ( chars.Contains(inChar, null) ) 
                {
                    output = "999";
                    break;
                }
            }

            return output;
        }
    }
}
