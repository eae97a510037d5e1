/*
 * This reads back a \x01-separated string in order through a cursor. Rewind moves the cursor back
 * to the first value.
 */
using System;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// For OrderToken.PID
    /// </summary>
    public class PersistentSplitter
    {
        string[] Values_ = null;
        int Index_ = 0;

        public PersistentSplitter(string pstr)
        {
            // The trailing separator written by PersistentBuilder adds an empty final element, so
            // "5\x01ab\x01" splits into "5", "ab" and "". A null string throws here.
            Values_ = pstr.Split('\x01');
        }

        /// <summary>
        /// 重置索引
        /// </summary>
        public void Rewind()
        {
            Index_ = 0;
        }

        /// <summary>
        /// 取值
        /// </summary>
        public string FetchStr()
        {
            // Past the end this returns an empty string and leaves the index unchanged.
            if (Index_ < Values_.Length)
                return Values_[Index_++];
            else
                return string.Empty;
        }

        /// <summary>
        /// The cursor advances even when parsing fails. An empty or non-numeric value returns
        /// defaultValue.
        /// </summary>
        public int FetchInt(int defaultValue)
        {
            int value = 0;
            if (int.TryParse(FetchStr(), out value))
                return value;
            else
                return defaultValue;
        }

        public long FetchLong(long defaultValue)
        {
            long value = 0;
            if (long.TryParse(FetchStr(), out value))
                return value;
            else
                return defaultValue;
        }
    }
}
