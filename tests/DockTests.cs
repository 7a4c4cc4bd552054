/*
 * Drives Process against the databases and checks both its answers and the rows it leaves. Most
 * tests first build their own control number with Db.Load and then call one Process job with the
 * device phone and a JSON argument. They read the AS400 tables back to see the write, and the
 * mobile database's trail tables to see which method was logged. The constructor rebuilds the
 * device for customer "3" before each test. Two tests use other phones and customers to cover the
 * fallback and other-customer paths.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace DockMLibrary.Tests
{
    public class DockTests
    {
        const string Phone = "4165550300";
        readonly Process process = new Process();

        public DockTests()
        {
            // xUnit makes a new instance for each test, so this resets the device rows and clears
            // its trail every time.
            Db.Device(Phone, "3");
        }

        static Dictionary<string, object> Json(string text)
        {
            // String values come back as string inside object, so Assert.Equal against a string
            // literal compares by value.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
        }

        static string Header(string ctrl, string unit, string trip)
        {
            // The key the detail jobs take: control number, terminal TOR, unit and trip.
            return "{\"Crhctrl\":\"" + ctrl + "\",\"Puhtrm\":\"TOR\",\"Puhpuu\":\"" + unit + "\",\"Puhtrp\":\"" + trip + "\"}";
        }

        static DataRow Detail(string ctrl, string pro)
        {
            DataTable dt = Db.Rows(Db.As400, "SELECT * FROM PRODCTLIBR.CROSSDOCKD WHERE CRDCTRL=? AND PHPRO#=?", ctrl, pro);
            // Answers null rather than throwing when the row is gone; the RemoveDetail test checks
            // a deleted row this way.
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        static List<string> Excepts(string ctrl, string pro)
        {
            return Db.Column(Db.Rows(Db.As400, "SELECT * FROM PRODCTLIBR.CROSSDOCKE WHERE CDECRTL=? AND CDEPRO=?", ctrl, pro), "CDEXCOD");
        }

        static List<string> Methods(string table, string phone)
        {
            // Trail is called with no minimum, so only rows present at the first read are counted.
            return Db.Column(Db.Trail(table, phone), "Method");
        }

        [Fact]
        public void GetLoadHeaderFindsTheHeaderAtTheDoor()
        {
            // Flag "L" and door "31" make this the loading header at that door. The other fields
            // checked below are fixed values in Db.Load.
            Db.Load("T3000001", "U301", "1", "L", "31");
            Result r = process.GetLoadHeader(Phone, "{\"Trm\":\"TOR\",\"Door\":\"31\"}");
            Assert.Equal("OK", r.Title);
            Dictionary<string, object> h = Json(r.Detail[0]);
            Assert.Equal("T3000001", h["Crhctrl"]);
            Assert.Equal("MTL", h["Crdes"]);
            Assert.Equal("N", h["Chkcomp"]);
            Assert.Equal("IN", h["Hdockin"]);
            Assert.Equal("TM", h["Hdocktm"]);
            Assert.Equal("OUT", h["Hdockout"]);
            Assert.Equal("OUTT", h["Hdockoutt"]);
            Assert.Contains("GetLoadHeader", Methods("DataDockMulti", Phone));

            // A door with no header answers this text as the first detail line.
            Result none = process.GetLoadHeader(Phone, "{\"Trm\":\"TOR\",\"Door\":\"99\"}");
            Assert.Equal("Cannot find door info by door number.", none.Detail[0]);
        }

        [Fact]
        public void GetLoadHeaderByUdFindsTheHeaderOfTheUnit()
        {
            Db.Load("T3000002", "U302", "1", "L", "32");
            Result r = process.GetLoadHeaderByUd(Phone, "{\"Trm\":\"TOR\",\"Unit\":\"U302\"}");
            Assert.Equal("OK", r.Title);
            // The door given to Load, "32", comes back as Opdoor.
            Assert.Equal("32", Json(r.Detail[0])["Opdoor"]);
            Assert.Contains("GetLoadHeaderByUd", Methods("DataDockMulti", Phone));
        }

        [Fact]
        public void GetUnloadHeaderFindsTheTrip()
        {
            // Flag "U" makes this an unloading header. The lookup matches unit and trip, so trip 8
            // finds nothing.
            Db.Load("T3000003", "U303", "7", "U", "33");
            Result r = process.GetUnloadHeader(Phone, "{\"Trm\":\"TOR\",\"Unit\":\"U303\",\"Trip\":\"7\"}");
            Assert.Equal("OK", r.Title);
            Assert.Equal("T3000003", Json(r.Detail[0])["Crhctrl"]);

            Result none = process.GetUnloadHeader(Phone, "{\"Trm\":\"TOR\",\"Unit\":\"U303\",\"Trip\":\"8\"}");
            Assert.Equal("Unit # is not existing in system.", none.Detail[0]);
        }

        [Fact]
        public void DetailsOfAHeaderCarryTheirExceptionCode()
        {
            // Two details, only one with an exception. Each detail comes back as its own JSON line
            // and carries its exception code.
            Db.Load("T3000004", "U304", "1", "L", "34", "304101:D", "304102:D");
            Db.Except("T3000004", "304101", "DMG");
            Result r = process.GetLoadDetail(Phone, Header("T3000004", "U304", "1"));
            Assert.Equal("OK", r.Title);
            Assert.Equal(2, r.Detail.Count);
            Dictionary<string, object> first = r.Detail.Select(Json).Single(d => (string)d["PhproNo"] == "304101");
            Assert.Equal("DMG", first["Cdexcod"]);

            Db.Load("T3000014", "U314", "1", "U", "35");
            // A header with no details still answers OK, with a message line in place of rows.
            Result none = process.GetUnloadDetail(Phone, Header("T3000014", "U314", "1"));
            Assert.Equal("OK", none.Title);
            Assert.Equal("No Detail Data for the Unit.", none.Detail[0]);
            Assert.Contains("GetUnloadDetail", Methods("DataDockMulti", Phone));
        }

        [Fact]
        public void DetailsByProNoLeaveOutTypeL()
        {
            Db.Load("T3000005", "U305", "1", "L", "36", "305101:D");
            // The same pro under a second control number with type L. Only the type D row comes
            // back.
            Db.Load("T3000015", "U315", "1", "L", "37", "305101:L");
            Result r = process.GetLoadDetailByProNo(Phone, "305101");
            Assert.Equal("OK", r.Title);
            Assert.Equal("T3000005", Assert.Single(r.Detail.Select(Json))["Crdctrl"]);
        }

        [Fact]
        public void GetExceptionInfoAnswersTheException()
        {
            Db.Load("T3000006", "U306", "1", "L", "38", "306101:D");
            Db.Except("T3000006", "306101", "SHT");
            Result r = process.GetExceptionInfo(Phone, "T3000006", "306101");
            Assert.Equal("OK", r.Title);
            Assert.Equal("SHT", Json(r.Detail[0])["Cdexcod"]);
            // A pro with no exception row answers an error text rather than an empty detail.
            Assert.Equal("Cannot find exception info from system.", process.GetExceptionInfo(Phone, "T3000006", "306102").Detail[0]);
        }

        [Fact]
        public void UploadHeaderDocksInWithHdockinElseDocksOut()
        {
            Db.Load("T3000007", "U307", "1", "L", "39");
            string key = "\"Crhctrl\":\"T3000007\",\"Puhtrm\":\"TOR\",\"Puhpuu\":\"U307\",\"Puhtrp\":\"1\"";
            // The first upload carries a dock-in date, so HDOCKIN and HDOCKTM are written.
            // HDOCKOUT keeps Load's "OUT" although "X" was sent, and CHKCOMP stays "N".
            Assert.Equal("OK", process.UploadHeader(Phone, "{" + key + ",\"Hdockin\":\"20261213\",\"Hdocktm\":\"1015\",\"Hdockout\":\"X\"}").Title);
            DataRow h = Db.Rows(Db.As400, "SELECT * FROM PRODCTLIBR.CROSSDOCKH WHERE CRHCTRL=?", "T3000007").Rows[0];
            Assert.Equal(new[] { "20261213", "1015", "OUT", "N" }, new[] { h["HDOCKIN"], h["HDOCKTM"], h["HDOCKOUT"], h["CHKCOMP"] });

            // This time Hdockin is "2". Dock-in keeps its earlier value, while CHKCOMP, HDOCKOUT
            // and HDOCKOUTT take the new values.
            Assert.Equal("OK", process.UploadHeader(Phone, "{" + key + ",\"Hdockin\":\"2\",\"Chkcomp\":\"Y\",\"Hdockout\":\"20261214\",\"Hdockoutt\":\"1130\"}").Title);
            h = Db.Rows(Db.As400, "SELECT * FROM PRODCTLIBR.CROSSDOCKH WHERE CRHCTRL=?", "T3000007").Rows[0];
            Assert.Equal(new[] { "20261213", "Y", "20261214", "1130" }, new[] { h["HDOCKIN"], h["CHKCOMP"], h["HDOCKOUT"], h["HDOCKOUTT"] });
            // Each upload logs one UploadHeader row.
            Assert.Equal(2, Methods("DataDockMulti", Phone).Count(m => m == "UploadHeader"));
        }

        [Fact]
        public void UpLoadDetailCutsTheUserAndDefaultsDateAndTime()
        {
            Db.Load("T3000008", "U308", "1", "L", "40", "308101:D");
            // Crduser "warehouse01" is stored as "warehouse0", cut to ten characters. The empty
            // Crddate and the absent time are both stored as "0".
            Result r = process.UpLoadDetail(Phone, "{\"Crdctrl\":\"T3000008\",\"Puhpuu\":\"U308\",\"PhproNo\":\"308101\",\"Crduser\":\"warehouse01\",\"Crddate\":\"\",\"Crdevice\":\"DEV9\"}");
            Assert.Equal("OK", r.Title);
            DataRow d = Detail("T3000008", "308101");
            Assert.Equal(new[] { "warehouse0", "0", "0", "DEV9" }, new[] { d["CRDUSER"], d["CRDDATE"], d["CRDTIME"], d["CRDEVICE"] });
            // The update is also kept as SQL text in SaveDockSql with DataType "D". Trail waits
            // for that row, since it may arrive after the call returns.
            DataTable sql = Db.Trail("SaveDockSql", Phone, 1);
            Assert.Equal("D", sql.Rows[0]["DataType"]);
            Assert.StartsWith("UPDATE PRODCTLIBR.CROSSDOCKD SET CRDUSER='warehouse0'", (string)sql.Rows[0]["Data"]);
        }

        [Fact]
        public void RemoveDetailClearsOrDeletesAndDropsItsExceptions()
        {
            Db.Load("T3000009", "U309", "1", "L", "41", "309101:D", "309102:L");
            // Both details get a user and date first, so the test can tell a cleared row from an
            // untouched one.
            Db.Exec(Db.As400, "UPDATE PRODCTLIBR.CROSSDOCKD SET CRDUSER='JOE', CRDDATE='20261213' WHERE CRDCTRL=?", "T3000009");
            Db.Except("T3000009", "309101", "DMG");
            Db.Except("T3000009", "309102", "DMG");
            string detail = "{\"Crdctrl\":\"T3000009\",\"Puhpuu\":\"U309\",\"PhproNo\":\"3091";
            // Type D is sent for pro 309101 and type L for 309102. The D row is kept with user,
            // date and time cleared, and the L row is deleted.
            Assert.Equal("OK", process.RemoveDetail(Phone, detail + "01\",\"Crdtype\":\"D\"}").Title);
            Assert.Equal("OK", process.RemoveDetail(Phone, detail + "02\",\"Crdtype\":\"L\"}").Title);

            DataRow kept = Detail("T3000009", "309101");
            Assert.Equal(new[] { "", "0", "0" }, new[] { kept["CRDUSER"], kept["CRDDATE"], kept["CRDTIME"] });
            Assert.Null(Detail("T3000009", "309102"));
            // Both removals also drop the pro's exceptions.
            Assert.Empty(Excepts("T3000009", "309101"));
            Assert.Empty(Excepts("T3000009", "309102"));
            // The two removals leave four SQL rows between them.
            Assert.Equal(4, Db.Trail("SaveDockSql", Phone, 4).Rows.Count);
        }

        [Fact]
        public void AddDetailUpdatesWhenItExistsElseInserts()
        {
            Db.Load("T3000010", "U310", "1", "L", "42", "310101:D");
            string detail = "\"Crdctrl\":\"T3000010\",\"Puhtrm\":\"TOR\",\"Puhpuu\":\"U310\",\"Puhtrp\":\"1\",\"Crdtype\":\"L\",\"Phtpcs\":\"9\",\"Crduser\":\"J#1\"";
            // Pro 310101 exists and is updated in place, while 310102 is new and inserted. Crduser
            // "J#1" is stored as "999" both times.
            Assert.Equal("OK", process.AddDetail(Phone, "{" + detail + ",\"PhproNo\":\"310101\"}").Title);
            Assert.Equal("OK", process.AddDetail(Phone, "{" + detail + ",\"PhproNo\":\"310102\"}").Title);

            DataRow updated = Detail("T3000010", "310101");
            // The updated row keeps CRDDATE "0", and the inserted row's is empty. The count check
            // below shows the update added no second row.
            Assert.Equal(new[] { "9", "L", "999", "0" }, new[] { updated["PHTPCS"], updated["CRDTYPE"], updated["CRDUSER"], updated["CRDDATE"] });
            DataRow added = Detail("T3000010", "310102");
            Assert.Equal(new[] { "9", "999", "" }, new[] { added["PHTPCS"], added["CRDUSER"], added["CRDDATE"] });
            Assert.Equal(1, Db.Rows(Db.As400, "SELECT * FROM PRODCTLIBR.CROSSDOCKD WHERE CRDCTRL=? AND PHPRO#=?", "T3000010", "310101").Rows.Count);
        }

        [Fact]
        public void UploadExceptionInsertsUpdatesAndRemovesOnAShortCode()
        {
            Db.Load("T3000011", "U311", "1", "L", "43", "311101:D");
            string except = "{\"Cdecrtl\":\"T3000011\",\"Cdepro\":\"311101\",\"Cdeuser\":\"JOE\",\"Cdexcod\":\"";
            // "SHT" inserts an exception, "OVR" replaces it, and the one-letter "X" removes it.
            Assert.Equal("OK", process.UploadException(Phone, except + "SHT\"}").Title);
            Assert.Equal(new[] { "SHT" }, Excepts("T3000011", "311101"));
            Assert.Equal("OK", process.UploadException(Phone, except + "OVR\"}").Title);
            Assert.Equal(new[] { "OVR" }, Excepts("T3000011", "311101"));
            Assert.Equal("OK", process.UploadException(Phone, except + "X\"}").Title);
            Assert.Empty(Excepts("T3000011", "311101"));
            // Two "E" rows and one "R" row; they are sorted so the check doesn't depend on row
            // order.
            Assert.Equal(new[] { "E", "E", "R" }, Db.Column(Db.Trail("SaveDockSql", Phone, 3), "DataType").OrderBy(t => t).ToArray());
        }

        [Fact]
        public void RemoveExceptionDeletesIt()
        {
            Db.Load("T3000012", "U312", "1", "L", "44", "312101:D");
            Db.Except("T3000012", "312101", "DMG");
            Assert.Equal("OK", process.RemoveException(Phone, "{\"Cdecrtl\":\"T3000012\",\"Cdepro\":\"312101\"}").Title);
            Assert.Empty(Excepts("T3000012", "312101"));
            Assert.Contains("RemoveException", Methods("DataDockMulti", Phone));
        }

        [Fact]
        public void ProNoThatIsNotANumberIsRefused()
        {
            // The pro number holds a letter. The call is refused with this text but is still
            // logged.
            Result r = process.UpLoadDetail(Phone, "{\"Crdctrl\":\"T3000013\",\"PhproNo\":\"31A01\",\"Crduser\":\"JOE\"}");
            Assert.Equal("Error", r.Title);
            Assert.Equal("The Pro# is not correct.", r.Detail[0]);
            Assert.Contains("UpLoadDetail", Methods("DataDockMulti", Phone));
        }

        [Fact]
        public void FailedAs400WriteFallsBackToSaveDockMulti()
        {
            // The customer's connection names a database that can't be reached, so the AS400 write
            // fails. The job still answers OK and logs the call in SaveDockMulti.
            Db.Device("4165550302", "20", "Driver={iSeries Access ODBC Driver};Server=as400.example;Database=nowhere;UID=sa;PWD=<password>");
            Result r = process.UploadHeader("4165550302", "{\"Crhctrl\":\"T3000016\",\"Puhtrm\":\"TOR\",\"Hdockin\":\"20261213\"}");
            Assert.Equal("OK", r.Title);
            Assert.Equal(new[] { "UploadHeader" }, Methods("SaveDockMulti", "4165550302"));
        }

        [Fact]
        public void OtherCustomersWriteToSaveDockMultiOnly()
        {
            // Customer "5" instead of "3". The detail is not written to AS400 (CRDUSER stays
            // empty), only to SaveDockMulti, and header reads answer a refusal.
            Db.Device("4165550301", "5");
            Db.Load("T3000017", "U317", "1", "L", "45", "317101:D");
            Result r = process.UpLoadDetail("4165550301", "{\"Crdctrl\":\"T3000017\",\"Puhpuu\":\"U317\",\"PhproNo\":\"317101\",\"Crduser\":\"JOE\"}");
            Assert.Equal("OK", r.Title);
            Assert.Equal("", Detail("T3000017", "317101")["CRDUSER"]);
            Assert.Equal(new[] { "UpLoadDetail" }, Methods("SaveDockMulti", "4165550301"));
            Assert.Equal("User Company does not has Header Data.", process.GetLoadHeader("4165550301", "{\"Trm\":\"TOR\",\"Door\":\"45\"}").Detail[0]);
        }
    }
}
