/*
 * Checks DockLocal's event store. SetData saves one scan event as a SaveDockLocal row, and GetData
 * reads events back, filtered by the header fields. Event writes rows straight into the table with
 * chosen times, so the 48-hour window and the latest-event rule can be tested.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using DockMLibrary.Local;
using Xunit;

namespace DockMLibrary.Tests
{
    public class LocalTests
    {
        const string Phone = "4165550400";

        public LocalTests()
        {
            Db.Device(Phone, "3");
        }

        static void Event(string guid, string method, string pro, DateTime at)
        {
            // Date and time go in as yyyyMMdd and HHmmss text. The fixed columns match the header
            // that GetData asks for below.
            Db.Exec(Db.Mobile, "INSERT INTO dbo.SaveDockLocal VALUES ('3', ?, ?, 'TOR', 'JOE', 'U400', '1', 'L', ?, ?, 'MTL', '1', '1', '5', '', ?, ?)",
                Phone, guid, method, pro, at.ToString("yyyyMMdd"), at.ToString("HHmmss"));
        }

        [Fact]
        public void SetDataSavesTheEvent()
        {
            Result r = new DockLocal().SetData(Phone, "{\"Customer\":\"3\",\"TelNo\":\"" + Phone + "\",\"Guid\":\"g1\",\"Trm\":\"TOR\",\"User\":\"ANN\",\"Unit\":\"U400\",\"Trip\":\"1\",\"Type\":\"L\",\"Method\":\"1\",\"ProNo\":\"400101\"}");
            Assert.Equal("OK", r.Title);
            var row = Db.Trail("SaveDockLocal", Phone).Rows.Cast<System.Data.DataRow>().Single();
            // AddDate is set to today by SetData; the input carries no date.
            Assert.Equal(new[] { "ANN", "400101", DateTime.Now.ToString("yyyyMMdd") }, new[] { row["User"], row["ProNo"], row["AddDate"] });

            // Text that isn't JSON is refused.
            Assert.Equal("Input Data Error.", new DockLocal().SetData(Phone, "not json").Detail[0]);
        }

        [Fact]
        public void GetDataAnswersTheLastEventOfEachProNoOfTheLast48Hours()
        {
            DateTime now = DateTime.Now;
            // Pro 400201 has two events, and only the later one, guid "b", comes back. 400202, 47
            // hours old, is inside the window and 400203, 49 hours old, is outside. 400204, which
            // has method "3", is left out although it is current.
            Event("a", "1", "400201", now.AddHours(-2));
            Event("b", "2", "400201", now.AddHours(-1));
            Event("c", "1", "400202", now.AddHours(-47));
            Event("d", "1", "400203", now.AddHours(-49));
            Event("e", "3", "400204", now);
            Result r = new DockLocal().GetData(Phone, "{\"Customer\":\"3\",\"Trm\":\"TOR\",\"Unit\":\"U400\",\"Trip\":\"1\",\"Type\":\"L\"}");
            Assert.Equal("OK", r.Title);
            var events = r.Detail.Select(d => new JavaScriptSerializer().Deserialize<DockLocalObject>(d)).OrderBy(o => o.ProNo).ToList();
            Assert.Equal(new[] { "400201", "400202" }, events.Select(o => o.ProNo));
            Assert.Equal("b", events[0].Guid);
        }
    }
}
