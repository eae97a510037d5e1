/*
 * This forces every application setting to load, so that a corrupt user configuration file is
 * found at startup. It then deletes that file's folder and exits, asking for a restart. The
 * culprit file is found by walking the exception chain for a ConfigurationException that names it.
 * When no such file can be found, a message is shown and control returns to the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Core.BaseImplMCTP.Tools
{
    public static class SettingsValidator
    {
        public static void ValidateAndAutoFix(ApplicationSettingsBase settings)
        {
            try
            {
                // 先強制讀取屬性，避免OEM中途寫入時會誤判為設定檔損壞
                var count = settings.PropertyValues.Count;
                foreach (SettingsProperty item in settings.Properties)
                {
                    try
                    {
                        // Reading each value through the indexer makes the settings provider load
                        // and parse the file, and a parse failure surfaces here.
                        var value = settings[item.Name];
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleCorruptedSettings(ex);
            }
        }

        private static void HandleCorruptedSettings(Exception ex)
        {
            // 從異常中找出具體的設定檔路徑
            string settingsFilePath = null;
            Exception currentEx = ex;
            while (currentEx != null)
            {
                // The first exception in the chain that carries a file name wins. Outer exceptions
                // are checked before inner ones.
                if (currentEx is ConfigurationException configEx && !string.IsNullOrEmpty(configEx.Filename))
                {
                    settingsFilePath = configEx.Filename;
                    break;
                }
                currentEx = currentEx.InnerException;
            }

            if (!string.IsNullOrEmpty(settingsFilePath) && File.Exists(settingsFilePath))
            {
                try
                {
                    // 取得可以刪除的目錄，會往上一層找符合 "x.x.x.x" 的目錄
                    var directoryName = Path.GetDirectoryName(settingsFilePath);
                    var dirInfo = new DirectoryInfo(directoryName);
                    if (dirInfo.Parent != null && IsVersionFolder(dirInfo.Name)) // 如果當前目錄符合版本號格式，則刪除上一層
                    {
                        directoryName = dirInfo.Parent.FullName;
                    }

                    // 刪除該目錄
                    if (Directory.Exists(directoryName))
                    {
                        // A recursive delete removes every file and subfolder. Environment.Exit(0)
                        // then ends the process after the user confirms.
                        Directory.Delete(directoryName, true);
                    }

                    // 顯示修復訊息
                    MessageBox.Show("偵測到設定檔損壞，已自動修復。\n程式將重新啟動。", 
                        "設定檔修復", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // 結束程式
                    Environment.Exit(0);
                }
                catch (Exception deleteEx)
                {
                    // 如果刪除失敗，顯示明確說明
                    MessageBox.Show($"無法自動修復設定檔，請手動刪除以下資料夾：\n{Path.GetDirectoryName(settingsFilePath)}\n\n錯誤訊息：{deleteEx.Message}", 
                        "修復失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // When deletion fails, the process exits with code 1, and the message names
                    // the folder of the settings file for manual removal.
                    Environment.Exit(1);
                }
            }
            else
            {
                // This branch shows the message and does not exit, so the program keeps running
                // with the settings unreadable.
                MessageBox.Show($"使用者設定獲取失敗，並且不存在檔案，請完整重新安裝MC", 
                    "修復失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static bool IsVersionFolder(string folderName)
        {
            // 版本號格式驗證（x.x.x.x）
            return Regex.IsMatch(folderName, @"^\d+\.\d+\.\d+\.\d+$");
        }
    }
}
