/*
 * Parses a string into TEnum through Enum.Parse, optionally ignoring case.
 */
namespace EvbeLia.EnumSupport
{
    using System;

    public static class EnumHelper
    {
        public static TEnum Parse<TEnum>(string value, bool ignoreCase)
        {
            object parsed = Enum.Parse(typeof(TEnum), value, ignoreCase);
            return parsed != null ? (TEnum)parsed : default(TEnum);
        }
    }
}
