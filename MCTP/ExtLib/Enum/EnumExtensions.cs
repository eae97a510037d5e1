//Pkg : ExtLib.Enum

namespace ExtLib.Enum
{
    using System;
    using System.ComponentModel;

    public static class EnumExtensions
    {
        /// <summary>
        /// DescriptionAttribute 的文字；沒有時為成員名稱
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            // GetField returns null when ToString gives no single member name, such as a
            // combination of flags or an undefined number; the ToString text is then returned
            // instead.
            var attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr?.Description ?? value.ToString();
        }

        /// <summary>
        /// 旗標值是否含有 flag 的所有位元
        /// </summary>
        public static bool IsContain(this Enum value, Enum flag)
        {
            // HasFlag is true for a zero flag and throws when flag is of another enum type.
            return value.HasFlag(flag);
        }
    }
}
