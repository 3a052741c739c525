/*
 * Runs a front-terminal plugin that keeps a Stat window on a WPF UI thread and shows it only while
 * an order edit screen displays an order that CheckOrder finds free of modifiers. The constructor
 * starts or reuses a WPF application, creates the window on its dispatcher, adds a plugins-menu
 * button that stores a password hash in settings, and subscribes to cheque printing, screen
 * changes and order changes. Screen changes set currentOrderId. Order changes for that id re-run
 * CheckOrder, and both handlers pass Show or Hide to the UI dispatcher. Cheque printing refreshes
 * the window's data on a pool thread, and Dispose unsubscribes, closes the window and stops the UI
 * thread if this plugin started it. The same file also declares the OLAP attribute markers,
 * KPIData, which pairs current figures with LastPeriod ones, and SelectorData, whose instances are
 * compared by element text.
 */
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Plugins.Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Resto.Front.Api.MiveVia
{
    [PluginLicenseModuleId(21016318)]
    public partial class MiveVia : IFrontPlugin, IDisposable, IObserver<IScreen>, IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Holds the menu button and every subscription in the order they were added, so Dispose
        /// releases them in reverse: the order-change subscription first and the menu button last.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;
        /// <summary>
        /// Id of the order on the current order edit screen, or Guid.Empty while any other screen
        /// is active. OnNext(IScreen) writes it, and the order-change handler reads it as its
        /// filter.
        /// </summary>
        private Guid currentOrderId = Guid.Empty;

        [UsedImplicitly]
        public void Dispose()
        {
            // Subscriptions are released before the window is closed, so later notifications no
            // longer reach Show or Hide while Close runs.
            while (subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
            // The window belongs to the UI thread, so it is closed through that dispatcher. The
            // dispatcher is shut down only afterwards, because Invoke needs it still running.
            Application.Current.Dispatcher.Invoke(() => stat?.Close());
            ShutdownUiDispatcher();
        }

        /// <summary>
        /// Shared by all instances; each line it writes is tagged MiveVia plus the calling member's
        /// name.
        /// </summary>
        private static readonly PluginLogger _logger = new("MiveVia");

        public MiveVia()
        {
            subscriptions = new Stack<IDisposable>();

            // LogSettings catches its own errors, so unreadable settings are logged but do not
            // stop construction.
            LogSettings();
            _logger.Info("MiveVia started...");

            // Must come before the Invoke below: with no WPF application, Application.Current
            // would be null and the Invoke would throw.
            InitializeUiDispatcher();
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Created on the UI thread, which then owns the window; every later Show, Hide and
                // Close goes back through the same dispatcher.
                this.stat = new Stat();
            });

            // The button's disposable goes on the stack like the subscriptions, so it is released
            // last in Dispose.
            subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Norvimex: Ввести пароль", callback =>
            {
                var password = callback.vm.ShowKeyboard("Введите пароль", "");
                // A blank or whitespace entry leaves the stored hash unchanged; otherwise the
                // lower-cased result of NewOlap.HashCode is saved, not the password.
                if (!string.IsNullOrWhiteSpace(password))
                {
                    Properties.Settings.Default.PasswordHash = NewOlap.HashCode(password).ToLower();
                    Properties.Settings.Default.Save();
                }
            }));

            subscriptions.Push(PluginContext.Notifications.CashChequePrinting.Subscribe(CashChequePrinting));
            subscriptions.Push(PluginContext.Notifications.ScreenChanged.Subscribe(this));
            subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(this));
            // Loads the window's data once at start-up, before any cheque has been printed.
            stat?.UpdateData();
        }

        private Stat stat;
        // Set when InitializeUiDispatcher started the application; a reused one is left to its owner.
        private static bool ownsUiDispatcher;

        /// <summary>
        /// Returns null at once without waiting for the refresh, so cheque printing does not wait
        /// on UpdateData, which runs on a thread-pool thread.
        /// </summary>
        public ShortenedChequeExtensions CashChequePrinting(Guid orderId)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                _logger.Info("CashChequePrinting");
                stat?.UpdateData();
            });
            return null;
        }

        /// <summary>
        /// When the host already has a WPF application, it is reused and ownsUiDispatcher stays
        /// false. Otherwise a new application runs on its own STA thread, which WPF requires, and
        /// this method blocks until Startup fires, so the dispatcher is running before the
        /// constructor invokes on it.
        /// </summary>
        private static void InitializeUiDispatcher()
        {
            if (Application.Current != null) return;

            using var uiThreadStartedSignal = new System.Threading.ManualResetEvent(false);

            var uiThread = new System.Threading.Thread(() =>
            {
                // OnExplicitShutdown keeps the application alive while the Stat window is hidden
                // or closed; only ShutdownUiDispatcher ends it.
                var app = new Application
                {
                    ShutdownMode = ShutdownMode.OnExplicitShutdown
                };
                StartupEventHandler startupHandler = null;
                // The handler unsubscribes itself, so the signal is set once, on the first
                // Startup.
                startupHandler = (s, e) =>
                {
                    uiThreadStartedSignal.Set();
                    app.Startup -= startupHandler;
                };
                app.Startup += startupHandler;
                app.Run();
            });
            uiThread.SetApartmentState(System.Threading.ApartmentState.STA);
            uiThread.Start();
            ownsUiDispatcher = true;
            
            // Blocks the caller until Startup has run on the new thread; the using declaration
            // disposes the event only after this wait returns.
            uiThreadStartedSignal.WaitOne();
        }

        /// <summary>
        /// Stops only a dispatcher this plugin started, then joins its thread, so Dispose returns
        /// after app.Run has exited.
        /// </summary>
        private static void ShutdownUiDispatcher()
        {
            if (!ownsUiDispatcher) return;
            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Dispatcher.Thread.Join();
        }

        /// <summary>
        /// Errors and completion on the notification streams are ignored; the subscriptions stay on
        /// the stack until Dispose.
        /// </summary>
        public void OnError(Exception error)
        {

        }

        public void OnCompleted()
        {

        }

        /// <summary>
        /// An order edit screen makes its order the current one and shows the window where CheckOrder allows it.
        /// Any other screen clears the current order and hides the window.
        /// </summary>
        public void OnNext(IScreen value)
        {
            try
            {
                bool show = false;
                currentOrderId = Guid.Empty;
                if (value is IOrderEditScreen screen)
                {
                    currentOrderId = screen.Order.Id;
                    show = CheckOrder(screen.Order);
                }
                _logger.Info($"Show: {show} {currentOrderId}");
                // Invoke is synchronous: this handler returns only after Show or Hide has run on
                // the UI thread.
                Application.Current.Dispatcher.Invoke(show ? ShowStat : HideStat);
            }
            catch (Exception e)
            {
                _logger.Error("Error while handling screen changed event", e);
            }
        }

        public void OnNext(EntityChangedEventArgs<IOrder> value)

        {
            bool show = false;
            try
            {

                // Only changes to the order held in currentOrderId are acted on. Others return
                // before the window is touched.
                if (value.Entity.Id != currentOrderId)
                    return;
                // Re-evaluated on every change to the current order. Adding an item that has
                // modifiers hides the window, and removing it shows the window again.
                show = CheckOrder(value.Entity);

                _logger.Info($"Show: {show} {currentOrderId}");

                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (show)
                        stat?.Show();
                    else
                        stat?.Hide();
                });
            }
            catch (Exception e)
            {
                _logger.Error("Error while handling order changed event", e);
            }
        }

        /// <summary>
        /// Returns true unless some item has modifiers. The first such item logs once and ends the
        /// scan. For example, items [a plain product, a compound whose primary component carries a
        /// modifier] pass the first item and return false at the second. An order with no items
        /// returns true. With no table, priceCategory is passed on as null.
        /// </summary>
        private static bool CheckOrder(IOrder value)
        {
            bool show = true;
            // The price category comes from the terminal group of the first table's section;
            // an order with no table has none.
            var priceCategory = value.Tables.FirstOrDefault()?.RestaurantSection.TerminalsGroup.PriceCategory;
           
            foreach (var orderItem in value.Items)
            {
                if (orderItem is IOrderProductItem productItem)
                {
                    if (PluginContext.Operations.GetSimpleModifiers(productItem.Product, priceCategory).Count > 0)
                    {
                        _logger.Info("Modifier - hide");                        
                        show = false;
                        break;
                    }
                    if (PluginContext.Operations.GetGroupModifiers(productItem.Product, priceCategory).Count > 0)
                    {
                        _logger.Info("Modifier - hide");
                        show = false;
                        break;
                    }
                }
                if (orderItem is IOrderCompoundItem compoundItem)
                {                   
                    // First checks the item's own modifier collections. A missing component makes
                    // the null-conditional compare null with 0, which is false, so that component
                    // is skipped.
                    if ((compoundItem.CommonModifiers.Count > 0) || (compoundItem.PrimaryComponent?.Modifiers.Count > 0) || (compoundItem.SecondaryComponent?.Modifiers.Count > 0))
                    {
                        _logger.Info("Modifier - hide");
                        show = false;
                        break;
                    }
                    // Then checks the simple modifiers GetSimpleModifiers returns for each
                    // component's product; group modifiers are looked up only for plain product
                    // items above.
                    if ((compoundItem.PrimaryComponent != null) && PluginContext.Operations.GetSimpleModifiers(compoundItem.PrimaryComponent.Product, priceCategory).Count > 0)
                    {
                        _logger.Info("Modifier - hide");
                        show = false;
                        break;
                    }
                    if ((compoundItem.SecondaryComponent != null) && PluginContext.Operations.GetSimpleModifiers(compoundItem.SecondaryComponent.Product, priceCategory).Count > 0)
                    {
                        _logger.Info("Modifier - hide");
                        show = false;
                        break;
                    }
                }
            }
            
            return show;
        }

        /// <summary>
        /// ShowStat and HideStat exist so OnNext(IScreen) can pass one of them to Invoke as a
        /// method group.
        /// </summary>
        private void ShowStat()
        {
            stat?.Show();
        }
        private void HideStat()
        {
            stat?.Hide();
        }

        private void LogSettings()
        {
            try
            {
                _logger.Info($"Current settings: " +
                    $"Department: {Properties.Settings.Default.Department}, " +
                    $"{nameof(Properties.Settings.Default.X)}: {Properties.Settings.Default.X}, " +
                    $"{nameof(Properties.Settings.Default.Y)}: {Properties.Settings.Default.Y}, " +
                    $"Server: {Properties.Settings.Default.Server}, " +
                    $"Login: {Properties.Settings.Default.Login}, " +
                    $"PasswordHash: {MaskSecret(Properties.Settings.Default.PasswordHash)}");
            }
            catch (Exception ex)
            {
                _logger.Error("Error on log settings.", ex);
            }
        }

        /// <summary>
        /// Logs only whether a value exists, never the hash itself: null, empty or whitespace gives
        /// &lt;empty&gt;, and anything else gives &lt;set&gt;.
        /// </summary>
        private static string MaskSecret(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "<empty>" : "<set>";
        }
    }

    /// <summary>
    /// Names the OLAP field a property maps to; the attribute stores only that name.
    /// </summary>
    public class OlapFieldAttribute : Attribute
    {
        public string FieldName { get; set; }

        public OlapFieldAttribute(string field)
        {
            this.FieldName = field;
        }
    }

    /// <summary>
    /// LastPeriod, GroupField and DateOrder carry no data and only tag properties.
    /// </summary>
    public class LastPeriodAttribute : Attribute
    {
        public LastPeriodAttribute() : base() { }
    }

    public class GroupFieldAttribute : Attribute
    { 
        public GroupFieldAttribute() : base() { }
    }
    public class DateOrderAttribute : Attribute
    {
        public DateOrderAttribute() : base() { }
    }
    /// <summary>
    /// Each current figure has a Before_ twin that maps to the same OlapField and is tagged
    /// LastPeriod; Before_Cost has no current twin. Department and CloseTime are the only
    /// GroupField properties.
    /// </summary>
    public class KPIData
    { 
        [GroupField]
        [OlapField("Department.Code")]
        public string Department { get; set; }
    
        [GroupField]
        [OlapField("CloseTime")]
        public string CloseTime { get; set; }

        [OlapField("GuestNum.Avg")]
        public string GuestNum { get; set; }
     

        [OlapField("DishDiscountSumInt.averageByGuest")]
        public decimal DishDiscountSumIntaverageByGuest { get; set; }

        [OlapField("DishDiscountSumInt.average")]
        public decimal DishDiscountSumIntaverage { get; set; }

        [OlapField("DishDiscountSumInt")]
        public decimal DishDiscountSumInt { get; set; }

        [OlapField("DishSumInt")]
        public decimal DishSumInt { get; set; }

        [OlapField("UniqOrderId")]
        public int UniqOrderId { get; set; }

        [OlapField("DiscountSum")]
        public decimal DiscountSum { get; set; }


        [LastPeriod]
        [OlapField("ProductCostBase.ProductCost")]
        public string Before_Cost { get; set; }

        [LastPeriod]
        [OlapField("GuestNum.Avg")]
        public string Before_GuestNum { get; set; }

        [LastPeriod]
        [OlapField("DishDiscountSumInt.averageByGuest")]
        public decimal Before_DishDiscountSumIntaverageByGuest { get; set; }

        [LastPeriod]
        [OlapField("DishDiscountSumInt.average")]
        public decimal Before_DishDiscountSumIntaverage { get; set; }

        [LastPeriod]
        [OlapField("DishDiscountSumInt")]
        public decimal Before_DishDiscountSumInt { get; set; }

        [LastPeriod]
        [OlapField("DishSumInt")]
        public decimal Before_DishSumInt { get; set; }

        [LastPeriod]
        [OlapField("UniqOrderId")]
        public int Before_UniqOrderId { get; set; }

        [LastPeriod]
        [OlapField("DiscountSum")]
        public decimal Before_DiscountSum { get; set; }
    }

    /// <summary>
    /// Two instances are equal when their lists have the same length and each pair of elements has
    /// the same ToString text. So a list holding the int 1 equals one holding the string "1".
    /// </summary>
    public class SelectorData
    {
        public List<object> data { get; set; }
        public override bool Equals(object obj)
        {
            if ((obj == null) || GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                SelectorData that = obj as SelectorData;
                if (this.data.Count != that.data.Count)
                    return false;
                else
                {
                    for (int i = 0; i < this.data.Count; i++)
                    {
                        if (this.data[i].ToString() != that.data[i].ToString())
                            return false;
                    }
                }
            }
            return true;
        }
        public override int GetHashCode()
        {
            // Stays consistent with Equals because it also uses the ToString text. For example,
            // hashes 10 and 21 average 15.5, which the cast truncates to 15. An empty list hashes to 0.
            return (int)this.data.Select(a => a.ToString().GetHashCode()).DefaultIfEmpty().Average();

        }
    }
}
