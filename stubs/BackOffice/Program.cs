// Stand-in for the back-office server, which can't be had here: the auth, OLAP report and logout calls that
// NewOlap makes, answered from a JSON array of orders.
// Usage: BackOffice <address, e.g. http://localhost:8080/resto/> <orders.json> <login> <password>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

public static class BackOffice
{
    public static void Main(string[] args)
    {
        Start(args[0], args[1], args[2], args[3]);
        Console.WriteLine($"Listening on {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on the address (ending in '/') until the listener is stopped.</summary>
    public static HttpListener Start(string address, string ordersFile, string login, string password)
    {
        var orders = JArray.Parse(File.ReadAllText(ordersFile)).Cast<JObject>().ToList();
        var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
        var keys = new HashSet<string>();
        var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var query = context.Request.QueryString;
                var path = context.Request.Url.AbsolutePath;
                var (status, answer) = (200, "");
                try
                {
                    if (path.EndsWith("/api/auth"))
                    {
                        if (query["login"] == login && hash.Equals(query["pass"], StringComparison.OrdinalIgnoreCase))
                            keys.Add(answer = Guid.NewGuid().ToString());
                        else
                            status = 401;
                    }
                    else if (path.EndsWith("/api/logout"))
                        keys.Remove(query["key"]);
                    else if (!path.EndsWith("/api/v2/reports/olap"))
                        status = 404;
                    else if (!keys.Contains(query["key"]))
                        status = 401;
                    else
                        answer = Report(orders, JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                }
                catch (Exception e)
                {
                    (status, answer) = (400, e.Message);
                }
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        });
        return listener;
    }

    /// <summary>Filters the orders, groups them by the row fields and computes each aggregate field per group.</summary>
    private static string Report(List<JObject> orders, JObject request)
    {
        IEnumerable<JObject> found = orders;
        foreach (var filter in ((JObject)request["filters"]).Properties())
        {
            var (field, rule) = (filter.Name, filter.Value);
            found = (string)rule["filterType"] == "DateRange"
                ? found.Where(o => InRange((string)o[field], rule))
                : found.Where(o => rule["values"].Any(v => (string)v == (string)o[field]));
        }
        var rowFields = request["groupByRowFields"].Select(f => (string)f).ToList();
        var aggregateFields = request["aggregateFields"].Select(f => (string)f).ToList();
        var data = found.GroupBy(o => string.Join("\n", rowFields.Select(f => (string)o[f]))).Select(group =>
        {
            var row = new JObject();
            var members = group.ToList();
            foreach (var field in rowFields)
                row[field] = members[0][field];
            foreach (var field in aggregateFields)
                row[field] = Aggregate(members, field);
            return row;
        });
        return new JObject { ["data"] = new JArray(data) }.ToString();
    }

    private static bool InRange(string value, JToken rule)
    {
        int low = string.CompareOrdinal(value, (string)rule["from"]), high = string.CompareOrdinal(value, (string)rule["to"]);
        return (low > 0 || low == 0 && (bool)rule["includeLow"]) && (high < 0 || high == 0 && (bool)rule["includeHigh"]);
    }

    private static decimal Aggregate(List<JObject> group, string field)
    {
        decimal Sum(string name) => group.Sum(o => (decimal?)o[name] ?? 0);
        var orderCount = group.Select(o => (string)o["UniqOrderId"]).Distinct().Count();
        if (field == "UniqOrderId")
            return orderCount;
        if (field.EndsWith(".Avg"))
            return group.Average(o => (decimal?)o[field[..^".Avg".Length]]) ?? 0;
        if (field.EndsWith(".averageByGuest"))
        {
            var guests = Sum("GuestNum");
            return guests == 0 ? 0 : Sum(field[..^".averageByGuest".Length]) / guests;
        }
        if (field.EndsWith(".average"))
            return Sum(field[..^".average".Length]) / orderCount;
        return Sum(field);
    }
}
