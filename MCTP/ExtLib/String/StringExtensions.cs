//Pkg : ExtLib.String

namespace ExtLib.String
{
    using System.Collections.Generic;

    public static class StringExtensions
    {
        /// <summary>
        /// 以 separator 串接各字串，供 log 顯示
        /// </summary>
        public static string DisplayString(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}
