/*
 * Base attribute for a broker class that lists log files to upload with it; subclasses supply
 * LogFiles and may use FindLastDaysFiles to keep only recent ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core.BaseBroker.Attributes
{
    /// <summary>
    /// 券商要一併上傳的 log 檔
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public abstract class LogUploadAttribute : Attribute
    {
        public abstract IEnumerable<string> LogFiles { get; }

        /// <summary>
        /// 最後寫入時間在最近 days 天內的檔案
        /// </summary>
        protected IEnumerable<string> FindLastDaysFiles(string[] files, int days)
        {
            // The cutoff is midnight of the earliest day counted: days 1 keeps files written
            // today, and days 3 keeps today and the two days before.
            DateTime since = DateTime.Today.AddDays(1 - days);
            return files.Where(f => File.GetLastWriteTime(f) >= since);
        }
    }
}
