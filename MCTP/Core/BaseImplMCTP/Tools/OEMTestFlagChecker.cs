/*
 * Reports whether a file named systemLock.qa exists in the running directory given by the
 * GlobalData singleton. The check hits the file system on every call.
 */
using System.IO;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// OEM測試旗標檢查器
    /// 用於檢查系統鎖定檔案 systemLock.qa
    /// </summary>
    public static class OEMTestFlagChecker
    {
                        // 檢查 systemLock.qa 檔案是否存在
        public static bool DoesSystemLockExist()
        {
            var lockedFile = Path.Combine(GlobalData.GlobalData.GetInstance().RunningDirectoryPath, "systemLock.qa");
            return File.Exists(lockedFile);
        }
    }
}
