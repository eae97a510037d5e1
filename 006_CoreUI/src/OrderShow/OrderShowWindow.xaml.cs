using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Core.UI
{
    /// <summary>
    /// 委託狀態視窗: the master orders, kept up to date by added, modified and deleted rows.
    /// </summary>
    public partial class OrderShowWindow : Window
    {
        private readonly Action _onReset;
        private readonly ObservableCollection<OrderShowViewItem> _items = new ObservableCollection<OrderShowViewItem>();

        /// <param name="onReset">asks the owner to send every order again as added rows</param>
        public OrderShowWindow(Action onReset)
        {
            InitializeComponent();
            _onReset = onReset;
            OrderGrid.ItemsSource = _items;
            ShowCount();
        }

        /// <summary>
        /// A row already listed (an update that crossed a reset) is replaced, not listed twice.
        /// </summary>
        public void Add(OrderShowViewItem[] items)
        {
            foreach (OrderShowViewItem item in items)
            {
                if (!Replace(item))
                    _items.Add(item);
            }
            ShowCount();
        }

        public void Modify(OrderShowViewItem[] items)
        {
            foreach (OrderShowViewItem item in items)
                Replace(item);
        }

        private bool Replace(OrderShowViewItem item)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].OrderID == item.OrderID)
                {
                    _items[i] = item;
                    return true;
                }
            }
            return false;
        }

        public void Delete(int[] orderIDs)
        {
            foreach (OrderShowViewItem item in _items.Where(o => orderIDs.Contains(o.OrderID)).ToArray())
                _items.Remove(item);
            ShowCount();
        }

        private void ShowCount()
        {
            CountText.Text = $"共 {_items.Count} 筆";
        }

        /// <summary>
        /// Empties the list and lets the owner refill it. The owner updates the window through
        /// this thread's dispatcher, so it is called from another thread.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            _items.Clear();
            ShowCount();
            Task.Run(() => _onReset?.Invoke());
        }
    }
}
