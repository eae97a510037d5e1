using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Core.BaseBroker.Attributes;

namespace Core.Setting.LogUpload
{
    public enum enuMailState
    {
        None,
        Sending,
    }

    /// <summary>
    /// Collects the program's log files of the chosen days and the chosen brokers' own log files
    /// (their LogUploadAttribute) into one zip and mails it with the user's problem report to
    /// the support mailbox.
    /// </summary>
    public class MailSender
    {
        private const string SmtpHost = "smtp.mctp.example";
        private const string SupportMail = "support@mctp.example";
        private const string FromMail = "mctp-log@mctp.example";

        private static readonly string[] Categories = { "登入", "報價", "下單", "設定", "其他" };

        private string _name = "";
        private string _tel = "";
        private string _mail = "";
        private string _sales = "";
        private int _category;
        private MCKind _kind;
        private string _description = "";
        private string _logPath = "";
        private string _caption = "";
        private Type[] _brokerTypes = new Type[0];
        private Icon _icon;
        private bool _isApp;
        private string _zipPath;

        public enuMailState mailState_ { get; private set; } = enuMailState.None;

        /// <summary>
        /// Shows the form that started the upload again, when the report must be corrected.
        /// </summary>
        public Action OpenDialog { get; set; }

        /// <summary>
        /// Whether the preview offers a date range for the log files.
        /// </summary>
        public bool ShowDateRange { get; private set; }

        public DateTime LogFrom { get; set; } = DateTime.Today.AddDays(-2);
        public DateTime LogTo { get; set; } = DateTime.Today;

        public string Subject => $"[{_caption}] {_kind} Log上傳 - {_name}";

        public string Body
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("姓名: " + _name);
                sb.AppendLine("電話: " + _tel);
                sb.AppendLine("e-mail: " + _mail);
                sb.AppendLine("營業員: " + _sales);
                sb.AppendLine("問題類別: " + Categories[Math.Min(Math.Max(_category, 0), Categories.Length - 1)]);
                sb.AppendLine("券商: " + string.Join(", ", _brokerTypes.Select(t => t.Name)));
                sb.AppendLine("Log期間: " + LogFrom.ToString("yyyy/MM/dd") + " ~ " + LogTo.ToString("yyyy/MM/dd"));
                sb.AppendLine();
                sb.AppendLine(_description);
                return sb.ToString();
            }
        }

        /// <param name="unusedFlag">Both callers pass false; nothing here depends on it.</param>
        /// <param name="isApp">Started from the app: failures are only returned, never shown.</param>
        public void setMailSender(string name, string tel, string mail, string sales, int category, MCKind kind,
            string description, bool unusedFlag, string logPath, string caption, Type[] brokerTypes, Icon icon,
            bool showDateRange, bool isApp)
        {
            _name = name ?? "";
            _tel = tel ?? "";
            _mail = mail ?? "";
            _sales = sales ?? "";
            _category = category;
            _kind = kind;
            _description = description ?? "";
            _logPath = logPath ?? "";
            _caption = caption ?? "";
            _brokerTypes = brokerTypes ?? new Type[0];
            _icon = icon;
            ShowDateRange = showDateRange;
            _isApp = isApp;
        }

        /// <summary>
        /// Files to send: the program's logs last written within LogFrom..LogTo, and every
        /// chosen broker's own log files.
        /// </summary>
        public IEnumerable<string> LogFiles
        {
            get
            {
                HashSet<string> files = new HashSet<string>();
                if (Directory.Exists(_logPath))
                {
                    foreach (string file in Directory.GetFiles(_logPath, "*.log", SearchOption.AllDirectories))
                    {
                        DateTime day = File.GetLastWriteTime(file).Date;
                        if (day >= LogFrom.Date && day <= LogTo.Date)
                            files.Add(file);
                    }
                }
                foreach (Type type in _brokerTypes)
                {
                    LogUploadAttribute attribute = type.GetCustomAttribute<LogUploadAttribute>();
                    if (attribute != null)
                        foreach (string file in attribute.LogFiles)
                            files.Add(file);
                }
                return files;
            }
        }

        public void zipFile()
        {
            string msg;
            zipFile_App(out msg);
            if (!string.IsNullOrEmpty(msg) && !_isApp)
                MessageBox.Show(msg, _caption);
        }

        /// <summary>
        /// Builds the zip in the temporary folder. msg is empty on success.
        /// </summary>
        public void zipFile_App(out string msg)
        {
            msg = "";
            try
            {
                _zipPath = Path.Combine(Path.GetTempPath(), $"{_kind}_Log_{DateTime.Now:yyyyMMddHHmmss}.zip");
                using (ZipArchive zip = ZipFile.Open(_zipPath, ZipArchiveMode.Create))
                {
                    foreach (string file in LogFiles)
                    {
                        // Log files are open for writing; they are copied through a shared read.
                        using (FileStream source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (Stream target = zip.CreateEntry(Path.GetFileName(Path.GetDirectoryName(file)) + "/" + Path.GetFileName(file)).Open())
                            source.CopyTo(target);
                    }
                }
            }
            catch (Exception ex)
            {
                _zipPath = null;
                msg = "Log壓縮失敗: " + ex.Message;
            }
        }

        public bool sendMail()
        {
            string msg;
            bool ok = sendMail_APP(out msg);
            if (!_isApp)
                MessageBox.Show(ok ? "Log已上傳" : msg, _caption);
            return ok;
        }

        /// <summary>
        /// Mails the report with the zip attached. msg is empty on success.
        /// </summary>
        public bool sendMail_APP(out string msg)
        {
            msg = "";
            mailState_ = enuMailState.Sending;
            try
            {
                using (MailMessage message = new MailMessage(FromMail, SupportMail, Subject, Body))
                using (SmtpClient client = new SmtpClient(SmtpHost))
                {
                    if (!string.IsNullOrEmpty(_mail))
                        message.CC.Add(_mail);
                    if (_zipPath != null && File.Exists(_zipPath))
                        message.Attachments.Add(new Attachment(_zipPath));
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Log上傳失敗: " + ex.Message;
                return false;
            }
            finally
            {
                mailState_ = enuMailState.None;
            }
        }
    }
}
