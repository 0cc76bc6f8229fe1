/*
 * Adds an extension that returns the StringValueAttribute text on an enum member, or null when
 * there is none.
 */
using System;

namespace TaldaVel.Models.Common
{
    public static class EnumExtensions
    {
        public static string? GetStringValue(this Enum enumValue)
        {
            var fi = enumValue.GetType().GetField(enumValue.ToString());
            // The as-cast together with ?. turns a missing attribute into null; for example,
            // ZatcaTaxType.ZeroRatedGoods yields "Z".
            return (Attribute.GetCustomAttribute(fi, typeof(StringValueAttribute)) as StringValueAttribute)?.Value;
        }
    }
}
