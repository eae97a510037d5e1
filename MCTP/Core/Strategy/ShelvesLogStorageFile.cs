using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Core.Strategy
{
    /// <summary>
    /// The shelves log of the day, one line per change, in the running folder's ShelvesLog folder.
    /// </summary>
    public static class ShelvesLogStorageFile
    {
        private static readonly object _fileLock = new object();

        /// <summary>
        /// Folder of the log files; the running folder's ShelvesLog unless set.
        /// </summary>
        public static string FolderPath { get; set; } = GlobalData.GlobalData.GetInstance().RunningDirectoryPath + "ShelvesLog";

        private static string TodayFilePath => Path.Combine(FolderPath, System.DateTime.Now.ToString("yyyyMMdd") + ".log");

        public static void Append(ShelvesLogItem item)
        {
            lock (_fileLock)
            {
                Directory.CreateDirectory(FolderPath);
                File.AppendAllText(TodayFilePath, item + "\r\n", Encoding.UTF8);
            }
        }

        /// <summary>
        /// Today's changes, oldest first; lines that do not read as a change are skipped.
        /// </summary>
        public static List<ShelvesLogItem> LoadShelvesLogToList()
        {
            var items = new List<ShelvesLogItem>();
            lock (_fileLock)
            {
                if (!File.Exists(TodayFilePath))
                    return items;
                foreach (string line in File.ReadAllLines(TodayFilePath, Encoding.UTF8))
                {
                    if (ShelvesLogItem.TryParse(line, out ShelvesLogItem item))
                        items.Add(item);
                }
            }
            return items;
        }
    }
}
