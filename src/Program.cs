/*
 * Restores the stocks already present in the output file, reads the input list's header and then
 * downloads and appends daily data for every listed stock not yet exported. Downloads run in
 * parallel, capped by the ParallelConnections setting, and each one first sleeps for the Delay
 * setting. The export and the key check share one lock, so appends to the single output file never
 * interleave.
 */
using StockDataDownloader.StockData;
using StockDataDownloader.StockNames;
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace StockDataDownloader
{
    class Program
    {
        [DllImport("user32.dll")]
        public static extern int DeleteMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();
        const int MF_BYCOMMAND = 0;
        public const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Serializes Exporter calls and the exit check across the parallel download bodies.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// The close item is removed from the console window's system menu, so pressing a key is
        /// the way to stop, and it only takes effect between exports.
        /// </summary>
        static void Main(string[] args)
        {
            // Disable closing 
            DeleteMenu(GetSystemMenu(GetConsoleWindow(), false), SC_CLOSE, MF_BYCOMMAND);

            Console.WriteLine("Try to restore previous session...");
            var previousSessionStocks = ExistingStockDataReader.ReadStocks();
            Console.WriteLine("Found " + previousSessionStocks.Count() + " stocks which will be skipped.");

            Console.WriteLine("Reading header information of stock input file...");
            var header = StockNameReader.ReadStockNameHeader();

            Console.WriteLine("Reading stock information from input file...");
            // A stock is skipped when a row already in the file matches both its Exchange and its
            // Trade; the filtered list is materialized with ToList before the parallel loop
            // starts.
            Parallel.ForEach(StockNameReader.ReadStockNames().Where(x => !previousSessionStocks.Any(k => x.Exchange == k.Exchange && x.Trade == k.Trade)).ToList(), new ParallelOptions() { MaxDegreeOfParallelism = Int32.Parse(ConfigurationManager.AppSettings["ParallelConnections"]) }, thisStock =>
            {
                System.Threading.Thread.Sleep(Int32.Parse(ConfigurationManager.AppSettings["Delay"]));
                Console.WriteLine("Receiving stock data for " + thisStock.Name + "...");
                thisStock.Data = StockDataReader.ReadStockData(thisStock.Exchange, thisStock.Trade);
                lock (lockObject)
                {
                    Exporter.Export(thisStock, header);
                    // Exit happens only after a finished export inside the lock, so no stock is
                    // left half written; stocks still downloading are not in the file and are
                    // fetched again on the next run.
                    if (Console.KeyAvailable)
                    {
                        Environment.Exit(1);
                    }
                }
            });
        }
    }
}
