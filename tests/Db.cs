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
        public const string Brims = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>";
        public const string Mobile = "Driver={SQL Server};Server=dock-db.example;Database=MinovioMobile;UID=sa;PWD=<password>";
        public const string As400 = "Driver={iSeries Access ODBC Driver};Server=as400.example;Database=AS400;UID=sa;PWD=<password>";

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
                DataTable dt = new DataTable();
                dt.Load(Command(c, sql, values).ExecuteReader());
                return dt;
            }
        }

        static OdbcCommand Command(OdbcConnection c, string sql, string[] values)
        {
            OdbcCommand cmd = new OdbcCommand(sql, c);
            foreach (string v in values)
                cmd.Parameters.Add(new OdbcParameter { OdbcType = OdbcType.NVarChar, Value = v });
            return cmd;
        }

        /// <summary>
        /// A device of a customer: its Asset, Department and Customer rows, made anew.
        /// </summary>
        public static void Device(string phone, string custId, string as400 = As400, string pin = null)
        {
            Exec(Brims, "DELETE FROM dbo.Asset WHERE Asset_Phone=?", phone);
            Exec(Brims, "DELETE FROM dbo.Department WHERE Dept_ID=?", "D" + phone);
            Exec(Brims, "DELETE FROM dbo.Customer WHERE Cust_ID=?", custId);
            Exec(Brims, "INSERT INTO dbo.Asset VALUES (?, ?, ?, ?, ?, ?)", "A" + phone, "D" + phone, "DockApp", phone, pin ?? "", "BB" + phone);
            Exec(Brims, "INSERT INTO dbo.Department VALUES (?, ?)", "D" + phone, custId);
            Exec(Brims, "INSERT INTO dbo.Customer VALUES (?, ?, ?)", custId, as400, "1");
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
