/*
 * Loads key/value pairs from "*_SYMBS.txt" files in a folder chosen by the MCKind, caches them,
 * and answers lookups only when the MCKind holds the AdvancedSTDEALData permission. Init stores
 * the kind, loads once, and arms a one-shot timer for the next 06:00 local time; each firing
 * reloads and re-arms, so the cache refreshes daily. Each reload builds a fresh dictionary without
 * holding the lock and then swaps the reference under _lockObj, so GetValue sees either the old
 * set or the new one. Failures are reported through OnError and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Timers;
using Logger;
using static Logger.MCLogger;

namespace Core.PELRATOR
{
    public static class DatafeedSYMBSLoader
    {
        /// <summary>
        /// Guards only the swap and the read of the _cachedData reference; file parsing runs
        /// outside it.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Replaced whole on each successful reload and never changed in place; it starts empty, so
        /// lookups return null until the first load.
        /// </summary>
        private static Dictionary<string, string> _cachedData = new Dictionary<string, string>();

        private static MCKind _mcKind;

        /// <summary>
        /// Created on first use and then reused, so the Elapsed handler is attached once.
        /// </summary>
        private static Timer _reloadTimer;

        public static event Action<string> OnError;
        public static event Action<string> OnInfo;

        /// <summary>
        /// Calling Init again re-runs the load and restarts the timer with a freshly computed
        /// delay.
        /// </summary>
        public static void Init(MCKind brok)
        {
            _mcKind = brok;
            Reload();
            SetupTimerNextTrigger();
        }
        
        /// <summary>
        /// Runs synchronously on the caller's thread, whether that is the timer thread or a manual
        /// reload; if two reloads overlap, each builds its own dictionary and the later swap wins.
        /// </summary>
        public static void Reload()
        {
            ReloadData();
        }

        /// <summary>
        /// Returns null both when the permission is missing and when the key is absent, so callers
        /// cannot tell the two apart; keys use the default case-sensitive comparer.
        /// </summary>
        public static string GetValue(string key)
        {
            //判斷是授權
            if (!GlobalData.GlobalData.GetInstance().HasPermission(_mcKind, EBonusFeature.AdvancedSTDEALData)) return null;

            lock (_lockObj)
            {
                if (_cachedData.TryGetValue(key, out string val))
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: at 05:30 the delay is 30 minutes (1,800,000 ms), and at 07:00 the target moves
        /// to tomorrow, giving 23 hours.
        /// </summary>
        private static void SetupTimerNextTrigger()
        {
            try
            {
                double delayMs = 0d;

                DateTime now = DateTime.Now;
                DateTime target = now.Date.AddHours(6);

                if (now > target)
                    target = target.AddDays(1);
                delayMs = (target - now).TotalMilliseconds;
                // At exactly 06:00 the target is not moved, so the delay is 0, which
                // Timer.Interval rejects; one second is used instead.
                if (delayMs <= 0)
                    delayMs = 1000;


                if (_reloadTimer == null)
                {
                    _reloadTimer = new Timer();
                    _reloadTimer.Elapsed += OnTimerElapsed;
                    // The timer fires once; OnTimerElapsed recomputes the delay from the clock,
                    // keeping each firing aligned to 06:00.
                    _reloadTimer.AutoReset = false;
                }

                _reloadTimer.Interval = delayMs;
                _reloadTimer.Start();
            }
            catch (Exception ex)
            {
                TriggerError("設定定時器失敗", 0, ex.Message);
            }
        }

        private static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Reload();

            SetupTimerNextTrigger();
        }

        /// <summary>
        /// If the folder is missing or an exception escapes, the old cache stays; an empty folder
        /// replaces the cache with an empty dictionary.
        /// </summary>
        private static void ReloadData()
        {
            OnInfo?.Invoke("開始讀取 SYMBS 檔案...");
            Dictionary<string, string> tempRawData = new Dictionary<string, string>();
            string folderPath = GetAppDataPath(_mcKind);

            if (!Directory.Exists(folderPath))
            {
                TriggerError("找不到資料夾路徑", 0, folderPath);
                return;
            }

            try
            {
                string[] files = Directory.GetFiles(folderPath, "*_SYMBS.txt", SearchOption.TopDirectoryOnly);

                foreach (string file in files)
                {
                    var fileData = ProcessFile(file);
                    foreach (var kvp in fileData)
                    {
                        // When a key appears in several files, the file listed first wins;
                        // Directory.GetFiles does not promise any order.
                        if (!tempRawData.ContainsKey(kvp.Key))
                        {
                            tempRawData.Add(kvp.Key, kvp.Value);
                        }
                    }
                }

                lock (_lockObj)
                {
                    _cachedData = tempRawData;
                }
            }
            catch (Exception ex)
            {
                TriggerError("重讀資料過程發生例外", 0, ex.Message);
            }
        }

        /// <summary>
        /// A line is kept only if it has at least 10 columns, column 9 is exactly "2", and column 1
        /// has no underscore and ends in "1" or "2". For example, "x,ABC1,y,42,e,f,g,h,i,2" maps
        /// ABC1 to 42. Comparisons are ordinal and untrimmed, so " 2" fails.
        /// </summary>
        private static Dictionary<string, string> ProcessFile(string filePath)
        {
            Dictionary<string, string> fileData = new Dictionary<string, string>();
            // Counts every line, blank ones included, so reported line numbers match the file
            // (1-based).
            int lineCounter = 0;
            string lineContent = null;
            try
            {
                if (!File.Exists(filePath)) return fileData;

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                {
                    while ((lineContent = sr.ReadLine()) != null)
                    {
                        lineCounter++;
                        if (string.IsNullOrWhiteSpace(lineContent)) continue;

                        try
                        {
                            string[] cols = lineContent.Split(',');
                            if (cols.Length <= 9) continue;

                            if (!string.Equals(cols[9], "2", StringComparison.Ordinal))
                                continue;

                            if (cols[1].IndexOf('_') > -1) continue;
                            if (!(cols[1].EndsWith("1", StringComparison.Ordinal) || cols[1].EndsWith("2", StringComparison.Ordinal)))
                            {
                                continue;
                            }

                            string key = cols[1];
                            string val = cols[3];

                            // Within a file, the first line for a key wins.
                            if (!fileData.ContainsKey(key))
                            {
                                fileData.Add(key, val);
                            }
                        }
                        catch(Exception ex)
                        {
                            //單行解析出錯
                            TriggerError(ex.Message, lineCounter, lineContent);
                            continue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //檔案打不開或讀取失敗
                TriggerError("檔案讀取失敗: " + e.Message, 0, filePath);
            }
            // If reading fails partway, the pairs collected so far are still returned.
            return fileData;
        }

        /// <summary>
        /// The "64" folder variant is chosen by process bitness; unlisted kinds fall back to the
        /// plain MultiCharts folder even in a 64-bit process.
        /// </summary>
        private static string GetAppDataPath(MCKind brok)
        {
            string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string subPath = "";
            var is64 = IsWin64();

            switch (brok)
            {
                case MCKind.Profession: subPath = is64 ? @"\TS Support\MultiCharts64\" : @"\TS Support\MultiCharts\"; break;
                case MCKind.Concord: subPath = is64 ? @"\TS Support\Concord MultiCharts64\" : @"\TS Support\Concord MultiCharts\"; break;
                case MCKind.Obbera: subPath = is64 ? @"\TS Support\Obbera MultiCharts64\" : @"\TS Support\Obbera MultiCharts\"; break;
                case MCKind.Tallalio: subPath = is64 ? @"\TS Support\TallaLio MultiCharts64\" : @"\TS Support\TallaLio MultiCharts\"; break;
                case MCKind.President: subPath = is64 ? @"\TS Support\President MultiCharts64\" : @"\TS Support\President MultiCharts\"; break;
                case MCKind.Capital: subPath = is64 ? @"\TS Support\Capital MultiCharts64\" : @"\TS Support\Capital MultiCharts\"; break;
                case MCKind.KGI: subPath = is64 ? @"\TS Support\KGI MultiCharts64\" : @"\TS Support\KGI MultiCharts\"; break;
                case MCKind.MasterLink: subPath = is64 ? @"\TS Support\MasterLink MultiCharts64\" : @"\TS Support\MasterLink MultiCharts\"; break;
                default: subPath = @"\TS Support\MultiCharts\"; break;
            }
            return basePath + subPath;
        }

        /// <summary>
        /// Errors that are not tied to a line pass 0 as the line number.
        /// </summary>
        private static void TriggerError(string reason, int lineNum, string content)
        {
            OnError?.Invoke($"錯誤 (行: {lineNum}): {reason} | 內容: {content}");
        }

        private static bool IsWin64()
        {
            // This reflects the bitness of the process, not of the OS.
            return IntPtr.Size == 8;
        }
    }
}
