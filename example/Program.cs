// The host program's part, and no more: plain SDK services, then the plug-in is created, its menu button
// clicked, an order screen, an order change and a cheque printing raised, and the plug-in disposed.
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace System.Runtime.CompilerServices { internal static class IsExternalInit { } }

/// <summary>
/// These records implement the SDK's order interfaces with positional properties, so Main can build
/// a whole order tree in one expression.
/// </summary>
internal record Order(Guid Id, int Number, IReadOnlyList<ITable> Tables, IReadOnlyList<IOrderItem> Items) : IOrder;
internal record Table(IRestaurantSection RestaurantSection) : ITable;
internal record Section(ITerminalsGroup TerminalsGroup) : IRestaurantSection;
internal record TerminalsGroup(IPriceCategory PriceCategory) : ITerminalsGroup;
/// <summary>
/// PriceCategory and Product implement empty interfaces and need no members; as records with no
/// fields, any two instances of one of them compare equal.
/// </summary>
internal record PriceCategory : IPriceCategory;
internal record Product : IProduct;
internal record ProductItem(IProduct Product) : IOrderProductItem;
/// <summary>
/// Main pushes this screen through Screens to raise a screen change that holds the order.
/// </summary>
internal record OrderEditScreen(IOrder Order) : IOrderEditScreen;

/// <summary>
/// One object acts as every host service: log, operations, notifications, cheque printing
/// notification, view manager and receipt printer. Main can therefore hand the same instance to
/// PluginContext and to the menu callback.
/// </summary>
internal class Host : ILog, IOperationService, INotificationService, ICashChequePrintingNotification, IViewManager, IReceiptPrinter
{
    /// <summary>
    /// Holds the callback from the latest AddButtonToPluginsMenu call, so a second registration
    /// replaces the first. Disposing any token it returned sets it back to null, even if another
    /// callback was registered since.
    /// </summary>
    public Action<(IViewManager vm, IReceiptPrinter printer)> Button;
    /// <summary>
    /// Set and cleared the same way as Button, through Subscribe below.
    /// </summary>
    public Func<Guid, ShortenedChequeExtensions> Printing;
    /// <summary>
    /// Main raises the screen and order events itself through these subjects. OnNext reaches the
    /// observers subscribed through ScreenChanged and OrderChanged synchronously, on Main's thread.
    /// </summary>
    public readonly Subject<IScreen> Screens = new();
    public readonly Subject<EntityChangedEventArgs<IOrder>> Orders = new();

    public void Info(string message) => Console.WriteLine("INFO  " + message);
    public void Warn(string message) => Console.WriteLine("WARN  " + message);
    public void Error(string message) => Console.WriteLine("ERROR " + message);
    /// <summary>
    /// The interpolation calls the exception's ToString, so its type, message and stack trace all
    /// go to the console.
    /// </summary>
    public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message}: {exception}");

    public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
    {
        Button = callback;
        return Disposable.Create(() => Button = null);
    }

    // This host's menu has no modifiers.
    public IReadOnlyList<IModifier> GetSimpleModifiers(IProduct product, IPriceCategory priceCategory) => new IModifier[0];
    /// <summary>
    /// Both modifier lists come back as new empty arrays, never null, so a caller can loop over
    /// them without a check.
    /// </summary>
    public IReadOnlyList<IModifier> GetGroupModifiers(IProduct product, IPriceCategory priceCategory) => new IModifier[0];

    /// <summary>
    /// The host is its own cheque printing notification, so Subscribe below is what
    /// Notifications.CashChequePrinting leads to.
    /// </summary>
    public ICashChequePrintingNotification CashChequePrinting => this;
    public IObservable<IScreen> ScreenChanged => Screens;
    public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => Orders;

    public IDisposable Subscribe(Func<Guid, ShortenedChequeExtensions> handler)
    {
        Printing = handler;
        return Disposable.Create(() => Printing = null);
    }

    /// <summary>
    /// Reads one console line as the keyboard's text; initialText is not shown. At end of input
    /// Console.ReadLine returns null.
    /// </summary>
    public string ShowKeyboard(string caption, string initialText)
    {
        Console.Write(caption + ": ");
        return Console.ReadLine();
    }

    /// <summary>
    /// PluginContext is filled before the plug-in is constructed, so the services are already in
    /// place when its constructor runs. The scripted events then run while the plug-in is alive.
    /// </summary>
    private static void Main()
    {
        var host = new Host();
        PluginContext.Log = host;
        PluginContext.Operations = host;
        PluginContext.Notifications = host;
        // Leaving this block disposes the plug-in, which happens after the user presses Enter.
        using (new Resto.Front.Api.MiveVia.MiveVia())
        {
            // Calls the stored callback directly, with the host as both view manager and receipt
            // printer. If no button was registered, Button is null and this throws
            // NullReferenceException.
            host.Button((host, host));
            // Builds order number 1 with one table, whose section, terminal group and price
            // category are created inline, and one plain product item.
            var order = new Order(Guid.NewGuid(), 1, new[] { new Table(new Section(new TerminalsGroup(new PriceCategory()))) },
                new[] { new ProductItem(new Product()) });
            host.Screens.OnNext(new OrderEditScreen(order));
            host.Orders.OnNext(new EntityChangedEventArgs<IOrder>(order));
            // The extensions the handler returns are discarded. A null Printing throws here, just
            // as a null Button does above.
            host.Printing(order.Id);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
        }
    }
}
