/*
 * One day's price row: only Date is parsed, and the prices and volume keep the downloaded text, so
 * they are written out as received.
 */
using System;

namespace StockDataDownloader.StockData
{
    public class StockData
    {
        public DateTime Date { get; set; }
        public string Open { get; set; }
        public string High { get; set; }
        public string Low { get; set; }
        public string Close { get; set; }
        public string Volume { get; set; }

    }
}
