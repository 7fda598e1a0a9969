// Stand-in for the Alpha Vantage web service, which these machines can't reach. It answers the
// daily-series query that StockDataReader sends (GET /query?function=TIME_SERIES_DAILY&symbol=S
// &apikey=K&outputsize=compact|full&datatype=csv) from the price file prices.csv beside it:
// CSV, newest day first, the newest 100 days for compact and all for full; a short JSON error
// message for a missing apikey, another function or an unknown symbol.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace AlphaVantageStandIn
{
    public class Server
    {
        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            Start(prefix);
            Console.WriteLine("Alpha Vantage stand-in listening on " + prefix + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix)
        {
            var prices = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "prices.csv")).Skip(1)
                .Select(x => x.Split(new char[] { ',' }, 2)).ToLookup(x => x[0], x => x[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var answer = Encoding.UTF8.GetBytes(Answer(prices, context.Request.QueryString));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static string Answer(ILookup<string, string> prices, NameValueCollection query)
        {
            var days = prices[query["symbol"] ?? ""].OrderByDescending(x => x, StringComparer.Ordinal).ToList();
            if (string.IsNullOrEmpty(query["apikey"]) || query["function"] != "TIME_SERIES_DAILY" || days.Count == 0)
            {
                return "{\n    \"Error Message\": \"Invalid API call: check the apikey, function and symbol.\"\n}\n";
            }
            return "timestamp,open,high,low,close,volume\n" + string.Concat(days.Take(query["outputsize"] == "full" ? days.Count : 100).Select(x => x + "\n"));
        }
    }
}
