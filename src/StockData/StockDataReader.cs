/*
 * Fetches one symbol's daily CSV from the configured web API and turns each row into StockData.
 * Any failure in the request or the parsing is logged and yields an empty list. The caller then
 * writes nothing for that stock, so it is not in the output file and is fetched again on the next
 * run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace StockDataDownloader.StockData
{
    public class StockDataReader
    {
        public static List<StockData> ReadStockData(string exchange, string trade)
        {
            var resultStock = new List<StockDataDownloader.StockData.StockData>();
            try
            {
                // The query uses trade only; exchange appears just in the error message.
                using (WebClient wc = new WebClient())
                using (Stream stream = wc.OpenRead(string.Format("{4}?function={0}&symbol={1}&apikey={2}&outputsize={3}&datatype=csv",
                    ConfigurationManager.AppSettings["Function"],
                    trade,
                    ConfigurationManager.AppSettings["ApiKey"],
                    ConfigurationManager.AppSettings["Mode"],
                    ConfigurationManager.AppSettings["ApiUrl"])))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The first line is the CSV column header.
                    var result = reader.ReadLine();
                    // When IncludeLatestData is false, the first data row after the header is read
                    // and dropped as well.
                    if (!Boolean.Parse(ConfigurationManager.AppSettings["IncludeLatestData"]))
                    {
                        result = reader.ReadLine();
                    }
                    while ((result = reader.ReadLine()) != null)
                    {
                        var resultArray = result.Split(new char[] { ',' });
                        if (Boolean.Parse(ConfigurationManager.AppSettings["LocalizeDecimalSeparator"]))
                        {
                            // Every "." in every column is replaced, so under a culture with a
                            // comma decimal separator "12.50" becomes "12,50"; the dash-separated
                            // date is unaffected.
                            resultArray = resultArray.Select(x => x.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToArray();
                        }
                        // A row with fewer than six columns or a differently formatted date
                        // throws, and the catch below discards every row read so far.
                        resultStock.Add(new StockDataDownloader.StockData.StockData() { Date = DateTime.ParseExact(resultArray[0], "yyyy-MM-dd", CultureInfo.InvariantCulture), Open = resultArray[1], High = resultArray[2], Low = resultArray[3], Close = resultArray[4], Volume = resultArray[5] });
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR when receiving data for " + trade + " (" + exchange + ")");
                resultStock = new List<StockData>();
            }

            return resultStock;
        }
    }
}
