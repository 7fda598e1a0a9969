/*
 * One stock from the input list: Exchange, Trade and Name come from its first three columns,
 * AdditionalData holds the rest, and Program fills Data with the downloaded rows before export.
 */
using StockDataDownloader.StockData;
using System.Collections.Generic;

namespace StockDataDownloader.StockNames
{
    public class Stock
    {
        public string Exchange { get; set; }
        public string Trade { get; set; }
        public string Name { get; set; }
        public List<string> AdditionalData { get; set; }
        
        public List<StockDataDownloader.StockData.StockData> Data { get; set; }
    }
}
