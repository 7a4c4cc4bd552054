/*
 * Looks up phone-registered assets and cross-dock records over ODBC, and records mobile dock
 * activity in separate tables. ConfigData.GetConfigData reads a .dll.config file that sits beside
 * the library, through Config. It decodes the values with Encryption and stores three connection
 * strings in static fields. It must run before any query, because DataProMs, DockLoadData and the
 * save classes read those fields on every call. DataProMs serves FRIMS_CON lookups and MOBIL_CON
 * inserts, while DockLoadData builds SQL for AS400_CON and turns rows into strings through
 * DataPro; most methods return an error message, with null meaning success.
 */
namespace DockMLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Odbc;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Filled from the first row of DataProMs.GetUserInfoNew by the GetUserInfo overload that has
    /// an out BasicUserInfo. The text columns other than the three IDs are right-trimmed there.
    /// Conn_String and Cust_Cd_Mode stay null when reading their column throws.
    /// </summary>
    public class BasicUserInfo
    {
        public string Asset_ID;
        public string Dept_ID;
        public string Cust_ID;
        public string Asset_AppName;
        public string Asset_Phone;
        public string Conn_String;
        public string Cust_Cd_Mode;
    }

    /// <summary>
    /// Reads values from the configuration that GetConfiguration opens. Both lookups return the
    /// exception text in place of a value, so a missing key never throws to the caller.
    /// </summary>
    internal class Config
    {
        /// <summary>
        /// Indexing a name that is not present gives null, and .ConnectionString then throws. So a
        /// missing or misspelled name comes back as the exception message in place of the value,
        /// and ConfigData passes that text on to decoding unchanged.
        /// </summary>
        public string GetConnectionStrings(System.Configuration.Configuration cfg, string name)
        {
            string str;
            try
            {
                str = cfg.ConnectionStrings.ConnectionStrings[name].ConnectionString;
            }
            catch (Exception exception)
            {
                str = exception.Message;
            }
            return str;
        }

        /// <summary>
        /// Uses the same fallback as GetConnectionStrings: a missing key makes Settings[name] null,
        /// and the exception message comes back as if it were the setting's value.
        /// </summary>
        public string GetAppSettings(System.Configuration.Configuration cfg, string name)
        {
            string str;
            try
            {
                str = cfg.AppSettings.Settings[name].Value;
            }
            catch (Exception exception)
            {
                str = exception.Message;
            }
            return str;
        }

        /// <summary>
        /// Opens a file named after the calling assembly and placed beside it, so the settings
        /// belong to this library rather than to the host process's own config. For example, an
        /// assembly named Lib loaded from C:\app\bin maps to C:\app\bin\Lib.dll.config.
        /// GetCallingAssembly refers to whoever called GetConfiguration, which for
        /// ConfigData.GetConfigData is this same assembly.
        /// </summary>
        public System.Configuration.Configuration GetConfiguration()
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            // CodeBase is a file URI, and going through Uri.LocalPath turns it into a plain local
            // path before the directory is taken.
            Uri uri = new Uri(callingAssembly.CodeBase);
            System.Configuration.ExeConfigurationFileMap map = new System.Configuration.ExeConfigurationFileMap();
            map.ExeConfigFilename = Path.Combine(Path.GetDirectoryName(uri.LocalPath), callingAssembly.GetName().Name + ".dll.config");
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Returns the directory of the calling assembly. GetDirectoryName is applied to the raw
        /// CodeBase URI, and the Replace strips the "file:\" prefix that is left behind, giving a
        /// plain directory path.
        /// </summary>
        public string GetProPath()
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            string str = Path.GetDirectoryName(callingAssembly.CodeBase);
            return str.Replace("file:\\", "");
        }
    }

    /// <summary>
    /// Holds the three decoded connection strings for the whole process. They are static, so one
    /// GetConfigData call serves every later query, and a second call replaces them.
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Used by DockSaveError, DockSaveSql and DockSaveUpdate for their inserts. Null until
        /// GetConfigData gets past its assignment.
        /// </summary>
        public static string MOBIL_CON;
        /// <summary>
        /// Used by DataProMs.GetUserInfo and GetUserInfoNew.
        /// </summary>
        public static string FRIMS_CON;
        /// <summary>
        /// Used by every query in DockLoadData.
        /// </summary>
        public static string AS400_CON;

        /// <summary>
        /// Returns "OK" when every value was read and decoded, otherwise the message of the first
        /// exception thrown. The fields are assigned one after another, so a failure while building
        /// the FRIMS string leaves MOBIL_CON set and the other two as they were before.
        /// </summary>
        public static string GetConfigData()
        {
            string str = "OK";
            try
            {
                Config config = new Config();
                System.Configuration.Configuration cfg = config.GetConfiguration();
                // A missing entry does not throw here. Its exception text comes back and is handed
                // to DeMixData as if it were stored data.
                string minovioCon = config.GetConnectionStrings(cfg, "MINOVIO");
                string frimsCon = config.GetConnectionStrings(cfg, "FRIMS");
                string as400Con = config.GetConnectionStrings(cfg, "AS402");
                string minovioUser = config.GetAppSettings(cfg, "CUSER");
                string minovioPswd = config.GetAppSettings(cfg, "CPSWD");
                string frimsUser = config.GetAppSettings(cfg, "FUSER");
                string frimsPswd = config.GetAppSettings(cfg, "FPSWD");
                string as400User = config.GetAppSettings(cfg, "AUSER");
                string as400Pswd = config.GetAppSettings(cfg, "APSWD");
                Encryption encryption = new Encryption();
                // Each connection string is the decoded base string, then ";", the decoded user
                // value, ";" and the decoded password value. The result goes straight to
                // OdbcConnection, so the joined pieces have to form valid connection-string
                // entries. The StringBuilder capacity is only a starting size; the builder grows
                // as text is appended.
                StringBuilder minovioBuilder = new StringBuilder(6);
                minovioBuilder.Append(encryption.DeMixData(minovioCon));
                minovioBuilder.Append(";");
                minovioBuilder.Append(encryption.Dedata(minovioUser));
                minovioBuilder.Append(";");
                minovioBuilder.Append(encryption.Dedata(minovioPswd));
                MOBIL_CON = minovioBuilder.ToString();
                StringBuilder frimsBuilder = new StringBuilder(5);
                frimsBuilder.Append(encryption.DeMixData(frimsCon));
                frimsBuilder.Append(";");
                frimsBuilder.Append(encryption.Dedata(frimsUser));
                frimsBuilder.Append(";");
                frimsBuilder.Append(encryption.Dedata(frimsPswd));
                FRIMS_CON = frimsBuilder.ToString();
                StringBuilder as400Builder = new StringBuilder(5);
                as400Builder.Append(encryption.DeMixData(as400Con));
                as400Builder.Append(";");
                as400Builder.Append(encryption.Dedata(as400User));
                as400Builder.Append(";");
                as400Builder.Append(encryption.Dedata(as400Pswd));
                AS400_CON = as400Builder.ToString();
            }
            catch (Exception exception)
            {
                str = exception.Message;
            }
            return str;
        }
    }

    /// <summary>
    /// Runs queries against FRIMS_CON and inserts into MOBIL_CON. Each method opens and disposes
    /// its own OdbcConnection, so no connection is shared between calls or threads.
    /// </summary>
    internal class DataProMs
    {
        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal: it's becomes
        /// it''s. Null stays null, and concatenating null into the SQL gives an empty literal ''.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks up an asset by phone number in both its 10- and 11-character forms, with and
        /// without a leading 1. "0123456789" searches for itself and "10123456789", and
        /// "10123456789" searches for "0123456789" and itself. Any other length searches for the
        /// input twice. A null cellno throws at Length before any query runs.
        /// </summary>
        public string GetUserInfo(string cellno, out DataTable dt)
        {
            string errorMessage = null;
            dt = null;
            string phone10 = cellno;
            string phone11 = cellno;
            if (cellno.Length == 10)
            {
                phone11 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                // Drops the first character whatever it is, not only a leading 1.
                phone10 = cellno.Substring(1);
            }
            // Both forms are joined with OR, so a row stored in either form matches.
            string sql = "SELECT * FROM Brims.dbo.Asset WHERE Asset_Phone='" + Quote(phone10) + "' OR Asset_Phone='" + Quote(phone11) + "'";
            errorMessage = this.GetData(ConfigData.FRIMS_CON, sql, out dt);
            return errorMessage;
        }

        /// <summary>
        /// Fills dt with every row of the query and returns null on success. A failed Open returns
        /// a fixed connection message with dt still null. A failed query logs the SQL and the error
        /// and returns a fixed message. If Load throws partway, dt already holds a new and possibly
        /// incomplete table, so callers should check the message before using the table.
        /// </summary>
        public string GetData(string connString, string sql, out DataTable dt)
        {
            string errorMessage = null;
            dt = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                OdbcDataReader reader;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS-DATA Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                reader = null;
                try
                {
                    command = new OdbcCommand(sql, conn);
                    reader = command.ExecuteReader();
                    dt = new DataTable();
                    dt.Load(reader);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FRIMS Database Get Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    // The reader is closed before the command is disposed, and both happen before
                    // the using block disposes the connection.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Runs a caller-built statement that returns no rows. The affected-row count is discarded,
        /// so a statement that matches nothing still returns null.
        /// </summary>
        public string SetData(string connString, string sql)
        {
            string errorMessage = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                try
                {
                    command = new OdbcCommand(sql, conn);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FRIMS Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Asks the NewBatchNo stored procedure for a batch number, passing the current local time
        /// as text. batch stays 0 on any failure, so a result of 0 also marks a failed call.
        /// </summary>
        public string GetBatchNo(string connString, out int batch)
        {
            string errorMessage = null;
            batch = 0;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                // This uses the ODBC call escape. The two ? markers bind to Parameters by
                // position, not by the @ names, so the order of the Add calls below must match the
                // procedure's parameter order.
                string sql = "{call NewBatchNo(?,?)}";
                try
                {
                    command = new OdbcCommand(sql, conn);
                    // The stamp is 17 characters in yyyyMMdd HH:mm:ss form, with a 24-hour clock.
                    string dateTime = DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
                    command.Parameters.Add(new OdbcParameter("@pDateStamp", dateTime));
                    OdbcParameter item = new OdbcParameter();
                    item.ParameterName = "@pBatchNo";
                    item.OdbcType = OdbcType.Int;
                    item.Size = 32;
                    // Marked as Output so that after ExecuteNonQuery the driver writes the
                    // procedure's value back into item.Value. The initial 0 is only a placeholder.
                    item.Direction = ParameterDirection.Output;
                    item.Value = 0;
                    command.Parameters.Add(item);
                    command.ExecuteNonQuery();
                    // If the procedure leaves the output as DBNull, Convert.ToInt32 throws. The
                    // catch below then logs it, and batch stays 0.
                    batch = Convert.ToInt32(item.Value);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FRIMS Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Inserts one row into SaveDockSql with the phone, the control number, a one-character
        /// type, the data text and the current local date and time. Values go in as parameters, so
        /// quotes in data need no doubling. DockSaveSql calls this on its own thread and ignores
        /// the result, so failures there only reach the log.
        /// </summary>
        public string SaveDockSql(string connString, string cellno, string ctrl, string type, string data)
        {
            string errorMessage = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                try
                {
                    // Date and time come from one DateTime.Now read, so the two columns cannot
                    // straddle midnight. 14:05:09 becomes AddTime "140509", and AddDate is always
                    // 8 characters, matching the NChar sizes below.
                    DateTime now = DateTime.Now;
                    string addDate = now.ToString("yyyyMMdd");
                    string addTime = now.ToString("HHmmss");
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveDockSql (TelNo, CtrlNo, DataType, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?)", conn);
                    // Parameters bind to the ? markers in order, so these Add calls follow the
                    // column list of the INSERT.
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = cellno;
                    command.Parameters.Add("@CtrlNo", OdbcType.NChar, 8).Value = ctrl;
                    command.Parameters.Add("@DataType", OdbcType.NChar, 1).Value = type;
                    command.Parameters.Add("@Data", OdbcType.NChar, 400).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FRIMS Database Set Operation Error.");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Performs the same insert as SaveDockSql, but into SaveDockErr, and its failure log
        /// leaves out the SQL text. DockSaveError calls it.
        /// </summary>
        public string SaveDockErr(string connString, string cellno, string ctrl, string type, string data)
        {
            string errorMessage = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                try
                {
                    DateTime now = DateTime.Now;
                    string addDate = now.ToString("yyyyMMdd");
                    string addTime = now.ToString("HHmmss");
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveDockErr (TelNo, CtrlNo, DataType, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?)", conn);
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = cellno;
                    command.Parameters.Add("@CtrlNo", OdbcType.NChar, 8).Value = ctrl;
                    command.Parameters.Add("@DataType", OdbcType.NChar, 1).Value = type;
                    command.Parameters.Add("@Data", OdbcType.NChar, 400).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Turns the first matching row of GetUserInfoNew into a BasicUserInfo. When no row
        /// matches, it returns null and leaves bUserInfo null, so callers must test bUserInfo as
        /// well as the message. When several assets share the phone, only the first row returned is
        /// used.
        /// </summary>
        public string GetUserInfo(string cellno, out BasicUserInfo bUserInfo)
        {
            string errorMessage = null;
            bUserInfo = null;
            DataTable table = null;
            errorMessage = this.GetUserInfoNew(cellno, out table);
            if (errorMessage == null)
            {
                if ((table != null) && (table.Rows.Count > 0))
                {
                    DataRow row = table.Rows[0];
                    bUserInfo = new BasicUserInfo();
                    // DBNull values from the LEFT JOINs become empty strings through ToString, not
                    // null.
                    bUserInfo.Asset_ID = row["Asset_ID"].ToString();
                    bUserInfo.Dept_ID = row["Dept_ID"].ToString();
                    bUserInfo.Cust_ID = row["Cust_ID"].ToString();
                    bUserInfo.Asset_AppName = row["Asset_AppName"].ToString().TrimEnd();
                    bUserInfo.Asset_Phone = row["Asset_Phone"].ToString().TrimEnd();
                    // Reading a column that is not in the table throws ArgumentException. It is
                    // caught, so the partly filled object is still returned, but errorMessage is
                    // then non-null even though bUserInfo is set.
                    try
                    {
                        if (row["Cust_As_Cstr"] != null)
                        {
                            bUserInfo.Conn_String = row["Cust_As_Cstr"].ToString().TrimEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.Message;
                    }
                    try
                    {
                        if (row["Cust_Cd_Mode"] != null)
                        {
                            bUserInfo.Cust_Cd_Mode = row["Cust_Cd_Mode"].ToString().TrimEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.Message;
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Handles the phone number the same way as GetUserInfo, but joins Asset to Department and
        /// Customer. The LEFT JOINs keep an asset whose department or customer row is missing, with
        /// those columns as DBNull.
        /// </summary>
        public string GetUserInfoNew(string cellno, out DataTable dt)
        {
            string errorMessage = null;
            dt = null;
            string phone10 = cellno;
            string phone11 = cellno;
            if (cellno.Length == 10)
            {
                phone11 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                phone10 = cellno.Substring(1);
            }
            // GetUserInfo reads Cust_As_Cstr and Cust_Cd_Mode by name, so renaming them in this
            // SELECT breaks their mapping to Conn_String and Cust_Cd_Mode.
            string sql = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Phone, C.Cust_As_Cstr,C.Cust_Cd_Mode FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID LEFT JOIN Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID WHERE A.Asset_Phone='" + Quote(phone10) + "' OR A.Asset_Phone='" + Quote(phone11) + "'";
            errorMessage = this.GetData(ConfigData.FRIMS_CON, sql, out dt);
            return errorMessage;
        }
    }

    /// <summary>
    /// One detail line. The field names follow the columns selected by DockLoadData.GetDetailSql,
    /// with PHPRO# as PhproNo, and DataPro fills and serializes it.
    /// </summary>
    public class DockDetailObject
    {
        public string Crdctrl;
        public string Puhtrm;
        public string Cddtrm;
        public string Puhpuu;
        public string Puhtrp;
        public string Puhdat;
        public string PhproNo;
        public string Optndr;
        public string Phtpcs;
        public string Phtwgt;
        public string Crdtype;
        public string Crduser;
        public string Crddate;
        public string Crdtime;
        public string Crdevice;
        public string Cdexcod;
    }

    /// <summary>
    /// Holds the three columns, CRCTRL, CRUNIT and CRDES, that the door queries select.
    /// </summary>
    internal class DockDoorObject
    {
        public string Crctrl;
        public string Crunit;
        public string Crdes;
    }

    /// <summary>
    /// The field names follow columns of the CROSSDOCKE table, which DockLoadData.GetExcept reads.
    /// </summary>
    public class DockExceptObject
    {
        public string Cdecrtl;
        public string Cdepro;
        public string Cdeunit;
        public string Cdelod;
        public string Cdexcod;
        public string Cdeskid;
        public string Cdepcs;
        public string Cdewgt;
        public string Cdeuser;
        public string Cdedate;
        public string Cdetime;
        public string Cdevice;
    }

    /// <summary>
    /// The field names follow columns of CROSSDOCKH. Crdes is not one of them; GetLoadHeader sets
    /// it from its destrm argument before serializing.
    /// </summary>
    public class DockHeaderObject
    {
        public string Crhctrl;
        public string Puhtrm;
        public string Puhpuu;
        public string Puhtrp;
        public string Puhdat;
        public string Puhdrv;
        public string Pudate;
        public string Optime;
        public string Totshp;
        public string Opdoor;
        public string Totpcs;
        public string Totwht;
        public string Totskd;
        public string Loadflag;
        public string Chkcomp;
        public string Hdockin;
        public string Hdocktm;
        public string Hdockout;
        public string Hdockoutt;
        public string Crdes;

        /// <summary>
        /// Starts Crdes as an empty string so that it begins non-null.
        /// </summary>
        public DockHeaderObject()
        {
            this.Crdes = "";
        }
    }

    /// <summary>
    /// Builds SQL for AS400_CON, runs it through GetData and converts rows with DataPro. Header,
    /// door and exception lookups return a message on failure or when nothing matches. Detail
    /// lookups return null outData with no message when nothing matches.
    /// </summary>
    internal class DockLoadData
    {
        /// <summary>
        /// Does the same quote doubling as DataProMs.Quote; every value placed in the SQL text
        /// below goes through it.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks up the load header (LOADFLAG 'L') by control number and unit, takes the first row
        /// and returns it as text from DataPro.GetHeaderString. Any database error is replaced by a
        /// fixed message, and no matching row gives "Unit # is not existing in system.".
        /// </summary>
        public string GetLoadHeader(string cellno, string ctrl, string unit, string destrm, out string data)
        {
            string errorMessage = null;
            data = null;
            string sql = this.GetLoadHeaderSql(ctrl, unit);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                DockHeaderObject header;
                errorMessage = this.HeaderDataPro(cellno, dt, out header);
                if (errorMessage == null)
                {
                    DataPro pro = new DataPro();
                    // Set after GetHeader, so destrm overrides whatever the header row gave for
                    // Crdes.
                    header.Crdes = destrm;
                    data = pro.GetHeaderString(header);
                }
            }
            else
            {
                errorMessage = "Error for getting header info.";
            }
            return errorMessage;
        }

        /// <summary>
        /// Selects the detail lines that match the header's control number, terminal, unit and
        /// trip, so obj must carry those four fields. Each row becomes one string in outData. No
        /// rows gives null outData and a null message, not an empty list.
        /// </summary>
        public string GetLoadDetail(string cellno, DockHeaderObject obj, out List<string> outData)
        {
            string errorMessage = null;
            outData = null;
            string sql = this.GetDetailSql(obj);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                List<DockDetailObject> list = this.DetailDataPro(dt);
                if ((list != null) && (list.Count > 0))
                {
                    outData = new List<string>();
                    DataPro pro = new DataPro();
                    foreach (DockDetailObject detail in list)
                    {
                        string detailString = pro.GetDetailString(detail);
                        outData.Add(detailString);
                    }
                }
            }
            else
            {
                errorMessage = "Error for getting detail info.";
            }
            return errorMessage;
        }

        /// <summary>
        /// Finds an unload header (LOADFLAG 'U') by terminal, unit and trip. The query sorts by
        /// CRHCTRL descending, so when a trip has several headers, the one with the highest control
        /// number is used. Unlike GetLoadHeader, this method leaves Crdes as DataPro.GetHeader set
        /// it.
        /// </summary>
        public string GetUnloadHeader(string cellno, string trm, string unit, string trip, out string data)
        {
            string errorMessage = null;
            data = null;
            string sql = this.GetUnloadHeaderSql(trm, unit, trip);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                DockHeaderObject header;
                errorMessage = this.HeaderDataPro(cellno, dt, out header);
                if (errorMessage == null)
                {
                    DataPro pro = new DataPro();
                    data = pro.GetHeaderString(header);
                }
            }
            else
            {
                errorMessage = "Error for getting header info.";
            }
            return errorMessage;
        }

        /// <summary>
        /// Finds the open record for a door at a terminal. GetDoorInfoSql keeps only rows whose two
        /// dock-out fields are both '0' and sorts by CRCTRL descending, so the highest control
        /// number wins when a door has several open rows.
        /// </summary>
        public string GetDoorInfo(string cellno, string trm, string data, out DockDoorObject outObj)
        {
            string errorMessage = null;
            outObj = null;
            string sql = this.GetDoorInfoSql(trm, data);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataPro pro = new DataPro();
                    // Only the first row is used.
                    outObj = pro.GetDoor(dt.Rows[0]);
                }
                else
                {
                    errorMessage = "Cannot find door info by door number.";
                }
            }
            else
            {
                errorMessage = "Error for getting door info.";
            }
            return errorMessage;
        }

        /// <summary>
        /// Runs the same lookup as the other GetDoorInfo overload, but returns the door serialized
        /// by DataPro.GetDoorString.
        /// </summary>
        public string GetDoorInfo(string cellno, string trm, string data, out string outData)
        {
            string errorMessage = null;
            outData = null;
            string sql = this.GetDoorInfoSql(trm, data);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataPro pro = new DataPro();
                    DockDoorObject door = pro.GetDoor(dt.Rows[0]);
                    outData = pro.GetDoorString(door);
                }
                else
                {
                    errorMessage = "Cannot find door info by door number.";
                }
            }
            else
            {
                errorMessage = "Error for getting door info.";
            }
            return errorMessage;
        }

        public string GetDoorInfoSql(string trm, string door)
        {
            // The callers' data argument is compared with CRDOOR here.
            return ("SELECT CRCTRL, CRUNIT, CRDES FROM PRODCTLIBR.CROSSDOCKR WHERE CRORG='" + Quote(trm) + "' AND CRDOOR='" + Quote(door) + "' AND CRDOCKOUT='0' AND CRDOCKOUTT='0' ORDER BY CRCTRL DESC");
        }

        public string GetLoadHeaderSql(string ctrl, string unit)
        {
            return ("SELECT * FROM PRODCTLIBR.CROSSDOCKH WHERE CRHCTRL='" + Quote(ctrl) + "' AND PUHPUU='" + Quote(unit) + "' AND LOADFLAG='L'");
        }

        public string GetUnloadHeaderSql(string trm, string unit, string trip)
        {
            return ("SELECT * FROM PRODCTLIBR.CROSSDOCKH WHERE PUHTRM='" + Quote(trm) + "' AND PUHPUU='" + Quote(unit) + "' AND PUHTRP='" + Quote(trip) + "' AND LOADFLAG='U' ORDER BY CRHCTRL DESC");
        }

        /// <summary>
        /// The LEFT JOIN adds the exception code from CROSSDOCKE when a row exists with the same
        /// control number and PRO value, and leaves CDEXCOD null otherwise. A detail line with
        /// several exception rows appears once per exception row.
        /// </summary>
        public string GetDetailSql(DockHeaderObject obj)
        {
            return ("SELECT A.CRDCTRL, A.PUHTRM, A.CDDTRM, A.PUHPUU, A.PUHTRP, A.PUHDAT, A.PHPRO#, A.OPTNDR, A.PHTPCS, A.PHTWGT, A.CRDTYPE, A.CRDUSER, A.CRDDATE, A.CRDTIME, A.CRDEVICE, B.CDEXCOD FROM PRODCTLIBR.CROSSDOCKD AS A LEFT JOIN PRODCTLIBR.CROSSDOCKE AS B ON A.CRDCTRL=B.CDECRTL AND A.PHPRO#=B.CDEPRO WHERE A.CRDCTRL='" + Quote(obj.Crhctrl) + "' AND A.PUHTRM='" + Quote(obj.Puhtrm) + "' AND A.PUHPUU='" + Quote(obj.Puhpuu) + "' AND A.PUHTRP='" + Quote(obj.Puhtrp) + "'");
        }

        /// <summary>
        /// Has the same shape as DataProMs.GetData, with two differences. A query failure returns
        /// the driver's own message instead of a fixed text, and an Open failure is logged together
        /// with the SQL. Most callers replace any non-null message with their own, but
        /// GetLoadDetailByProNo passes it on.
        /// </summary>
        public string GetData(string connString, string sql, out DataTable dt)
        {
            string errorMessage = null;
            dt = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("AS400 Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    return "Error for AS400 Database Get Data Operation.";
                }
                command = null;
                OdbcDataReader reader = null;
                try
                {
                    command = new OdbcCommand(sql, conn);
                    reader = command.ExecuteReader();
                    dt = new DataTable();
                    dt.Load(reader);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("AS400 Database Get Operation Error.");
                    // Only the SQL is logged here; the error text goes back to the caller instead.
                    Log.WriteLog("SQL: " + sql);
                    errorMessage = ex.Message;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Converts only the first row. A null or empty table is reported as an unknown unit, and
        /// cellno is not read.
        /// </summary>
        private string HeaderDataPro(string cellno, DataTable dt, out DockHeaderObject obj)
        {
            string errorMessage = null;
            obj = null;
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                DataPro pro = new DataPro();
                obj = pro.GetHeader(dt.Rows[0]);
            }
            else
            {
                errorMessage = "Unit # is not existing in system.";
            }
            return errorMessage;
        }

        /// <summary>
        /// Returns null, not an empty list, for a null or empty table, which is why callers test
        /// for null before Count.
        /// </summary>
        private List<DockDetailObject> DetailDataPro(DataTable dt)
        {
            List<DockDetailObject> list = null;
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                DataPro pro = new DataPro();
                list = pro.GetDetails(dt);
            }
            return list;
        }

        /// <summary>
        /// Wraps DataPro.GetString so that an exception from the conversion comes back as its
        /// message, with data left null.
        /// </summary>
        private string GetJsonData(DataTable dt, out string data)
        {
            string errorMessage = null;
            data = null;
            try
            {
                DataPro pro = new DataPro();
                data = pro.GetString(dt);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return errorMessage;
        }

        /// <summary>
        /// Finds the open door record for a unit at a terminal, rather than for a door number.
        /// GetDoorInfoByUdSql has no ORDER BY, so when several rows are open, the first row is
        /// whichever one the database returns first.
        /// </summary>
        public string GetDoorInfoByUd(string cellno, string trm, string unit, out DockDoorObject outObj)
        {
            string errorMessage = null;
            outObj = null;
            string sql = this.GetDoorInfoByUdSql(trm, unit);
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataPro pro = new DataPro();
                    outObj = pro.GetDoor(dt.Rows[0]);
                }
                else
                {
                    errorMessage = "Cannot find door info by door number.";
                }
            }
            else
            {
                errorMessage = "Error for getting door info.";
            }
            return errorMessage;
        }

        public string GetDoorInfoByUdSql(string trm, string unit)
        {
            return ("SELECT CRCTRL, CRUNIT, CRDES FROM PRODCTLIBR.CROSSDOCKR WHERE CRORG='" + Quote(trm) + "' AND CRUNIT='" + Quote(unit) + "' AND CRDOCKOUT='0' AND CRDOCKOUTT='0'");
        }

        /// <summary>
        /// Finds detail lines for one PRO number across all headers, skipping rows whose CRDTYPE is
        /// 'L', with the latest PUHDAT first. Errors from GetData pass through as the driver's
        /// message. No match gives null outData with a null message.
        /// </summary>
        public string GetLoadDetailByProNo(string data, out List<string> outData)
        {
            string errorMessage = null;
            outData = null;
            string sql = "SELECT A.CRDCTRL, A.PUHTRM, A.CDDTRM, A.PUHPUU, A.PUHTRP, A.PUHDAT, A.PHPRO#, A.OPTNDR, A.PHTPCS, A.PHTWGT, A.CRDTYPE, A.CRDUSER, A.CRDDATE, A.CRDTIME, A.CRDEVICE, B.CDEXCOD FROM PRODCTLIBR.CROSSDOCKD AS A LEFT JOIN PRODCTLIBR.CROSSDOCKE AS B ON A.CRDCTRL=B.CDECRTL AND A.PHPRO#=B.CDEPRO WHERE A.PHPRO#='" + Quote(data) + "' AND A.CRDTYPE<>'L' ORDER BY PUHDAT DESC";
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                List<DockDetailObject> list = this.DetailDataPro(dt);
                if ((list != null) && (list.Count > 0))
                {
                    outData = new List<string>();
                    DataPro pro = new DataPro();
                    foreach (DockDetailObject detail in list)
                    {
                        string detailString = pro.GetDetailString(detail);
                        outData.Add(detailString);
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Returns the first exception row for a control number and PRO number, serialized by
        /// DataPro.GetExceptString. When no row matches, it returns "Cannot find exception info
        /// from system.".
        /// </summary>
        public string GetExcept(string Cdecrtl, string Cdepro, out string outData)
        {
            string errorMessage = null;
            outData = null;
            string sql = "SELECT * FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL='" + Quote(Cdecrtl) + "' AND CDEPRO='" + Quote(Cdepro) + "'";
            DataTable dt = null;
            errorMessage = this.GetData(ConfigData.AS400_CON, sql, out dt);
            if (errorMessage == null)
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataPro pro = new DataPro();
                    DockExceptObject exceptObj = pro.GetExcept(dt.Rows[0]);
                    outData = pro.GetExceptString(exceptObj);
                }
                else
                {
                    errorMessage = "Cannot find exception info from system.";
                }
            }
            else
            {
                errorMessage = "Error for getting exception info.";
            }
            return errorMessage;
        }
    }

    /// <summary>
    /// Records a dock error row without blocking the caller. Save copies its arguments into the
    /// public fields and then starts a new thread that reads them. Calling Save again on the same
    /// instance before that thread runs can therefore change what the first insert writes. A new
    /// Thread is a foreground thread by default, so the process does not exit until the insert
    /// finishes.
    /// </summary>
    internal class DockSaveError
    {
        public string cellno;
        public string ctrl;
        public string type;
        public string data;

        public void Save(string cellno, string ctrl, string type, string data)
        {
            this.cellno = cellno;
            this.ctrl = ctrl;
            this.type = type;
            this.data = data;
            Thread thread = new Thread(new ThreadStart(this.SaveThread));
            thread.Start();
        }

        private void SaveThread()
        {
            DataProMs ms = new DataProMs();
            // The message returned by SaveDockErr is discarded, so failures reach only the log.
            ms.SaveDockErr(ConfigData.MOBIL_CON, this.cellno, this.ctrl, this.type, this.data);
        }
    }

    /// <summary>
    /// Follows the same pattern as DockSaveError, writing to SaveDockSql. When DockUpdateAs.TEST is
    /// true, the fields are still set, but no thread starts and nothing is written.
    /// </summary>
    internal class DockSaveSql
    {
        public string cellno;
        public string ctrl;
        public string type;
        public string data;

        public void Save(string cellno, string ctrl, string type, string data)
        {
            this.cellno = cellno;
            this.ctrl = ctrl;
            this.type = type;
            this.data = data;
            if (DockUpdateAs.TEST)
            {
                return;
            }
            Thread thread = new Thread(new ThreadStart(this.SaveThread));
            thread.Start();
        }

        private void SaveThread()
        {
            DataProMs ms = new DataProMs();
            ms.SaveDockSql(ConfigData.MOBIL_CON, this.cellno, this.ctrl, this.type, this.data);
        }
    }

    /// <summary>
    /// Logs the upload and then inserts it into SaveDockData on a new thread, with batch stored as
    /// text in an 8-character column. The TEST switch skips both the log and the insert.
    /// </summary>
    internal class DockSaveUpdate
    {
        public string cellno;
        public string batch;
        public string type;
        public string data;

        public void Save(string cellno, string batch, string type, string data)
        {
            this.cellno = cellno;
            this.batch = batch;
            this.type = type;
            this.data = data;
            if (DockUpdateAs.TEST)
            {
                return;
            }
            // Logging runs on the caller's thread before the insert starts, so the data reaches
            // the log even if the insert later fails.
            Log.WriteEmptyLine();
            Log.WriteDashedLine();
            Log.WriteLog("Save Upload Data intot MinovioMobile.dbo.SaveDockData.");
            Log.WriteLog("Phone: " + cellno);
            Log.WriteLog("Type: " + type);
            Log.WriteLog(data);
            Log.WriteDashedLine();
            Log.WriteEmptyLine();
            Thread thread = new Thread(new ThreadStart(this.SaveThread));
            thread.Start();
        }

        private void SaveThread()
        {
            this.SaveDockData(ConfigData.MOBIL_CON);
        }

        /// <summary>
        /// Reads the instance fields rather than arguments, so those fields must be set first; Save
        /// does this before starting the thread. It can also be called directly and synchronously
        /// with any connection string, and it returns null on success.
        /// </summary>
        public string SaveDockData(string connString)
        {
            string errorMessage = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                OdbcCommand command;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.WriteLog("FRIMS Database Connection Error.");
                    return "FRIMS Database Connection Error.";
                }
                command = null;
                try
                {
                    DateTime now = DateTime.Now;
                    string addDate = now.ToString("yyyyMMdd");
                    string addTime = now.ToString("HHmmss");
                    command = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveDockData (TelNo, Batch, DataType, Data, AddDate, AddTime) VALUES (?, ?, ?, ?, ?, ?)", conn);
                    command.Parameters.Add("@TelNo", OdbcType.NChar, 16).Value = this.cellno;
                    command.Parameters.Add("@Batch", OdbcType.NChar, 8).Value = this.batch;
                    command.Parameters.Add("@DataType", OdbcType.NChar, 1).Value = this.type;
                    command.Parameters.Add("@Data", OdbcType.NChar, 400).Value = this.data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Database Set Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);
                    errorMessage = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return errorMessage;
        }
    }
}
