/*
 * Shows a hardware identifier in a text box when the window loads and copies it to the clipboard
 * on a button click.
 */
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
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IdTextBox.Text = HardwareDevice.Get(true, false, true, true, true, false);
        }
        void OnMyButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies whatever the box holds at click time.
            Clipboard.SetDataObject(IdTextBox.Text);
        }
    }
}
