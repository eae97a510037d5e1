//Pkg : ExtLib.TypeExt

namespace ExtLib.TypeExt
{
    using System;

    public static class TypeExtensions
    {
        /// <summary>
        /// 類別上的 T 屬性，沒有時為 null
        /// </summary>
        public static T GetAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(type, typeof(T), inherit);
        }
    }
}
