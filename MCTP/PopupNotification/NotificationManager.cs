/*
 * Gives every popup one shared UI thread. The first call starts a background STA thread running a
 * message loop and keeps a hidden control created there, and each popup is built on that thread
 * through the control. Show waits with Invoke so the caller gets the created form, while
 * CloseNotification queues the close with BeginInvoke and returns at once. Because the forms
 * belong to that thread, other threads should close them only through CloseNotification.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PopupNotification
{
    /// <summary>
    /// Shows message popups from any thread, all on one UI thread of their own. A duration above
    /// 0 (ms) closes the popup by itself; 0 keeps it until the user or CloseNotification closes it.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly object _startLock = new object();
        private static Control _uiControl;

        public static NotificationForm Information(string message, int duration = 0)
        {
            return Show(message, "訊息", duration);
        }

        public static NotificationForm Warning(string message, int duration = 0)
        {
            return Show(message, "警告", duration);
        }

        public static NotificationForm Warning(string message, string title, int duration)
        {
            return Show(message, title ?? "警告", duration);
        }

        public static NotificationForm Error(string message, int duration = 0)
        {
            return Show(message, "錯誤", duration);
        }

        public static NotificationForm Error(string message, string title, int duration)
        {
            return Show(message, title ?? "錯誤", duration);
        }

        public static void CloseNotification(NotificationForm form)
        {
            // The null and IsDisposed check runs on the popup thread, so a form already closed by
            // its timer or the user is skipped.
            UIControl.BeginInvoke(new Action(() =>
            {
                if (form != null && !form.IsDisposed)
                    form.Close();
            }));
        }

        private static NotificationForm Show(string message, string title, int duration)
        {
            return (NotificationForm)UIControl.Invoke(new Func<NotificationForm>(() =>
            {
                var form = new NotificationForm(message, title, duration);
                form.Show();
                return form;
            }));
        }

        /// <summary>The popups' UI thread is started on first use.</summary>
        private static Control UIControl
        {
            get
            {
                lock (_startLock)
                {
                    if (_uiControl == null)
                    {
                        var ready = new ManualResetEventSlim();
                        var thread = new Thread(() =>
                        {
                            var control = new Control();
                            // Reading Handle creates the window handle on this thread, which binds
                            // the control to it so Invoke and BeginInvoke reach this loop.
                            _ = control.Handle;
                            _uiControl = control;
                            ready.Set();
                            Application.Run();
                        }) { IsBackground = true };
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        // Waits until the new thread has published the control, so the getter
                        // never returns null; the lock keeps a second caller from starting another
                        // thread.
                        ready.Wait();
                    }
                    return _uiControl;
                }
            }
        }
    }
}
