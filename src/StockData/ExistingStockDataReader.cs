/*
 * Rebuilds the list of stocks already written to the output file, so a restarted run can skip
 * them; a missing file gives an empty list.
 */
using StockDataDownloader.StockNames;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

namespace StockDataDownloader.StockData
{
    public class ExistingStockDataReader
    {
        public static List<Stock> ReadStocks()
        {
            var list = new List<Tuple<String, string, string>>();
            if (File.Exists(ConfigurationManager.AppSettings["OutputDir"] + ConfigurationManager.AppSettings["OutputFile"]))
            {
                using (var fs = File.OpenRead(ConfigurationManager.AppSettings["OutputDir"] + ConfigurationManager.AppSettings["OutputFile"]))
                using (var sr = new StreamReader(fs))
                {
                    // Skips the header row that Exporter writes for a new file.
                    sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        // Columns 4, 5 and 6 hold exchange, trade and name, because Exporter
                        // writes them right after Date, Year, Month and Day.
                        var line = sr.ReadLine().Split(new List<string>() { CultureInfo.CurrentCulture.TextInfo.ListSeparator }.ToArray(), StringSplitOptions.None);
                        var tuple = new Tuple<String, string, string>(line[4], line[5], line[6]);
                        list.Add(tuple);
                    }
                }
            }

            // Each stock has one row per day, and Distinct collapses them because Tuple compares
            // by value; AdditionalData and Data stay unset.
            return list.Distinct().Select(x => new Stock { Exchange = x.Item1, Trade = x.Item2, Name = x.Item3 }).ToList();
        }
    }
}
