/*
 * Tests settings loading, decryption of a setting and the Process user lookup. The lookup tests
 * seed a device through Db.Device and then read the Title and first Detail entry of the Result.
 */
using System;
using Xunit;

namespace DockMLibrary.Tests
{
    public class UserTests
    {
        [Fact]
        public void SettingsLoadTheThreeConnections()
        {
            // GetConfigData fills the static connection strings checked below, so it must run
            // first.
            Assert.Equal("OK", ConfigData.GetConfigData());
            Assert.Equal("Driver={SQL Server};Server=dock-db.example;Database=MinovioMobile;UID=sa;PWD=<password>", ConfigData.MOBIL_CON);
            Assert.Equal("Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>", ConfigData.FRIMS_CON);
            Assert.Equal("Driver={iSeries Access ODBC Driver};Server=as400.example;Database=AS400;UID=sa;PWD=<password>", ConfigData.AS400_CON);
        }

        [Fact]
        public void AnUnreadablePieceOfASettingKeepsItsPlace()
        {
            // Encryption is created by reflection with nonpublic construction allowed, and
            // DeMixData is invoked by name.
            object encryption = Activator.CreateInstance(typeof(ConfigData).Assembly.GetType("DockMLibrary.Encryption"), true);
            string pieces = "unreadable;" + new Encryption.Keys.Key().Encryption(512, "Database=Brims");
            // The unreadable piece comes back empty but the semicolon after it stays, so later
            // pieces keep their positions.
            Assert.Equal(";Database=Brims", encryption.GetType().GetMethod("DeMixData").Invoke(encryption, new object[] { pieces }));
        }

        [Fact]
        public void GetUserAnswersTheDeviceOrPermissionDenied()
        {
            Db.Device("4165550111", "3");
            // The number has an extra leading 1 and still matches the seeded device.
            Result ok = new Process().GetUser("14165550111");
            Assert.Equal("OK", ok.Title);
            Assert.Contains("\"Asset_ID\":\"A4165550111\"", ok.Detail[0]);
            Assert.Contains("\"Cust_ID\":\"3\"", ok.Detail[0]);

            // This number was never seeded.
            Result denied = new Process().GetUser("4165550999");
            Assert.Equal("Error", denied.Title);
            Assert.Equal("Permission Denied.", denied.Detail[0]);
        }

        [Fact]
        public void CustomerWithoutAs400StringIsInvalid()
        {
            // The third argument gives customer 77 an empty AS400 string.
            Db.Device("4165550112", "77", "");
            Result r = new Process().GetUser("4165550112");
            Assert.Equal("Error", r.Title);
            Assert.Equal("Invalid Customer.", r.Detail[0]);
        }
    }
}
