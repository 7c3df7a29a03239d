using System.Windows;
using System.Windows.Controls;
using Hardware;

namespace Wellevia.HardwareId
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        void Window_Loaded(object e, RoutedEventArgs o)
        {
            // The six flags select identifier parts; the copied text must match what the licence
            // check expects.
            IdTextBox.Text = HardwareDevice.Get(true, false, true, true, true, false);
        }
        void OnMyButtonClick(object e, RoutedEventArgs o)
        {
            // Copies whatever the box holds, including user edits.
            Clipboard.SetDataObject(IdTextBox.Text);
        }
    }
}
