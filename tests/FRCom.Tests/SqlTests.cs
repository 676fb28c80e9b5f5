/*
 * Tests FReport.SelectDataset against a SqlServerStandIn that answers queries from a SQLite file,
 * Shop.db, which is created in a new folder for each test. xUnit builds a new SqlTests for every
 * test, so each one gets its own folder, port and server, and Dispose stops the server.
 * SelectItems makes the same calls a COM client makes in the same order: it sets the connection
 * string on ADODatabase1, names ADOQuery1 "Items", sets its SQL, then selects. Export then reads
 * back the PDF text so the rows can be checked.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Servers;
using Xunit;
using static FRCom.Tests.Helpers;

namespace FRCom.Tests
{
    public class SqlTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "frcom-tests", Guid.NewGuid().ToString("N"));
        private readonly int port = FreePort();
        private readonly SqlServerStandIn server;

        public SqlTests()
        {
            Directory.CreateDirectory(folder);
            // Three rows, one of them with a NULL price, so the tests can see how a missing value
            // prints.
            using (var database = new SqliteConnection("Data Source=" + Path.Combine(folder, "Shop.db")))
            using (var command = new SqliteCommand("CREATE TABLE Items (Name TEXT, Price REAL); INSERT INTO Items VALUES ('Tea', 2.5), ('Coffee', 4.25), ('Sugar', NULL);", database))
            {
                database.Open();
                command.ExecuteNonQuery();
            }
            // The server starts only after Shop.db exists and is filled.
            server = new SqlServerStandIn(port, folder);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>The calls a COM client makes to fill the data source Items.</summary>
        private bool SelectItems(FReport report, string connectionString, string query)
        {
            report.FindDatabase("ADODatabase1").PutConnectionString(connectionString);
            _IfrxADOQuery adoQuery = report.FindQuery("ADOQuery1");
            // Naming the query Items makes its rows feed the data source that the template's data
            // band uses.
            adoQuery.PutName("Items");
            adoQuery.Query = query;
            return report.SelectDataset(true, adoQuery);
        }

        /// <summary>
        /// The port follows the host with a comma, and Database=Shop matches the Shop.db file.
        /// </summary>
        private string ConnectionString => string.Format("Server=127.0.0.1,{0};Database=Shop;User Id=sa;Password=secret", port);

        private string Export(FReport report)
        {
            string pdf = Path.Combine(folder, "items.pdf");
            Assert.Equal("1", report.Create_PDF_from_FRX(pdf));
            return PdfText(pdf);
        }

        [Fact]
        public void SelectDatasetFillsTheDataBandWithOneLinePerRow()
        {
            FReport report = LoadReport();

            Assert.True(SelectItems(report, ConnectionString, "SELECT Name, Price FROM Items ORDER BY Name"));
            // ORDER BY Name gives Coffee, Sugar, Tea, and Sugar's NULL price prints nothing,
            // leaving that line as just the name.
            Assert.Contains("Coffee 4.25\nSugar\nTea 2.5\n", Export(report));
        }

        [Fact]
        public void ASecondSelectOnTheSameNameReplacesTheRows()
        {
            FReport report = LoadReport();
            SelectItems(report, ConnectionString, "SELECT Name, Price FROM Items");

            // Only Coffee passes Price > 3 (4.25 doubled is 8.5); Tea at 2.5 is dropped, and
            // Sugar's NULL comparison excludes it too, so the second select replaces all of the
            // first one's rows.
            Assert.True(SelectItems(report, ConnectionString, "SELECT Name, Price * 2 AS Price FROM Items WHERE Price > 3"));
            string text = Export(report);
            Assert.Contains("Coffee 8.5", text);
            Assert.DoesNotContain("Tea", text);
        }

        [Fact]
        public void AFailingQueryOrAnEmptyConnectionStringReturnsFalse()
        {
            FReport report = LoadReport();
            bool selected = true;
            string messages = Messages(() => selected = SelectItems(report, ConnectionString, "SELECT Name FROM Stock"));
            Assert.False(selected);
            // The SQLite error text passes through unchanged, and the failing query also goes to
            // the log.
            Assert.Contains("SelectDataset SQL error: SQLite Error 1: 'no such table: Stock'", messages);
            Assert.Contains("Query   : SELECT Name FROM Stock", LogText());

            // An empty connection string returns false without running the query, and the skip is
            // logged.
            Assert.False(SelectItems(report, "", "SELECT Name FROM Items"));
            Assert.Contains("SelectDataset | ConnStr is empty, skipping data load", LogText());
        }
    }
}
