/*
 * Runs the stock download pipeline against the local Server, which answers from prices.csv, with
 * every setting pointed at a fresh temporary folder, and checks the exported CSV and the console
 * messages. Run repeats the main program's steps, so the reader, exporter and existing-data reader
 * are exercised together. The constructor resets all settings and the console before each test,
 * because several tests change them.
 */
using AlphaVantageStandIn;
using StockDataDownloader.StockData;
using StockDataDownloader.StockNames;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace StockDataDownloader.Tests
{
    // Settings and the console are process-wide, so every test is in this one class and they run one at a time.
    public class JobTests
    {
        /// <summary>
        /// Static, so the server is started once and every test instance shares its URL.
        /// </summary>
        static readonly string ApiUrl = StartStandIn();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets an empty folder. The
        /// trailing slash lets file names be appended directly.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName + "/";
        readonly StringWriter console = new StringWriter();

        public JobTests()
        {
            // Gives a fixed number format, so the expected decimal points hold. One test switches
            // to de-DE on purpose.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Captures everything the code prints, so tests can assert on the error messages.
            Console.SetOut(console);
            // All settings are written again here, because a test that changed one would otherwise
            // affect the next test.
            ConfigurationManager.AppSettings["StockNames"] = dir + "stocks.csv";
            ConfigurationManager.AppSettings["OutputDir"] = dir + "output/";
            ConfigurationManager.AppSettings["OutputFile"] = "stockdata.csv";
            ConfigurationManager.AppSettings["ApiUrl"] = ApiUrl;
            ConfigurationManager.AppSettings["Function"] = "TIME_SERIES_DAILY";
            ConfigurationManager.AppSettings["ApiKey"] = "demo";
            ConfigurationManager.AppSettings["Mode"] = "compact";
            ConfigurationManager.AppSettings["IncludeLatestData"] = "true";
            ConfigurationManager.AppSettings["LocalizeDecimalSeparator"] = "false";
            ConfigurationManager.AppSettings["DayLimitToIgnore"] = "0";
        }

        static string StartStandIn()
        {
            // Port 0 makes the OS choose a free port. It is read, released, and then handed to the
            // server.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server.Start("http://localhost:" + port + "/");
            // The returned URL has the /query path that the server's query string is read from.
            return "http://localhost:" + port + "/query";
        }

        // The steps of Program.Main, one stock after another
        static void Run()
        {
            var previousSessionStocks = ExistingStockDataReader.ReadStocks();
            var header = StockNameReader.ReadStockNameHeader();
            // Stocks whose exchange and trade pair is already in the output are skipped. ToList
            // takes the list before exporting starts.
            foreach (var thisStock in StockNameReader.ReadStockNames().Where(x => !previousSessionStocks.Any(k => x.Exchange == k.Exchange && x.Trade == k.Trade)).ToList())
            {
                thisStock.Data = StockDataReader.ReadStockData(thisStock.Exchange, thisStock.Trade);
                Exporter.Export(thisStock, header);
            }
        }

        void WriteStocks(params string[] stocks)
        {
            // The stock list uses semicolons and has a header row, which ReadStockNameHeader
            // supplies.
            File.WriteAllLines(dir + "stocks.csv", new[] { "Exchange;Trade;Name;Country" }.Concat(stocks));
        }

        string[] Output()
        {
            return File.ReadAllLines(dir + "output/stockdata.csv");
        }

        [Fact]
        public void DownloadAndExportWritesHeaderOnceThenEveryDayOfEveryStock()
        {
            WriteStocks("NYSE;IBM;International Business Machines;USA", "NASDAQ;MSFT;Microsoft, Corp.;USA");
            Run();
            var lines = Output();
            Assert.Equal("Date,Year,Month,Day,Exchange,Trade,Name,Country,Open,High,Low,Close,Volume", lines[0]);
            // 1 header line, 5 MSFT rows and 5 IBM rows gives 11 lines. The MSFT name contains a
            // comma, so it must appear quoted.
            Assert.Equal(11, lines.Length);
            Assert.Equal("2026-12-11,2026,12,11,NYSE,IBM,International Business Machines,USA,232.60,233.90,230.20,231.05,3650980", lines[1]);
            Assert.Equal(5, lines.Count(x => x.Contains(",NASDAQ,MSFT,\"Microsoft, Corp.\",USA,")));
        }

        [Fact]
        public void RowOptionsLeaveOutNewestDayAndLocalizeDecimalSeparator()
        {
            ConfigurationManager.AppSettings["IncludeLatestData"] = "false";
            ConfigurationManager.AppSettings["LocalizeDecimalSeparator"] = "true";
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            WriteStocks("NYSE;IBM;International Business Machines;USA");
            Run();
            var lines = Output();
            // With the newest day left out, IBM's 5 days become 4 rows, plus the header.
            Assert.Equal(5, lines.Length);
            // Fields are joined with the current culture's list separator, and prices use the
            // decimal comma.
            Assert.Equal(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, "2026-12-10", "2026", "12", "10", "NYSE", "IBM", "International Business Machines", "USA", "235,00", "235,80", "231,70", "232,45", "4105620"), lines[1]);
        }

        [Fact]
        public void NextRunSkipsExportedStocksAndTriesFailedOnesAgain()
        {
            WriteStocks("NYSE;IBM;International Business Machines;USA", "NASDAQ;NOPE;Unknown Symbol Inc;USA");
            Run();
            var firstRun = Output();
            // NOPE fails, so only IBM reaches the output.
            Assert.Equal("IBM", Assert.Single(ExistingStockDataReader.ReadStocks()).Trade);
            Run();
            // The second run adds nothing for IBM and leaves the file byte-for-byte the same.
            Assert.Equal(firstRun, Output());
            // Split gives one more part than there are matches, so the result 2 means NOPE was
            // tried once in each run.
            Assert.Equal(2, console.ToString().Split("ERROR when receiving data for NOPE (NASDAQ)").Length - 1);
        }

        [Fact]
        public void InactiveStockIsLeftOutOnlyWhenDayLimitIsSet()
        {
            var header = new List<string>() { "Exchange", "Trade", "Name" };
            // With a 30-day limit, a newest day exactly 30 days back is dropped and one 29 days
            // back is kept.
            ConfigurationManager.AppSettings["DayLimitToIgnore"] = "30";
            Exporter.Export(new List<Stock>() { StockWithNewestDay("OLD", -30), StockWithNewestDay("NEW", -29) }, header);
            ConfigurationManager.AppSettings["DayLimitToIgnore"] = "0";
            // A limit of 0 keeps even a stock whose newest day is 3000 days old.
            Exporter.Export(StockWithNewestDay("ANCIENT", -3000), header);
            // Data rows are read at field 5, which holds the trade after Date, Year, Month, Day
            // and Exchange. The header line is read at field 0.
            Assert.Equal(new[] { "Date", "NEW", "ANCIENT" }, Output().Select(x => x.Split(',')[x.StartsWith("Date") ? 0 : 5]).Distinct());
            Assert.Contains("DISCARDED OLD with symbol OLD (X) because limit of inactivity has been violated.", console.ToString());
        }

        static Stock StockWithNewestDay(string trade, int days)
        {
            // Two days per stock; the second is the newest, at the given offset from now.
            var data = new List<StockData.StockData>() { new StockData.StockData() { Date = DateTime.Now.AddDays(days - 1) }, new StockData.StockData() { Date = DateTime.Now.AddDays(days) } };
            return new Stock() { Exchange = "X", Trade = trade, Name = trade, AdditionalData = new List<string>(), Data = data };
        }

        [Fact]
        public void DataThatCannotBeHadPrintsErrorAndGivesNoRows()
        {
            // Covers three failures: an unknown symbol, an empty API key, and port 1, where
            // nothing answers. Each one prints a line and returns no rows.
            Assert.Empty(StockDataReader.ReadStockData("NASDAQ", "NOPE"));
            ConfigurationManager.AppSettings["IncludeLatestData"] = "false";
            ConfigurationManager.AppSettings["ApiKey"] = "";
            Assert.Empty(StockDataReader.ReadStockData("NYSE", "IBM"));
            ConfigurationManager.AppSettings["ApiUrl"] = "http://localhost:1/query";
            Assert.Empty(StockDataReader.ReadStockData("NASDAQ", "MSFT"));
            Assert.Equal("ERROR when receiving data for NOPE (NASDAQ)\nERROR when receiving data for IBM (NYSE)\nERROR when receiving data for MSFT (NASDAQ)\n", console.ToString());
        }

        [Fact]
        public void MissingInputFilePrintsError()
        {
            // It then waits for a key, which throws here since the tests have no console input
            Assert.Throws<InvalidOperationException>(() => StockNameReader.ReadStockNameHeader());
            // This test never writes stocks.csv, so the input file is missing.
            Assert.Equal("Error when trying to load input data!\n", console.ToString());
        }
    }
}
