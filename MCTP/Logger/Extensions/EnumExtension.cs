/*
 * Returns the text of an enum value's first Description attribute, falls back to the value's name
 * when it has none, and returns an empty string for null.
 */
using System;
using System.ComponentModel;

namespace Logger.Extensions
{
    static class EnumExtension
    {
        public static string GetEnumDescription(this Enum value)
        {
            if (value == null) return "";

            var fieldInfo = value.GetType().GetField(value.ToString());

            var attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute),
                false) as DescriptionAttribute[];

            if (attributes == null || attributes.Length == 0) return value.ToString();

            return attributes[0].Description;
        }
    }
}
