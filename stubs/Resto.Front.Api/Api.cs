// Stand-in for the host program's SDK, Resto.Front.Api, which no registry here serves. It holds only the types
// and members that the plug-in names; the host (here example/) implements the services and sets PluginContext.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;

namespace Resto.Front.Api
{
    public interface IFrontPlugin { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IViewManager
    {
        string ShowKeyboard(string caption, string initialText);
    }

    public interface IReceiptPrinter { }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IReadOnlyList<IModifier> GetSimpleModifiers(IProduct product, IPriceCategory priceCategory);
        IReadOnlyList<IModifier> GetGroupModifiers(IProduct product, IPriceCategory priceCategory);
    }

    public interface INotificationService
    {
        ICashChequePrintingNotification CashChequePrinting { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public interface ICashChequePrintingNotification
    {
        /// <summary>The handler takes the order id and returns extra cheque content, or null.</summary>
        IDisposable Subscribe(Func<Guid, ShortenedChequeExtensions> handler);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    public class UsedImplicitlyAttribute : Attribute { }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) { Entity = entity; }
        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class ShortenedChequeExtensions { }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public interface IKitchenOrder
    {
        Guid Id { get; }
        int Number { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen { }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IOrderItem { }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
    }

    public interface IOrderCompoundItem : IOrderItem
    {
        IReadOnlyList<IModifier> CommonModifiers { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        IReadOnlyList<IModifier> Modifiers { get; }
    }

    public interface IProduct { }

    public interface IModifier { }

    public interface IPriceCategory { }

    public interface ITable
    {
        IRestaurantSection RestaurantSection { get; }
    }

    public interface IRestaurantSection
    {
        ITerminalsGroup TerminalsGroup { get; }
    }

    public interface ITerminalsGroup
    {
        IPriceCategory PriceCategory { get; }
    }
}
