using System.Windows;

namespace Core.UI
{
    /// <summary>
    /// The WPF window of OrderShowWindow: its reset click goes to the owner.
    /// </summary>
    public partial class OrderShowWindowView : Window
    {
        public event RoutedEventHandler ResetClick;

        public OrderShowWindowView()
        {
            InitializeComponent();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetClick?.Invoke(sender, e);
        }
    }
}
