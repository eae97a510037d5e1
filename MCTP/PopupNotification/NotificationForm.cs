/*
 * Builds a small topmost tool window that shows one message and sizes itself to the text, wrapped
 * at 400 pixels. It sits in the bottom-right corner of the primary screen's working area, and a
 * positive duration closes it after that many milliseconds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PopupNotification
{
    /// <summary>A small topmost message window at the bottom right of the screen.</summary>
    public class NotificationForm : Form
    {
        public NotificationForm(string message, string title, int duration)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);
            Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0) });

            if (duration > 0)
            {
                // The WinForms timer ticks on the form's thread. It is disposed when the form
                // closes, so a form closed early leaves no running timer.
                var timer = new Timer { Interval = duration };
                timer.Tick += (s, e) => Close();
                FormClosed += (s, e) => timer.Dispose();
                timer.Start();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);
        }
    }
}
