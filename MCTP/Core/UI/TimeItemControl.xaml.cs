/*
 * A UserControl that shows a single time entry in a list and reports clicks on it or on its delete
 * button, each time passing its ItemIndex. Three dependency properties, TimeTextValue, IsEmptyItem
 * and IsEditing, each call UpdateDisplay when they change. UpdateDisplay picks the colours for the
 * editing or normal state and shows either the time text or a "#n" placeholder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Core.UI
{
    /// <summary>
    /// TimeItemControl.xaml 的互動邏輯
    /// </summary>
    public partial class TimeItemControl : UserControl
    {
        /// <summary>
        /// Registered under the name "TimeTextValue" so that it matches the CLR wrapper below,
        /// which is what XAML bindings resolve against.
        /// </summary>
        public static readonly DependencyProperty TimeTextProperty =
            DependencyProperty.Register(
                "TimeTextValue",
                typeof(string),
                typeof(TimeItemControl),
                new PropertyMetadata(string.Empty, OnTimeTextChanged));

        /// <summary>
        /// Defaults to -1 and has no change callback, so changing it alone does not redraw the
        /// placeholder label.
        /// </summary>
        public static readonly DependencyProperty ItemIndexProperty =
            DependencyProperty.Register(
                "ItemIndex",
                typeof(int),
                typeof(TimeItemControl),
                new PropertyMetadata(-1));

        public static readonly DependencyProperty IsEmptyItemProperty =
            DependencyProperty.Register(
                "IsEmptyItem",
                typeof(bool),
                typeof(TimeItemControl),
                new PropertyMetadata(false, OnIsEmptyItemChanged));

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register(
                "IsEditing",
                typeof(bool),
                typeof(TimeItemControl),
                new PropertyMetadata(false, OnIsEditingChanged));

        /// <summary>
        /// Both events send the item's index rather than the control, so the owner can find the
        /// item in its own list.
        /// </summary>
        public event EventHandler<int>? ItemClicked;
        public event EventHandler<int>? DeleteClicked;

        public string TimeTextValue
        {
            get { return (string)GetValue(TimeTextProperty); }
            set { SetValue(TimeTextProperty, value); }
        }

        public int ItemIndex
        {
            get { return (int)GetValue(ItemIndexProperty); }
            set { SetValue(ItemIndexProperty, value); }
        }

        public bool IsEmptyItem
        {
            get { return (bool)GetValue(IsEmptyItemProperty); }
            set { SetValue(IsEmptyItemProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public TimeItemControl()
        {
            InitializeComponent();

            RootBorder.MouseLeftButtonDown += RootBorder_MouseLeftButtonDown;
            DeleteButton.Click += DeleteButton_Click;
        }

        private void RootBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to DeleteButton, so (0,0) is the button's top-left
            // corner.
            Point clickPoint = e.GetPosition(DeleteButton);

            // A press inside the delete button's bounds is ignored here, so deleting an item does
            // not also raise ItemClicked.
            if (clickPoint.X >= 0 && clickPoint.X <= DeleteButton.ActualWidth &&
                clickPoint.Y >= 0 && clickPoint.Y <= DeleteButton.ActualHeight)
            {
                return;
            }

            ItemClicked?.Invoke(this, ItemIndex);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed Click as handled stops it from bubbling to ancestor elements.
            e.Handled = true;
            DeleteClicked?.Invoke(this, ItemIndex);
        }

        /// <summary>
        /// All three change callbacks just redraw, so the order in which the properties are set
        /// does not matter.
        /// </summary>
        private static void OnTimeTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeItemControl control)
            {
                control.UpdateDisplay();
            }
        }

        private static void OnIsEmptyItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeItemControl control)
            {
                control.UpdateDisplay();
            }
        }

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeItemControl control)
            {
                control.UpdateDisplay();
            }
        }

        private void UpdateDisplay()
        {
            // The editing style uses a red fill with a 2-pixel border; the normal style uses a
            // blue fill with a 1-pixel border.
            if (IsEditing)
            {
                RootBorder.Background = new SolidColorBrush(Color.FromRgb(90, 30, 30));
                RootBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(231, 76, 60));
                RootBorder.BorderThickness = new Thickness(2);
            }
            else
            {
                RootBorder.Background = new SolidColorBrush(Color.FromRgb(45, 85, 125));
                RootBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(107, 182, 255));
                RootBorder.BorderThickness = new Thickness(1);
            }

            // Whitespace-only text counts as empty. Example: with ItemIndex 2 the label reads
            // "#3", shown in grey unless the item is being edited, in which case it is white.
            if (IsEmptyItem || string.IsNullOrWhiteSpace(TimeTextValue))
            {
                TimeText.Text = $"#{ItemIndex + 1}";
                TimeText.FontSize = 12;
                TimeText.FontWeight = FontWeights.Normal;
                TimeText.Foreground = IsEditing
                    ? Brushes.White
                    : new SolidColorBrush(Color.FromRgb(150, 150, 150));
            }
            else
            {
                TimeText.Text = TimeTextValue;
                TimeText.FontSize = 14;
                TimeText.FontWeight = FontWeights.Bold;
                TimeText.Foreground = Brushes.White;
            }
        }
    }
}
