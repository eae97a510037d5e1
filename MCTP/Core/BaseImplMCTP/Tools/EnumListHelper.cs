/*
 * This maps each enum description to the enum member name, falling back to the name when a member
 * has no DescriptionAttribute. One dictionary is built per enum type and cached for the life of
 * the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Core.BaseImplMCTP.Tools
{
    public static class EnumListHelper
    {
        private static Dictionary<Type, Dictionary<string, string>> _cache = new Dictionary<Type, Dictionary<string, string>>();

        public static Dictionary<string, string> GetDescEnumDictionary(Type enumType)
        {
            // A cached type returns the same dictionary instance, so changes a caller makes to it
            // are seen by later callers.
            if (_cache.ContainsKey(enumType))
            {
                return _cache[enumType];
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string[] names = Enum.GetNames(enumType);
            foreach (string value in names)
            {
                DescriptionAttribute[] customAttributes = (DescriptionAttribute[])enumType.GetField(value).GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Two members with the same description make Add throw ArgumentException, and the
                // type is then not cached. A non-enum type already throws in Enum.GetNames.
                dictionary.Add((customAttributes.Length > 0) ? customAttributes[0].Description : value, value);
            }
            _cache.Add(enumType, dictionary);
            return dictionary;
        }
    }
}
