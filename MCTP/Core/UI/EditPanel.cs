/*
 * Provides a panel that slides up from below, focuses its text box, and raises confirm or cancel
 * events, rewriting 4- or 6-digit input as a colon-separated time. It also starts a background STA
 * thread that runs a WPF Application, and hands out a wrapper around that thread's dispatcher.
 * Callers reading the dispatcher wait up to about 10 seconds for the application's Startup event.
 * If creating the application fails, the wait ends early and the dispatcher stays null.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Core.UI
{
    public partial class EditPanel : UserControl
    {      
        public event EventHandler<EditConfirmedEventArgs> EditConfirmed;
        public event EventHandler EditCancelled;

        public string Title
        {
            get => PanelTitle.Text;
            set => PanelTitle.Text = value;
        }

        public string EditText
        {
            get => EditTextBox.Text;
            set => EditTextBox.Text = value;
        }

        public int EditIndex
        {
            // The index lives in the text box's Tag, so it reads as -1 whenever Tag holds anything
            // other than an int, including when it was never set.
            get => EditTextBox.Tag is int idx ? idx : -1;
            set => EditTextBox.Tag = value;
        }

        public TextBox TextBox => EditTextBox;

        public EditPanel()
        {
            InitializeComponent();
            btnClose.Click += BtnClose_Click;
            btnConfirm.Click += BtnConfirm_Click;
            EditTextBox.PreviewKeyDown += EditTextBox_PreviewKeyDown;
            EditTextBox.LostFocus += EditTextBox_LostFocus;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;

            // Before the first layout ActualHeight is 0, so 200 is used as the start offset; the
            // panel slides from that offset below up to 0.
            var animation = new DoubleAnimation
            {
                From = RootBorder.ActualHeight > 0 ? RootBorder.ActualHeight : 200,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            PanelTransform.BeginAnimation(TranslateTransform.YProperty, animation);

            // 延遲聚焦，等待面板進入螢幕後再搶鍵盤
            Dispatcher.BeginInvoke(new Action(() =>
            {
                EditTextBox.Focus();
                EditTextBox.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void Hide()
        {
            // Mirrors Show, sliding from 0 down by the panel height.
            var animation = new DoubleAnimation
            {
                From = 0,
                To = RootBorder.ActualHeight > 0 ? RootBorder.ActualHeight : 200,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };

            // The panel is collapsed only after the slide-out finishes, so it stays visible while
            // it moves.
            animation.Completed += (s, e) =>
            {
                Visibility = Visibility.Collapsed;
            };

            PanelTransform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            EditCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            ConfirmEdit();
        }

        private void EditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 直接監聽 Enter 鍵 (不依賴 AcceptsReturn)
            if (e.Key == Key.Return)
            {
                // Marking the key handled keeps Return from reaching the text box, so no newline
                // is inserted and confirm runs once per press.
                e.Handled = true;
                ConfirmEdit();
            }
        }

        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Formatting on focus loss shows the normalized time to the user before they confirm.
            AutoFormatTimeInput();
        }

        /// <summary>
        /// Formats first, so the event carries the reformatted text, trimmed, with Index taken from
        /// EditIndex.
        /// </summary>
        private void ConfirmEdit()
        {
            // 自動格式化：純數字 4-6 碼 → HH:mm:ss
            AutoFormatTimeInput();

            var args = new EditConfirmedEventArgs
            {
                Index = EditIndex,
                Value = EditText?.Trim()
            };
            EditConfirmed?.Invoke(this, args);
        }

        /// <summary>
        /// 自動將純數字時間輸入轉為 HH:mm:ss 格式
        /// 支援: 4碼 → HH:mm:00, 6碼 → HH:mm:ss
        /// </summary>
        private void AutoFormatTimeInput()
        {
            string raw = EditTextBox.Text?.Trim();
            if (string.IsNullOrWhiteSpace(raw)) return;

            // 只取輸入中的數字
            string digits = new string(raw.Where(char.IsDigit).ToArray());

            // For example "0930" becomes "09:30:00", and "12.34.56" gives digits "123456", which
            // becomes "12:34:56". Any other digit count leaves the text as typed, so "930" stays
            // "930". Hour and minute ranges are not checked.
            if (digits.Length == 4)
            {
                // HHmm → HH:mm:00
                string formatted = $"{digits.Substring(0, 2)}:{digits.Substring(2, 2)}:00";
                EditTextBox.Text = formatted;
            }
            else if (digits.Length == 6)
            {
                // HHmmss → HH:mm:ss
                string formatted = $"{digits.Substring(0, 2)}:{digits.Substring(2, 2)}:{digits.Substring(4, 2)}";
                EditTextBox.Text = formatted;
            }
        }
    }

    public class EditConfirmedEventArgs : EventArgs
    {
        public int Index { get; set; }
        public string Value { get; set; }
    }

    public static class IndependentUIThread
    {
        private const int CHECK_INITIALIZED_SECONDS = 10;
        private static Thread _uiThread;
        private static UIDispatcher _dispatcher;
        private static bool settingDone = false;

        /// <summary>
        /// Polls every CHECK_INITIALIZED_SECONDS milliseconds, since Sleep takes milliseconds,
        /// until the flag is set. It returns null if the flag is still unset after 10 seconds.
        /// </summary>
        public static UIDispatcher Dispatcher
        {
            get
            {
                if (settingDone != true)
                {
                    var start = DateTime.Now;
                    while (settingDone != true)
                    {
                        System.Threading.Thread.Sleep(CHECK_INITIALIZED_SECONDS);
                        if ((DateTime.Now - start).TotalSeconds >= 10) return null;
                    }

                }

                return _dispatcher;
            }
        }

        /// <summary>
        /// Runs the action synchronously on the UI thread. It does nothing when no dispatcher is
        /// available, which includes the case where startup is still not done after the wait.
        /// </summary>
        public static void Invoke(Action action)
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Runs once, the first time the class is touched. WPF requires an STA thread, and as a
        /// background thread it does not keep the process alive.
        /// </summary>
        static IndependentUIThread()
        {
            _uiThread = new Thread(() =>
            {
                try
                {
                    RunApplication();
                }
                catch (Exception)
                {
                    // WPF can't be loaded here (Mono): there is no UI thread, and Dispatcher is null.
                    settingDone = true;
                }
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
        }

        private static void RunApplication()
        {
            Application app;
            if (_dispatcher == null)
            {
                app = new Application();
                // The wrapper is stored before Run because Run blocks this thread in the message
                // loop until the application shuts down.
                _dispatcher = new UIDispatcher(app.Dispatcher);
                // The flag is set only from Startup, so waiting callers are released once the
                // message loop is running.
                app.Startup += App_Startup;
                app.Run();
            }
            else
            {
                app = Application.Current;
                _dispatcher = new UIDispatcher(app.Dispatcher);
                settingDone = true;
            }

            //防止 GC
            GC.KeepAlive(app);
        }

        private static void App_Startup(object sender, StartupEventArgs e)
        {
            // Runs on the UI thread after Run starts, which unblocks the Dispatcher getter.
            settingDone = true;
        }
    }

    /// <summary>
    /// The dispatcher of IndependentUIThread's UI thread. Its WPF calls sit in its own methods, so
    /// code that only holds a null one runs where WPF can't be loaded (Mono).
    /// </summary>
    public class UIDispatcher
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher;

        internal UIDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            // Blocks the calling thread until the action has finished on the UI thread.
            _dispatcher.Invoke(action);
        }
    }
}
