using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Core.UI
{
    /// <summary>
    /// 委託狀態視窗: the master orders, kept up to date by added, modified and deleted rows. The WPF
    /// window is held as an object, so the order engine that holds this loads where WPF can't (Mono).
    /// </summary>
    public class OrderShowWindow
    {
        private readonly object _view;
        private readonly Action _onReset;
        private readonly ObservableCollection<OrderShowViewItem> _items = new ObservableCollection<OrderShowViewItem>();

        /// <param name="onReset">asks the owner to send every order again as added rows</param>
        public OrderShowWindow(Action onReset)
        {
            _view = new OrderShowWindowView();
            _onReset = onReset;
            View.OrderGrid.ItemsSource = _items;
            View.ResetClick += ResetButton_Click;
            ShowCount();
        }

        private OrderShowWindowView View => (OrderShowWindowView)_view;

        public event CancelEventHandler Closing
        {
            add { View.Closing += value; }
            remove { View.Closing -= value; }
        }

        public void Show()
        {
            View.Show();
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
            View.CountText.Text = $"共 {_items.Count} 筆";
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
