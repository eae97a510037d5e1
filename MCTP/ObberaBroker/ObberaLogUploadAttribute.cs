/*
 * Builds the set of log files for upload. API logs are searched in the Windows system folder and
 * add-on logs in a fixed folder picked by process bitness, and only what FindLastDaysFiles returns
 * with 3 is kept from each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;

namespace ObberaBroker
{
    public class ObberaLogUploadAttribute : LogUploadAttribute
    {
        public override IEnumerable<string> LogFiles
        {
            get
            {
                // A set, so a path found by both searches is listed once.
                HashSet<string> fileList = new HashSet<string>();

                // 元大api產生的log
                string[] logFiles = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.System), "ObberaApiLog*.log", SearchOption.TopDirectoryOnly);
                if (logFiles.Length > 0)
                {
                    foreach (var item in FindLastDaysFiles(logFiles, 3))
                        fileList.Add(item);
                }

                // 元大 投資助手(Multicharts Add-on) 的log
                string multicharts_log_path;
                // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process searches the
                // other folder even on 64-bit Windows.
                if (IntPtr.Size == 8)
                    multicharts_log_path = @"C:\YFMCTP64\LOG\YTMCORD";
                else
                    multicharts_log_path = @"C:\YFMCTP\LOG\YTMCORD";
                if (Directory.Exists(multicharts_log_path))
                {
                    var files = Directory.GetFiles(multicharts_log_path, "ObberaMultiChartsLog*.log", SearchOption.TopDirectoryOnly);
                    if (files.Length > 0)
                        foreach (var item in FindLastDaysFiles(files, 3))
                            fileList.Add(item);
                }

                return fileList;
            }
        }
    }
}
