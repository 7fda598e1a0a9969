/*
 * Appends stocks' daily rows to the output file as text separated by the current culture's list
 * separator, and writes a header only when the file does not exist yet. Each row holds the date,
 * its year, month and day, the exchange, trade and name, the stock's extra input columns, then
 * open, high, low, close and volume.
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
    public class Exporter
    {
        /// <summary>
        /// Wraps a single stock so both overloads share one write path.
        /// </summary>
        public static void Export(StockNames.Stock stock, List<string> header)
        {
            Export(new List<Stock>() { stock }, header);
        }

        public static void Export(List<Stock> stocks, List<string> header)
        {
            // Check and create directories and files
            if (!Directory.Exists(ConfigurationManager.AppSettings["OutputDir"]))
            {
                Directory.CreateDirectory(ConfigurationManager.AppSettings["OutputDir"]);
            }

            // This must be decided before the appending StreamWriter creates the file, or the
            // header would never be written.
            var requiresHeader = false;
            if (!File.Exists(ConfigurationManager.AppSettings["OutputDir"] + ConfigurationManager.AppSettings["OutputFile"]))
            {
                requiresHeader = true;
            }
            using (TextWriter tw = new StreamWriter(ConfigurationManager.AppSettings["OutputDir"] + ConfigurationManager.AppSettings["OutputFile"], true))
            {
                // Write header
                if (requiresHeader)
                {
                    // The input header's own names fill the columns between Day and Open; Union,
                    // unlike Concat, drops any repeated column name.
                    tw.WriteLine(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, new List<string>() { "Date", "Year", "Month", "Day" }.Union(header).Union(new List<string>() { "Open", "High", "Low", "Close", "Volume" }).Select(Quote)));
                }

                // Stocks in the batch are written sorted by Name.
                foreach (var stock in stocks.OrderBy(x => x.Name))
                {
                    // A DayLimitToIgnore of 0 turns the check off. With a limit of 30 and a newest
                    // row 45 days old, 45 >= 30 discards the stock; a stock with no rows writes
                    // nothing anyway.
                    if (Int32.Parse(ConfigurationManager.AppSettings["DayLimitToIgnore"]) != 0 && stock.Data.Count() > 0 && DateTime.Now.Subtract(stock.Data.Max(x => x.Date)).TotalDays >= Int32.Parse(ConfigurationManager.AppSettings["DayLimitToIgnore"]))
                    {
                        Console.WriteLine("DISCARDED " + stock.Name + " with symbol " + stock.Trade + " (" + stock.Exchange + ") because limit of inactivity has been violated.");
                        continue;
                    }

                    foreach (var s in stock.Data)
                    {
                        // Year, Month and Day are written without padding, so day 7 becomes "7",
                        // while the Date column keeps the zero-padded yyyy-MM-dd form.
                        var currentLine = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, new List<string>() { s.Date.ToString("yyyy-MM-dd"), s.Date.Year.ToString(), s.Date.Month.ToString(), s.Date.Day.ToString(), stock.Exchange, stock.Trade, stock.Name }.Concat(stock.AdditionalData).Concat(new List<string>() { s.Open, s.High, s.Low, s.Close, s.Volume }).Select(Quote));
                        tw.WriteLine(currentLine);
                    }
                }
            }
        }

        // A field holding the list separator or a quote is written in quotes, its quotes doubled
        private static string Quote(string field)
        {
            // With ";" as separator, a"b becomes "a""b" in quotes; a null field passes through as
            // null and is written empty.
            return field != null && (field.Contains(CultureInfo.CurrentCulture.TextInfo.ListSeparator) || field.Contains("\"")) ? "\"" + field.Replace("\"", "\"\"") + "\"" : field;
        }
    }
}
