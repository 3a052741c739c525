using System.Net;
using System.Net.Sockets;
using Resto.Front.Api.MiveVia;
using Xunit;

public class NewOlapTests
{
    private static readonly DateTime Today = DateTime.Today;

    private static List<KPIData> Load(string password)
    {
        // Binding port 0 lets the OS pick a free port, and the probe is stopped so HttpListener
        // can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Newtonsoft's parser accepts the single-quoted JSON. DiscountSum is derived as sum minus
        // discounted.
        string Order(string department, DateTime day, string id, int guests, int sum, int discounted, int cost) =>
            $"{{'Department.Code':'{department}','OpenDate.Typed':'{day:yyyy-MM-dd}','CloseTime':'20','UniqOrderId':'{id}','GuestNum':{guests}," +
            $"'DishSumInt':{sum},'DishDiscountSumInt':{discounted},'DiscountSum':{sum - discounted},'ProductCostBase.ProductCost':{cost}}}";
        var file = Path.GetTempFileName();
        // Orders a and b are D1 today, c is D1 yesterday, and d is D2 today; the department filter
        // drops d.
        File.WriteAllText(file, "[" + string.Join(",",
            Order("D1", Today, "a", 3, 300, 270, 100), Order("D1", Today, "b", 1, 100, 90, 40),
            Order("D1", Today.AddDays(-1), "c", 2, 200, 200, 80), Order("D2", Today, "d", 5, 900, 900, 300)) + "]");
        var server = BackOffice.Start($"http://localhost:{port}/resto/", file, "admin", "secret");
        try
        {
            return new NewOlap($"http://localhost:{port}/resto", "admin", NewOlap.HashCode(password))
                .Load<KPIData>("D1", Today, Today.AddDays(1), Today.AddDays(-1), Today);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void LoadMergesTodayAndTheDayBeforeForTheDepartment()
    {
        // Tracing the stub's Aggregate for today (a and b): 2 orders, dish sum 300+100=400,
        // discounted 270+90=360, discount 40, average 360/2=180, per guest 360/(3+1)=90. Yesterday
        // (c alone): 200, 200, 0, average 200/1=200, per guest 200/2=100.
        var row = Assert.Single(Load("secret"));
        Assert.Equal(("D1", "20"), (row.Department, row.CloseTime));
        Assert.Equal((2, "2", 400m, 360m, 40m, 180m, 90m),
            (row.UniqOrderId, row.GuestNum, row.DishSumInt, row.DishDiscountSumInt, row.DiscountSum, row.DishDiscountSumIntaverage, row.DishDiscountSumIntaverageByGuest));
        Assert.Equal((1, "2", 200m, 200m, 0m, 200m, 100m, "80"),
            (row.Before_UniqOrderId, row.Before_GuestNum, row.Before_DishSumInt, row.Before_DishDiscountSumInt, row.Before_DiscountSum,
             row.Before_DishDiscountSumIntaverage, row.Before_DishDiscountSumIntaverageByGuest, row.Before_Cost));
    }

    [Fact]
    public void LoadWithAWrongPasswordThrows()
    {
        // The stub answers the auth call with 401, and WebClient raises this as a WebException
        // that carries the HttpWebResponse.
        var error = Assert.Throws<WebException>(() => Load("wrong"));
        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
    }

    [Fact]
    public void SelectorDataComparesByTextAndHashCodeIsHexSha1()
    {
        // SelectorData treats 5 and "5" alike, but the number and the order of the values matter.
        var key = new SelectorData { data = new List<object> { 5, "a" } };
        Assert.Equal(key, new SelectorData { data = new List<object> { "5", "a" } });
        Assert.Equal(key.GetHashCode(), new SelectorData { data = new List<object> { "5", "a" } }.GetHashCode());
        Assert.NotEqual(key, new SelectorData { data = new List<object> { 5 } });
        Assert.NotEqual(key, new SelectorData { data = new List<object> { "a", 5 } });
        // The comparison ignores case, as the stub server also does when it checks its own
        // uppercase hex against the login.
        Assert.Equal("e53e230f35ee1f058832fec639bce320e95a6ebf", NewOlap.HashCode("secret"), ignoreCase: true);
    }
}
