/*
 * Shortens a Guid for log lines to its first and last showCharsCount characters joined by two
 * dots.
 */
using System;

namespace Resto.Front.Api.Plugins.Common.Extensions
{
    public static class GuidExtensions
    {
        public static string ToTrimString(this Guid orderId, int showCharsCount = 4)
        {
            var idStr = orderId.ToString();
            // Only counts 1 to 17 shorten the 36-character text; anything else returns it whole.
            if (showCharsCount >= idStr.Length / 2 || showCharsCount <= 0)
                return idStr;
            return idStr.Substring(0, showCharsCount) + ".." + idStr.Substring(idStr.Length - showCharsCount, showCharsCount);
        }
    }
}
