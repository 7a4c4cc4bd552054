/*
 * Gives the tests direct ODBC access to the three databases the library uses, and helpers that
 * rebuild fixture rows before each test. Every query goes through Command, which binds each value
 * to a '?' marker in order; only table names are joined into the SQL text, in Device and Trail.
 * Device and Load delete before they insert, so a test can rerun on the same keys. Trail polls
 * because some writes can land after a job returns. Parallel test runs are turned off for the
 * whole assembly so tests don't interleave writes on the shared databases.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DockMLibrary.Tests
{
    /// <summary>
    /// Rows of the stand-in databases, for tests to make and read back.
    /// </summary>
    static class Db
    {
        // The settings load once, as at the service's start.
        static Db()
        {
            // The static constructor loads the library's settings before the first Db member is
            // used, which each test class constructor does first. The status string is ignored, so
            // a failed load shows up later as failing tests.
            ConfigData.GetConfigData();
        }

        /// <summary>
        /// Device stores As400 as the customer's connection unless a test passes another, as the
        /// fallback test does.
        /// </summary>
        public const string Brims = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>";
        public const string Mobile = "Driver={SQL Server};Server=dock-db.example;Database=MinovioMobile;UID=sa;PWD=<password>";
        public const string As400 = "Driver={iSeries Access ODBC Driver};Server=as400.example;Database=AS400;UID=sa;PWD=<password>";

        /// <summary>
        /// Opens a new connection for each call and answers the count of affected rows. The values
        /// must match the '?' markers in count and order.
        /// </summary>
        public static int Exec(string conn, string sql, params string[] values)
        {
            using (OdbcConnection c = new OdbcConnection(conn))
            {
                c.Open();
                return Command(c, sql, values).ExecuteNonQuery();
            }
        }

        public static DataTable Rows(string conn, string sql, params string[] values)
        {
            using (OdbcConnection c = new OdbcConnection(conn))
            {
                c.Open();
                // The table is filled while the connection is still open, because the reader can't
                // be read once the using block closes it.
                DataTable dt = new DataTable();
                dt.Load(Command(c, sql, values).ExecuteReader());
                return dt;
            }
        }

        static OdbcCommand Command(OdbcConnection c, string sql, string[] values)
        {
            OdbcCommand cmd = new OdbcCommand(sql, c);
            // OdbcParameter binds by position, and every value goes in as NVarChar whatever the
            // column's type.
            foreach (string v in values)
                cmd.Parameters.Add(new OdbcParameter { OdbcType = OdbcType.NVarChar, Value = v });
            return cmd;
        }

        /// <summary>
        /// A device of a customer: its Asset, Department and Customer rows, made anew.
        /// </summary>
        public static void Device(string phone, string custId, string as400 = As400, string pin = null)
        {
            // Old rows go first so the inserts below don't collide with rows from an earlier run.
            // For a phone P, asset "A"+P points to department "D"+P, which points to the customer
            // row holding the AS400 connection.
            Exec(Brims, "DELETE FROM dbo.Asset WHERE Asset_Phone=?", phone);
            Exec(Brims, "DELETE FROM dbo.Department WHERE Dept_ID=?", "D" + phone);
            Exec(Brims, "DELETE FROM dbo.Customer WHERE Cust_ID=?", custId);
            // When no pin is given, an empty string is stored, not NULL.
            Exec(Brims, "INSERT INTO dbo.Asset VALUES (?, ?, ?, ?, ?, ?)", "A" + phone, "D" + phone, "DockApp", phone, pin ?? "", "BB" + phone);
            Exec(Brims, "INSERT INTO dbo.Department VALUES (?, ?)", "D" + phone, custId);
            Exec(Brims, "INSERT INTO dbo.Customer VALUES (?, ?, ?)", custId, as400, "1");
            // The phone's log tables are cleared so that each test sees only the trail rows it
            // caused.
            foreach (string table in new[] { "DataDockMulti", "SaveDockMulti", "SaveDockSql", "SaveDockLocal" })
                Exec(Mobile, "DELETE FROM dbo." + table + " WHERE TelNo=?", phone);
        }

        /// <summary>
        /// AS400 rows of one control number, made anew: its header, the door it stands at, and
        /// details given as "pro:type".
        /// </summary>
        public static void Load(string ctrl, string unit, string trip, string flag, string door, params string[] details)
        {
            // All four cross-dock tables are cleared for the control number, exceptions included,
            // before the header, door row and details are written.
            Exec(As400, "DELETE FROM PRODCTLIBR.CROSSDOCKH WHERE CRHCTRL=?", ctrl);
            Exec(As400, "DELETE FROM PRODCTLIBR.CROSSDOCKR WHERE CRCTRL=?", ctrl);
            Exec(As400, "DELETE FROM PRODCTLIBR.CROSSDOCKD WHERE CRDCTRL=?", ctrl);
            Exec(As400, "DELETE FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL=?", ctrl);
            Exec(As400, "INSERT INTO PRODCTLIBR.CROSSDOCKH VALUES (?, 'TOR', ?, ?, '20261213', 'DRV', '20261213', '0800', '1', ?, '5', '90', '1', ?, 'N', 'IN', 'TM', 'OUT', 'OUTT')", ctrl, unit, trip, door, flag);
            Exec(As400, "INSERT INTO PRODCTLIBR.CROSSDOCKR VALUES (?, ?, 'MTL', 'TOR', ?, '0', '0')", ctrl, unit, door);
            // Each detail is "pro:type", so "304101:D" inserts pro 304101 with type D. A detail
            // without ':' throws IndexOutOfRangeException.
            foreach (string d in details)
                Exec(As400, "INSERT INTO PRODCTLIBR.CROSSDOCKD VALUES (?, 'TOR', 'MTL', ?, ?, '20261213', ?, 'ACME', '2', '40', ?, '', '0', '0', '')", ctrl, unit, trip, d.Split(':')[0], d.Split(':')[1]);
        }

        public static void Except(string ctrl, string pro, string code)
        {
            // Only Load clears exceptions, so call this after Load for the same control number.
            Exec(As400, "INSERT INTO PRODCTLIBR.CROSSDOCKE VALUES (?, ?, 'U1', 'L', ?, '0', '1', '5', 'JOE', '20261213', '0900', 'DEV')", ctrl, pro, code);
        }

        /// <summary>
        /// The rows of a MinovioMobile table left for a phone, waiting a while for those that a
        /// thread writes.
        /// </summary>
        public static DataTable Trail(string table, string phone, int atLeast = 0)
        {
            DataTable dt = null;
            // Polls up to 50 times, 100 ms apart, so about 5 seconds at most. With atLeast left at
            // 0, the first read is enough. If the count never arrives, the last read comes back
            // and the caller's count assertion fails.
            for (int i = 0; i < 50; i++)
            {
                dt = Rows(Mobile, "SELECT * FROM dbo." + table + " WHERE TelNo=?", phone);
                if (dt.Rows.Count >= atLeast)
                    break;
                System.Threading.Thread.Sleep(100);
            }
            return dt;
        }

        public static List<string> Column(DataTable dt, string name)
        {
            List<string> list = new List<string>();
            foreach (DataRow r in dt.Rows)
                list.Add(r[name].ToString());
            return list;
        }
    }
}
