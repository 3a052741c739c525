/*
 * Wraps PluginContext.Log and prefixes each line with [className:caller], where the compiler fills
 * caller with the calling member's name. Order overloads add a short tag built from the order
 * number and a trimmed id, with O for orders and KO for kitchen orders. An order tag follows the
 * message in parentheses or stands alone when there is no message. Warn variants append the
 * exception's text to the message, while Error variants pass the exception to the host log as a
 * separate argument.
 */
using System;
using System.Runtime.CompilerServices;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Plugins.Common.Extensions;

namespace Resto.Front.Api.Plugins.Common.Logger
{
    public class PluginLogger
    {
        private readonly string className;

        public PluginLogger(string className)
        {
            this.className = className;
        }

        #region Info

        /// <summary>
        /// Used as [className:caller] message, for example [MiveVia:OnNext] Show: True.
        /// </summary>
        public void Info(string message, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {message}");
        }

        public void InfoOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
        }

        /// <summary>
        /// A null id logs the message alone, with no order tag.
        /// </summary>
        public void InfoOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
        }

        public void InfoOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}");
        }

        public void InfoCallerOnly([CallerMemberName] string caller = "")
        {
            // With no order and an empty message, the line is only the prefix followed by a space.
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder("")}");
        }

        public void InfoOrderCallerOnly(IOrder order, [CallerMemberName] string caller = "")
        {
            // Passing a null message makes the order tag the whole text, for example [cls:caller]
            // O #12-abcd..wxyz.
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrder(null, order)}");
        }

        public void InfoOrderIdCallerOnly(Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithOrderId(null, orderId)}");
        }

        /// <summary>
        /// Kitchen-order overloads mirror the order ones but use the KO tag, so the two kinds stay
        /// apart in the log.
        /// </summary>
        public void InfoKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}");
        }

        public void InfoKOrderCallerOnly(IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrder(null, order)}");
        }

        public void InfoKOrderId(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}");
        }

        public void InfoKOrderIdCallerOnly(Guid orderId, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Info($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(null, orderId)}");
        }

        #endregion

        #region Warn

        /// <summary>
        /// The exception is appended as ". Ex: " followed by its ToString text, including the stack
        /// trace; with no exception only the message is logged.
        /// </summary>
        public void Warn(string message, Exception ex = null, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {message}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            // Forwards caller explicitly; without it, the callee's own CallerMemberName would
            // record WarnOrder instead of the real caller. The null third argument selects the
            // overload that takes an Exception.
            WarnOrder(message, order, null, caller);
        }

        public void WarnOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            WarnOrder(message, orderId, null, caller);
        }

        public void WarnOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            WarnOrder(message, orderId, null, caller);
        }

        public void WarnKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            WarnKOrder(message, order, null, caller);
        }

        public void WarnKOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            WarnKOrder(message, orderId, null, caller);
        }

        public void WarnOrder(string message, IOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnOrder(string message, Guid? orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnKOrder(string message, IKitchenOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}{(ex == null ? "" : $". Ex: {ex}")}");
        }

        public void WarnKOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            PluginContext.Log.Warn($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}{(ex == null ? "" : $". Ex: {ex}")}");
        }
        #endregion

        #region Error

        /// <summary>
        /// Without an exception, the one-argument Log.Error is used; otherwise the exception
        /// travels as its own argument rather than inside the text.
        /// </summary>
        public void Error(string message, Exception ex = null, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {message}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {message}", ex);
        }

        public void ErrorOrder(string message, IOrder order, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, order, null, caller);
        }

        public void ErrorKOrder(string message, IKitchenOrder order, [CallerMemberName] string caller = "")
        {
            ErrorKOrder(message, order, null, caller);
        }

        public void ErrorOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, orderId, null, caller);
        }

        public void ErrorOrder(string message, Guid? orderId, [CallerMemberName] string caller = "")
        {
            ErrorOrder(message, orderId, null, caller);
        }

        public void ErrorKOrder(string message, Guid orderId, [CallerMemberName] string caller = "")
        {
            ErrorKOrder(message, orderId, null, caller);
        }

        public void ErrorOrder(string message, IOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrder(message, order)}", ex);
        }

        public void ErrorOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}", ex);
        }

        public void ErrorOrder(string message, Guid? orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithOrderId(message, orderId)}", ex);
        }

        public void ErrorKOrder(string message, IKitchenOrder order, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrder(message, order)}", ex);
        }

        public void ErrorKOrder(string message, Guid orderId, Exception ex, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}");
            else
                PluginContext.Log.Error($"[{className}:{caller}] {BuildMessageWithKitchenOrderId(message, orderId)}", ex);
        }
        #endregion

        /// <summary>
        /// A null order returns the message unchanged. A null or empty message returns only the
        /// order tag. Otherwise the tag is added in parentheses, for example Saved (O
        /// #12-abcd..wxyz).
        /// </summary>
        private string BuildMessageWithOrder(string message, IOrder order = null)
        {
            if (order == null) return message;

            var orderMessage = BuildOrderMessage(order);
            if (string.IsNullOrEmpty(message)) return orderMessage;
            return message + (string.IsNullOrEmpty(orderMessage) ? "" : " (" + orderMessage + ")");
        }

        /// <summary>
        /// Has no empty-tag check, because BuildOrderIdMessage always returns text beginning with
        /// O-.
        /// </summary>
        private string BuildMessageWithOrderId(string message, Guid orderId)
        {
            var orderMessage = BuildOrderIdMessage(orderId);
            if (string.IsNullOrEmpty(message)) return orderMessage;
            return message + " (" + orderMessage + ")";
        }

        /// <summary>
        /// Unwraps the nullable id; null falls back to the bare message.
        /// </summary>
        private string BuildMessageWithOrderId(string message, Guid? orderId)
        {
            return orderId.HasValue ? BuildMessageWithOrderId(message, orderId.Value) : message;
        }

        private string BuildMessageWithKitchenOrder(string message, IKitchenOrder order = null)
        {
            if (order == null) return message;

            var orderMessage = BuildKitchenOrderMessage(order);
            if (string.IsNullOrEmpty(message)) return orderMessage;
            return message + (string.IsNullOrEmpty(orderMessage) ? "" : " (" + orderMessage + ")");
        }

        private string BuildMessageWithKitchenOrderId(string message, Guid orderId)
        {
            var orderMessage = BuildKitchenOrderIdMessage(orderId);
            if (string.IsNullOrEmpty(message)) return orderMessage;
            return message + " (" + orderMessage + ")";
        }

        /// <summary>
        /// Returns an empty string for a null order; otherwise the number and a four-plus-four
        /// trimmed id, as O #12-abcd..wxyz.
        /// </summary>
        private string BuildOrderMessage(IOrder order = null)
        {
            if (order == null) return "";
            return $"O #{order.Number}-{order.Id.ToTrimString()}";
        }

        private string BuildOrderIdMessage(Guid orderId)
        {
            return $"O-{orderId.ToTrimString()}";
        }

        private string BuildKitchenOrderMessage(IKitchenOrder order = null)
        {
            if (order == null) return "";
            return $"KO #{order.Number}-{order.Id.ToTrimString()}";
        }

        private string BuildKitchenOrderIdMessage(Guid orderId)
        {
            return $"KO-{orderId.ToTrimString()}";
        }
    }
}
