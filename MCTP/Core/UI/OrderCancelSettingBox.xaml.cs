/*
 * Runs a borderless, resizable WPF dialog that edits a semicolon-separated list of HH:mm:ss times.
 * Open parses and validates the input into _timeItems and shows the window modally. On close it
 * returns the joined, non-blank items if the user agreed to save, otherwise null. Clicks on grid
 * items and the add button open the shared BottomPanel on one item, tracked by
 * _currentEditingIndex and _currentEditingOriginalValue. Before another item can be edited, any
 * pending edit is committed, reverted or dropped. Every list change rebuilds the whole grid, and
 * the window height follows the row count until the user resizes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;


namespace Core.UI
{
    /// <summary>
    /// 無邊框可縮放視窗（時間編輯）
    /// 
    /// <para><b>功能：</b></para>
    /// <list type="bullet">
    /// <item><description>A) 使用自定義標題欄（Grid 區塊，無 Windows 標題欄）</description></item>
    /// <item><description>B) 使用邊緣矩形可拖曳調整大小（WMSZ_LEFT, WMSZ_RIGHT, WMSZ_TOP, WMSZ_BOTTOM）</description></item>
    /// <item><description>C) 使用角落矩形可同時調整寬度與高度（WMSZ_TOPLEFT, WMSZ_BOTTOMRIGHT, TOPRIGHT, BOTTOMLEFT）</description></item>
    /// </list>
    /// 
    /// </summary>
    public partial class OrderCancelSettingBox : Window
    {
        #region P/Invoke 定义

        /// <summary>
        /// Used only to post WM_SYSCOMMAND to this window's own handle so Windows runs its native
        /// sizing loop for the borderless frame.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const uint WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Adding one of the WMSZ_* values to SC_SIZE in wParam tells the system which edge or
        /// corner the sizing loop drags.
        /// </summary>
        private const uint SC_SIZE = 0xF000;
        private const uint WMSZ_LEFT = 1;
        private const uint WMSZ_RIGHT = 2;
        private const uint WMSZ_TOP = 3;
        private const uint WMSZ_TOPLEFT = 4;
        private const uint WMSZ_TOPRIGHT = 5;
        private const uint WMSZ_BOTTOM = 6;
        private const uint WMSZ_BOTTOMLEFT = 7;
        private const uint WMSZ_BOTTOMRIGHT = 8;

        #endregion

        #region 字段

        /// <summary>
        /// Joined result built by CollectResultData; Open returns it only when DialogResult is
        /// true.
        /// </summary>
        private string _resultData;
        /// <summary>
        /// Raw input string as passed to Open, with null turned into empty, compared against
        /// _resultData on close.
        /// </summary>
        private string _originalData;
        private bool _isDialogMode;
        /// <summary>
        /// Once set, RebuildTimeEditUI stops changing Height so a size the user picked is kept.
        /// </summary>
        private bool _isUserResized;
        /// <summary>
        /// Raised around code-driven Height assignments; while it is true the SizeChanged handler
        /// returns early instead of marking the window as user-resized.
        /// </summary>
        private bool _suppressSizeTracking;

        #endregion
        /// <summary>
        /// Working list of times; an empty string here is a placeholder for a new item that has not
        /// been given a value yet.
        /// </summary>
        private List<string> _timeItems = new List<string>();
        /// <summary>
        /// Index of the item open in BottomPanel, or -1 when no edit is pending; callers test it
        /// with &lt; 0 and &gt;= 0.
        /// </summary>
        private int _currentEditingIndex = -1;
        /// <summary>
        /// Value the item had when editing began, used to detect changes and to restore on "No".
        /// </summary>
        private string _currentEditingOriginalValue = string.Empty;

        #region 构造函数

        public OrderCancelSettingBox()
        {
            InitializeComponent();
            MinWidth = 400;
            MinHeight = 300;
            SizeChanged += OrderCancelSettingBox_SizeChanged;
        }


        /// <summary>
        /// 視窗大小改變時（使用者手動調整時設置標記）
        /// </summary>
        private void OrderCancelSettingBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skips SizeChanged raised while the code itself is setting Height.
            if (_suppressSizeTracking)
                return;

            // 寬度或高度有變化時視為使用者調整了大小
            if (e.WidthChanged || e.HeightChanged)
            {
                _isUserResized = true;
            }
        }
        #endregion


        #region 檢查

        /// <summary>
        /// 檢查時間字符串是否符合標準格式 (HH:mm:ss)
        /// </summary>
        /// <param name="timeString">待檢查的時間字符串</param>
        /// <returns>如果格式正確返回 true，否則返回 false</returns>
        private bool IsValidTimeFormat(string timeString)
        {
            // Accepts only two-digit fields in range, e.g. "08:30:00" passes, while "8:30:00"
            // fails the length check and "24:00:00" fails the hour range.
            if (string.IsNullOrWhiteSpace(timeString))
                return false;

            // 以冒號分割時分秒
            var parts = timeString.Split(':');
            // Rejects "08:30" (two parts) and "08:30:00:00" (four parts).
            if (parts.Length != 3)
                return false;

            // 驗證時分秒是否為有效整數
            if (!int.TryParse(parts[0], out int hours) ||
                !int.TryParse(parts[1], out int minutes) ||
                !int.TryParse(parts[2], out int seconds))
                return false;

            // 驗證時分秒範圍
            if (hours < 0 || hours > 23 || minutes < 0 || minutes > 59 ||
                seconds < 0 || seconds > 59)
                return false;

            // 驗證格式是否為兩位數格式 (HH:mm:ss)
            if (parts[0].Length != 2 || parts[1].Length != 2 || parts[2].Length != 2)
                return false;

            return true;
        }
        #endregion



        #region 静态方法

        /// <summary>
        /// 打开时间编辑对话框
        /// </summary>
        /// <param name="original">原始时间字符串（格式：HH:mm:ss;HH:mm:ss;…）</param>
        /// <returns>编辑后的时间字符串，若取消则返回 null</returns>
        public static string Open(string original)
        {
            // The static entry point creates a fresh window, so each call starts with empty edit
            // state.
            var window = new OrderCancelSettingBox();
            window.InitializeForDialog(original);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Topmost = true;
            window.ShowInTaskbar = false;

            // Blocks until the window closes; the Closing handler sets DialogResult, so only a
            // "Yes" on changed data yields true.
            var result = window.ShowDialog();
            return result == true ? window._resultData : null;
        }

        /// <summary>
        /// 对话框模式初始化
        /// </summary>
        private void InitializeForDialog(string original)
        {
            _isDialogMode = true;
            // Kept verbatim, so an input like "08:30:00; 09:00:00" normalises to
            // "08:30:00;09:00:00" and counts as a change on close.
            _originalData = original ?? string.Empty;

            Title = "時間編輯器";

            // 解析时间数据
            ParseTimeString(original);

            // 动态设置窗口大小
            Width = 600;
            // Initial height uses the same formula as RebuildTimeEditUI: with 7 items rows = 9/3 =
            // 3, giving 150 + 240 = 390; from 19 items on, rows is 7 and the 710 result is capped
            // at 700.
            int itemCount = _timeItems.Count;
            // Zero items still reserve one row, giving 230, which the MinHeight of 300 set in the
            // constructor then raises.
            int rows = itemCount == 0 ? 1 : (itemCount + 2) / 3;
            _suppressSizeTracking = true;
            Height = Math.Min(150 + rows * 80, 700); // 标题栏+按钮区 + rows*每行高度
            _suppressSizeTracking = false;
            // Cleared after the programmatic sizing so the dialog starts as not user-resized.
            _isUserResized = false;

            // 创建时间编辑界面
            CreateTimeEditUI();

            // 绑定 BottomPanel 事件
            var panel = FindName("BottomPanel") as EditPanel;
            if (panel != null)
            {
                // Hooked here rather than in the constructor, so a window shown via ShowWindow
                // without Open has no panel handlers or closing check.
                panel.EditConfirmed += BottomPanel_EditConfirmed;
                panel.EditCancelled += BottomPanel_EditCancelled;
            }

            // 绑定关闭事件
            Closing += OrderCancelSettingBox_Closing;
        }

        /// <summary>
        /// 窗口关闭时检查是否有修改
        /// </summary>
        private void OrderCancelSettingBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Non-dialog windows close without any save prompt.
            if (!_isDialogMode) return;

            // 收集当前数据
            CollectResultData();

            // 检查是否有变更
            if (_resultData != _originalData)
            {
                // Yes keeps DialogResult true so Open returns the new data; No closes with null;
                // Cancel keeps the window open.
                var result = MessageBox.Show("資料已變更，是否儲存？", "確認",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    DialogResult = true;
                }
                else if (result == MessageBoxResult.No)
                {
                    DialogResult = false;
                }
                else // Cancel
                {
                    e.Cancel = true; // 取消关闭
                }
            }
            else
            {
                // Unchanged data closes with DialogResult false, so Open returns null rather than
                // the same string.
                DialogResult = false;
            }
        }

        #endregion

        #region 时间编辑方法

        /// <summary>
        /// 解析時間字符串
        /// </summary>
        private void ParseTimeString(string original)
        {
            _timeItems.Clear();

            // Null or empty input leaves the list empty.
            if (string.IsNullOrEmpty(original))
                return;

            // Empty segments such as the one in "08:00:00;;09:00:00" are dropped silently; a
            // whitespace-only segment survives the split, fails validation and is counted as
            // invalid.
            var items = original.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int invalidCount = 0;

            foreach (var item in items)
            {
                // 驗證時間格式是否為 HH:mm:ss
                if (IsValidTimeFormat(item.Trim()))
                {
                    // Items are stored trimmed, so " 08:30:00" is kept as "08:30:00".
                    _timeItems.Add(item.Trim());
                }
                else
                {
                    invalidCount++;
                }
            }
     
            // 如果有不符合格式的資料被過濾，向使用者提示
            if (invalidCount > 0)
            {
                // One summary message reports how many items were dropped; those items are gone
                // from the result if the user saves.
                MessageBox.Show($"已過濾 {invalidCount} 個不符合時間格式 (HH:mm:ss) 的項目。\n\n" +
                               "正確格式範例：08:30:00, 14:25:30",
                    "資料過濾提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        

        /// <summary>
        /// 创建时间编辑UI
        /// </summary>
        private void CreateTimeEditUI()
        {
            // Does nothing when the XAML has no Grid named MainContent.
            var contentGrid = FindName("MainContent") as Grid;
            if (contentGrid == null) return;

            // 清空内容
            contentGrid.Children.Clear();

            // 创建ScrollViewer
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(20)
            };

            // 创建时间显示区域（3列布局）
            var timeGrid = CreateTimeGrid();
            // Horizontal scrolling is disabled so the star columns share the viewer width, and
            // rows scroll vertically.
            scrollViewer.Content = timeGrid;

            // 添加到主内容区
            contentGrid.Children.Add(scrollViewer);
        }

        /// <summary>
        /// 创建时间列表网格（3列布局）
        /// </summary>
        private Grid CreateTimeGrid()
        {
            var grid = new Grid();

            int itemCount = _timeItems.Count;
            // An empty list yields a grid with no rows or columns.
            if (itemCount == 0)
            {
                // 空列表时不再添加额外的空项目框
                return grid;
            }

            // Ceiling of itemCount / 3, e.g. 4 items give (4 + 2) / 3 = 2 rows.
            int rows = (itemCount + 2) / 3; // 每行3个

            // 定义列
            for (int i = 0; i < 3; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // 定义行
            for (int r = 0; r < rows; r++)
            {
                // Fixed 80-pixel rows match the 80-per-row term of the window height formula.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Pixel) });
            }

            // 添加时间项目
            for (int i = 0; i < itemCount; i++)
            {
                // Row-major placement: item 4 goes to row 4/3 = 1, column 4%3 = 1.
                int row = i / 3;
                int col = i % 3;

                // Each control carries its list index, which the click and delete handlers receive
                // back; those indexes are only valid until the next change to the list.
                var timeControl = CreateTimeListBox(i);
                Grid.SetRow(timeControl, row);
                Grid.SetColumn(timeControl, col);
                grid.Children.Add(timeControl);
            }

            return grid;
        }


        /// <summary>
        /// 创建单个时间项目控件
        /// </summary>
        private TimeItemControl CreateTimeListBox(int index)
        {
            var itemControl = new TimeItemControl
            {
                ItemIndex = index,
                IsEditing = (index == _currentEditingIndex)
            };

            // Blank entries are shown as empty items, so a placeholder added by BtnAdd renders
            // differently from a real time.
            if (index < _timeItems.Count && !string.IsNullOrWhiteSpace(_timeItems[index]))
            {
                itemControl.TimeTextValue = _timeItems[index];
                itemControl.IsEmptyItem = false;
            }
            else
            {
                itemControl.TimeTextValue = string.Empty;
                itemControl.IsEmptyItem = true;
            }

            itemControl.ItemClicked += TimeItem_ItemClicked;
            itemControl.DeleteClicked += TimeItem_DeleteClicked;

            return itemControl;
        }

        private void TimeItem_ItemClicked(object sender, int index)
        {
            // Recorded before resolving, since resolving may delete the pending item and shift
            // later indexes.
            int pendingIndex = _currentEditingIndex;
            int countBefore = _timeItems.Count;
            // Stops if the user cancels the save prompt or enters an invalid time, leaving the
            // current edit open.
            if (!TryResolvePendingEdit(keepPanelOpen: true))
                return;

            // 若先前编辑的项目已被删除且位于点击项目之前，索引需要减1
            if (pendingIndex >= 0 && pendingIndex < index && _timeItems.Count < countBefore)
            {
                index--;
            }

            // 取得被点击的项目控件
            var previousControl = sender as TimeItemControl;
            // The sender is the control from the grid as it was when clicked; its displayed value
            // is still read even though the grid may just have been rebuilt.
            if (previousControl == null) return;

            // 获取当前值
            string currentValue = previousControl.IsEmptyItem ? string.Empty : previousControl.TimeTextValue;

            // 显示编辑面板
            ShowEditPanel(index, currentValue);
        }

        private void TimeItem_DeleteClicked(object sender, int index)
        {
            var result = MessageBox.Show("確定要刪除嗎？", "確認刪除",
                                       MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Deletes immediately even if another item is being edited; DeleteTimeItem shifts
                // the editing index when needed.
                DeleteTimeItem(index);
            }
        }

        /// <summary>
        /// 显示编辑面板
        /// </summary>
        private void ShowEditPanel(int index, string currentValue)
        {
            // Starts a new pending edit; callers must resolve any previous one first, since this
            // overwrites the index and the original value.
            _currentEditingIndex = index;
            _currentEditingOriginalValue = currentValue ?? string.Empty;

            var panel = FindName("BottomPanel") as EditPanel;
            if (panel != null)
            {
                panel.Title = "清除時間";
                panel.EditText = currentValue;
                panel.EditIndex = index;
                // An already visible panel only refocuses and selects its text; otherwise its Show
                // method opens it.
                if (panel.Visibility == Visibility.Visible)
                {
                    panel.TextBox.Focus();
                    panel.TextBox.SelectAll();
                }
                else
                {
                    panel.Show();
                }
            }

            // Rebuilds so the newly edited item is drawn with IsEditing set.
            RebuildTimeEditUI();
        }

        /// <summary>
        /// Settles the pending edit before another action proceeds; returns true when the action
        /// may continue and false when it should stop. keepPanelOpen leaves BottomPanel visible for
        /// the caller to reuse.
        /// </summary>
        private bool TryResolvePendingEdit(bool keepPanelOpen)
        {
            if (_currentEditingIndex < 0)
                return true;

            var panel = FindName("BottomPanel") as EditPanel;
            // Reads the live panel text; with no panel this is empty.
            string inputValue = panel?.EditText ?? string.Empty;

            // 未修改时直接切换
            if (string.Equals(inputValue.Trim(), (_currentEditingOriginalValue ?? string.Empty).Trim(), StringComparison.Ordinal))
            {
                // An untouched blank placeholder is removed rather than kept as an empty entry.
                if (string.IsNullOrWhiteSpace(_currentEditingOriginalValue))
                {
                    DeleteTimeItem(_currentEditingIndex, keepPanelOpen);
                    return true;
                }

                _currentEditingIndex = -1;
                _currentEditingOriginalValue = string.Empty;
                if (!keepPanelOpen)
                {
                    panel?.Hide();
                }
                RebuildTimeEditUI();
                return true;
            }

            var result = MessageBox.Show("資料已變更，是否儲存？", "確認",
                                       MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Blank input deletes the item, valid input updates it, and invalid input shows an
                // error and returns false so the edit stays open.
                if (!TryApplyEditValue(_currentEditingIndex, inputValue.Trim()))
                    return false;
            }
            else if (result == MessageBoxResult.No)
            {
                // "No" reverts: a new placeholder is dropped, an existing item gets its original
                // value back.
                if (string.IsNullOrWhiteSpace(_currentEditingOriginalValue))
                {
                    DeleteTimeItem(_currentEditingIndex, keepPanelOpen);
                }
                else
                {
                    UpdateTimeItem(_currentEditingIndex, _currentEditingOriginalValue);
                }
            }
            else
            {
                // Cancel abandons the pending action and leaves the edit state untouched.
                return false;
            }

            // The edit state is cleared only after the item was saved, reverted or removed.
            _currentEditingIndex = -1;
            _currentEditingOriginalValue = string.Empty;
            if (!keepPanelOpen)
            {
                panel?.Hide();
            }
            return true;
        }

        /// <summary>
        /// Shared by the confirm button and the save prompt; returns false only for non-blank input
        /// that fails the HH:mm:ss check.
        /// </summary>
        private bool TryApplyEditValue(int index, string inputValue)
        {
            if (!string.IsNullOrWhiteSpace(inputValue))
            {
                if (!IsValidTimeFormat(inputValue))
                {
                    MessageBox.Show("時間格式錯誤！\n\n請使用正確格式：HH:mm:ss\n\n範例：\n  08:30:00\n  14:25:30\n  23:59:59\n\n您輸入的內容：" + inputValue,
                                   "格式錯誤", MessageBoxButton.OK, MessageBoxImage.Warning);
                    var panel = FindName("BottomPanel") as EditPanel;
                    if (panel != null)
                    {
                        panel.TextBox.Focus();
                        panel.TextBox.SelectAll();
                    }
                    return false;
                }
                UpdateTimeItem(index, inputValue);
            }
            else
            {
                // Clearing the text of an item and saving it deletes the item.
                DeleteTimeItem(index);
            }

            return true;
        }

        /// <summary>
        /// 创建面板按钮
        /// </summary>
        private Button CreatePanelButton(string text, bool isPrimary)
        {
            // Builds a button with a rounded Border template; the template's Border takes its
            // background from the button's Background through a template binding.
            var button = new Button
            {
                Content = text,
                Width = 80,
                Height = 32,
                Margin = new Thickness(5, 0, 5, 0),
                FontSize = 14,
                Cursor = Cursors.Hand
            };

            button.Background = new System.Windows.Media.SolidColorBrush(
                isPrimary ? System.Windows.Media.Color.FromRgb(39, 174, 96) :
                           System.Windows.Media.Color.FromRgb(70, 70, 70));
            button.Foreground = System.Windows.Media.Brushes.White;
            button.BorderThickness = new Thickness(0);

            var template = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));

            var content = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
            content.SetValue(System.Windows.Controls.ContentPresenter.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            content.SetValue(System.Windows.Controls.ContentPresenter.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            border.AppendChild(content);

            template.VisualTree = border;
            button.Template = template;

            return button;
        }

        /// <summary>
        /// 删除时间项目
        /// </summary>
        private void DeleteTimeItem(int index, bool keepPanelOpen = false)
        {
            // 如果删除的是正在编辑的项目，关闭编辑框
            if (_currentEditingIndex == index)
            {
                // Deleting the item being edited ends the edit, and closes the panel unless
                // keepPanelOpen is set.
                var panel = FindName("BottomPanel") as EditPanel;
                if (!keepPanelOpen)
                {
                    panel?.Hide();
                }
                _currentEditingIndex = -1;
                _currentEditingOriginalValue = string.Empty;
            }

            // Out-of-range indexes skip the removal but still rebuild the grid.
            if (index < _timeItems.Count)
            {
                _timeItems.RemoveAt(index);
            }

            // 调整当前编辑索引（如果删除的项目在编辑项目之前，编辑索引需要减1）
            if (_currentEditingIndex > index)
            {
                _currentEditingIndex--;
                var editPanel = FindName("BottomPanel") as EditPanel;
                if (editPanel != null)
                {
                    editPanel.EditIndex = _currentEditingIndex;
                }
            }

            RebuildTimeEditUI();

        }

        /// <summary>
        /// 更新时间项目
        /// </summary>
        private void UpdateTimeItem(int index, string newValue)
        {
            // Pads with blank placeholders so an index at or past the end is writable, e.g. index
            // 5 with 3 items adds three entries.
            while (_timeItems.Count <= index)
            {
                _timeItems.Add(string.Empty);
            }

            if (!string.IsNullOrWhiteSpace(newValue))
            {
                _timeItems[index] = newValue;
            }
            else
            {
                _timeItems[index] = string.Empty;
            }

            // Each update rebuilds the grid; TryApplyEditValue may therefore trigger a rebuild
            // before its caller rebuilds again.
            RebuildTimeEditUI();
        }

        /// <summary>
        /// 重建时间编辑UI
        /// </summary>
        private void RebuildTimeEditUI()
        {
            // Rebuilds from scratch on every change, discarding old controls and their event
            // handlers, and also anything placed there by SetContent.
            var contentGrid = FindName("MainContent") as Grid;
            if (contentGrid == null) return;

            // 清空并重建
            contentGrid.Children.Clear();

            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(20)
            };

            var timeGrid = CreateTimeGrid();
            scrollViewer.Content = timeGrid;
            contentGrid.Children.Add(scrollViewer);

            // 用户未手动调整窗口大小时，动态更新高度以适应内容
            if (!_isUserResized)
            {
                int itemCount = _timeItems.Count;
                int rows = itemCount == 0 ? 1 : (itemCount + 2) / 3;
                _suppressSizeTracking = true;
                Height = Math.Min(150 + rows * 80, 700);
                _suppressSizeTracking = false;
            }
        }

        /// <summary>
        /// 收集结果数据
        /// </summary>
        private void CollectResultData()
        {
            var validItems = new List<string>();

            foreach (var item in _timeItems)
            {
                // Blank placeholders never reach the result, so an added but unfilled item does
                // not count as a change.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    validItems.Add(item);
                }
            }

            // Joins with ";" and no spaces; an empty list yields an empty string.
            _resultData = string.Join(";", validItems);
        }

        #endregion

       

        #region ShowWindow（非阻塞式显示窗口）

        /// <summary>
        /// 以非模态方式显示窗口（使用 Show() 而非 ShowDialog()）
        /// </summary>
        public void ShowWindow()
        {
            // Shows the window without InitializeForDialog, so it has no parsed times, no panel
            // handlers and no save check on close.
            this.Show();
        }
        #endregion



        #region 无边框窗口功能：拖曳标题列、调整大小矩形

        /// <summary>
        /// 标题栏鼠标左键按下事件 - 拖曳窗口移动
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // 使用系统拖曳移动窗口
                DragMove();
            }
            catch (Exception)
            {
                // DragMove 失败时（例如鼠标已经松开），忽略异常
            }
        }

        /// <summary>
        /// 边缘调整大小的鼠标左键按下事件（上下左右）
        /// </summary>
        private void ResizeEdge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rect = sender as Rectangle;
            if (rect == null) return;

            // The window needs a live HWND for SendMessage; before it is shown there is no source
            // and the handler returns.
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource == null) return;

            uint direction = 0;
            // Edge direction comes from each rectangle's Tag in XAML; an unknown or missing Tag
            // leaves direction 0 and nothing is sent.
            switch (rect.Tag?.ToString())
            {
                case "Left": direction = WMSZ_LEFT; break;
                case "Right": direction = WMSZ_RIGHT; break;
                case "Top": direction = WMSZ_TOP; break;
                case "Bottom": direction = WMSZ_BOTTOM; break;
            }

            if (direction != 0)
            {
                // 发送 WM_SYSCOMMAND 消息来启动调整大小
                SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + direction), IntPtr.Zero);
            }
        }

        /// <summary>
        /// 角落调整大小的鼠标左键按下事件
        /// </summary>
        private void ResizeCorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rect = sender as Rectangle;
            if (rect == null) return;

            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource == null) return;

            uint direction = 0;
            // Same dispatch as the edge handler, but for the corner tags, which size both width
            // and height.
            switch (rect.Tag?.ToString())
            {
                case "TopLeft": direction = WMSZ_TOPLEFT; break;
                case "TopRight": direction = WMSZ_TOPRIGHT; break;
                case "BottomLeft": direction = WMSZ_BOTTOMLEFT; break;
                case "BottomRight": direction = WMSZ_BOTTOMRIGHT; break;
            }

            if (direction != 0)
            {
                SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + direction), IntPtr.Zero);
            }
        }
        #endregion

        #region 按钮事件

        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the Closing handler, so changed data still triggers the save prompt.
            Close();
        }

        /// <summary>
        /// 新增按鈕事件
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Settles any open edit first; a blank placeholder left in it is removed before the
            // new one is added.
            if (!TryResolvePendingEdit(keepPanelOpen: true))
                return;

            int nextIndex = _timeItems.Count;
            // Appends a blank placeholder that becomes a real item only when a valid time is
            // confirmed for it.
            _timeItems.Add(string.Empty);
            RebuildTimeEditUI();
            ShowEditPanel(nextIndex, string.Empty);
        }
        #endregion

        #region BottomPanel 事件

        /// <summary>
        /// e.Index and e.Value come from the panel; on failed validation the edit and panel stay
        /// open for correction.
        /// </summary>
        private void BottomPanel_EditConfirmed(object sender, EditConfirmedEventArgs e)
        {
            string inputValue = e.Value;
            if (!TryApplyEditValue(e.Index, inputValue))
                return;

            // Clears the edit state only after the value was applied or the item deleted.
            _currentEditingIndex = -1;
            _currentEditingOriginalValue = string.Empty;
            
            (sender as EditPanel)?.Hide();
            RebuildTimeEditUI();
        }

        private void BottomPanel_EditCancelled(object sender, EventArgs e)
        {
            int editingIndex = _currentEditingIndex;
            // Cancelling a blank placeholder removes it, and DeleteTimeItem also hides the panel
            // and clears the edit state.
            if (editingIndex >= 0 && editingIndex < _timeItems.Count && string.IsNullOrWhiteSpace(_timeItems[editingIndex]))
            {
                DeleteTimeItem(editingIndex);
                return;
            }

            // An existing item keeps its stored value, since the panel text was never written to
            // the list.
            _currentEditingIndex = -1;
            _currentEditingOriginalValue = string.Empty;
            
            (sender as EditPanel)?.Hide();
            RebuildTimeEditUI();
        }

        #endregion



        #region 设置内容（供外部代码设置窗口内容）

        /// <summary>
        /// 设置窗口内部内容（供 XAML 或 C# 代碼設置）
        /// </summary>
        /// <param name="content">要显示的内容</param>
        public void SetContent(UIElement content)
        {
            // Null content is ignored and the current content is kept.
            if (content == null)
            {
                return;
            }

            if (MainContent == null)
            {
                return;
            }

            // Replaces MainContent's children; any later list rebuild clears this content again.
            MainContent.Children.Clear();
            MainContent.Children.Add(content);
        }
        #endregion
    }
}
