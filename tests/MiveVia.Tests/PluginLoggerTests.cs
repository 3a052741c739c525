/*
 * Checks how PluginLogger formats its lines. The test class itself serves as the ILog that
 * PluginContext points to, so every message lands in lines with a one-letter level prefix. xUnit
 * creates a new instance for each test, so the constructor resets PluginContext.Log and each test
 * starts with an empty list.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Plugins.Common.Extensions;
using Resto.Front.Api.Plugins.Common.Logger;
using Xunit;

public class PluginLoggerTests : ILog
{
    /// <summary>
    /// One record serves as both an order and a kitchen order, so the same value can go to
    /// InfoOrder and InfoKOrder.
    /// </summary>
    private record Order(Guid Id, int Number) : IOrder, IKitchenOrder
    {
        public IReadOnlyList<ITable> Tables => null;
        public IReadOnlyList<IOrderItem> Items => null;
    }

    /// <summary>
    /// The id begins with 1234 and ends with abcd, so its trimmed form is easy to spot in the
    /// expected lines.
    /// </summary>
    private static readonly Guid Id = Guid.Parse("12345678-0000-0000-0000-00000000abcd");
    private readonly List<string> lines = new();
    private readonly PluginLogger logger = new("T");

    public PluginLoggerTests() => PluginContext.Log = this;

    void ILog.Info(string message) => lines.Add("I " + message);
    void ILog.Warn(string message) => lines.Add("W " + message);
    void ILog.Error(string message) => lines.Add("E " + message);
    void ILog.Error(string message, Exception exception) => lines.Add($"E {message} | {exception.Message}");

    [Fact]
    public void OrderTagsShapeTheLine()
    {
        var order = new Order(Id, 12);
        logger.InfoOrder("Saved", order);
        logger.InfoOrderCallerOnly(order);
        logger.InfoOrder("Saved", (IOrder)null);
        logger.InfoOrderCallerOnly(null);
        logger.InfoOrder("Saved", (Guid?)null);
        logger.InfoOrderIdCallerOnly(Id);
        logger.InfoKOrder("Cooked", order);
        logger.InfoKOrderId("Cooked", Id);
        // Every line carries the logger's name T and the calling test's name. For example, order
        // 12 gives "O #12-1234..abcd". A null order or null id leaves the message bare, and the
        // caller-only form with null gives empty text.
        const string prefix = "I [T:OrderTagsShapeTheLine] ";
        Assert.Equal(new[] { "Saved (O #12-1234..abcd)", "O #12-1234..abcd", "Saved", "", "Saved", "O-1234..abcd",
            "Cooked (KO #12-1234..abcd)", "Cooked (KO-1234..abcd)" }.Select(l => prefix + l), lines);
    }

    [Fact]
    public void WarnFlattensTheExceptionAndErrorPassesIt()
    {
        var failure = new InvalidOperationException("boom");
        logger.Warn("Late");
        logger.WarnOrder("Late", Id);
        logger.WarnKOrder("Late", new Order(Id, 3), failure);
        logger.Error("Failed");
        logger.ErrorOrder("Failed", Id, failure);
        const string at = "[T:WarnFlattensTheExceptionAndErrorPassesIt] ";
        // Warn with an exception appends ". Ex: " and the exception's text to a single line. Error
        // hands the exception on to ILog.Error, which this class renders as " | boom".
        Assert.Equal(new[] { "W " + at + "Late", "W " + at + "Late (O-1234..abcd)",
            "W " + at + "Late (KO #3-1234..abcd). Ex: " + failure, "E " + at + "Failed", "E " + at + "Failed (O-1234..abcd) | boom" }, lines);
    }

    [Fact]
    public void ToTrimStringKeepsBothEndsWithinHalfTheText()
    {
        // By default four characters are kept from each end. With 17, the first and last 17 of the
        // 36-character id are kept. With 18 (18+18 covers all 36) and with 0, the whole text comes
        // back.
        Assert.Equal("1234..abcd", Id.ToTrimString());
        Assert.Equal("12345678-0000-000..0000-00000000abcd", Id.ToTrimString(17));
        Assert.Equal(Id.ToString(), Id.ToTrimString(18));
        Assert.Equal(Id.ToString(), Id.ToTrimString(0));
    }
}
