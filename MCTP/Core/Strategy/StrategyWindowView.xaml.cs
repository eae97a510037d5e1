using System.ComponentModel;
using System.Windows;

namespace Core.Strategy
{
    /// <summary>
    /// The WPF window of StrategyWindow: its clicks go to the owner, and closing only hides it.
    /// </summary>
    public partial class StrategyWindowView : Window
    {
        public event RoutedEventHandler ClosePELRATORClick;
        public event RoutedEventHandler SaveRulesClick;

        public StrategyWindowView()
        {
            InitializeComponent();
        }

        private void ClosePELRATORCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ClosePELRATORClick?.Invoke(sender, e);
        }

        private void SaveRulesButton_Click(object sender, RoutedEventArgs e)
        {
            SaveRulesClick?.Invoke(sender, e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
