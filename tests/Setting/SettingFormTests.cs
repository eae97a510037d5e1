/*
 * Tests open the setting forms on a BaseSetting whose registry key is used by one test only. Each
 * test reaches designer controls by reflection through Get, changes a value, and presses the
 * form's save button. It then checks both the setting object and the raw registry value that
 * ReadValue reads back. The log upload test also creates a temporary log folder with a fresh file
 * and a ten-day-old file, and checks which files the zip step keeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Core;
using Core.Setting;
using Core.Setting.LogUpload;
using Microsoft.Win32;
using Xunit;

namespace SettingTests
{
    /// <summary>
    /// The setting forms on a BaseSetting, shown under Xvfb; controls are reached by their
    /// designer names.
    /// </summary>
    public class SettingFormTests
    {
        /// <summary>
        /// Reads a private instance field by name. A wrong name leaves GetField null and throws
        /// NullReferenceException, and a wrong T throws InvalidCastException.
        /// </summary>
        private static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Returns null when either the key or the value is missing, so a missing save fails the
        /// assertion instead of throwing.
        /// </summary>
        private static string ReadValue(string path, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
                return key?.GetValue(name)?.ToString();
        }

        [Fact]
        public void CommonSettingForm_EditedValue_SavedToRegistry()
        {
            using (var reg = new TestRegistryKey())
            {
                using (var setting = new BaseSetting(SettingType.Future, MCKind.Obbera, "測試", reg.Path, "/tmp/"))
                {
                    using (var form = new CommonSettingForm(setting))
                    {
                        form.Show();
                        // Processes pending window messages so the shown form is fully set up
                        // before its controls are read.
                        Application.DoEvents();
                        // For a Future setting the title starts with "【期貨】".
                        Assert.StartsWith("【期貨】", form.Text);

                        Get<CheckBox>(form, "cbDisconnectDeny").Checked = true;
                        Get<Button>(form, "btnCmSave").PerformClick();
                        form.Hide();
                    }

                    Assert.True(setting.Common.DisconnectDeny);
                    // The value is stored under the module's "Future\Common" subkey, and the
                    // checked box is written as "1".
                    Assert.Equal("1", ReadValue(reg.Path + @"\Future\Common", "DisconnectDeny"));
                }
            }
        }

        [Fact]
        public void AlarmSettingForm_EditedValue_SavedToRegistry()
        {
            using (var reg = new TestRegistryKey())
            {
                using (var setting = new BaseSetting(SettingType.Stock, MCKind.Obbera, "測試", reg.Path, "/tmp/"))
                {
                    using (var form = new AlarmSettingForm(setting))
                    {
                        form.Show();
                        Application.DoEvents();
                        Get<Button>(form, "btnModify").PerformClick();

                        var fuse = Get<NumericUpDown>(form, "edNotifyCountReject");
                        fuse.Value = 4;
                        // WriteValue pushes the control's value into its bound object at once,
                        // without waiting for validation or a change of focus.
                        fuse.DataBindings["Value"].WriteValue();
                        Get<Button>(form, "btnSave").PerformClick();
                        form.Hide();
                    }

                    // The edited control edNotifyCountReject ends up as FuseValue, stored under
                    // "Stock\Alarm" for a Stock setting.
                    Assert.Equal(4u, setting.AlarmSetting.FuseValue);
                    Assert.Equal("4", ReadValue(reg.Path + @"\Stock\Alarm", "FuseValue"));
                }
            }
        }

        // The upload form opens on the setting's log path; its zip carries the log files of the
        // chosen days only.
        [Fact]
        public void LogUploadForm_ZipsTheLogsOfTheChosenDays()
        {
            using (var reg = new TestRegistryKey())
            {
                // A unique folder per run keeps runs apart and is removed in the finally block.
                string logDir = Path.Combine(Path.GetTempPath(), "mctp-log-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(logDir);
                File.WriteAllText(Path.Combine(logDir, "today.log"), "today");
                string old = Path.Combine(logDir, "old.log");
                File.WriteAllText(old, "old");
                // The old file is dated ten days back so that it falls outside the days that are
                // kept.
                File.SetLastWriteTime(old, DateTime.Today.AddDays(-10));
                try
                {
                    using (var setting = new BaseSetting(SettingType.Future, MCKind.Obbera, "測試", reg.Path, logDir))
                    {
                        using (var form = new LogUploadForm(setting))
                        {
                            form.Show();
                            Application.DoEvents();
                            Assert.StartsWith("【期貨】", form.Text);
                            form.Hide();
                        }

                        var sender = new MailSender();
                        sender.setMailSender("王小明", "0912345678", "a@b.example", "", 2, MCKind.Obbera, "下單失敗", false,
                            logDir, "測試", new Type[0], null, true, true);
                        sender.zipFile_App(out string msg);

                        // An empty message means zipping reported no error.
                        Assert.Equal("", msg);
                        // Only the fresh file is listed; the ten-day-old one is left out.
                        Assert.Equal(new[] { Path.Combine(logDir, "today.log") }, sender.LogFiles.ToArray());
                    }
                }
                finally
                {
                    // Deletes the folder recursively even when an assertion above has failed.
                    Directory.Delete(logDir, true);
                }
            }
        }
    }
}
