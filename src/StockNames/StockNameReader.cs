/*
 * Reads the semicolon-separated input list named by the StockNames setting. Its first line gives
 * the column names used in the output header, and every later line becomes one Stock. On any error
 * a message is shown and a key press awaited, and whatever was read so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace StockDataDownloader.StockNames
{
    public class StockNameReader
    {
        public static List<Stock> ReadStockNames()
        {
            var result = new List<Stock>();

            try
            {
                using (var fs = File.OpenRead(ConfigurationManager.AppSettings["StockNames"]))
                using (var sr = new StreamReader(fs))
                {
                    sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine().Split(new List<char>() { ';' }.ToArray());
                        // AdditionalData keeps the last Count-3 fields, that is everything after
                        // the name: "X;ABC;Name;Sector;Country" gives Sector and Country. A line
                        // with fewer than three fields throws at line[2] and ends the reading.
                        result.Add(new Stock() { Exchange = line[0], Trade = line[1], Name = line[2], AdditionalData = line.Reverse().Take(line.Count() - 3).Reverse().ToList() });
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error when trying to load input data!");
                // Waits for a key so the message stays visible, then returns the stocks parsed
                // before the error.
                Console.ReadKey();
            }

            return result;
        }

        public static List<string> ReadStockNameHeader()
        {
            var result = new List<string>();

            try
            {
                using (var fs = File.OpenRead(ConfigurationManager.AppSettings["StockNames"]))
                using (var sr = new StreamReader(fs))
                {
                    // All header names are kept, including the first three, which Exporter places
                    // where exchange, trade and name are written.
                    result = sr.ReadLine().Split(new char[] { ';' }).ToList();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error when trying to load input data!");
                Console.ReadKey();
            }

            return result;
        }
    }
}
